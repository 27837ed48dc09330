/*
 * Shows a paged report of purchases fetched from the API, filtered by period or date range,
 * payment status, store and a search term. Initialization loads store settings, then the store
 * list, then copies the shared period and dates from ReportFilterService, and only then fetches
 * the first page, so the first query already uses the shared range. Each filter handler stores its
 * value, resets the page to 1 and reloads. Search typing is debounced by a one-shot timer, while
 * Enter reloads at once. DownloadQuery builds the same filter string without paging.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Reports
{
    public partial class PurchaseReport : BaseComponent
    {
        [Parameter]
        public string CurrencyCode { get; set; } = "USD";

        [Inject]
        private IAPIService ApiService { get; set; } = default!;

        [Inject]
        private ReportFilterService ReportFilters { get; set; } = default!;

        /// <summary>
        /// Mirrors ReportFilters.Period; only the value "Custom" lets date edits be pushed to the
        /// service and trigger a reload.
        /// </summary>
        private string _selectedPeriod = string.Empty;

        private DateTime? _fromDate;
        private DateTime? _toDate;
        private PaymentStatus? _selectedPaymentStatus;
        private Guid? _selectedStoreId;
        private string _searchTerm = string.Empty;

        /// <summary>
        /// Stays default until the first LoadTransactions completes; after that it is always
        /// assigned, with an empty Items list when the call fails.
        /// </summary>
        private PagedResult<List<GetPurchase>> _purchaseData = default!;
        private int _currentPage = 1;
        private const int PageSize = 25;
        private List<GetStore> _stores = new List<GetStore>();
        /// <summary>
        /// One-shot debounce timer, replaced on every keystroke.
        /// </summary>
        private System.Threading.Timer? _searchTimer;

        protected override async Task OnInitializedAsync()
        {
            await LoadStoreSettingsAsync(ApiService);
            await LoadStores();
            SyncFromSharedFilter();
            await LoadTransactions();
        }

        private async Task LoadStores()
        {
            // Requests a single page of up to 100 stores, so any stores beyond that are not
            // offered in the store filter.
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetStore >>>>("api/store/ViewStoreList?page=1&size=100");
            // On failure _stores keeps its previous value, which is an empty list at startup.
            if (response?.IsSuccess == true && response.Data?.Items != null)
            {
                _stores = response.Data.Items;
            }
        }

        private async Task LoadTransactions()
        {
            await RunBusy(async () =>
            {
                // Build query parameters
                var queryParams = $"page={_currentPage}&size={PageSize}";

                // Example: page 2, search "a&b" and a store set gives
                // "page=2&size=25&searchTerm=a%26b&storeId=<guid>"; escaping keeps the "&" from
                // splitting the query.
                if (!string.IsNullOrEmpty(_searchTerm))
                {
                    queryParams += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";
                }

                if (_selectedPaymentStatus.HasValue)
                {
                    // The enum is sent by its name, for example paymentStatus=Unpaid.
                    queryParams += $"&paymentStatus={_selectedPaymentStatus}";
                }

                if (_selectedStoreId.HasValue)
                {
                    queryParams += $"&storeId={_selectedStoreId.Value}";
                }

                if (_fromDate.HasValue)
                {
                    // Dates are sent date-only, so any time part is dropped.
                    queryParams += $"&fromDate={_fromDate.Value:yyyy-MM-dd}";
                }

                if (_toDate.HasValue)
                {
                    queryParams += $"&toDate={_toDate.Value:yyyy-MM-dd}";
                }


                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>($"api/purchase/ViewPurchaseList?{queryParams}");

                if (response?.IsSuccess == true && response.Data != null)
                {
                    _purchaseData = response.Data;
                }
                else
                {
                    // A failed call or null data shows an empty table instead of leaving the
                    // previous page's rows on screen.
                    _purchaseData = new PagedResult<List<GetPurchase>>
                    {
                        Items = new List<GetPurchase>()
                    };
                }

            });
        }

        private string GetDateRangeDisplay()
        {
            // Both ends are required; a one-sided range displays nothing.
            if (_fromDate.HasValue && _toDate.HasValue)
            {
                return $"{_fromDate.Value:dd/MM/yyyy} To {_toDate.Value:dd/MM/yyyy}";
            }
            return string.Empty;
        }

        private string GetPeriodLabel()
        {
            // An empty or unknown period falls through to the all-period label.
            return _selectedPeriod switch
            {
                "ThisMonth" => "Showing this month",
                "LastMonth" => "Showing last month",
                "ThisYear" => "Showing this year",
                "LastYear" => "Showing last year",
                "Custom" => "Showing custom range",
                _ => "Showing all period"
            };
        }

        private string FormatDateInput(DateTime? date)
        {
            // yyyy-MM-dd is the value format an HTML date input expects.
            return date?.ToString("yyyy-MM-dd") ?? string.Empty;
        }

        private async Task OnPeriodSelectChanged(ChangeEventArgs e)
        {
            await OnPeriodChanged(e.Value?.ToString() ?? string.Empty);
        }

        private async Task OnFromDateInputChanged(ChangeEventArgs e)
        {
            // Empty or unparseable input clears the date instead of keeping the old one.
            var date = DateTime.TryParse(e.Value?.ToString(), out var parsed) ? parsed : (DateTime?)null;
            await OnFromDateChanged(date);
        }

        private async Task OnToDateInputChanged(ChangeEventArgs e)
        {
            var date = DateTime.TryParse(e.Value?.ToString(), out var parsed) ? parsed : (DateTime?)null;
            await OnToDateChanged(date);
        }

        private void OnSearchInputChanged(ChangeEventArgs e)
        {
            _searchTerm = e.Value?.ToString() ?? string.Empty;
            DebounceSearch();
        }
        private void DebounceSearch()
        {
            // The page resets immediately, before the delayed load runs.
            _currentPage = 1;
            // Disposing the previous timer cancels its pending load, so only the last keystroke
            // within 500 ms reaches the API.
            _searchTimer?.Dispose();

            // The callback runs off the render thread, so InvokeAsync brings the load back onto
            // the component's dispatcher; a due time of 500 with an infinite period makes it fire
            // once.
            _searchTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(async () =>
                {
                    await LoadTransactions();
                });
            }, null, 500, Timeout.Infinite);
        }


        private string GetPaymentStatusValue() => _selectedPaymentStatus?.ToString() ?? string.Empty;

        private async Task OnPaymentStatusSelectChanged(ChangeEventArgs e)
        {
            // Any other value, including an empty "all" option, maps to null, which removes the
            // filter.
            var status = e.Value?.ToString() switch
            {
                "FullyPaid" => PaymentStatus.FullyPaid,
                "PartiallyPaid" => PaymentStatus.PartiallyPaid,
                "Unpaid" => PaymentStatus.Unpaid,
                _ => (PaymentStatus?)null
            };
            await OnPaymentStatusChanged(status);
        }

        private async Task OnStoreSelectChanged(ChangeEventArgs e)
        {
            // A value that is not a GUID clears the store filter.
            var storeId = Guid.TryParse(e.Value?.ToString(), out var parsed) ? parsed : (Guid?)null;
            await OnStoreChanged(storeId);
        }

        private async Task OnPeriodChanged(string value)
        {
            // The dates are then read back from the service, so the range it holds for the chosen
            // period replaces the local one.
            ReportFilters.SetPeriod(value ?? string.Empty);
            SyncFromSharedFilter();
            _currentPage = 1;
            await LoadTransactions();
        }

        private async Task OnFromDateChanged(DateTime? date)
        {
            _fromDate = date;
            // Outside "Custom" the date is kept only locally, with no reload, and the next sync
            // from the service overwrites it.
            if (_selectedPeriod == "Custom")
            {
                ReportFilters.SetCustomRange(_fromDate, _toDate);
                _currentPage = 1;
                await LoadTransactions();
            }
        }

        private async Task OnToDateChanged(DateTime? date)
        {
            _toDate = date;
            if (_selectedPeriod == "Custom")
            {
                ReportFilters.SetCustomRange(_fromDate, _toDate);
                _currentPage = 1;
                await LoadTransactions();
            }
        }

        /// <summary>Reads period/date range from <see cref="ReportFilterService"/>.</summary>
        private void SyncFromSharedFilter()
        {
            _selectedPeriod = ReportFilters.Period;
            _fromDate = ReportFilters.FromDate;
            _toDate = ReportFilters.ToDate;
        }

        private async Task OnSearchChanged(KeyboardEventArgs args)
        {
            if (args.Key == "Enter")
            {
                // Without the dispose the pending debounce timer would run a second, identical
                // load.
                _currentPage = 1;
                _searchTimer?.Dispose(); // Cancel any pending timer
                await LoadTransactions();
            }
        }

        private async Task OnPaymentStatusChanged(PaymentStatus? status)
        {
            _selectedPaymentStatus = status;
            _currentPage = 1;
            await LoadTransactions();
        }

        private async Task OnStoreChanged(Guid? storeId)
        {
            _selectedStoreId = storeId;
            _currentPage = 1;
            await LoadTransactions();
        }

        private async Task OnPageChanged(int page)
        {
            // The page number is used as given, with no range check against the result's page
            // count.
            _currentPage = page;
            await LoadTransactions();
        }
        /// <summary>
        /// Carries the same filters as LoadTransactions but no page or size. It differs in one way:
        /// a whitespace-only search term is left out here yet sent by LoadTransactions. The parts
        /// are joined with "&amp;" with no leading "?", and the result is an empty string when no
        /// filter is set.
        /// </summary>
        private string DownloadQuery
        {
            get
            {
                var parts = new List<string>();

                if (_fromDate.HasValue)
                    parts.Add($"fromDate={_fromDate.Value:yyyy-MM-dd}");

                if (_toDate.HasValue)
                    parts.Add($"toDate={_toDate.Value:yyyy-MM-dd}");

                if (!string.IsNullOrWhiteSpace(_searchTerm))
                    parts.Add($"searchTerm={Uri.EscapeDataString(_searchTerm)}");

                if (_selectedPaymentStatus.HasValue)
                    parts.Add($"paymentStatus={_selectedPaymentStatus}");

                if (_selectedStoreId.HasValue)
                    parts.Add($"storeId={_selectedStoreId.Value}");

                return string.Join("&", parts);
            }
        }
    }
}
