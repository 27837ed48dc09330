/*
 * Fetches a balance sheet as of a chosen date from the API and keeps it for display. On first load
 * it requests the report for the business clock's current date, and later loads run LoadReport
 * inside RunBusy, with failures reported through ShowError. Changing the date input only stores
 * the new date and does not reload.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using DomainBusinessClock = MELNOVO.RetailManagement.Domain.BusinessClock;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting;

[Authorize]
[Authorize(Policy = "ReportsFeature.AccountingReport")]
public partial class BalanceSheet : BaseComponent
{
    private DateTime? _asOnDate = DomainBusinessClock.Today;
    private BalanceSheetReport? _report;
    private GlHealthBanner? _banner;

    [Inject] private IAPIService ApiService { get; set; } = null!;

    /// <summary>
    /// A null date formats as empty, giving "asOnDate=".
    /// </summary>
    private string DownloadQuery => $"asOnDate={_asOnDate:yyyy-MM-dd}";

    protected override async Task OnInitializedAsync()
    {
        if (_asOnDate.HasValue)
            await LoadReport();
    }

    private async Task LoadReport()
    {
        if (!_asOnDate.HasValue) { ShowError("Please select as on date"); return; }
        await RunBusy(async () =>
        {
            try
            {
                var endpoint = $"api/accountingreport/ViewBalanceSheet?asOnDate={_asOnDate.Value:yyyy-MM-dd}";
                var response = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<BalanceSheetReport>>(endpoint);
                // A null response, a failed flag or missing data all keep the previous report and
                // show an error.
                if (response?.IsSuccess == true && response.Data != null)
                {
                    _report = response.Data;
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to generate Balance Sheet");
                }
            }
            catch (Exception ex)
            {
                ShowError($"Error generating Balance Sheet: {ex.Message}");
            }
        });
    }

    private void OnAsOnDateInputChanged(ChangeEventArgs e)
    {
        var value = e.Value?.ToString();
        // Blank or unparseable input is ignored, so the last valid date stays in place.
        if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var asOnDate))
        {
            _asOnDate = asOnDate;
        }
    }

    /// <summary>
    /// N2 adds group separators and two decimals, e.g. 1234.5 becomes "1,234.50" under an en-US
    /// culture.
    /// </summary>
    private string FormatAmount(decimal amount) => amount.ToString("N2");
}
