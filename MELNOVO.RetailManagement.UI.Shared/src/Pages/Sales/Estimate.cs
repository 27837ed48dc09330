/*
 * Lists the sales records that count as estimates, keeps a running total of their value, and lets
 * the user search, edit, delete or convert them into tax invoices. OnInitializedAsync loads store
 * settings and then the full sales list, and FilterEstimates derives the visible list and total
 * from that cached list. Search, delete and convert all end by calling FilterEstimates, either
 * directly or through LoadEstimates, so the cached list stays the single source for what is shown.
 */
#nullable disable
namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    using MudBlazor;
    using MELNOVO.Common.Domain.APIs;
    using MELNOVO.RetailManagement.Domain;
    using MELNOVO.RetailManagement.Domain.DTOs;
    using MELNOVO.RetailManagement.UI.Shared.Common;
    using MELNOVO.RetailManagement.UI.Shared.Interfaces;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using System.Threading.Tasks;

    [Authorize]
    [Authorize(Policy = "SalesFeature.View")]
    [Route("/sales/estimate")]
    public partial class Estimate : BaseComponent
    {
        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;

        /// <summary>
        /// Unfiltered server result; the search filter is re-applied to this without another API
        /// call.
        /// </summary>
        private List<GetSales> _allSales = new();
        private List<GetSales> _estimates = new();
        private string _searchTerm = string.Empty;
        /// <summary>
        /// One-shot debounce timer for typed search; it is replaced on every key press.
        /// </summary>
        private System.Threading.Timer? _searchTimer;
        private decimal _totalValue;

        protected override async Task OnInitializedAsync()
        {
            await LoadStoreSettingsAsync(ApiService);
            await LoadEstimates();
        }

        private async Task LoadEstimates()
        {
            await RunBusy(async () =>
            {
                // Load all sales, then filter for Estimates (Quotation status, Retail type)
                var result = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                    "api/sales/ViewSalesList");

                // A failed call, a null response or null items all clear both lists, so stale rows
                // are not left on screen.
                if (result?.IsSuccess == true && result.Data?.Items != null)
                {
                    _allSales = result.Data.Items;
                    FilterEstimates();
                }
                else
                {
                    _allSales = new List<GetSales>();
                    _estimates = new List<GetSales>();
                    ShowError(result?.Message ?? "Failed to load estimates", 2500);
                }
            });
        }

        /// <summary>
        /// Only records with Status Confirmed and SalesType Proforma are kept, whatever the comment
        /// above says.
        /// </summary>
        private void FilterEstimates()
        {
            _estimates = _allSales
                .Where(s => s.Status == StatusEnum.Confirmed && s.SalesType == SalesTypeEnum.Proforma)
                .ToList();

            // The search is a case-insensitive substring match on the invoice number or party
            // name; for example "abc" matches an invoice number "XABC-1". A null Party matches on
            // invoice number only.
            if (!string.IsNullOrEmpty(_searchTerm))
            {
                var searchLower = _searchTerm.ToLowerInvariant();
                _estimates = _estimates
                    .Where(e => e.InvoiceNo.ToLowerInvariant().Contains(searchLower) ||
                               (e.Party?.Name.ToLowerInvariant().Contains(searchLower) ?? false))
                    .ToList();
            }

            // Sums GrandTotal over the filtered rows, so two matches of 100 and 250 give 350.
            _totalValue = _estimates.Sum(e => e.GrandTotal);
            // Needed because the timer path runs outside a normal UI event, where no re-render
            // happens automatically.
            StateHasChanged();
        }

        private async Task OnSearchValueChanged(string value)
        {
            // A null value becomes empty, which turns the text filter off and shows all estimates.
            _searchTerm = value ?? string.Empty;
            FilterEstimates();
        }

        private void OnSearchChanged(KeyboardEventArgs args)
        {
            // Enter cancels any pending debounce and filters at once.
            if (args.Key == "Enter")
            {
                _searchTimer?.Dispose();
                FilterEstimates();
                return;
            }

            _searchTimer?.Dispose();
            // Fires once after 500 ms (period Infinite), so filtering runs only after typing
            // pauses. The callback runs on a thread-pool thread, so InvokeAsync moves
            // FilterEstimates back onto the component's dispatcher before it touches state.
            _searchTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(() =>
                {
                    FilterEstimates();
                    return Task.CompletedTask;
                });
            }, null, 500, System.Threading.Timeout.Infinite);
        }

        private void NavigateToNewEstimate()
        {
            Navigation.NavigateTo("/sales/new?type=0");
        }

        private void EditEstimate(Guid id)
        {
            Navigation.NavigateTo($"/sales/{id}/edit");
        }

        /// <summary>
        /// Conversion works by creating a new tax invoice from the estimate's full details and then
        /// deleting the estimate; there is no server-side conversion call.
        /// </summary>
        private async Task ConvertToInvoice(Guid id)
        {
            // Only ids in the currently filtered list can be converted, so a row hidden by search
            // is ignored.
            var estimate = _estimates.FirstOrDefault(e => e.Id == id);
            if (estimate == null) return;

            var confirmed = await DialogService.ShowMessageBox(
                "Convert to Invoice",
                $"Convert estimate {estimate.InvoiceNo} to Tax Invoice?",
                yesText: "Convert", cancelText: "Cancel");

            if (confirmed == true)
            {
                await RunBusy(async () =>
                {
                    // First, get full estimate details
                    var detailResult = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/sales/ViewSalesDetail/{id}");
                    // If the detail fetch fails, nothing is created and no message is shown.
                    if (detailResult?.IsSuccess == true && detailResult.Data != null)
                    {
                        var fullEstimate = detailResult.Data;

                        // Create new sale as tax invoice
                        var newSale = new AddSales
                        {
                            PartyId = fullEstimate.PartyId,
                            SalesType = SalesTypeEnum.TaxInvoice,
                            IsFullyPaid = fullEstimate.PaidAmount >= fullEstimate.GrandTotal,
                            AdditionalDiscount = fullEstimate.AdditionalDiscount,
                            ApplyRoundOff = fullEstimate.RoundOff != 0,
                            Notes = fullEstimate.Notes,
                            SalesDetails = fullEstimate.SalesDetails?.Select(sd => new AddSalesDetail
                            {
                                ProductId = sd.ProductId,
                                Quantity = sd.Quantity,
                                UnitPrice = sd.UnitPrice,
                                TaxRate = sd.TaxRate,
                                DiscountPercentage = sd.DiscountPercentage
                            }).ToList() ?? new List<AddSalesDetail>(),
                            PaymentHistory = fullEstimate.PaymentHistory ?? new List<SalesPaymentHistoryDTO>()
                        };

                        var result = await ApiService.PostAsync<ResponseModel<GetSales>>("api/sales/AddSales", newSale);

                        if (result?.IsSuccess == true)
                        {
                            ShowSuccess("Estimate converted to invoice successfully", 1500);
                            // Delete the original estimate
                            await DeleteEstimateInternal(id);
                            await LoadEstimates();
                        }
                        else
                        {
                            ShowError(result?.Message ?? "Failed to convert estimate", 2500);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Asks for confirmation first; like conversion, it only acts on ids in the current
        /// filtered list.
        /// </summary>
        private async Task DeleteEstimate(Guid id)
        {
            var estimate = _estimates.FirstOrDefault(e => e.Id == id);
            if (estimate == null) return;

            var confirmed = await DialogService.ShowMessageBox(
                "Delete Estimate",
                $"Are you sure you want to delete estimate {estimate.InvoiceNo}?",
                yesText: "Delete", cancelText: "Cancel");

            if (confirmed == true)
            {
                await DeleteEstimateInternal(id);
            }
        }

        /// <summary>
        /// Shared by the delete and convert flows; on success it reloads the list itself.
        /// </summary>
        private async Task DeleteEstimateInternal(Guid id)
        {
            await RunBusy(async () =>
            {
                var result = await ApiService.DeleteAsync<ResponseModel<object>>($"api/sales/DeleteSales/{id}");

                if (result?.IsSuccess == true)
                {
                    ShowSuccess("Estimate deleted successfully", 1500);
                    await LoadEstimates();
                }
                else
                {
                    ShowError(result?.Message ?? "Failed to delete estimate", 2500);
                }
            });
        }
    }
}
