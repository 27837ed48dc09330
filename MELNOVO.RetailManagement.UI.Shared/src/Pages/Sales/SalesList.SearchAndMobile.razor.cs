/*
 * Supports the sales list page's search box, mobile sale detail panel, floating action menu and
 * teardown. Search input resets paging to the first page before reloading through LoadAll, and
 * tapping a row shows it at once, then swaps in a fuller record from InvoiceCache.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Config;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using InternalApiResponse = MELNOVO.RetailManagement.Domain.ApiResponse;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales;

[Authorize(Policy = "SalesFeature.View")]
[Route("/sales")]
public partial class SalesList : BaseComponent, IAsyncDisposable
{
    [Inject]
    private IConfiguration Configuration { get; set; } = default!;

    private Sales? _sales;
    private SummaryReportData? _salesSummary;
    private int _currentPage = 1;
    /// <summary>
    /// On Enter, paging resets to page 1 and LoadAll runs without being awaited, so the key handler
    /// returns at once. The search term is not read from the event here.
    /// </summary>
    private void OnSearchChanged(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            _currentPage = 1;
            StateHasChanged();
            _ = LoadAll();
        }
    }

    /// <summary>
    /// A null input value becomes an empty search term, and the reload is awaited after resetting
    /// to page 1.
    /// </summary>
    private async Task OnSearchInputChanged(ChangeEventArgs e)
    {
        _searchTerm = e.Value?.ToString() ?? string.Empty;
        _currentPage = 1;
        await LoadAll();
    }
    private string _searchTerm = string.Empty;
    private GetSales? _selectedSale;
    private AddPayment? _paymentModal;
    private PaymentStatus? _selectedPaymentStatus;
    private DateTime? _selectedDate;
    private DateRange? _selectedDateRange;
    private string _dateFilterSummary = string.Empty;
    private bool _isFabOpen;
    private bool _isMobileSaleDetailOpen;

    private void ToggleFabMenu()
    {
        _isFabOpen = !_isFabOpen;
    }

    private void CloseMobileSaleDetails()
    {
        _isMobileSaleDetailOpen = false;
    }

    /// <summary>
    /// The panel opens with the list-row data so it renders at once. A non-null full sale replaces
    /// it afterwards.
    /// </summary>
    private async Task HandleSaleListItemClick(GetSales sale)
    {
        _selectedSale = sale;
        _isMobileSaleDetailOpen = true;
        CloseFabMenu();

        try
        {
            var fullSale = await InvoiceCache.GetFullSale(sale.Id, () => Api.GetSaleByIdAsync(sale.Id));
            if (fullSale != null)
                _selectedSale = fullSale;
        }
        catch
        {
            // Keep the list-row snapshot if full invoice load fails.
        }
    }

    /// <summary>
    /// Both AI menu events are unsubscribed so the shared state stops calling this component.
    /// Interop cleanup errors are swallowed so the remaining disposal steps still run.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _aiFabState.InvoiceListSearchRequested -= OnInvoiceListSearchRequested;
        _aiFabState.InvoiceListStatusFilterRequested -= OnInvoiceListStatusFilterRequested;
        try { await _chatJsInterop.OffPushForAsync(_chatPopupSessionId); } catch { }
        try { await _dotNetRef.DisposeAsync(); } catch { }

        GC.SuppressFinalize(this);
    }
}
