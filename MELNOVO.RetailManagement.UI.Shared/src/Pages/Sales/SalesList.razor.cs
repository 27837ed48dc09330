/*
 * Shows a paged, filterable list of sales invoices, with a detail pane for one selected sale and
 * actions on it. Startup reads the query string, loads store settings, parties and summary totals,
 * then fetches the first page. Most filter handlers follow one pattern: set the filter fields,
 * reset to page 1, clear the selection, then call LoadSales. LoadSales rebuilds the request query
 * from those fields and selects the first row when nothing is selected. Other handlers open
 * dialogs, navigate to create, edit, preview or payment pages, send invoices by email or SMS
 * through the API, or void an invoice after asking for a reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    [Authorize(Policy = "SalesFeature.View")]
    [Route("/sales")]
    public partial class SalesList : BaseComponent, IAsyncDisposable
    {
        /// <summary>
        /// Set once OnInitializedAsync has copied the query-string search, so OnParametersSetAsync
        /// only reacts to search changes that come after that first copy.
        /// </summary>
        private bool _isInitialized;
        private bool _isFabOpen;

        private void ToggleFabMenu() => _isFabOpen = !_isFabOpen;
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private IShareService ShareService { get; set; } = null!;
        [Inject] private IPrintService PrintService { get; set; } = null!;

        /// <summary>
        /// Bound from the "search" query parameter, so a navigation that only changes the query on
        /// this same page updates this value and runs OnParametersSetAsync again.
        /// </summary>
        [SupplyParameterFromQuery(Name = "search")]
        [Parameter]
        public string? SearchQuery { get; set; }

        /// <summary>
        /// Current page of results; null until the first load, and an empty page after a failed
        /// load, so the markup never sees a failed response.
        /// </summary>
        private PagedResult<List<GetSales>>? _sales;
        /// <summary>
        /// The query-string search that was last acted on; OnParametersSetAsync compares
        /// SearchQuery with it to detect a new URL search.
        /// </summary>
        private string? _appliedSearchQuery;
        /// <summary>
        /// Null means no payment-status filter; when set, it is sent as the enum name, for example
        /// "paymentStatus=PartiallyPaid".
        /// </summary>
        private PaymentStatus? _selectedPaymentStatus;
        private Guid? _partyId;
        /// <summary>
        /// Sent as "hasReceipts=true"; ToggleReceivedFilter, SetMobileFilter and
        /// TogglePaymentFilter keep it and the payment-status filter from being set at the same
        /// time.
        /// </summary>
        private bool _receivedOnly;

        /// <summary>
        /// Date range chosen in the filter dialog; each bound is optional and is sent as a
        /// yyyy-MM-dd date with no time part.
        /// </summary>
        private DateTime? _fromDate;
        private DateTime? _toDate;
        /// <summary>
        /// Text shown for the date filter, rebuilt by UpdateDateFilterSummary; null hides it.
        /// </summary>
        private string? _dateFilterSummary;
        private const int PageSize = 20;

        /// <summary>
        /// One-shot debounce timer for typed search; it is replaced on every key press.
        /// </summary>
        private Timer? _searchTimer;
        private GetSales? _selectedSale;
        /// <summary>
        /// Whether the detail sheet for narrow layouts is open; navigation handlers close it before
        /// leaving the page.
        /// </summary>
        private bool _isMobileSaleDetailOpen;

        protected override async Task OnInitializedAsync()
        {
            // Seeds the search box and marks this value as applied, so the OnParametersSetAsync
            // call that follows initialization sees no change and does not load twice.
            _searchTerm = SearchQuery ?? string.Empty;
            _appliedSearchQuery = SearchQuery;
            _isInitialized = true;

            // /sales?paymentStatus=Partial
            var q = QueryHelpers.ParseQuery(Navigation.ToAbsoluteUri(Navigation.Uri).Query);
            // FirstOrDefault takes the first value when the key repeats; a value Enum.TryParse
            // rejects leaves the filter unset rather than failing the page.
            if (q.TryGetValue("paymentStatus", out var psRaw)
                && Enum.TryParse<PaymentStatus>(psRaw.FirstOrDefault(), out var parsedPs))
            {
                _selectedPaymentStatus = parsedPs;
            }
            // /sales?partyId=... (a party's "View sales") lists that party's sales alone.
            if (q.TryGetValue("partyId", out var partyRaw) && Guid.TryParse(partyRaw.FirstOrDefault(), out var parsedParty))
                _partyId = parsedParty;

            // Store settings are awaited first because the next call reads the WhatsApp number
            // from a store setting.
            await LoadStoreSettingsAsync(ApiService);
            LoadStoreWhatsAppNumber();
            // Parties and summary do not depend on each other, so they load in parallel; the sales
            // page loads after both finish.
            await Task.WhenAll(LoadParties(), LoadSalesSummary());
            await LoadSales();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Example: moving from ?search=abc to ?search=xyz makes the two values differ, so the
            // search is applied, the page goes back to 1 and the list reloads. The current
            // selection is kept.
            if (_isInitialized && SearchQuery != _appliedSearchQuery)
            {
                _appliedSearchQuery = SearchQuery;
                _searchTerm = SearchQuery ?? string.Empty;
                _currentPage = 1;
                await LoadSales();
            }
        }

        private async Task LoadSalesSummary()
        {
            var response = await ApiService.GetAsync<ResponseModel<SalesSummary>>("api/sales/ViewSalesSummary");
            
            if (response?.IsSuccess == true && response.Data != null)
            {
                _salesSummary = response.Data;
            }
            else
            {
                 // Fallback in case of error to avoid null exceptions in UI
                _salesSummary = new SalesSummary
                {
                    TotalSales = 0,
                    TotalPaid = 0,
                    TotalOutstanding = 0,
                    TotalInvoices = 0,
                    PaidInvoices = 0,
                    PendingInvoices = 0
                };
            }
        }
        
        private async Task LoadParties()
        {
            // Only the first 100 parties with type=0 are requested; on failure the previous list
            // is left as it was.
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>(
                "api/party/ViewPartiesList?page=1&size=100&type=0");
            if (response?.IsSuccess == true && response.Data != null)
            {
                _parties = response.Data.Items ?? new List<GetParty>();
            }
        }

        private async Task LoadSales()
        {
            await RunBusy(async () =>
            {
                // Example: page 2, search "a&b", status PartiallyPaid gives
                // "page=2&size=20&searchTerm=a%26b&paymentStatus=PartiallyPaid"; the search is
                // escaped so characters like & cannot split the query.
                var queryParams = $"page={_currentPage}&size={PageSize}";
                if (!string.IsNullOrEmpty(_searchTerm))
                    queryParams += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";
                if (_selectedPaymentStatus.HasValue)
                    queryParams += $"&paymentStatus={_selectedPaymentStatus}";
                if (_partyId.HasValue)
                    queryParams += $"&partyId={_partyId}";
                if (_receivedOnly)
                    queryParams += "&hasReceipts=true";
                
                if (_fromDate.HasValue)
                    queryParams += $"&fromDate={_fromDate.Value:yyyy-MM-dd}";
                if (_toDate.HasValue)
                    queryParams += $"&toDate={_toDate.Value.Date:yyyy-MM-dd}";

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>($"api/sales/ViewSalesList?{queryParams}");

                if (response?.IsSuccess == true && response.Data != null)
                {
                    _sales = response.Data;

                    // Auto-selects only when nothing is selected, so the filter and paging
                    // handlers that clear _selectedSale get the new first row, while reloads that
                    // keep a selection leave it in place.
                    if (_selectedSale == null && _sales.Items?.Any() == true)
                    {
                        await SelectSale(_sales.Items.First());
                    }
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to load sales");
                    // The selection is left unchanged here; only the list is emptied.
                    _sales = new PagedResult<List<GetSales>> { Items = new List<GetSales>() };
                }
            });
        }

        /// <summary>
        /// The list row is shown at once and the tab is reset; a full detail fetch then replaces
        /// it. If that fetch fails, the list row stays as the selection. StateHasChanged re-renders
        /// after the fetch even when this runs inside LoadSales rather than from a click.
        /// </summary>
        private async Task SelectSale(GetSales sale)
        {
            _selectedSale = sale;
            _detailsTab = "details";
            var response = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/sales/ViewSalesDetail/{sale.Id}");
            _selectedSale = response?.IsSuccess == true && response.Data != null ? response.Data : sale;
            StateHasChanged();
        }

        private async Task HandleSaleListItemClick(GetSales sale)
        {
            await SelectSale(sale);
            // The layout check runs after the selection is loaded; only a narrow layout opens the
            // sheet, and wide layouts show the pane inline.
            if (await InvokeJsSafeAsync<bool>("appShell.isNarrowLayout"))
                _isMobileSaleDetailOpen = true;
        }

        private void CloseMobileSaleDetails() => _isMobileSaleDetailOpen = false;

        private string GetStatusClass(StatusEnum status)
        {
            return status == StatusEnum.Confirmed ? "success" : "neutral";
        }

        /// <summary>
        /// Uses the party name when it is not blank, otherwise the mobile number formatted with its
        /// country code.
        /// </summary>
        private string GetPartyDisplayName(GetSales sale) =>
            !string.IsNullOrWhiteSpace(sale.Party?.Name)
                ? sale.Party?.Name ?? "-"
                : Helpers.Helpers.FormatMobileWithCountryCode(sale.Party?.CountryCode, sale.Party?.Mobile);

        private static string GetSaleStatusBadgeClass(GetSales s) => s.StatusBadgeClass;
        private static string GetSaleStatusLabel(GetSales s) => s.StatusLabel;
        private static string GetSaleStatusColor(GetSales s) => s.StatusColor;

        /// <summary>
        /// Sets the status directly, with null meaning all statuses, and drops the received-only
        /// filter so the two are not combined.
        /// </summary>
        private async Task SetMobileFilter(PaymentStatus? status)
        {
            _receivedOnly = false;
            _selectedPaymentStatus = status;
            _currentPage = 1;
            _selectedSale = null;
            await LoadSales();
        }

        /// <summary>
        /// Turning received-only on or off always clears the payment-status filter.
        /// </summary>
        private async Task ToggleReceivedFilter()
        {
            _receivedOnly = !_receivedOnly;
            _selectedPaymentStatus = null;
            _currentPage = 1;
            _selectedSale = null;
            await LoadSales();
        }

        private async Task TogglePaymentFilter(PaymentStatus status)
        {
            _receivedOnly = false;
            // Clicking the active status clears it: with PartiallyPaid selected, PartiallyPaid
            // gives null and Unpaid gives Unpaid.
            _selectedPaymentStatus = _selectedPaymentStatus == status ? null : status;
            _currentPage = 1;
            _selectedSale = null;
            await LoadSales();
        }

        private bool HasActiveFilters()
        {
            // A chosen period counts as active even when it has no dates, for example a preset
            // whose dates are left to the dialog.
            return !string.IsNullOrEmpty(_searchTerm) ||
                   !string.IsNullOrEmpty(_selectedPeriod) ||
                   _selectedPaymentStatus.HasValue ||
                   _partyId.HasValue ||
                   _receivedOnly ||
                   _fromDate.HasValue ||
                   _toDate.HasValue;
        }

        private void UpdateDateFilterSummary()
        {
            // A named period decides the text first; "Custom" picks the wording from whichever
            // dates exist, and an unknown period gives null. With no period, the same wording is
            // built from the dates alone.
            if (!string.IsNullOrEmpty(_selectedPeriod))
            {
                _dateFilterSummary = _selectedPeriod switch
                {
                    "ThisMonth" => "Showing current month",
                    "LastMonth" => "Showing last month",
                    "Last3Months" => "Showing last 3 months",
                    "ThisYear" => "Showing current year",
                    "Custom" when _fromDate.HasValue && _toDate.HasValue => $"Showing {_fromDate.Value:dd MMM yyyy} - {_toDate.Value:dd MMM yyyy}",
                    "Custom" when _fromDate.HasValue => $"Showing from {_fromDate.Value:dd MMM yyyy}",
                    "Custom" when _toDate.HasValue => $"Showing until {_toDate.Value:dd MMM yyyy}",
                    _ => null
                };
            }
            else if (_fromDate.HasValue && _toDate.HasValue)
                _dateFilterSummary = $"Showing {_fromDate.Value:dd MMM yyyy} - {_toDate.Value:dd MMM yyyy}";
            else if (_fromDate.HasValue)
                _dateFilterSummary = $"Showing from {_fromDate.Value:dd MMM yyyy}";
            else if (_toDate.HasValue)
                _dateFilterSummary = $"Showing until {_toDate.Value:dd MMM yyyy}";
            else
                _dateFilterSummary = null;
        }


        /// <summary>
        /// Resets every filter and the search, reloads, then strips the query string.
        /// _appliedSearchQuery is nulled first, so the URL change to no search matches it and
        /// OnParametersSetAsync does not reload a second time.
        /// </summary>
        private async Task ClearFilters()
        {
            _selectedPaymentStatus = null;
            _partyId = null;
            _receivedOnly = false;
            _selectedPeriod = string.Empty;
            _fromDate = null;
            _toDate = null;
            _dateFilterSummary = null;
            _searchTerm = string.Empty;
            _appliedSearchQuery = null;
            _currentPage = 1;
            _selectedSale = null;
            await LoadSales();

            var absoluteUri = Navigation.ToAbsoluteUri(Navigation.Uri);
            if (!string.IsNullOrEmpty(absoluteUri.Query))
            {
                // replace: true swaps the current history entry, so Back does not return to the
                // filtered URL; forceLoad: false keeps the component alive.
                Navigation.NavigateTo(absoluteUri.GetLeftPart(UriPartial.Path), replace: true, forceLoad: false);
            }
        }

        /// <summary>
        /// Only a cleared box reloads here; non-empty text is loaded by the debounced key handler,
        /// which avoids a request on every change event.
        /// </summary>
        private async Task OnSearchValueChanged(string? value)
        {
            _searchTerm = value ?? string.Empty;
            
            if (string.IsNullOrEmpty(_searchTerm))
            {
                _currentPage = 1;
                await LoadSales();
            }
        }

        private async Task OnSearchInputChanged(ChangeEventArgs e)
        {
            await OnSearchValueChanged(e.Value?.ToString());
        }

        private void OnSearchChanged(KeyboardEventArgs args)
        {
            _currentPage = 1;
            // Disposing the old timer before creating a new one means only a pause of 500 ms after
            // the last key press triggers a load.
            _searchTimer?.Dispose();
            _searchTimer = new Timer(async _ =>
            {
                // The timer callback runs off the renderer's context, so the load is marshalled
                // back through InvokeAsync before it touches component state.
                await InvokeAsync(async () =>
                {
                    await LoadSales();
                    if (_selectedSale != null)
                    {
                        // Drops a selection that is not on the new result page. LoadSales has
                        // already run its auto-select step, so the pane stays empty until the next
                        // load or click.
                        if (_sales?.Items != null && !_sales.Items.Any(s => s.Id == _selectedSale.Id))
                        {
                            _selectedSale = null;
                        }
                    }
                });
            }, null, 500, Timeout.Infinite);
        }

        private async Task OpenFilterDialog()
        {
            // The dialog starts from the current period and dates so the user edits rather than
            // re-enters them.
            var parameters = new DialogParameters<FilterDialog>
            {
                { x => x.SelectedPeriod, _selectedPeriod },
                { x => x.FromDate, _fromDate },
                { x => x.ToDate, _toDate }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Small,
                FullWidth = true,
                CloseOnEscapeKey = true
            };

            var dialog = await DialogService.ShowAsync<FilterDialog>("Date range & presets", parameters, options);
            var result = await dialog.Result;

            // Cancel, or a result that is not a FilterDialogResult, leaves every filter as it was
            // and does not reload.
            if (result != null && !result.Canceled)
            {
                if (result.Data is FilterDialog.FilterDialogResult filterResult)
                {
                    _selectedPeriod = filterResult.SelectedPeriod ?? string.Empty;
                    _fromDate = filterResult.FromDate;
                    _toDate = filterResult.ToDate;
                    UpdateDateFilterSummary();
                    _currentPage = 1;
                    _selectedSale = null;
                    await LoadSales();
                }
            }
        }

        private async Task OnPageChanged(int page)
        {
            // Clearing the selection makes LoadSales select the first row of the new page.
            _currentPage = page;
            _selectedSale = null;
            await LoadSales();
        }

        private void NavigateToCreate()
        {
            Navigation.NavigateTo("/sales/new");
        }

        private void NavigateToEdit(Guid id)
        {
            Navigation.NavigateTo($"/sales/{id}/edit");
        }

        /// <summary>
        /// Payment can be recorded only for a confirmed tax invoice or credit note that is Unpaid
        /// or PartiallyPaid and still has an amount due above zero.
        /// </summary>
        private static bool CanRecordPayment(GetSales s)
        {
            if (s.Status != StatusEnum.Confirmed) return false;

            if (s.SalesType != SalesTypeEnum.TaxInvoice && s.SalesType != SalesTypeEnum.CreditNote) return false;

            if (s.PaymentStatus != PaymentStatus.Unpaid && s.PaymentStatus != PaymentStatus.PartiallyPaid) return false;

            return DueOf(s) > 0;
        }

        /// <summary>
        /// Credit notes pay money back, so their button reads as a refund.
        /// </summary>
        private static string RecordPaymentLabel(GetSales s) =>
            s.SalesType == SalesTypeEnum.CreditNote ? "Record Refund" : "Record Payment";

        private void NavigateToRecordPayment(Guid id)
        {
            Navigation.NavigateTo($"/sales/payment-in?invoiceId={id}");
        }

        /// <summary>Remaining amount due for this invoice.</summary>
        private static decimal DueOf(GetSales s)
        {
            // Credit note: total less the amount adjusted to balance, less the amount paid; for
            // example 500 - 200 - 100 = 200. Invoice: total less paid, less return notes; 1000 -
            // 300 - 200 = 500, and overpayment such as 1000 - 1200 - 0 is clamped to 0.
            if (s.SalesType == SalesTypeEnum.CreditNote)
            {
                return Math.Max(0m, s.GrandTotal - s.AdjustedToBalance - s.PaidAmount);
            }
            return Math.Max(0m, s.GrandTotal - s.PaidAmount - s.ReturnNoteTotal);
        }

        /// <summary>
        /// True when the invoice has received at least one recorded payment but still has a
        /// remaining balance.
        /// </summary>
        private static bool HasPartialReceipt(GetSales s) =>
            s.Status != StatusEnum.Cancelled
            && s.SalesType == SalesTypeEnum.TaxInvoice
            && s.PaymentStatus == PaymentStatus.PartiallyPaid
            && s.PaidAmount > 0
            && DueOf(s) > 0;

        private void NavigateToDetails(Guid id)
        {
            // Closes the detail sheet first so it is not left open when the user returns.
            _isMobileSaleDetailOpen = false;
            Navigation.NavigateTo($"/sales/{id}/preview");
        }

        private async Task SendInvoiceViaEmail(Guid salesId)
        {
            // Checks the email of the selected sale only; SendInvoiceDirectly checks again against
            // a fresh fetch of the sale given by salesId.
            if (_selectedSale != null && string.IsNullOrWhiteSpace(_selectedSale.Party?.Email))
            {
                ShowError("Customer email is not available. Please add it in the Parties section.");
                return;
            }
            await SendInvoiceDirectly(salesId, "Email");
        }

        private async Task SendInvoiceViaWhatsApp(Guid salesId)
        {
            await OnWhatsAppInvoice(salesId);
        }

        private async Task SendInvoiceViaSMS(Guid salesId)
        {
            try
            {
                // SMS needs native sharing, which this code reports as available only in the
                // mobile app, so other hosts stop here with a message.
                if (!ShareService.IsNativeShareSupported)
                {
                    ShowError("SMS sharing is only available in the mobile app.");
                    return;
                }

                // Details are fetched again because the SMS needs the party mobile, store name,
                // payment link and totals from the full record.
                var response = await ApiService.GetAsync<ResponseModel<GetSales>>(
                    $"api/sales/ViewSalesDetail/{salesId}");
                if (response?.IsSuccess != true || response.Data == null)
                {
                    ShowError("Failed to load invoice details");
                    return;
                }

                var sales = response.Data;
                if (string.IsNullOrWhiteSpace(sales.Party?.Mobile))
                {
                    ShowError("Customer phone number is not available. Please add it in the Parties section.");
                    return;
                }

                var recipient = Helpers.Helpers.FormatMobileWithCountryCode(
                    sales.Party?.CountryCode,
                    sales.Party?.Mobile);

                // The message carries a share link to the invoice; without a link, no SMS is
                // opened.
                var downloadLink = await GetInvoiceDownloadLinkAsync(salesId, isPurchase: false);
                if (string.IsNullOrWhiteSpace(downloadLink))
                {
                    ShowError("Unable to generate invoice link right now. Please try again.");
                    return;
                }

                var messageText = SmsHelper.BuildInvoiceMessage(
                    sales.Party?.Name ?? "Customer",
                    sales.Store?.StoreName ?? "Store",
                    sales.InvoiceNo ?? "",
                    sales.DisplayDate,
                    sales.GrandTotal,
                    sales.PaidAmount,
                    CurrencySymbol, sales.PaymentLink, downloadLink);

                await ShareService.OpenSmsAsync(recipient, messageText);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here as one error message.
                ShowError("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// The recipient comes from a fresh detail fetch: the party email for the "Email" channel,
        /// and for any other channel the mobile formatted with its country code. A blank recipient
        /// stops before anything is posted.
        /// </summary>
        private async Task SendInvoiceDirectly(Guid salesId, string channel)
        {
            try
            {
                // First, get sales details to retrieve recipient info
                var response = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/sales/ViewSalesDetail/{salesId}");
                if (response?.IsSuccess != true || response.Data == null)
                {
                    ShowError("Failed to load invoice details");
                    return;
                }

                var sales = response.Data;
                var recipient = channel == "Email" 
                    ? (sales.Party?.Email ?? "")
                    : (Helpers.Helpers.FormatMobileWithCountryCode(sales.Party?.CountryCode, sales.Party?.Mobile) ?? "");

                if (string.IsNullOrWhiteSpace(recipient))
                {
                    ShowError($"Customer {(channel == "Email" ? "email" : "phone number")} is not available");
                    return;
                }

                // Send invoice directly via the backend API
                var request = new SendInvoiceRequest
                {
                    Channel = channel,
                    Recipient = recipient
                };

                // Only the send request runs inside RunBusy; the detail fetch above runs outside
                // it.
                await RunBusy(async () =>
                {
                    var sendResult = await ApiService.PostAsync<ResponseModel<object>>(
                        $"api/sales/SendInvoice/{salesId}",
                        request);

                    if (sendResult?.IsSuccess == true)
                    {
                        // Prefers the server message, falling back to a generic text that names
                        // the channel.
                        ShowSuccess(sendResult.Message ?? $"Invoice sent via {channel} successfully");
                    }
                    else
                    {
                        ShowError(sendResult?.Message ?? $"Failed to send invoice via {channel}");
                    }
                });
            }
            catch (Exception ex)
            {
                ShowError("Error: " + ex.Message);
            }
        }

        private void PreviewInvoice(Guid salesId)
        {
            _isMobileSaleDetailOpen = false;
            Navigation.NavigateTo($"/sales/{salesId}/preview");
        }

        private async Task CopyToClipboard(string text)
        {
            try
            {
                await InvokeJsSafeAsync("navigator.clipboard.writeText", text);
                // The success text always names a payment link, whatever text was copied.
                ShowSuccess("Payment link copied to clipboard!");
            }
            catch (Exception ex)
            {
                ShowError("Failed to copy: " + ex.Message);
            }
        }

        private void LoadStoreWhatsAppNumber()
        {
            _storeWhatsAppNumber = GetSetting("StoreWhatsAppNumber", "");
        }

        private async Task OpenConfigureWhatsAppDialog()
        {
            // The store id comes from the "StoreId" claim; a missing or non-Guid value stops with
            // an error before the dialog opens.
            var authState = await AuthStateTask;
            var user = authState.User;
            var storeIdClaim = user?.FindFirst("StoreId");

            if (!Guid.TryParse(storeIdClaim?.Value, out var storeId))
            {
                ShowError("Store ID not found");
                return;
            }

            var parameters = new DialogParameters<ConfigureWhatsAppPopup>
            {
                { x => x.StoreId, storeId },
                { x => x.CurrentWhatsAppNumber, _storeWhatsAppNumber }
            };

            var options = new DialogOptions 
            { 
                CloseButton = true, 
                MaxWidth = MaxWidth.Small, 
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<ConfigureWhatsAppPopup>("Configure WhatsApp", parameters, options);
            var result = await dialog.Result;

            if (result != null && !result.Canceled && result.Data != null)
            {
                // The dialog result is stored as text and shown at once; cancel or no data keeps
                // the old number.
                _storeWhatsAppNumber = result.Data.ToString() ?? string.Empty;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Any exception, or a missing url, returns null, and callers treat null or blank as "link
        /// not available".
        /// </summary>
        private async Task<string?> GetInvoiceDownloadLinkAsync(Guid invoiceId, bool isPurchase)
        {
            try
            {
                var result = await ApiService.GetAsync<ShareLinkResult>(
                    $"api/invoiceshare/link/{invoiceId}?isPurchase={isPurchase}");
                return result?.url;
            }
            catch
            {
                return null;
            }
        }

        private async Task OpenSendWhatsAppDialog(string customerName, string customerPhone, string defaultMessage)
        {
            var parameters = new DialogParameters<SendWhatsAppPopup>
            {
                { x => x.CustomerName, customerName },
                { x => x.CustomerPhone, customerPhone },
                { x => x.DefaultMessage, defaultMessage }
            };

            var options = new DialogOptions 
            { 
                CloseButton = true, 
                MaxWidth = MaxWidth.Medium, 
                FullWidth = true
            };

            // The dialog result is not awaited; sending happens inside the popup.
            await DialogService.ShowAsync<SendWhatsAppPopup>("Send via WhatsApp", parameters, options);
        }

        private void DownloadPdf(Guid salesId)
        {
            _isMobileSaleDetailOpen = false;
            // Goes to the preview page and closes the detail sheet, the same as PreviewInvoice.
            Navigation.NavigateTo($"/sales/{salesId}/preview");
        }

        private async Task HandleVoidClick(GetSales sale)
        {
            // Recorded payments block voiding; on the wide layout the details pane switches to the
            // payments tab so they can be found and deleted.
            if (sale.PaidAmount > 0)
            {
                ShowError($"This invoice has ₹{sale.PaidAmount:N2} in recorded payments. " +
                          "Delete the recorded payments first, then void the invoice.");
                if (!_isMobileSaleDetailOpen) _detailsTab = "payments";
                return;
            }

            // Linked return notes also block voiding; only a sale with neither reaches the reason
            // dialog.
            if (sale.ReturnNoteTotal > 0)
            {
                ShowError("Cannot void — this invoice has active credit notes linked to it.");
                return;
            }

            await ShowCancelDialog(sale.Id);
        }

        private async Task ShowCancelDialog(Guid id)
        {
            // Cancellation is a full audit trail, so the operator must say why.
            // The dialog result carries the entered reason string.
            var dialogRef = await DialogService.ShowAsync<CancelInvoiceDialog>(
                "Cancel Invoice",
                new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, CloseOnEscapeKey = true });

            var r = await dialogRef.Result;
            // Closing the dialog or entering a blank reason ends here without a request or a
            // message.
            if (r.Canceled) return;
            if (r.Data is not string reason || string.IsNullOrWhiteSpace(reason)) return;

            try
            {
                await RunBusy(async () =>
                {
                    var request = new CancelSalesRequest { Reason = reason };
                    var response = await ApiService.PostAsync<ResponseModel<GetSales>>(
                        $"api/sales/CancelSale/{id}", request);
                    if (response?.IsSuccess == true)
                    {
                        ShowSuccess("Invoice cancelled successfully");
                        // The list reloads while the old selection is still set, so no row is
                        // auto-selected; clearing it afterwards leaves the pane empty after the
                        // cancel.
                        await LoadSales();
                        _selectedSale = null;
                    }
                    else
                    {
                        ShowError(response?.Message ?? "Failed to cancel invoice");
                    }
                });
            }
            catch (Exception ex) { ShowError("Error cancelling invoice: " + ex.Message); }
        }

    }
}
