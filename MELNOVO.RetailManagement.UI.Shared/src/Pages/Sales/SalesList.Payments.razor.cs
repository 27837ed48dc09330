/*
 * Deletes a sale payment after the user confirms it, then refreshes the open sale's detail and the
 * sales list so balances match the server. It also releases the search timer when the component is
 * disposed.
 */
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales;

public partial class SalesList : BaseComponent
{
    private async Task DeletePayment(Guid paymentId)
    {
        bool? confirmed = await DialogService.ShowMessageBox(
            "Delete Payment",
            "Are you sure you want to delete this payment? This will restore the outstanding balance.",
            yesText: "Delete",
            cancelText: "Cancel");

        // Anything other than true aborts, including null when the dialog is dismissed without
        // choosing.
        if (confirmed != true) return;

        await RunBusy(async () =>
        {
            try
            {
                var result = await ApiService.DeleteAsync<MELNOVO.Common.Domain.APIs.ResponseModel<bool>>($"api/sales/DeletePayment/{paymentId}");
                if (result?.IsSuccess == true)
                {
                    ShowSuccess("Payment deleted successfully", 1500);
                    // Reload selected sale detail
                    if (_selectedSale != null)
                    {
                        // The detail is fetched again so the open panel shows the restored
                        // balance. If this fetch fails, the previous _selectedSale stays shown.
                        var saleResult = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<GetSales>>(
                            $"api/sales/ViewSalesDetail/{_selectedSale.Id}");
                        if (saleResult?.IsSuccess == true)
                            _selectedSale = saleResult.Data;
                    }
                    // The list reloads whether or not the detail refresh succeeded.
                    await LoadSales();
                }
                else
                {
                    ShowError(result?.Message ?? "Failed to delete payment", 2500);
                }
            }
            catch (Exception ex)
            {
                // Also catches failures from the detail and list reloads, not only from the
                // delete.
                ShowError($"Error deleting payment: {ex.Message}", 2500);
            }
        });
    }

    public override async ValueTask DisposeAsync()
    {
        // The timer may never have been created, so it is null-checked.
        _searchTimer?.Dispose();
        _isMobileSaleDetailOpen = false;
        await ValueTask.CompletedTask;
    }
}
