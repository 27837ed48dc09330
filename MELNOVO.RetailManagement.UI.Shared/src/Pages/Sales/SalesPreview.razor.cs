/*
 * Loads one sale by Id from api/sales/ViewSalesDetail whenever parameters are set, after the store
 * settings, and keeps the sale, the loading flag and the response message. Each action works on
 * the loaded sale. DownloadPdf passes a DOM selector to a JavaScript PDF routine. CopyShareLink
 * and SendWhatsApp both fetch the share link from api/invoiceshare/link, and Print calls the
 * browser's print.
 */
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales;

/// <summary>
/// One sale rendered as its invoice (after saving, "Preview &amp; Share", a proforma's View), with
/// the sale's actions: PDF download, the share link, WhatsApp and the browser's print.
/// </summary>
public partial class SalesPreview
{
    [Inject] private IAPIService ApiService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IShareService ShareService { get; set; } = default!;

    [Parameter] public Guid Id { get; set; }

    private GetSales? _sale;
    private bool _loading = true;
    private bool _downloading;
    private string? _error;
    private string? _shareLink;

    protected override async Task OnParametersSetAsync()
    {
        // Reset on each parameter change, so a new Id shows loading instead of the previous sale.
        _loading = true;
        await LoadStoreSettingsAsync(ApiService);
        var response = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/sales/ViewSalesDetail/{Id}");
        // A failed or missing response leaves _sale null; _error takes the message whether or not
        // the call succeeded.
        _sale = response?.IsSuccess == true ? response.Data : null;
        _error = response?.Message;
        _loading = false;
    }

    private async Task DownloadPdf()
    {
        _downloading = true;
        // finally clears _downloading even when the JavaScript call throws, so the button state
        // cannot stick.
        try
        {
            // The PDF is made from the element with this id at A4 size and named after the invoice
            // number, e.g. INV-12.pdf, or Invoice.pdf when there is none.
            await JsRuntime.InvokeVoidAsync("invoicePdfInterop.downloadInvoicePdf",
                "#sale-preview-print-area", "a4", $"{_sale!.InvoiceNo ?? "Invoice"}.pdf");
        }
        catch (JSException ex) { ShowError("Could not make the PDF: " + ex.Message); }
        finally { _downloading = false; }
    }

    /// <summary>The link a customer opens without signing in; copied to the clipboard where it can be.</summary>
    private async Task<string?> GetShareLinkAsync()
    {
        // isPurchase=False asks for the sale's link on the endpoint that also serves purchases;
        // each call fetches afresh and overwrites _shareLink.
        var result = await ApiService.GetAsync<ShareLinkResult>($"api/invoiceshare/link/{Id}?isPurchase=False");
        _shareLink = result?.Url;
        return _shareLink;
    }

    private async Task CopyShareLink()
    {
        // A null or empty URL counts as failure.
        if (await GetShareLinkAsync() is not { Length: > 0 } link)
        {
            ShowError("Unable to generate invoice link right now. Please try again.");
            return;
        }
        await InvokeJsSafeAsync("navigator.clipboard.writeText", link);
        ShowSuccess("Share link copied");
    }

    private async Task SendWhatsApp()
    {
        var sale = _sale!;
        // Without a mobile number there is nothing to send to, so the message is never built.
        if (string.IsNullOrWhiteSpace(sale.Party?.Mobile))
        {
            ShowError("Customer phone number is not available. Please add it in the Parties section.", 2500);
            return;
        }
        var phone = Helpers.Helpers.FormatMobileWithCountryCode(sale.Party.CountryCode, sale.Party.Mobile);
        // The template comes from the store setting WhatsAppInvoiceTemplate, empty when unset; the
        // share link is fetched again for every send.
        var message = WhatsAppHelper.BuildInvoiceMessage(
            GetSetting("WhatsAppInvoiceTemplate", ""), sale.Party.Name ?? "Customer", sale.InvoiceNo ?? "",
            sale.GrandTotal, sale.PaidAmount, sale.Store?.StoreName ?? "Store", CurrencySymbol,
            sale.Party.Balance, null, sale.PaymentLink, await GetShareLinkAsync());
        // The native share path is tried first; otherwise a generated link opens in a new tab, and
        // an empty link means the number could not be used.
        if (ShareService.IsNativeShareSupported)
            await ShareService.OpenWhatsAppAsync(phone, message);
        else if (WhatsAppHelper.GenerateLink(phone, message) is { Length: > 0 } link)
            await JsRuntime.InvokeVoidAsync("open", link, "_blank");
        else
            ShowError("The customer's phone number is not valid for WhatsApp.");
    }

    /// <summary>The browser prints the page; the toolbar and the profit card hide themselves.</summary>
    private async Task Print() => await JsRuntime.InvokeVoidAsync("print");

    /// <summary>api/invoiceshare/link answers { url } without the envelope.</summary>
    private sealed class ShareLinkResult
    {
        public string? Url { get; set; }
    }
}
