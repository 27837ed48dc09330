/*
 * Blazor page that fetches a trial balance for a date range from the accounting report API and
 * tracks which account rows are expanded. It loads once on initialization with default dates and
 * again whenever LoadReport is called. The date inputs only update the fields and do not reload
 * the report themselves.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    [Authorize]
    [Authorize(Policy = "ReportsFeature.AccountingReport")]
    [Route("/accounting/trial-balance")]
    public partial class TrialBalance : BaseComponent
    {
        [Inject] IAPIService ApiService { get; set; } = default!;

        private DateTime? _fromDate = FinancialYear.CurrentStart;
        private DateTime? _toDate = BusinessClock.Today;
        private TrialBalanceReport? _report;
        private readonly HashSet<Guid> _expanded = new();
        private GlHealthBanner? _banner;

        /// <summary>
        /// A null date formats as nothing, leaving that parameter empty after its equals sign.
        /// </summary>
        private string DownloadQuery =>
            $"fromDate={_fromDate:yyyy-MM-dd}&toDate={_toDate:yyyy-MM-dd}";

        protected override async Task OnInitializedAsync()
        {
            if (_fromDate.HasValue && _toDate.HasValue)
            {
                await LoadReport();
            }
        }

        private async Task LoadReport()
        {
            if (!_fromDate.HasValue || !_toDate.HasValue)
            {
                ShowError("Please select both from and to dates");
                return;
            }

            // Errors are reported inside RunBusy, so the banner refresh below runs after both
            // successful and failed loads.
            await RunBusy(async () =>
            {
                try
                {
                    var response = await ApiService.GetAsync<ResponseModel<TrialBalanceReport>>(
                        $"api/accountingreport/ViewTrialBalance?fromDate={_fromDate.Value:yyyy-MM-dd}&toDate={_toDate.Value:yyyy-MM-dd}");

                    // On failure the previously loaded report stays on screen.
                    if (response?.IsSuccess == true && response.Data != null)
                    {
                        _report = response.Data;
                        // The new report starts fully collapsed, since ids expanded in an earlier
                        // report may not exist in this one.
                        _expanded.Clear();
                    }
                    else
                    {
                        ShowError(response?.Message ?? "Failed to generate trial balance");
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error generating trial balance: " + ex.Message);
                }
            });

            if (_banner is not null) await _banner.RefreshAsync();
        }

        private void OnFromDateInputChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            // Blank or unparsable input is ignored and the last valid date is kept; parsing
            // follows the current culture.
            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var dt))
                _fromDate = dt;
        }

        private void OnToDateInputChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var dt))
                _toDate = dt;
        }

        private void ToggleRow(Guid accountId)
        {
            // Remove returns false when the id is absent, so a single lookup decides whether to
            // collapse or expand.
            if (!_expanded.Remove(accountId)) _expanded.Add(accountId);
        }

        private string FormatAmount(decimal amount) => amount.ToString("N2");

        /// <summary>
        /// Unlike FormatAmount, zero shows as a dash. For example, 1234.5 becomes "1,234.50" in a
        /// culture that groups digits with commas.
        /// </summary>
        private string Show(decimal amount) => amount == 0 ? "–" : amount.ToString("N2");
    }
}
