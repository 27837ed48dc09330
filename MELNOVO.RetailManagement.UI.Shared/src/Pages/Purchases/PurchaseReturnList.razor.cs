/*
 * Lists purchase returns in a Blazor page. On init it loads store settings, then fetches one page
 * of purchases from the purchase list API and keeps only those of type PurchaseReturn. Search,
 * paging and clearing filters each update the shared page and search fields and then call LoadData
 * again. Row and toolbar actions navigate to the shared purchase create, edit and view routes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases;

[Authorize(Policy = "PurchaseFeature.View")]
[Route("/purchase-returns")]
public partial class PurchaseReturnList : BaseComponent
{
    [Inject] private IAPIService ApiService { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    private List<GetPurchase> _purchaseReturns = new();
    private string _searchTerm = string.Empty;
    private int _currentPage = 1;
    private int _pageSize = 20;
    private int _totalCount = 0;
    private int _totalPages = 0;

    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);
        await LoadData();
    }

    private async Task LoadData()
    {
        await RunBusy(async () =>
        {
            try
            {
                // Page and size come from the current fields; the search term is added only when
                // it is not blank, and it is URI-escaped.
                var url = $"api/purchase/ViewPurchaseList?page={_currentPage}&size={_pageSize}";
                
                if (!string.IsNullOrWhiteSpace(_searchTerm))
                    url += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

                var result = await ApiService.GetAsync<ResponseModel<MELNOVO.RetailManagement.Domain.DTOs.PagedResult<List<GetPurchase>>>>(url);
                // If the call fails or returns no data, the previous list and counts stay as they
                // were.
                if (result?.IsSuccess == true && result.Data != null)
                {
                    // Filtering happens after the server has paged the results, so a page can hold
                    // fewer than _pageSize returns.
                    _purchaseReturns = result.Data.Items.Where(p => p.PurchaseType == PurchaseTypeEnum.PurchaseReturn).ToList();
                    // _totalCount counts only this page's filtered rows, while _totalPages is the
                    // server's count for the unfiltered list.
                    _totalCount = _purchaseReturns.Count;
                    _totalPages = result.Data.TotalPages;
                }
            }
            catch (Exception ex)
            {
                ShowError($"Error loading purchase returns: {ex.Message}", 2500);
            }
        });
    }

    private async Task OnSearch(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            // A new search starts again from the first page.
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
        _searchTerm = string.Empty;
        _currentPage = 1;
        await LoadData();
    }

    private void NavigateToCreate()
    {
        // The Type query parameter holds the PurchaseReturn value as an integer.
        Navigation.NavigateTo($"/purchases/new?Type={(int)PurchaseTypeEnum.PurchaseReturn}");
    }

    private void EditReturn(Guid id)
    {
        Navigation.NavigateTo($"/purchases/{id}/edit");
    }

    private void ViewReturn(Guid id)
    {
        Navigation.NavigateTo($"/purchases/{id}");
    }

    /// <summary>
    /// Any status not listed here maps to Color.Default.
    /// </summary>
    private Color GetStatusColor(StatusEnum status) => status switch
    {
        StatusEnum.Confirmed => Color.Success,
        StatusEnum.Draft => Color.Warning,
        StatusEnum.Cancelled => Color.Error,
        _ => Color.Default
    };
}
