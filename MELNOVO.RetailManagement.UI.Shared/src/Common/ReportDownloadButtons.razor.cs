using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Common;

/// <summary>
/// Excel + PDF download pair for a filtered RMS report. Matches the
/// standard list-page header convention: two square actions on the right.
///
/// Usage:
/// <![CDATA[
/// <ReportDownloadButtons
///     Endpoint="api/SalesReport/SalesReport"
///     Query="@__query"
///     ReportName="Sales Report" />
/// ]]>
///
/// The server endpoint is expected to accept &format=Excel|Pdf and return either
/// .xlsx or .pdf bytes. Each click calls the endpoint once with the same query string
/// and the chosen format, then hands the bytes to fileDownload.js (browser) or to
/// IShareService (native) to save / share.
/// </summary>
public class ReportDownloadButtons : BaseComponent
{
    [Inject] private IAPIService ApiService { get; set; } = default!;
    [Inject] private IShareService ShareService { get; set; } = default!;

    /// <summary>Relative path to the RMS report endpoint (e.g. "api/SalesReport/SalesReport").</summary>
    [Parameter, EditorRequired] public string Endpoint { get; set; } = string.Empty;

    /// <summary>Query string WITHOUT leading "?" or "&" — usually the same filter string
    /// the paged list call uses, so Excel/PDF match what's on screen.</summary>
    [Parameter] public string? Query { get; set; }

    /// <summary>Friendly name used for filenames and success toasts (e.g. "Sales Report").</summary>
    [Parameter] public string ReportName { get; set; } = "Report";

    /// <summary>Disable both buttons (e.g. when the report returned 0 rows).</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Extra CSS class(es) on the wrapping &lt;div class="btn-group"&gt;.</summary>
    [Parameter] public string? CssClass { get; set; }

    [Parameter] public string ExcelTitle { get; set; } = "Download as Excel";
    [Parameter] public string PdfTitle   { get; set; } = "Download as PDF";

    /// <summary>
    /// One busy slot is shared by both buttons. Any non-null value disables both, and only the
    /// clicked one shows the spinner.
    /// </summary>
    private ExportFormat? _busyFormat;
    private IJSObjectReference? _jsModule;

    public enum ExportFormat { Excel, Pdf }

    private const string SpinnerMarkup =
        "<span class=\"spinner-border spinner-border-sm me-1\" role=\"status\" aria-hidden=\"true\"></span>";

    private static string IconMarkup(string icon) =>
        $"<span class=\"material-symbols-outlined align-middle me-1\" style=\"font-size:16px;\">{icon}</span>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null CssClass leaves just a trailing space.
        builder.AddAttribute(1, "class", "btn-group btn-group-sm " + CssClass);
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", "Download report");

        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "btn btn-outline-success");
        builder.AddAttribute(7, "disabled", _busyFormat is not null || Disabled);
        builder.AddAttribute(8, "title", ExcelTitle);
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Download(ExportFormat.Excel)));
        if (_busyFormat == ExportFormat.Excel)
            builder.AddMarkupContent(10, SpinnerMarkup);
        else
            builder.AddMarkupContent(11, IconMarkup("table_view"));
        builder.AddMarkupContent(12, "<span class=\"align-middle\">Excel</span>");
        builder.CloseElement();

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "btn btn-outline-danger");
        builder.AddAttribute(16, "disabled", _busyFormat is not null || Disabled);
        builder.AddAttribute(17, "title", PdfTitle);
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Download(ExportFormat.Pdf)));
        if (_busyFormat == ExportFormat.Pdf)
            builder.AddMarkupContent(19, SpinnerMarkup);
        else
            builder.AddMarkupContent(20, IconMarkup("picture_as_pdf"));
        builder.AddMarkupContent(21, "<span class=\"align-middle\">PDF</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is imported once, on first render, and only in the browser. A failed import
        // is swallowed and leaves _jsModule null, which Download then reports.
        await base.OnAfterRenderAsync(firstRender);
        // Auto-load fileDownload.js in Blazor WASM so <ReportDownloadButtons> works
        // without callers having to reference the script in index.html.
        if (firstRender && OperatingSystem.IsBrowser())
        {
            try
            {
                _jsModule = await InvokeJsSafeAsync<IJSObjectReference>(
                    "import",
                    "./_content/MELNOVO.RetailManagement.UI.Shared/js/fileDownload.js");
            }
            catch { }
        }
    }

    private async Task Download(ExportFormat format)
    {
        // Re-entry guard. The disabled attribute alone does not stop a click already queued.
        if (_busyFormat is not null) return;
        _busyFormat = format;
        // Re-render before the request so the spinner appears and both buttons disable.
        StateHasChanged();

        try
        {
            // Query "branch=3" with Excel gives "api/x?branch=3&format=Excel". A blank Query gives
            // "api/x?format=Excel". The format value is the enum name.
            var qs = string.IsNullOrWhiteSpace(Query) ? string.Empty : Query + "&";
            var url = $"{Endpoint}?{qs}format={format}";

            var bytes = await ApiService.GetBytesAsync(url);
            // Null and zero-length responses are both treated as "no data". The return still
            // passes through finally.
            if (bytes is null || bytes.Length == 0)
            {
                ShowError($"{ReportName} came back empty. There may be no data in the selected period.", 2500);
                return;
            }

            var ext = format == ExportFormat.Pdf ? "pdf" : "xlsx";
            var mime = format == ExportFormat.Pdf
                ? "application/pdf"
                : "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            // Only spaces are replaced. "Sales Report" exported at 14:05 becomes "Sales_Report_"
            // plus the local date, then "-1405.pdf".
            var fileName = $"{ReportName.Replace(' ', '_')}_{DateTime.Now:yyyyMMdd-HHmm}.{ext}";

            if (OperatingSystem.IsBrowser())
            {
                // Null when the import failed or has not finished yet.
                if (_jsModule is null)
                {
                    ShowError("Download helper did not load. Refresh the page and try again.", 2500);
                    return;
                }
                await _jsModule.InvokeVoidAsync("downloadBytesAsFile", bytes, fileName, mime);
                ShowSuccess($"{ReportName} downloaded.", 1500);
            }
            else
            {
                // Native hosts save the file through IShareService
                var path = await ShareService.SaveFileToFileSystemAsync(bytes, fileName, mime);
                // An empty or whitespace path is read as the user cancelling the save.
                if (string.IsNullOrWhiteSpace(path))
                    ShowInfo("Download cancelled.", 1500);
                else
                    ShowSuccess($"Saved to {path}", 1500);
            }
        }
        catch (Exception ex)
        {
            // The raw exception message is shown to the user.
            ShowError(ex.Message, 2500);
        }
        finally
        {
            // Clears the busy state on every path, so both buttons re-enable.
            _busyFormat = null;
            StateHasChanged();
        }
    }

    public override async ValueTask DisposeAsync()
    {
        if (_jsModule is not null)
        {
            // Disposal can fail once the JS side is gone, and that failure is ignored so base
            // disposal still runs.
            try { await _jsModule.DisposeAsync(); } catch { /* swallow */ }
        }
        await base.DisposeAsync();
    }
}
