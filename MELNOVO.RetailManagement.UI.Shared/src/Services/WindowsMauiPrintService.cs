using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Windows MAUI host does not implement native print; <see cref="IsDesktopMaui"/> hides print-only actions.
/// </summary>
public sealed class WindowsMauiPrintService : IPrintService
{
    public bool IsNativePrintSupported => false;
    /// <summary>
    /// This is the only difference from NoPrintService; PrintHtmlAsync still completes without
    /// printing anything.
    /// </summary>
    public bool IsDesktopMaui => true;

    public Task PrintHtmlAsync(string html, string title = "Invoice", string paperSize = "a4") => Task.CompletedTask;
}
