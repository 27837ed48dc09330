/*
 * Stores the auth token under the "authToken" localStorage key through Blazored.LocalStorage. It
 * does this only when running in a browser. On other hosts, saving and removing do nothing and
 * reading returns empty. A JSException from interop is caught in each method, so token calls never
 * fail because of storage.
 */
using Blazored.LocalStorage;
using Microsoft.JSInterop;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    public class WebStorageService : IStorageService
    {
        private readonly ILocalStorageService _localStorageService;

        public WebStorageService(ILocalStorageService localStorageService)
        {
            _localStorageService = localStorageService;
        }

        public async Task SaveTokenAsync(string token)
        {
            // On other hosts the token is not stored here. GetTokenAsync will return empty.
            if (!OperatingSystem.IsBrowser())
            {
                // Only the browser host keeps the token in localStorage.
                return;
            }
            try
            {
                await _localStorageService.SetItemAsync("authToken", token);
            }
            catch (JSException)
            {
                // JS interop unavailable; the token is not stored.
            }
        }

        public async Task<string> GetTokenAsync()
        {
            if (!OperatingSystem.IsBrowser())
            {
                return string.Empty;
            }

            try
            {
                var savedToken = await _localStorageService.GetItemAsStringAsync("authToken");
                // SetItemAsync stores the string as JSON, which keeps its quotes. The raw read
                // returns them, so they are trimmed off. Blank values come back as empty rather
                // than null.
                return string.IsNullOrWhiteSpace(savedToken) ? string.Empty : savedToken.Trim('"');
            }
            catch (JSException)
            {
                return string.Empty;
            }
        }

        public async Task RemoveTokenAsync()
        {
            if (!OperatingSystem.IsBrowser())
            {
                // Only the browser host keeps the token in localStorage.
                return;
            }
            try
            {
                await _localStorageService.RemoveItemAsync("authToken");
            }
            catch (JSException)
            {
                // JS interop unavailable; nothing to remove.
            }
        }
    }
}
