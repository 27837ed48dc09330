/*
 * Shows a camera scanner page that resolves one awaited result. That result is the first non-blank
 * Code 128, EAN-13 or UPC-A value decoded, or null if the user cancels. The detection handler and
 * the cancel handler both finish on the main thread against one shared TaskCompletionSource. Each
 * stops detection, sets the result and pops the modal if the stack holds one. Whichever runs first
 * wins, and later events are ignored.
 */
using ZXing.Net.Maui;

namespace MELNOVO.RetailManagement.UI.Pages;

public partial class BarcodeScannerPage : ContentPage
{
    /// <summary>
    /// Completed at most once, so each page instance serves a single scan.
    /// </summary>
    private readonly TaskCompletionSource<string?> _tcs = new();

    public BarcodeScannerPage()
    {
        InitializeComponent();

        // One-shot: auto-return after the first detection.
        // Support common retail barcode formats.
        CameraBarcodeScannerView.Options = new BarcodeReaderOptions
        {
            Formats     = ZXing.Net.Maui.BarcodeFormat.Code128                    // warehouse/shipping
                        | ZXing.Net.Maui.BarcodeFormat.Ean13                      // retail bottles/packs
                        | ZXing.Net.Maui.BarcodeFormat.UpcA,                      // US retail
            AutoRotate  = true,
            Multiple    = false      // stop after first decode
        };
    }

    /// <summary>
    /// Awaited by ScannerService — completes when a code is detected
    /// or the user cancels.
    /// </summary>
    public Task<string?> WaitForResultAsync() => _tcs.Task;

    private void BarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        // This is only a quick pre-check. Several detections can queue before the first one runs
        // on the main thread, so the check is repeated there.
        if (_tcs.Task.IsCompleted) return;

        var value = e.Results?.FirstOrDefault()?.Value;
        if (string.IsNullOrWhiteSpace(value)) return;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (_tcs.Task.IsCompleted) return;
            CameraBarcodeScannerView.IsDetecting = false;
            _tcs.TrySetResult(value);
            if (Navigation?.ModalStack.Count > 0)
                await Navigation.PopModalAsync(animated: false);
        });
    }

    private void OnCancelClicked(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (_tcs.Task.IsCompleted) return;
            CameraBarcodeScannerView.IsDetecting = false;
            _tcs.TrySetResult(null);
            if (Navigation?.ModalStack.Count > 0)
                await Navigation.PopModalAsync(animated: false);
        });
    }
}
