/*
 * Blazor report page that merges sales and purchases into one list, newest first, shown 25 rows
 * per page. On start it loads store settings, the store list and the shared period filter, then
 * runs the first load. Each load fetches sales and purchases at the same time, filtered on the
 * server by date range and store only. Transaction type, payment status and search text are then
 * applied in memory to the rows that came back. The period and custom dates live in the shared
 * ReportFilterService and are copied back through SyncFromSharedFilter, while search typing is
 * debounced by a one-shot timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Reports
{
    public partial class AllTransactionsReport : BaseComponent
    {
        /// <summary>
        /// Common row shape for sales and purchases so the two lists can be merged, filtered and
        /// sorted together. TransactionType holds the display label ("Sale", "Credit Note",
        /// "Purchase", "Purchase Return" or "Debit Note"), and the type filter compares against
        /// that label.
        /// </summary>
        private class TransactionRow
        {
            public DateTime Date { get; set; }
            public string InvoiceNo { get; set; } = string.Empty;
            public string PartyName { get; set; } = string.Empty;
            public string TransactionType { get; set; } = string.Empty;
            public MELNOVO.RetailManagement.Domain.PaymentStatus PaymentStatus { get; set; }
            public string StatusLabel { get; set; } = string.Empty;
            public string StatusBadgeClass { get; set; } = string.Empty;
            public decimal Amount { get; set; }
        }

        private DateTime? _fromDate;
        private DateTime? _toDate;
        private string _selectedTransactionType;
        private PaymentStatus? _selectedPaymentStatus;
        private Guid? _selectedStoreId;
        /// <summary>
        /// Used for in-memory paging: 60 matching rows give 3 pages, and page 3 skips 50 rows and
        /// shows the last 10.
        /// </summary>
        private const int PageSize = 25;
        private int _totalCount;
        private int _totalPages;
        /// <summary>
        /// Set when either API reports a TotalCount larger than the items it returned, so the
        /// counts and pages here cover only the rows that were received.
        /// </summary>
        private bool _isResultCapped;

        [Parameter] public string CurrencyCode { get; set; } = "USD";

        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private ReportFilterService ReportFilters { get; set; } = default!;

        private string _selectedPeriod = string.Empty;
        private string _searchTerm = string.Empty;
        /// <summary>
        /// Holds at most one pending debounce timer, which is replaced on every keystroke.
        /// </summary>
        private System.Threading.Timer? _searchTimer;
        private int _currentPage = 1;
        /// <summary>
        /// After a load this holds only the rows of the current page; the full number of matches is
        /// kept in _totalCount.
        /// </summary>
        private List<TransactionRow> _allTransactions = new();
        private List<GetStore> _stores = new();

        /// <summary>
        /// Stores and shared filter dates are loaded before the first fetch so that its query
        /// already carries the shared period's dates.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadStoreSettingsAsync(ApiService);
            await LoadStores();
            SyncFromSharedFilter();
            await LoadTransactions();
        }

        private async Task LoadStores()
        {
            // Requests only the first 100 stores; on failure or null items, _stores keeps its
            // previous value.
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetStore>>>>("api/store/ViewStoreList?page=1&size=100");
            if (response?.IsSuccess == true)
            {
                if (response.Data?.Items != null)
                {
                    _stores = response.Data.Items;
                }
            }
        }

        private async Task LoadTransactions()
        {
            await RunBusy(async () =>
            {
                // Reset before both fetches because either of them may set it back to true.
                _isResultCapped = false;

                // Load sales and purchases
                var salesTask = GetSalesTransactions();
                // Both requests are started before anything is awaited, so they run at the same
                // time.
                var purchaseTask = GetPurchaseTransactions();

                await Task.WhenAll(salesTask, purchaseTask);

                // Both tasks have already finished here, so awaiting them again only reads their
                // results.
                var sales = await salesTask;
                var purchases = await purchaseTask;

                // Combine and filter
                _allTransactions = sales.Concat(purchases).ToList();

                // Compares against the display labels built by the two fetch methods; a null or
                // empty selection leaves all types in.
                if (!string.IsNullOrEmpty(_selectedTransactionType))
                {
                    _allTransactions = _allTransactions
                        .Where(t => t.TransactionType == _selectedTransactionType)
                        .ToList();
                }

                if (_selectedPaymentStatus.HasValue)
                {
                    _allTransactions = _allTransactions
                        .Where(t => t.PaymentStatus == _selectedPaymentStatus.Value)
                        .ToList();
                }

                // Case-insensitive substring match on invoice number or party name. Rows whose
                // party was missing carry "N/A", so a search for "n/a" matches them.
                if (!string.IsNullOrEmpty(_searchTerm))
                {
                    var searchLower = _searchTerm.ToLower();
                    _allTransactions = _allTransactions
                        .Where(t => t.InvoiceNo.ToLower().Contains(searchLower) ||
                                   t.PartyName.ToLower().Contains(searchLower))
                        .ToList();
                }

                // Sorting comes before counting and paging so that pages follow date order across
                // both sources.
                _allTransactions = _allTransactions.OrderByDescending(t => t.Date).ToList();
                _totalCount = _allTransactions.Count;
                // Example: 51 rows give ceil(51 / 25.0) = 3 pages; 0 rows give 0 pages.
                _totalPages = (int)Math.Ceiling((double)_totalCount / PageSize);

                // Apply pagination
                _allTransactions = _allTransactions
                    .Skip((_currentPage - 1) * PageSize)
                    .Take(PageSize)
                    .ToList();
            });
        }

        private async Task<List<TransactionRow>> GetSalesTransactions()
        {
            // Only dates and store go into the query; with no filters the URL ends in a bare "?".
            var filters = new List<string>();
            if (_fromDate.HasValue)
                filters.Add($"fromDate={_fromDate.Value:yyyy-MM-dd}");
            if (_toDate.HasValue)
                filters.Add($"toDate={_toDate.Value:yyyy-MM-dd}");
            if (_selectedStoreId.HasValue)
                filters.Add($"storeId={_selectedStoreId.Value}");

            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                $"api/sales/ViewSalesList?{string.Join("&", filters)}");

            if (response?.IsSuccess == true)
            {
                if (response.Data?.Items != null)
                {
                    // A TotalCount above the number of returned items means the server sent only
                    // part of the matches.
                    if (response.Data.TotalCount > response.Data.Items.Count)
                    {
                        _isResultCapped = true;
                    }

                    // A null Party becomes "N/A"; any sales type other than CreditNote is labelled
                    // "Sale".
                    return response.Data.Items.Select(s => new TransactionRow
                    {
                        Date = s.InvoiceDate,
                        InvoiceNo = s.InvoiceNo,
                        PartyName = s.Party?.Name ?? "N/A",
                        TransactionType = (s.SalesType == SalesTypeEnum.CreditNote ? "Credit Note" : "Sale"),
                        PaymentStatus = s.PaymentStatus,
                        StatusLabel = s.StatusLabel,
                        StatusBadgeClass = s.StatusBadgeClass,
                        Amount = s.GrandTotal
                    }).ToList();
                }
            }

            // A failed call or null data gives an empty list, so the merge still shows the other
            // source.
            return new List<TransactionRow>();
        }

        private async Task<List<TransactionRow>> GetPurchaseTransactions()
        {
            var filters = new List<string>();
            if (_fromDate.HasValue)
                filters.Add($"fromDate={_fromDate.Value:yyyy-MM-dd}");
            if (_toDate.HasValue)
                filters.Add($"toDate={_toDate.Value:yyyy-MM-dd}");
            if (_selectedStoreId.HasValue)
                filters.Add($"storeId={_selectedStoreId.Value}");

            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>(
                $"api/purchase/ViewPurchaseList?{string.Join("&", filters)}");

            if (response?.IsSuccess == true)
            {
                if (response.Data?.Items != null)
                {
                    if (response.Data.TotalCount > response.Data.Items.Count)
                    {
                        _isResultCapped = true;
                    }

                    // PurchaseReturn and DebitNote get their own labels; every other purchase type
                    // is labelled "Purchase".
                    return response.Data.Items.Select(p => new TransactionRow
                    {
                        Date = p.InvoiceDate,
                        InvoiceNo = p.InvoiceNo,
                        PartyName = p.Party?.Name ?? "N/A",
                        TransactionType = p.PurchaseType == PurchaseTypeEnum.PurchaseReturn ? "Purchase Return" :
                                         p.PurchaseType == PurchaseTypeEnum.DebitNote ? "Debit Note" : "Purchase",
                        PaymentStatus = p.PaymentStatus,
                        StatusLabel = p.StatusLabel,
                        StatusBadgeClass = p.StatusBadgeClass,
                        Amount = p.GrandTotal
                    }).ToList();
                }
            }

            return new List<TransactionRow>();
        }

        /// <summary>
        /// Returns an empty string unless both ends of the range are set.
        /// </summary>
        private string GetDateRangeDisplay()
        {
            if (_fromDate.HasValue && _toDate.HasValue)
            {
                return $"{_fromDate.Value:dd/MM/yyyy} To {_toDate.Value:dd/MM/yyyy}";
            }
            return string.Empty;
        }

        private string GetPeriodLabel()
        {
            // Empty or unknown period values fall through to "Showing all period".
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
            // yyyy-MM-dd is the value format used by HTML date inputs; a null date gives an empty
            // input.
            return date?.ToString("yyyy-MM-dd") ?? string.Empty;
        }

        private async Task OnPeriodSelectChanged(ChangeEventArgs e)
        {
            await OnPeriodChanged(e.Value?.ToString() ?? string.Empty);
        }

        private async Task OnFromDateInputChanged(ChangeEventArgs e)
        {
            // Empty or unparseable input gives null, which clears that end of the range.
            var value = DateTime.TryParse(e.Value?.ToString(), out var date) ? (DateTime?)date : null;
            await OnFromDateChanged(value);
        }

        private async Task OnToDateInputChanged(ChangeEventArgs e)
        {
            var value = DateTime.TryParse(e.Value?.ToString(), out var date) ? (DateTime?)date : null;
            await OnToDateChanged(value);
        }

        private void OnSearchInputChanged(ChangeEventArgs e)
        {
            _searchTerm = e.Value?.ToString() ?? string.Empty;
            DebounceSearch();
        }

        private void DebounceSearch()
        {
            // The page resets at once, but the reload waits for the timer.
            _currentPage = 1;
            // Disposing the previous timer stops its pending callback, so only typing followed by
            // a 500 ms pause triggers a load.
            _searchTimer?.Dispose();
            // Due time 500 ms and period Infinite make the timer fire once. Its callback runs off
            // the render thread, so InvokeAsync moves the load back onto the component's
            // dispatcher.
            _searchTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(async () =>
                {
                    await LoadTransactions();
                });
            }, null, 500, Timeout.Infinite);
        }

        private async Task OnTransactionTypeSelectChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            // Blank or whitespace selection becomes null, which turns off the type filter.
            await OnTransactionTypeChanged(string.IsNullOrWhiteSpace(value) ? null : value);
        }

        private string GetPaymentStatusValue()
        {
            return _selectedPaymentStatus?.ToString() ?? string.Empty;
        }

        private async Task OnPaymentStatusSelectChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            // Any value other than the three status names, including the empty "all" option,
            // becomes null and removes the status filter.
            var parsed = value switch
            {
                "FullyPaid" => (PaymentStatus?)PaymentStatus.FullyPaid,
                "PartiallyPaid" => (PaymentStatus?)PaymentStatus.PartiallyPaid,
                "Unpaid" => (PaymentStatus?)PaymentStatus.Unpaid,
                _ => null
            };
            await OnPaymentStatusChanged(parsed);
        }

        private async Task OnStoreSelectChanged(ChangeEventArgs e)
        {
            // An empty or invalid value becomes null, meaning no store filter.
            var value = Guid.TryParse(e.Value?.ToString(), out var id) ? (Guid?)id : null;
            await OnStoreChanged(value);
        }

        private async Task OnPeriodChanged(string value)
        {
            // The shared service turns the period into dates, and SyncFromSharedFilter reads them
            // back, replacing any local dates.
            ReportFilters.SetPeriod(value ?? string.Empty);
            SyncFromSharedFilter();
            _currentPage = 1;
            await LoadTransactions();
        }

        private async Task OnFromDateChanged(DateTime? date)
        {
            _fromDate = date;
            // Outside "Custom" the new date is only stored locally, with no reload, and the next
            // SyncFromSharedFilter overwrites it.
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

        /// <summary>
        /// Overwrites local period and dates with the shared values.
        /// </summary>
        private void SyncFromSharedFilter()
        {
            _selectedPeriod = ReportFilters.Period;
            _fromDate = ReportFilters.FromDate;
            _toDate = ReportFilters.ToDate;
        }

        private async Task OnSearchChanged(KeyboardEventArgs args)
        {
            // Enter skips the debounce: the pending timer is disposed so it cannot trigger a
            // second load after this one.
            if (args.Key == "Enter")
            {
                _currentPage = 1;
                _searchTimer?.Dispose();
                await LoadTransactions();
            }
        }

        private async Task OnTransactionTypeChanged(string type)
        {
            _selectedTransactionType = type;
            _currentPage = 1;
            await LoadTransactions();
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
            // The page number is used as given; if it is past the last page, Skip yields an empty
            // page.
            _currentPage = page;
            await LoadTransactions();
        }

        /// <summary>
        /// Unlike the sales and purchase queries, this string carries every active filter, with
        /// search and type URL-escaped. It has no leading "?" and is empty when no filter is set.
        /// </summary>
        private string DownloadQuery
        {
            get
            {
                var filters = new List<string>();
                if (_fromDate.HasValue) filters.Add($"fromDate={_fromDate.Value:yyyy-MM-dd}");
                if (_toDate.HasValue) filters.Add($"toDate={_toDate.Value:yyyy-MM-dd}");
                if (!string.IsNullOrWhiteSpace(_searchTerm)) filters.Add($"searchTerm={Uri.EscapeDataString(_searchTerm)}");
                if (_selectedStoreId.HasValue) filters.Add($"storeId={_selectedStoreId.Value}");
                if (!string.IsNullOrEmpty(_selectedTransactionType)) filters.Add($"transactionType={Uri.EscapeDataString(_selectedTransactionType)}");
                // Payment status is written as its enum name, such as PartiallyPaid.
                if (_selectedPaymentStatus.HasValue) filters.Add($"paymentStatus={_selectedPaymentStatus.Value}");
                return string.Join("&", filters);
            }
        }
    }
}
