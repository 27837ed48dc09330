/*
 * Generic verb methods return a typed result that may be null; BaseComponent passes relative
 * routes, such as store settings, to GetAsync.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Interfaces
{
    public interface IAPIService
    {
        Task<T?> DeleteAsync<T>(string url);
        Task<T?> GetAsync<T>(string url);
        Task<T?> PostAsync<T>(string url, object data);
        Task<T?> PutAsync<T>(string url, object data);
        Task<byte[]?> GetBytesAsync(string url);
        Task<byte[]?> PostBytesAsync(string url, object body);
    }
}
