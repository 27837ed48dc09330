/*
 * Code-behind for an authorized profit and loss report page. On initialization it loads the report
 * for the span from the current financial year start to today. LoadReport checks that both dates
 * are set, calls the accounting report API inside RunBusy, and either stores the returned report
 * or shows an error. The date input handlers only change the range; the next LoadReport call uses
 * it, and DownloadQuery builds the same range as a query string.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.Common.Domain.APIs;
using MudBlazor;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    [Authorize]
    [Authorize(Policy = "ReportsFeature.AccountingReport")]
    public partial class ProfitAndLoss : BaseComponent
    {
        [Inject]
        private IAPIService ApiService { get; set; } = null!;
        private Domain.DTOs.ProfitAndLossReport? _report;
        private DateTime? _fromDate = Domain.FinancialYear.CurrentStart;
        private DateTime? _toDate = Domain.BusinessClock.Today;
        private SharedComponents.GlHealthBanner? _banner;
        /// <summary>
        /// Uses the same yyyy-MM-dd format as the view request; a null date leaves its value empty
        /// after the key.
        /// </summary>
        private string DownloadQuery => $"fromDate={_fromDate:yyyy-MM-dd}&toDate={_toDate:yyyy-MM-dd}";

        protected override async Task OnInitializedAsync()
        {
            if (_fromDate.HasValue && _toDate.HasValue) await LoadReport();
        }

        private async Task LoadReport()
        {
            if (!_fromDate.HasValue || !_toDate.HasValue)
            {
                ShowError("Please select both from and to dates");
                return;
            }
            await RunBusy(async () =>
            {
                try
                {
                    var response = await ApiService.GetAsync<ResponseModel<Domain.DTOs.ProfitAndLossReport>>(
                        $"api/accountingreport/ViewProfitAndLoss?fromDate={_fromDate.Value:yyyy-MM-dd}&toDate={_toDate.Value:yyyy-MM-dd}");
                    // On failure the previous _report is kept, so figures from an earlier range
                    // stay on screen.
                    if (response?.IsSuccess == true && response.Data != null) _report = response.Data;
                    else ShowError(response?.Message ?? "Failed to generate Profit & Loss report");
                }
                catch (Exception ex) { ShowError("Error generating Profit & Loss report: " + ex.Message); }
            });
        }

        private void OnFromDateInputChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            // Blank or unparseable text leaves the old date in place rather than clearing it, and
            // nothing reloads here.
            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var parsed)) _fromDate = parsed;
        }

        private void OnToDateInputChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var parsed)) _toDate = parsed;
        }

        /// <summary>
        /// N2 follows the current culture, so 1234.5 shows as "1,234.50" under en-US.
        /// </summary>
        private string FormatAmount(decimal amount) => amount.ToString("N2");
    }
}
