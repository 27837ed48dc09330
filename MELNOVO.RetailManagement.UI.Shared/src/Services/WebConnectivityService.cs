namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Web has no service to probe, so it's always online — the offline banner
/// never appears and the POS behaves unchanged.
/// </summary>
public class WebConnectivityService : IConnectivityService
{
    public bool IsOnline => true;

    public bool IsCurrentlyDisconnected => false;

    /// <summary>
    /// Never raised, since the state never changes and the notify and recheck calls do nothing.
    /// </summary>
    public event EventHandler<bool>? ConnectivityChanged;

    public void NotifyOnline()
    {
    }

    public void NotifyOffline()
    {
    }

    public void RecheckConnectivity()
    {
    }
}
