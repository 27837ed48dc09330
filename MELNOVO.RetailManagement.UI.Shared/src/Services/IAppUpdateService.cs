namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Manages app updates.
/// </summary>
public interface IAppUpdateService
{
    /// <summary>Info about the available update, or null if no update.</summary>
    AppUpdateInfo? CurrentUpdate { get; }

    /// <summary>
    /// True when an update is ready to install.
    /// </summary>
    bool IsUpdateReady { get; }

    /// <summary>
    /// True when the user has dismissed the update banner.
    /// </summary>
    bool IsDismissed { get; }

    /// <summary>Raised when an update becomes ready — UI should re-render.</summary>
    event Action? OnUpdateReady;

    /// <summary>
    /// Check for updates.
    /// </summary>
    Task InitializeAsync();

    /// <summary>User dismissed the update banner.</summary>
    void Dismiss();

    /// <summary>
    /// Starts installing the available update.
    /// </summary>
    Task InstallUpdateAsync();
}

/// <summary>
/// None comes first and is 0, so a default UpdateType means no update. Reordering the members
/// changes their integer values wherever those are stored or compared.
/// </summary>
public enum UpdateType
{
    None,
    Optional,
    Mandatory,
}
