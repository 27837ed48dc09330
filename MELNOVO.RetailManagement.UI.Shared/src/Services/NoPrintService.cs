/*
 * Print service reporting neither native printing nor a desktop host; its print call completes at
 * once and produces no output.
 */
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

public sealed class NoPrintService : IPrintService
{
    public bool IsNativePrintSupported => false;
    public bool IsDesktopMaui => false;
    public Task PrintHtmlAsync(string html, string title = "Invoice", string paperSize = "a4") => Task.CompletedTask;
}
