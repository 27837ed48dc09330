namespace MELNOVO.RetailManagement.UI.Shared.Interfaces
{
    public interface IStorageService
    {
        /// <summary>
        /// Stores the JWT that GetTokenAsync later returns; after RemoveTokenAsync it returns null.
        /// </summary>
        Task SaveTokenAsync(string token);

        /// <summary>
        /// Returns the stored JWT, or null if there is none.
        /// </summary>
        Task<string?> GetTokenAsync();

        Task RemoveTokenAsync();
    }
}
