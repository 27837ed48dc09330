/*
 * Implements the share interface on Windows. PDFs and text go to the system share sheet, WhatsApp
 * and SMS open with a prepared message, and saving uses a FileSavePicker owned by the app's first
 * window. Every file name passes through Sanitise first. The PDF-to-WhatsApp call reuses the plain
 * PDF share.
 */
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Services;

/// <summary>
/// Windows desktop share service.
///
/// Files are saved through the WinRT FileSavePicker, bound to the main
/// window handle of the running app.
/// </summary>
public sealed class NativeShareService : IShareService
{
    public bool IsNativeShareSupported => true;

    public async Task SharePdfBytesAsync(byte[] pdfBytes, string fileName)
    {
        var fileBase = Sanitise(fileName);
        // The share request takes a file path, so the bytes are first written to the cache
        // directory; the same name overwrites the earlier file.
        var filePath = Path.Combine(FileSystem.CacheDirectory, $"{fileBase}.pdf");
        await File.WriteAllBytesAsync(filePath, pdfBytes);
        await Share.RequestAsync(new ShareFileRequest
        {
            Title = fileName,
            File = new ShareFile(filePath, "application/pdf")
        });
    }

    public async Task OpenWhatsAppAsync(string phone, string message)
    {
        // Example: "+1 555-0100" becomes "15550100"; only leading plus signs, spaces and hyphens
        // are removed.
        var normalised = phone.TrimStart('+').Replace(" ", "").Replace("-", "");
        var encoded    = Uri.EscapeDataString(message);
        try
        {
            await Launcher.OpenAsync(new Uri($"whatsapp://send?phone={normalised}&text={encoded}"));
        }
        catch
        {
            await Browser.OpenAsync(
                $"https://wa.me/{normalised}?text={encoded}",
                BrowserLaunchMode.External);
        }
    }

    public async Task OpenSmsAsync(string phone, string message)
    {
        // A blank phone gives no recipients; a null message is sent as empty text.
        var recipients = string.IsNullOrWhiteSpace(phone) ? null : new[] { phone };
        await Microsoft.Maui.ApplicationModel.Communication.Sms.ComposeAsync(
            new Microsoft.Maui.ApplicationModel.Communication.SmsMessage(message ?? string.Empty, recipients));
    }

    public async Task ShareTextAsync(string text, string title = "Invoice")
    {
        await Share.RequestAsync(new ShareTextRequest { Text = text, Title = title });
    }

    public Task SharePdfToWhatsAppAsync(byte[] pdfBytes, string fileName, string message = "")
        => SharePdfBytesAsync(pdfBytes, fileName);   // Windows: WhatsApp goes via share sheet

    public async Task<string?> SaveToFileSystemAsync(byte[] pdfBytes, string fileName)
    {
        var fileBase = Sanitise(fileName);
        var picker = new Windows.Storage.Pickers.FileSavePicker { SuggestedFileName = fileBase };
        picker.FileTypeChoices.Add("PDF Document", new List<string> { ".pdf" });
        // On desktop the picker needs an owner window handle, taken from the first MAUI window;
        // this throws if no window, handler or WinUI view exists.
        var mauiWindow = (Microsoft.Maui.MauiWinUIWindow)Microsoft.Maui.Controls.Application.Current!.Windows[0].Handler!.PlatformView!;
        WinRT.Interop.InitializeWithWindow.Initialize(picker, mauiWindow.WindowHandle);
        var file = await picker.PickSaveFileAsync(); if (file == null) return null;
        // SetLength(0) truncates an existing file so no old bytes remain past the new content.
        using var stream = await file.OpenStreamForWriteAsync(); stream.SetLength(0); await stream.WriteAsync(pdfBytes);
        return file.Path;
    }

    public async Task<string?> SaveFileToFileSystemAsync(byte[] bytes, string fileName, string mimeType)
    {
        var name = Sanitise(fileName);
        var picker = new Windows.Storage.Pickers.FileSavePicker { SuggestedFileName = Path.GetFileNameWithoutExtension(name) };
        // Example: "report.csv" suggests "report" with a "CSV File" choice of ".csv"; with no
        // extension, ".bin" is used.
        var ext = Path.GetExtension(name); if (string.IsNullOrEmpty(ext)) ext = ".bin";
        picker.FileTypeChoices.Add(ext.TrimStart('.').ToUpperInvariant() + " File", new List<string> { ext });
        var mauiWindow = (Microsoft.Maui.MauiWinUIWindow)Microsoft.Maui.Controls.Application.Current!.Windows[0].Handler!.PlatformView!;
        WinRT.Interop.InitializeWithWindow.Initialize(picker, mauiWindow.WindowHandle);
        var file = await picker.PickSaveFileAsync(); if (file == null) return null;
        using var stream = await file.OpenStreamForWriteAsync(); stream.SetLength(0); await stream.WriteAsync(bytes);
        return file.Path;
    }

    private static string Sanitise(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Example: "INV/01:A" becomes "INV_01_A".
        return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }
}
