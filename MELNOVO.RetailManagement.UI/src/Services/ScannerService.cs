using ZXing.Net.Maui;

namespace MELNOVO.RetailManagement.UI.Services;

/// <summary>
/// Windows-specific camera barcode scanner service.
/// Navigates to BarcodeScannerPage as a modal and awaits the decoded result.
/// </summary>
public sealed class ScannerService : Shared.Services.IScannerService
{
    public async Task<string?> ScanAsync()
    {
        // Returns null without opening the scanner when there is no window, no page or no
        // navigation.
        var currentPage = Application.Current?.Windows is { Count: > 0 } windows
            ? windows[0].Page
            : null;

        var navigation = (currentPage as NavigableElement)?.Navigation;
        if (navigation is null) return null;

        var page = new Pages.BarcodeScannerPage();
        // The push runs on the main thread. The result completes later, on a detection or on
        // cancel.
        await MainThread.InvokeOnMainThreadAsync(() =>
            navigation.PushModalAsync(page, animated: false));

        return await page.WaitForResultAsync();
    }
}
