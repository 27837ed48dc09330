using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales;

[Authorize(Policy = "SalesFeature.View")]
[Route("/proforma-invoices")]
public partial class ProformaInvoiceList : BaseComponent
{
    [Inject] private IAPIService ApiService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);
        await LoadData();
    }

    private int _currentPage = 1;
    private int _pageSize = 20;
    private string? _searchTerm;
    private List<GetSales> _proformaInvoices = new();
    private int _totalCount;
    private int _totalPages;

    private async Task LoadData()
    {
        await RunBusy(async () =>
        {
            try
            {
                var url = $"api/sales/ViewSalesList?page={_currentPage}&size={_pageSize}";
                // A whitespace-only term is left out of the URL. Other terms are escaped so
                // characters like & or spaces can't break the query string.
                if (!string.IsNullOrWhiteSpace(_searchTerm))
                    url += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(url);
                // If the call fails or returns no data, the list and counts from the last load
                // stay unchanged.
                if (response?.IsSuccess == true && response.Data != null)
                {
                    // The server pages all sales and only then are proforma invoices kept, so a
                    // page can hold fewer than _pageSize rows.
                    _proformaInvoices = response.Data.Items.Where(s => s.SalesType == SalesTypeEnum.Proforma).ToList();
                    // This is the count of this page's filtered rows, not the server's total.
                    _totalCount = _proformaInvoices.Count;
                    _totalPages = response.Data.TotalPages;
                }
            }
            catch (Exception ex)
            {
                ShowError($"Error loading proforma invoices: {ex.Message}", 2500);
            }
        });
    }

    private async Task OnSearch(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            // Go back to page 1 because a new search may have fewer pages than the current page
            // number.
            _currentPage = 1;
            await LoadData();
        }
    }

    private async Task OnPageChanged(int page)
    {
        _currentPage = page;
        await LoadData();
    }

    private async Task ClearFilters()
    {
        _searchTerm = null;
        _currentPage = 1;
        await LoadData();
    }

    private void NavigateToCreate()
    {
        Navigation.NavigateTo($"/sales/new?Type={(int)SalesTypeEnum.Proforma}");
    }

    private void EditInvoice(Guid id)
    {
        Navigation.NavigateTo($"/sales/{id}/edit");
    }

    private void ViewInvoice(Guid id)
    {
        Navigation.NavigateTo($"/sales/{id}");
    }

    private Color GetStatusColor(StatusEnum status)
    {
        return status switch
        {
            StatusEnum.Confirmed => Color.Success,
            StatusEnum.Draft => Color.Warning,
            StatusEnum.Cancelled => Color.Error,
            _ => Color.Default
        };
    }
}
