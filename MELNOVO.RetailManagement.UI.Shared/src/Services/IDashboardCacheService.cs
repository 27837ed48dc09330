using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Persists a <see cref="DashboardSnapshot"/> so the home dashboard can show
/// data while a fresh API call is still in flight (or when offline).
/// </summary>
public interface IDashboardCacheService
{
    /// <summary>When the cached snapshot was last written, or null if empty.</summary>
    DateTime? LastFetchedAt { get; }

    /// <summary>Returns the cached snapshot, or null if none.</summary>
    Task<DashboardSnapshot?> GetCachedAsync();

    /// <summary>Replaces the cached snapshot.</summary>
    Task SetCachedAsync(DashboardSnapshot data);

    /// <summary>Drops the cached snapshot.</summary>
    Task ClearAsync();
}
