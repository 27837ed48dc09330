/*
 * Lets the user pick a paid plan for a billing-cycle tab and start a renew-or-upgrade payment for
 * it. On start, the caller's current billing cycle and count choose the first tab, the plan list
 * is fetched once into _allPlans, and FilterPlans derives _visiblePlans from it before a plan is
 * preselected. SetCycle repeats the filter-and-select step on each tab change. PayNow posts the
 * selected plan id and, when a payment URL comes back, closes the dialog and leaves the app for
 * that URL.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.UI.Shared.Components.Subscription
{
    public partial class RenewSubscriptionDialog : BaseComponent
    {
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

        [Parameter] public Guid CurrentPlanId { get; set; }
        [Parameter] public string CurrentBillingCycle { get; set; } = string.Empty;

        /// <summary>
        /// Only read when the cycle is not Monthly: 3 or more starts on the three-year tab,
        /// anything lower on the yearly tab.
        /// </summary>
        [Parameter] public int CurrentBillingCycleCount { get; set; } = 1;

        private List<PlanResponseDto> _allPlans = [];
        private List<PlanResponseDto> _visiblePlans = [];
        private CycleFilter _cycle = CycleFilter.Yearly;
        private Guid _selectedPlanId = Guid.Empty;
        private Guid _currentPlanId = Guid.Empty;
        private bool _processingPayment = false;
        private string? _errorMessage;

        private enum CycleFilter { Monthly, Yearly, ThreeYear }

        protected override async Task OnInitializedAsync()
        {
            _currentPlanId = CurrentPlanId;

            // A blank cycle keeps the default Yearly tab; any non-Monthly value, such as "Yearly"
            // with count 3, maps to ThreeYear.
            if (!string.IsNullOrWhiteSpace(CurrentBillingCycle))
            {
                if (CurrentBillingCycle.Equals("Monthly", StringComparison.OrdinalIgnoreCase))
                    _cycle = CycleFilter.Monthly;
                else if (CurrentBillingCycleCount >= 3)
                    _cycle = CycleFilter.ThreeYear;
                else
                    _cycle = CycleFilter.Yearly;
            }

            await RunBusy(async () =>
            {
                var res = await ApiService.GetAsync<ResponseModel<IEnumerable<PlanResponseDto>>>(
                    "api/subscription/GetAvailablePlans");
                // Zero-priced plans and plans whose name contains "trial" in any case are dropped;
                // on a failed call _allPlans stays empty and no plans show.
                if (res?.IsSuccess == true && res.Data != null)
                    _allPlans = res.Data
                        .Where(p => p.Price > 0 && !p.Name.Contains("trial", StringComparison.OrdinalIgnoreCase))
                        .OrderBy(p => p.DisplayOrder)
                        .ThenBy(p => p.Price)
                        .ToList();
            });
            // Must follow the load, since _visiblePlans is derived only from _allPlans.
            FilterPlans();

            // Pre-select current plan if visible, otherwise first available
            if (_visiblePlans.Any(p => p.Id == _currentPlanId))
                _selectedPlanId = _currentPlanId;
            else if (_visiblePlans.Count > 0)
                _selectedPlanId = _visiblePlans[0].Id;
        }

        private void SetCycle(CycleFilter cycle)
        {
            _cycle = cycle;
            FilterPlans();
            // The current plan wins whenever it is in the tab; an empty tab clears the selection,
            // so PayNow then returns at once.
            if (_visiblePlans.Any(p => p.Id == _currentPlanId))
                _selectedPlanId = _currentPlanId;
            else if (_visiblePlans.Count > 0)
                _selectedPlanId = _visiblePlans[0].Id;
            else
                _selectedPlanId = Guid.Empty;
        }

        private void FilterPlans()
        {
            // The Yearly tab takes only a count of exactly 1 and ThreeYear takes 3 or more, so a
            // yearly plan with count 2 shows in neither.
            _visiblePlans = _cycle switch
            {
                CycleFilter.Monthly => _allPlans.Where(p =>
                    p.BillingCycle.Equals("Monthly", StringComparison.OrdinalIgnoreCase)).ToList(),
                CycleFilter.Yearly => _allPlans.Where(p =>
                    p.BillingCycle.Equals("Yearly", StringComparison.OrdinalIgnoreCase) &&
                    p.BillingCycleCount == 1).ToList(),
                CycleFilter.ThreeYear => _allPlans.Where(p =>
                    p.BillingCycle.Equals("Yearly", StringComparison.OrdinalIgnoreCase) &&
                    p.BillingCycleCount >= 3).ToList(),
                _ => _allPlans
            };
        }

        private void SelectPlan(Guid planId) => _selectedPlanId = planId;

        private string GetCycleLabel(PlanResponseDto plan)
        {
            if (plan.BillingCycle.Equals("Monthly", StringComparison.OrdinalIgnoreCase))
                return "mo";
            return plan.BillingCycleCount >= 3 ? "3 yr" : "yr";
        }

        private static decimal? GetMonthlyEquivalent(PlanResponseDto plan)
        {
            if (plan.BillingCycle.Equals("Monthly", StringComparison.OrdinalIgnoreCase))
                return null; // same as displayed price
            // Total months covered: a yearly plan with count 3 and price 360 gives 360 / 36 =
            // 10.00 per month.
            var total = (decimal)plan.BillingCycleCount * 12;
            return Math.Round(plan.Price / total, 2);
        }

        private async Task PayNow()
        {
            if (_selectedPlanId == Guid.Empty) return;
            _errorMessage = null;
            _processingPayment = true;

            try
            {
                var res = await ApiService.PostAsync<ResponseModel<StartPurchaseResponseDto>>(
                    "api/inapppurchase/RenewOrUpgrade",
                    new { PlanId = _selectedPlanId });

                // Both success and a non-blank URL are needed; otherwise the server message, or
                // the fixed text when it is null, is shown.
                if (res?.IsSuccess == true && !string.IsNullOrWhiteSpace(res.Data?.PaymentUrl))
                {
                    MudDialog?.Close();
                    // forceLoad makes the browser do a full load of the payment URL rather than
                    // route it inside the app.
                    Navigation.NavigateTo(res.Data.PaymentUrl, forceLoad: true);
                    return;
                }

                _errorMessage = res?.Message ?? "Unable to start payment. Please try again.";
            }
            finally
            {
                // Runs on every path, including after navigation and when the post throws, whose
                // exception still propagates.
                _processingPayment = false;
            }
        }

        private void Cancel() => MudDialog?.Cancel();
    }
}
