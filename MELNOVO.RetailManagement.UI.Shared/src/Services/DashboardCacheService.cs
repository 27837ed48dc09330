/*
 * Keeps one dashboard snapshot in local storage under a single key and mirrors its fetch time in
 * LastFetchedAt. Storage errors are swallowed: reads return null, and failed writes or clears do
 * nothing.
 */
using Blazored.LocalStorage;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    public sealed class DashboardCacheService : IDashboardCacheService
    {
        private const string CacheKey = "dashboard_cache";

        private readonly ILocalStorageService _localStorage;

        public DashboardCacheService(ILocalStorageService localStorage) =>
            _localStorage = localStorage;

        /// <summary>
        /// Stays null until a snapshot is read, written or cleared; a read that finds nothing
        /// leaves it unchanged.
        /// </summary>
        public DateTime? LastFetchedAt { get; private set; }

        public async Task<DashboardSnapshot?> GetCachedAsync()
        {
            try
            {
                var snapshot = await _localStorage.GetItemAsync<DashboardSnapshot>(CacheKey);
                if (snapshot is not null) LastFetchedAt = snapshot.FetchedAt;
                return snapshot;
            }
            catch { return null; }
        }

        public async Task SetCachedAsync(DashboardSnapshot data)
        {
            try
            {
                // The UTC stamp is written onto the caller's object and into LastFetchedAt before
                // storing, so both change even if the write fails.
                data.FetchedAt = DateTime.UtcNow;
                LastFetchedAt = data.FetchedAt;
                await _localStorage.SetItemAsync(CacheKey, data);
            }
            catch { /* cache write failures are non-fatal */ }
        }

        public async Task ClearAsync()
        {
            try
            {
                await _localStorage.RemoveItemAsync(CacheKey);
                LastFetchedAt = null;
            }
            catch { /* non-fatal */ }
        }
    }
}
