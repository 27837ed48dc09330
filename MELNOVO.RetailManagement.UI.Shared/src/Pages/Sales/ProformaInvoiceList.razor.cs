/*
 * Shows the signed-in user a paged list of proforma invoices, with search and links to create,
 * edit or view a sale. On initialisation it loads store settings and then the data. LoadData
 * fetches every page of sales from the server and merges them, keeps only the proforma ones, and
 * slices out the current page locally. The search, paging and clear handlers change the shared
 * _currentPage and _searchTerm fields before reloading, so each reload reflects them.
 */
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
                // The server pages all sales and has no type filter, so every page of sales is
                // fetched, with no page size sent, and the proforma invoices are paged here.
                var url = "api/sales/ViewSalesList?page=";
                var query = string.Empty;
                if (!string.IsNullOrWhiteSpace(_searchTerm))
                    query += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(url + 1 + query);
                // Pages after the first are requested until the server's TotalPages is reached,
                // and their items are appended to the first response's list; with TotalPages 3,
                // pages 2 and 3 are fetched.
                for (var page = 2; response?.IsSuccess == true && response.Data?.Items != null && page <= response.Data.TotalPages; page++)
                {
                    var next = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(url + page + query);
                    // A failed or item-less page replaces the response, so the success check below
                    // fails and the previously shown list and counts stay as they were.
                    if (next?.IsSuccess != true || next.Data?.Items == null) { response = next; break; }
                    response.Data.Items.AddRange(next.Data.Items);
                }
                if (response?.IsSuccess == true && response.Data != null)
                {
                    var proformas = response.Data.Items.Where(s => s.SalesType == SalesTypeEnum.Proforma).ToList();
                    _totalCount = proformas.Count;
                    // Ceiling division: 45 proformas with a page size of 20 give (45 + 19) / 20 =
                    // 3 pages, and no proformas give 0.
                    _totalPages = (proformas.Count + _pageSize - 1) / _pageSize;
                    // On page 3 of 45 proformas this skips 40 and takes the remaining 5.
                    _proformaInvoices = proformas.Skip((_currentPage - 1) * _pageSize).Take(_pageSize).ToList();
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
            // A new search starts at page 1, since the current page may not exist in the smaller
            // result.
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
        // The Proforma enum's integer value is sent as the Type query parameter.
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
        // Any status not listed falls back to Color.Default.
        return status switch
        {
            StatusEnum.Confirmed => Color.Success,
            StatusEnum.Draft => Color.Warning,
            StatusEnum.Cancelled => Color.Error,
            _ => Color.Default
        };
    }
}
