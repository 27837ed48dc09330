namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Hybrid app: Android/iOS native refresh calls into Razor refresh (same pull-to-refresh as Android).
/// </summary>
public static class HybridPullRefreshBridge
{
    /// <summary>
    /// Static, so one handler is shared by the whole process; null when none is registered.
    /// </summary>
    public static Func<Task>? RefreshFromBlazorAsync { get; set; }
}
