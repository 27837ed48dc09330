using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;

namespace MELNOVO.RetailManagement.UI;

/// <summary>
/// Helpers for reloading the MAUI Blazor WebView that hosts the app (Windows).
/// </summary>
internal static class MainPageWebViewReload
{
    public static async Task<string> WindowsGetPathAsync(BlazorWebView blazorWebView)
    {
        var wv = blazorWebView.Handler?.PlatformView as WebView2;
        if (wv?.CoreWebView2 == null)
            return string.Empty;
        try
        {
            // The script result arrives JSON-encoded, e.g. "/orders?id=3" comes back with its
            // quotes, so it is deserialized to a plain string.
            var raw = await wv.CoreWebView2.ExecuteScriptAsync(
                "(function(){ return (window.location && (window.location.pathname + window.location.search)) || ''; })();");
            return JsonSerializer.Deserialize<string>(raw) ?? "";
        }
        catch
        {
            // A script or parse failure returns the same empty path as a view that is not ready.
            return string.Empty;
        }
    }

    /// <summary>Reloads the active WebView on Windows (WinUI WebView2). No-op if CoreWebView2 is not ready yet.</summary>
    public static void WindowsReload(BlazorWebView blazorWebView)
    {
        var wv = blazorWebView.Handler?.PlatformView as WebView2;
        if (wv?.CoreWebView2 != null)
            wv.CoreWebView2.Reload();
    }
}
