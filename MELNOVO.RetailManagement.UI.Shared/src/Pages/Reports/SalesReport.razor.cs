/*
 * Sales report page that loads stores and a paged list of sales from the API, filtered by date
 * range, search text, payment status and store. The period and its dates live in the shared
 * ReportFilterService, and SyncFromSharedFilter copies them into local fields before each query
 * that depends on them. Each filter handler sets its field, usually returns to page 1, and calls
 * LoadTransactions, which rebuilds the whole query string from the current fields. Typing in
 * search is debounced by a one-shot timer, while Enter loads at once, and DownloadQuery rebuilds
 * the same filters without paging.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Reports;

public partial class SalesReport : BaseComponent
{
    [Parameter] public string CurrencyCode { get; set; } = "USD";
    [Inject] private IAPIService ApiService { get; set; } = null!;
    [Inject] private ReportFilterService ReportFilters { get; set; } = null!;

    /// <summary>
    /// Period key such as "ThisMonth" or "Custom"; only "Custom" lets the date inputs trigger a
    /// reload.
    /// </summary>
    private string _selectedPeriod = string.Empty;
    private DateTime? _fromDate;
    private DateTime? _toDate;
    private string _searchTerm = string.Empty;
    private PaymentStatus? _selectedPaymentStatus;
    private int _currentPage = 1;
    /// <summary>
    /// Sent as the size parameter, so each request asks for 25 rows.
    /// </summary>
    private const int PageSize = 25;

    private PagedResult<List<GetSales>>? _salesData;
    private List<GetStore> _stores = new();
    private Guid? _selectedStoreId;
    /// <summary>
    /// Replaced on every keystroke so only the last pending search fires.
    /// </summary>
    private Timer? _searchTimer;

    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);
        await LoadStores();
        // Must run before the first load so the initial query already carries the shared period's
        // dates.
        SyncFromSharedFilter();
        await LoadTransactions();
    }

    private async Task LoadStores()
    {
        // Asks only for the first page of up to 100 stores; any store past that is not offered.
        var resp = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetStore>>>>("api/store/ViewStoreList?page=1&size=100");
        if (resp?.IsSuccess == true && resp.Data?.Items != null)
            _stores = resp.Data.Items;
    }

    private async Task LoadTransactions()
    {
        await RunBusy(async () =>
        {
            var qs = $"page={_currentPage}&size={PageSize}";
            if (!string.IsNullOrEmpty(_searchTerm)) qs += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";
            // The enum is written by name, e.g. paymentStatus=FullyPaid.
            if (_selectedPaymentStatus.HasValue) qs += $"&paymentStatus={_selectedPaymentStatus}";
            if (_selectedStoreId.HasValue) qs += $"&storeId={_selectedStoreId.Value}";
            // Dates go to the API as yyyy-MM-dd, with no time part.
            if (_fromDate.HasValue) qs += $"&fromDate={_fromDate.Value:yyyy-MM-dd}";
            if (_toDate.HasValue) qs += $"&toDate={_toDate.Value:yyyy-MM-dd}";

            var resp = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>($"api/sales/ViewSalesList?{qs}");
            // On a failed or empty response the list is reset to no rows, so stale results from an
            // earlier filter are not shown.
            if (resp?.IsSuccess == true && resp.Data != null)
                _salesData = resp.Data;
            else
                _salesData = new PagedResult<List<GetSales>> { Items = new List<GetSales>() };
        });
    }

    /// <summary>
    /// Yields text only when both bounds are set; a half-open range shows nothing.
    /// </summary>
    private string GetDateRangeDisplay()
    {
        if (_fromDate.HasValue && _toDate.HasValue)
            return $"{_fromDate.Value:dd/MM/yyyy} To {_toDate.Value:dd/MM/yyyy}";
        return string.Empty;
    }

    private string GetPeriodLabel()
    {
        // An empty or unrecognised period falls to the default label.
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

    private string FormatDateInput(DateTime? date) =>
        date?.ToString("yyyy-MM-dd") ?? string.Empty;

    private Task OnPeriodSelectChanged(ChangeEventArgs e) =>
        OnPeriodChanged(e.Value?.ToString() ?? string.Empty);

    private Task OnFromDateInputChanged(ChangeEventArgs e)
    {
        // Empty or unparsable input becomes null, which clears that bound.
        DateTime? date = DateTime.TryParse(e.Value?.ToString(), out var parsed) ? parsed : null;
        return OnFromDateChanged(date);
    }

    private Task OnToDateInputChanged(ChangeEventArgs e)
    {
        DateTime? date = DateTime.TryParse(e.Value?.ToString(), out var parsed) ? parsed : null;
        return OnToDateChanged(date);
    }

    private void OnSearchInputChanged(ChangeEventArgs e)
    {
        _searchTerm = e.Value?.ToString() ?? string.Empty;
        DebounceSearch();
    }

    private void DebounceSearch()
    {
        // The page is reset when the key is pressed, not when the delayed load runs.
        _currentPage = 1;
        _searchTimer?.Dispose();
        // Fires once after 500 ms (period Infinite); the callback runs on a thread-pool thread, so
        // InvokeAsync moves the load back onto the component's dispatcher.
        _searchTimer = new Timer(async _ =>
        {
            await InvokeAsync(async () =>
            {
                await LoadTransactions();
            });
        }, null, 500, Timeout.Infinite);
    }

    private string GetPaymentStatusValue() => _selectedPaymentStatus.HasValue
        ? _selectedPaymentStatus.Value.ToString()
        : string.Empty;

    private Task OnPaymentStatusSelectChanged(ChangeEventArgs e)
    {
        var value = e.Value?.ToString();
        // Any value other than the three names, including an empty selection, gives null and
        // removes the filter.
        PaymentStatus? status = value switch
        {
            nameof(PaymentStatus.FullyPaid) => PaymentStatus.FullyPaid,
            nameof(PaymentStatus.PartiallyPaid) => PaymentStatus.PartiallyPaid,
            nameof(PaymentStatus.Unpaid) => PaymentStatus.Unpaid,
            _ => null
        };
        return OnPaymentStatusChanged(status);
    }

    private Task OnStoreSelectChanged(ChangeEventArgs e)
    {
        // A value that is not a Guid gives null, so no storeId is sent.
        Guid? storeId = Guid.TryParse(e.Value?.ToString(), out var parsed) ? parsed : null;
        return OnStoreChanged(storeId);
    }

    private async Task OnPeriodChanged(string value)
    {
        // The service is set first and the local fields are then refreshed from it, so _fromDate
        // and _toDate follow the chosen period.
        ReportFilters.SetPeriod(value ?? string.Empty);
        SyncFromSharedFilter();
        _currentPage = 1;
        await LoadTransactions();
    }

    private async Task OnFromDateChanged(DateTime? date)
    {
        _fromDate = date;
        // Outside "Custom" the new date is kept locally but neither saved to the service nor
        // reloaded.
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
            _currentPage = 1;
            // Stops a pending debounced load from running a second query after this one.
            _searchTimer?.Dispose(); // Cancel any pending debounce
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
        // The page number is used as given, without a range check.
        _currentPage = page;
        await LoadTransactions();
    }

    /// <summary>
    /// Same filters as LoadTransactions without page and size, joined by "&amp;" with no leading
    /// "?"; a whitespace-only search is left out here, though the list query sends it.
    /// </summary>
    private string DownloadQuery
    {
        get
        {
            var qs = new List<string>();
            if (_fromDate.HasValue) qs.Add($"fromDate={_fromDate.Value:yyyy-MM-dd}");
            if (_toDate.HasValue) qs.Add($"toDate={_toDate.Value:yyyy-MM-dd}");
            if (!string.IsNullOrWhiteSpace(_searchTerm)) qs.Add($"searchTerm={Uri.EscapeDataString(_searchTerm)}");
            if (_selectedPaymentStatus.HasValue) qs.Add($"paymentStatus={_selectedPaymentStatus}");
            if (_selectedStoreId.HasValue) qs.Add($"storeId={_selectedStoreId.Value}");
            return string.Join("&", qs);
        }
    }
}
