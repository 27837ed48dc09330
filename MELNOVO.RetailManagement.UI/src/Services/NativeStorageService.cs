using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Services;

/// <summary>
/// Keeps the sign-in token in MAUI's secure storage under "authToken". The store belongs to the
/// process, not to a DI scope, so the AuthTokenHandler that the HttpClient factory resolves in its
/// own scope reads the token that the sign-in page saved.
/// </summary>
public sealed class NativeStorageService : IStorageService
{
    private const string TokenKey = "authToken";

    public Task SaveTokenAsync(string token) => SecureStorage.Default.SetAsync(TokenKey, token);

    public Task<string?> GetTokenAsync() => SecureStorage.Default.GetAsync(TokenKey);

    public Task RemoveTokenAsync()
    {
        SecureStorage.Default.Remove(TokenKey);
        return Task.CompletedTask;
    }
}
