namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Tracks whether the device currently has internet access.
/// </summary>
public interface IConnectivityService
{
    /// <summary>True when the device is online.</summary>
    bool IsOnline { get; }

    /// <summary>True while the device is confirmed offline.</summary>
    bool IsCurrentlyDisconnected { get; }

    /// <summary>
    /// Fires when connectivity toggles between online and offline.
    /// Arguments: `true` = online, `false` = offline.
    /// </summary>
    event EventHandler<bool>? ConnectivityChanged;

    /// <summary>Called when the device comes online.</summary>
    void NotifyOnline();

    /// <summary>Called when the device goes offline.</summary>
    void NotifyOffline();

    /// <summary>Re-queries the platform's connectivity and broadcasts.</summary>
    void RecheckConnectivity();
}
