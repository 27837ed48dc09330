namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// No-op update service for web/desktop hosts where MAUI OTA download is not used.
/// </summary>
public sealed class NoUpdateService : IAppUpdateService
{
    /// <summary>
    /// Always reports no update, not ready and not dismissed, so update prompts never appear.
    /// </summary>
    public AppUpdateInfo? CurrentUpdate => null;
    public bool IsUpdateReady => false;
    public bool IsDismissed => false;

    /// <summary>
    /// The accessors discard handlers, so subscribers are never called and removing one does
    /// nothing.
    /// </summary>
    public event Action? OnUpdateReady
    {
        add { }
        remove { }
    }

    public Task InitializeAsync() => Task.CompletedTask;
    public void Dismiss() { }
    public Task InstallUpdateAsync() => Task.CompletedTask;
}
