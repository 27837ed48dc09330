/*
 * Anonymous public page that loads a shared invoice by the token in its route and renders it as a
 * printable sheet. OnInitializedAsync sends the escaped token to the invoice-share API, copies the
 * template, color, paper type, seal flag and sales or purchase data into fields, and always clears
 * the loading flag. BuildRenderTree then shows a spinner, an error message, or a download bar
 * above a sheet that wraps InvoiceDocument. The download button hands the sheet's element id and
 * paper type to a JavaScript function that builds the PDF.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MELNOVO.RetailManagement.UI.Shared.Components.Invoice;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Layout;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

/// <summary>
/// No sign-in is required, so the route token is the only value sent to the API to pick the
/// invoice.
/// </summary>
[AllowAnonymous]
[Layout(typeof(LoginLayout))]
[Route("/invoice/view/{Token}")]
public class InvoicePublicView : ComponentBase
{
    /// <summary>
    /// Emitted on every render. Sheet width follows data-paper: 210mm by default, 297mm for
    /// "a4-landscape", and 58mm or 80mm for the thermal types. The ^="a4" rule matches both A4
    /// variants. Print media hides the download bar and drops the sheet's shadow, border and fixed
    /// width.
    /// </summary>
    private const string PageStyles = @"<style>
    .inv-public-wrap {
        min-height: 100vh;
        background: #eef2f7;
        display: flex;
        flex-direction: column;
        align-items: center;
        padding: 16px;
    }

    .inv-public-sheet {
        background: #fff;
        box-shadow: 0 10px 30px rgba(17,24,39,.12);
        border: 1px solid #d9e1ea;
        border-radius: 4px;
        width: min(210mm, 100%);
        -webkit-print-color-adjust: exact;
        padding: 16px;
        print-color-adjust: exact;
    }

    .inv-public-sheet[data-paper=""a4-landscape""] {
        width: min(297mm, 100%);
    }

    /* Room for the status seal that hangs over the header's top-left corner: left only, everything else keeps the original 16px. */
    .inv-public-sheet[data-paper^=""a4""] { padding: 16px 16px 16px 8mm; box-sizing: border-box; }

    .inv-public-sheet[data-paper^=""thermal-""] {
        box-shadow: none;
        border: none;
    }

    .inv-public-sheet[data-paper=""thermal-58""] { width: 58mm; }
    .inv-public-sheet[data-paper=""thermal-80""] { width: 80mm; }

    .inv-public-download-bar {
        width: min(210mm, 100%);
        margin-bottom: 12px;
        display: flex;
        justify-content: flex-end;
    }

    .inv-dl-btn {
        display: inline-flex;
        align-items: center;
        gap: 6px;
        background: #e53935;
        color: #fff;
        border: none;
        border-radius: 6px;
        padding: 8px 18px;
        font-size: 14px;
        font-weight: 500;
        cursor: pointer;
    }

    .inv-dl-btn:disabled { opacity: .6; cursor: not-allowed; }

    @media print {
        .inv-public-download-bar { display: none !important; }

        html, body { margin: 0 !important; padding: 0 !important; background: #fff !important; }

        .inv-public-wrap { background: #fff !important; padding: 0 !important; }

        .inv-public-sheet {
            box-shadow: none !important;
            border: 0 !important;
            width: auto !important;
            overflow: visible !important;
        }
    }
</style>
";

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IAPIService APIService { get; set; } = default!;

    [Parameter] public string Token { get; set; } = string.Empty;

    /// <summary>
    /// Starts true, so the first render, which happens before OnInitializedAsync finishes, shows
    /// the spinner instead of an empty sheet.
    /// </summary>
    private bool _loading = true;
    private bool _downloading;
    private string? _error;
    /// <summary>
    /// These defaults are used only until a successful response overwrites them. After an error
    /// they stay, but the sheet is not rendered.
    /// </summary>
    private string _template = "Modern";
    private string _color = "Blue";
    private string _printType = "a4";
    private bool _showStatusSeal = true;
    private GetSales? _salesData;
    private GetPurchase? _purchaseData;

    /// <summary>
    /// Every print type except "thermal-58" maps to "80mm", including "a4". InvoiceDocument
    /// receives the value either way.
    /// </summary>
    private string ThermalWidth => _printType == "thermal-58" ? "58mm" : "80mm";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Invoice")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, PageStyles);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "inv-public-wrap");
        // Loading takes priority over the error, and the invoice is shown only once loading is
        // done and no error is set.
        if (_loading)
        {
            builder.AddMarkupContent(6,
                "<div style=\"margin-top:80px;text-align:center;color:#555;\">" +
                "<div class=\"spinner-border text-danger\" role=\"status\" style=\"width:2.5rem;height:2.5rem;\"></div>" +
                "<p class=\"mt-3\">Loading invoice&hellip;</p></div>");
        }
        else if (!string.IsNullOrEmpty(_error))
        {
            RenderError(builder);
        }
        else
        {
            RenderDownloadBar(builder);
            RenderSheet(builder);
        }
        builder.CloseElement();
    }

    private void RenderError(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "style", "margin-top:80px;text-align:center;color:#c62828;max-width:360px;");
        builder.AddMarkupContent(12, "<p style=\"font-size:22px;\">⚠\uFE0F</p>");
        builder.OpenElement(13, "p");
        // AddContent writes the message as encoded text, so a server-supplied message cannot
        // inject markup.
        builder.AddContent(14, _error);
        builder.CloseElement();
        builder.AddMarkupContent(15, "<p style=\"font-size:12px;color:#888;margin-top:8px;\">This link may have expired. Please request a new one.</p>");
        builder.CloseElement();
    }

    private void RenderDownloadBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "inv-public-download-bar");
        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "inv-dl-btn");
        builder.AddAttribute(24, "disabled", _downloading);
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadPdf));
        if (_downloading)
        {
            builder.AddMarkupContent(26, "<span class=\"spinner-border spinner-border-sm\" role=\"status\"></span> <span>Preparing&hellip;</span>");
        }
        else
        {
            builder.AddMarkupContent(27, "<span>⬇</span> <span>Download PDF</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSheet(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "inv-public-sheet");
        // Drives the CSS width rules above. A value none of them match keeps the default 210mm
        // width.
        builder.AddAttribute(32, "data-paper", _printType);
        // Must stay in step with the "#inv-public-print-area" selector passed in DownloadPdf, or
        // the PDF function cannot find the sheet.
        builder.AddAttribute(33, "id", "inv-public-print-area");
        builder.OpenComponent<InvoiceDocument>(34);
        builder.AddComponentParameter(35, "SalesData", _salesData);
        builder.AddComponentParameter(36, "PurchaseData", _purchaseData);
        builder.AddComponentParameter(37, "Template", _template);
        builder.AddComponentParameter(38, "Color", _color);
        builder.AddComponentParameter(39, "ThermalWidth", ThermalWidth);
        builder.AddComponentParameter(40, "CurrencySymbol", "₹");
        builder.AddComponentParameter(41, "ShowStatusSeal", _showStatusSeal);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // A blank or whitespace token fails at once without any API call.
        if (string.IsNullOrWhiteSpace(Token))
        {
            _error = "Invalid link.";
            _loading = false;
            return;
        }

        try
        {
            var resp = await APIService.GetAsync<Domain.DTOs.APIResponseDTO<Domain.DTOs.InvoicePublicData>>(
                $"api/invoiceshare/data/{Uri.EscapeDataString(Token)}");

            // Covers a null response, a failed result and a missing payload. The server's message
            // is preferred, with a generic text as fallback.
            if (resp?.IsSuccess != true || resp.Data == null)
            {
                _error = resp?.Message ?? "This link is invalid or has expired.";
                // Returning here still runs the finally block, so the loading flag is cleared and
                // the error is shown.
                return;
            }

            var d = resp.Data;
            _template       = d.Template;
            _color          = d.Color;
            _printType      = d.PrintType;
            _showStatusSeal = d.ShowStatusSeal;
            _salesData      = d.SalesData;
            _purchaseData   = d.PurchaseData;
        }
        catch
        {
            // Any exception gets the same generic message, and the exception text is never
            // displayed.
            _error = "Failed to load invoice. Please try again.";
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task DownloadPdf()
    {
        // Ignores repeat clicks while a download is running, in addition to the disabled button.
        if (_downloading) return;
        _downloading = true;
        // Re-renders before the awaited JS call, so the "Preparing…" spinner appears while the PDF
        // is built.
        StateHasChanged();

        try
        {
            // Sales data wins over purchase data. For example, invoice "INV-001" gives
            // "INV-001.pdf", and with neither set the name is "Invoice.pdf".
            var invoiceNo = _salesData?.InvoiceNo ?? _purchaseData?.InvoiceNo ?? "Invoice";
            var fileName  = $"{invoiceNo}.pdf";
            // The component loads no script itself, so this global function must already be on the
            // page.
            await JS.InvokeVoidAsync("invoicePdfInterop.downloadInvoicePdf",
                "#inv-public-print-area", _printType, fileName);
        }
        catch { /* PDF download is non-critical */ }
        finally
        {
            // Always re-enables the button, whether the JS call succeeded or threw.
            _downloading = false;
            StateHasChanged();
        }
    }
}
