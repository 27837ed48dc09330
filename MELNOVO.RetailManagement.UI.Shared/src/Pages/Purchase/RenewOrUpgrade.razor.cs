/*
 * Renders a page for choosing a plan to renew or upgrade a subscription, and starts checkout for
 * the chosen plan. OnInitializedAsync first loads the current subscription context and then the
 * paid plans, deriving the billing-cycle tabs and the default tab from those plans.
 * BuildRenderTree shows an active-plan banner, the cycle tabs and one card per plan in the
 * selected cycle, each built by RenderPlanCard from the static pricing and feature helpers. A
 * card's button calls StartCheckout, which posts the plan id and, given a payment URL, leaves the
 * app for it with a full page load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchase
{
    [Authorize]
    [Route("/purchase/renew-or-upgrade")]
    public class RenewOrUpgrade : BaseComponent
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private IAPIService ApiService { get; set; }

        /// <summary>
        /// Paid plans only, sorted by DisplayOrder then Price. The list is empty until
        /// OnInitializedAsync succeeds and stays empty if loading fails, which drives the "No plans
        /// available" message.
        /// </summary>
        private List<PlanResponseDto> _plans = new();
        /// <summary>
        /// Distinct cycle keys from GetCycleKey, ordered Monthly, Yearly, 3Year, then anything
        /// else. A tab row appears only when there are two or more.
        /// </summary>
        private List<string> _availableCycles = new();
        /// <summary>
        /// Compared case-insensitively against GetCycleKey of each plan. It is replaced after load,
        /// and a tab click changes it.
        /// </summary>
        private string _selectedCycle = "Yearly";
        /// <summary>
        /// Ids of plans whose full feature list is shown. ToggleFeatureExpanded adds and removes
        /// them, and it persists across re-renders.
        /// </summary>
        private readonly HashSet<Guid> _expandedFeaturePlans = new();
        /// <summary>
        /// Non-null only while a StartCheckout request is in flight. It marks which card shows the
        /// spinner and makes any further checkout click a no-op.
        /// </summary>
        private Guid? _processingPlanId;

        // Existing-plan context — computed once in OnInitializedAsync from
        // SubscriptionDetailsResponse and used purely for informational notes
        // on each card.
        private bool _hasActivePlan;
        private DateTime? _currentEnd;
        private Guid? _currentPlanId;
        /// <summary>
        /// Compared with each plan's Price in GetPlanChangeMessage to word the note as an upgrade
        /// or a downgrade. It stays 0 when subscription details fail to load.
        /// </summary>
        private decimal _currentPlanPrice;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Renew or Upgrade Your Plan")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "width:100%;max-width:960px;padding:1.5rem 1rem;");
            builder.AddMarkupContent(5, "<div class=\"mb-4\"><h5 class=\"mb-1\">Renew or Upgrade Your Plan</h5>\r\n        <p class=\"text-muted mb-0\">Select a plan to continue. You'll be redirected to a secure payment page.</p></div>");

            // The banner needs both an active paid plan and a known expiry date; a missing
            // ExpiryDate hides it even for an active plan.
            if (_hasActivePlan && _currentEnd.HasValue)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "alert alert-info py-2 px-3 small mb-3");
                builder.AddMarkupContent(8, "Your current plan is active until ");
                builder.OpenElement(9, "strong");
                builder.AddContent(10, _currentEnd.Value.ToString("dd MMM yyyy"));
                builder.CloseElement();
                builder.AddMarkupContent(11, ".\r\n            Any plan you choose now will be ");
                builder.AddMarkupContent(12, "<strong>scheduled</strong> to start when your current plan ends —\r\n            your current plan keeps working until then.\r\n        ");
                builder.CloseElement();
            }

            // IsBusy is read from the base component; here it covers the whole load in
            // OnInitializedAsync, which runs inside RunBusy.
            if (IsBusy)
            {
                builder.AddMarkupContent(13, "<div class=\"progress mb-3\" style=\"height:4px;\"><div class=\"progress-bar progress-bar-striped progress-bar-animated w-100\"></div></div>");
            }

            // While busy with no plans, neither branch renders, so only the progress bar shows.
            // After a failed load, the message appears together with the error from ShowError.
            if (_plans.Count == 0 && !IsBusy)
            {
                builder.AddMarkupContent(14, "<div class=\"alert alert-info\"><strong>No plans available</strong> — Plans are currently loading. Please refresh or contact support.\r\n        </div>");
            }
            else if (_availableCycles.Count > 0)
            {
                // With a single cycle the tabs are skipped, and that cycle is already selected by
                // OnInitializedAsync, so its cards still render.
                if (_availableCycles.Count > 1)
                {
                    RenderCycleTabs(builder);
                }

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "row g-3");
                // The filter is re-evaluated on every render, so a tab click shows the new cycle's
                // cards on the next render without rebuilding _plans.
                foreach (var plan in PlansForSelectedCycle)
                {
                    RenderPlanCard(builder, plan);
                }
                builder.CloseElement();
            }

            builder.AddMarkupContent(17, "<div class=\"mt-4 text-center\"><p class=\"text-muted small\">\r\n            Have questions? <a href=\"mailto:support@retail-app.example\">Contact our support team</a></p></div>");
            builder.CloseElement();
        }

        private void RenderCycleTabs(RenderTreeBuilder builder)
        {
            // The region gives this helper its own sequence-number scope, so its numbers can
            // restart at 0 without clashing with the caller's. The li elements repeat the same
            // numbers per iteration and are matched by position.
            builder.OpenRegion(0);
            builder.OpenElement(1, "ul");
            builder.AddAttribute(2, "class", "nav detail-tabs mb-3");
            foreach (var cycle in _availableCycles)
            {
                // The click lambda captures this per-iteration copy, so each tab sets its own
                // cycle.
                var key = cycle;
                builder.OpenElement(3, "li");
                builder.AddAttribute(4, "class", "nav-item");
                builder.OpenElement(5, "a");
                builder.AddAttribute(6, "class", "nav-link " + (_selectedCycle == key ? "active" : ""));
                builder.AddAttribute(7, "href", "#");
                // Suppresses the browser's default handling of href="#", so clicking a tab doesn't
                // navigate or scroll.
                builder.AddEventPreventDefaultAttribute(8, "onclick", true);
                // Because the callback's receiver is this component, the component re-renders
                // after the handler sets _selectedCycle.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _selectedCycle = key; }));
                builder.AddContent(10, GetCycleLabelFromKey(key));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds one Bootstrap column card for a plan: optional Popular badge, name,
        /// struck-through list price, price lines, description, feature list with a show-more
        /// toggle, change note and checkout button. It is wrapped in a region for the same
        /// sequence-number reason as the tab helper.
        /// </summary>
        private void RenderPlanCard(RenderTreeBuilder builder, PlanResponseDto plan)
        {
            // Matches GetCycleKey's "3Year" rule: Yearly with a BillingCycleCount of 3 or more.
            var isThreeYear = plan.BillingCycleCount >= 3 && string.Equals(plan.BillingCycle, "Yearly", StringComparison.OrdinalIgnoreCase);
            // The expression reduces to "BillingCycle is Yearly", whatever the count, so every
            // yearly and three-year card gets the strike-through and badge, and monthly cards
            // never do.
            var showDiscount = (string.Equals(plan.BillingCycle, "Yearly", StringComparison.OrdinalIgnoreCase) && !isThreeYear) || isThreeYear;
            // Price scaled by 1.2 and rounded to a whole number, e.g. 10,000 gives 12,000 and
            // 9,999 gives 11,998.8, which rounds to 11,999.
            var listPrice = Math.Round(plan.Price * 1.2m, 0);
            var yearlyEquivalent = GetYearlyEquivalent(plan);
            var monthlyEquivalent = GetMonthlyEquivalent(plan);

            builder.OpenRegion(0);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "col-12 col-md-6 col-lg-4");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card border h-100 " + (plan.IsPopular ? "border-primary" : ""));
            builder.AddAttribute(5, "style", "position:relative;");

            if (plan.IsPopular)
            {
                builder.AddMarkupContent(6, "<div class=\"badge bg-primary position-absolute top-0 start-50 translate-middle\" style=\"white-space:nowrap;\">Popular</div>");
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body d-flex flex-column");
            builder.AddAttribute(9, "style", "padding:1rem;");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "fw-semibold mb-2 mt-1");
            builder.AddContent(12, plan.Name);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "mb-1");
            if (showDiscount)
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "text-muted text-decoration-line-through me-1");
                builder.AddAttribute(17, "style", "font-size:0.85rem;");
                builder.AddMarkupContent(18, "₹");
                builder.AddContent(19, listPrice.ToString("N0"));
                builder.CloseElement();
                builder.AddMarkupContent(20, "\r\n                                    ");
                builder.AddMarkupContent(21, "<span class=\"badge bg-success-subtle text-success border border-success-subtle\" style=\"font-size:0.7rem;\">20% off</span>");
            }
            builder.CloseElement();

            // Non-monthly plans lead with a per-month figure and add a "billed" line with the full
            // price. Monthly plans get null here and fall to the else branch, which shows the raw
            // price per month plus an empty spacer div.
            if (monthlyEquivalent.HasValue)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "mb-1");
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "fs-4 fw-bold");
                builder.AddMarkupContent(26, "₹");
                builder.AddContent(27, monthlyEquivalent.Value.ToString("N2"));
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                                    ");
                builder.AddMarkupContent(29, "<span class=\"text-muted small\"> / month</span>");
                builder.CloseElement();

                // Only three-year plans get a per-year line, since GetYearlyEquivalent is null for
                // every other plan.
                if (yearlyEquivalent.HasValue)
                {
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "text-muted");
                    builder.AddAttribute(32, "style", "font-size:0.8rem;");
                    builder.AddMarkupContent(33, "₹");
                    builder.AddContent(34, yearlyEquivalent.Value.ToString("N0"));
                    builder.AddContent(35, " / year");
                    builder.CloseElement();
                }

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "text-muted mb-3");
                builder.AddAttribute(38, "style", "font-size:0.78rem;");
                builder.AddMarkupContent(39, "₹");
                builder.AddContent(40, plan.Price.ToString("N0"));
                builder.AddContent(41, " billed / ");
                builder.AddContent(42, GetCycleSuffix(plan));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "mb-1");
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "fs-4 fw-bold");
                builder.AddMarkupContent(47, "₹");
                builder.AddContent(48, plan.Price.ToString("N0"));
                builder.CloseElement();
                builder.AddMarkupContent(49, "\r\n                                    ");
                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "text-muted small");
                builder.AddContent(52, " / ");
                builder.AddContent(53, GetCycleSuffix(plan));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(54, "\r\n                                <div class=\"mb-3\"></div>");
            }

            if (!string.IsNullOrWhiteSpace(plan.Description))
            {
                builder.OpenElement(55, "p");
                builder.AddAttribute(56, "class", "text-muted small mb-3");
                builder.AddContent(57, plan.Description);
                builder.CloseElement();
            }

            // Sorted by DisplayOrder into a new list on each render; the source collection is not
            // reordered.
            var features = plan.Features.OrderBy(f => f.DisplayOrder).ToList();
            var expanded = _expandedFeaturePlans.Contains(plan.Id);

            builder.OpenElement(58, "ul");
            builder.AddAttribute(59, "class", "list-unstyled small flex-fill mb-1");
            for (var index = 0; index < features.Count; index++)
            {
                var feature = features[index];
                var included = IsFeatureIncluded(feature);
                // Rows past the first VisibleFeatureRowCount are skipped unless this plan is
                // expanded. With 10 features and the plan collapsed, indexes 7 to 9 are skipped.
                if (index >= VisibleFeatureRowCount && !expanded)
                {
                    continue;
                }

                builder.OpenElement(60, "li");
                builder.AddAttribute(61, "class", "d-flex justify-content-between align-items-center border-bottom py-2 " + (!included ? "text-muted" : ""));
                builder.OpenElement(62, "span");
                builder.OpenElement(63, "i");
                builder.AddAttribute(64, "class", "bi " + (included ? "bi-check-circle-fill text-success" : "bi-x-circle text-secondary") + " me-1");
                builder.CloseElement();
                builder.AddMarkupContent(65, "\r\n                                            ");
                builder.AddContent(66, feature.DisplayName);
                builder.CloseElement();
                // Excluded features show only the cross icon and muted name, with no value column.
                if (included)
                {
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "class", "fw-semibold text-primary");
                    builder.AddContent(69, FeatureValueDisplay(feature));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // The toggle appears only above the threshold. With 10 features the collapsed label
            // reads "Show 3 more", and it switches to "Show less" once expanded.
            if (features.Count > VisibleFeatureRowCount)
            {
                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "type", "button");
                builder.AddAttribute(72, "class", "btn btn-link btn-sm p-0 mb-3 text-decoration-none");
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ToggleFeatureExpanded(plan.Id); }));
                builder.AddContent(74, expanded ? "Show less" : $"Show {features.Count - VisibleFeatureRowCount} more");
                builder.AddMarkupContent(75, "\r\n                                    ");
                builder.OpenElement(76, "i");
                builder.AddAttribute(77, "class", "bi " + (expanded ? "bi-chevron-up" : "bi-chevron-down") + " ms-1");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Empty unless an active plan with an expiry date was loaded, in which case every card
            // gets a renew, upgrade or downgrade note.
            var changeMessage = GetPlanChangeMessage(plan);
            if (!string.IsNullOrEmpty(changeMessage))
            {
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "small text-muted mb-2");
                builder.AddMarkupContent(80, "<i class=\"bi bi-calendar-event me-1\"></i>");
                builder.AddContent(81, changeMessage);
                builder.CloseElement();
            }

            var isProcessing = _processingPlanId == plan.Id;

            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "class", "btn " + (plan.IsPopular ? "btn-primary" : "btn-outline-primary") + " btn-sm w-100");
            // Only the processing card's button and busy periods disable buttons; other cards stay
            // clickable during checkout, but StartCheckout ignores those clicks.
            builder.AddAttribute(84, "disabled", isProcessing || IsBusy);
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartCheckout(plan.Id)));
            if (_processingPlanId == plan.Id)
            {
                builder.AddMarkupContent(86, "<span class=\"spinner-border spinner-border-sm me-2\"></span>\r\n                                    ");
                builder.AddMarkupContent(87, "<span>Processing…</span>");
            }
            else
            {
                builder.AddMarkupContent(88, "<span>Choose Plan</span>");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Maps a plan to its tab key. Yearly with a count of 3 or more becomes "3Year", Yearly
        /// with a count of 1 becomes "Yearly", and other cycles pass through unchanged.
        /// </summary>
        private static string GetCycleKey(PlanResponseDto p)
        {
            if (string.Equals(p.BillingCycle, "Yearly", StringComparison.OrdinalIgnoreCase)
                && p.BillingCycleCount >= 3)
            {
                return "3Year";
            }

            return p.BillingCycle;
        }

        /// <summary>
        /// Keeps the DisplayOrder/Price order of _plans and matches keys case-insensitively, so a
        /// "yearly" plan still appears under the "Yearly" tab.
        /// </summary>
        private IEnumerable<PlanResponseDto> PlansForSelectedCycle =>
            _plans.Where(p => string.Equals(GetCycleKey(p), _selectedCycle, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Feature considered "included" when it's unlimited, has no ceiling, or has a positive ceiling; ceilings of zero
        /// mean the feature isn't available on this plan, so we show a cross instead of a checkmark.
        /// </summary>
        private static bool IsFeatureIncluded(PlanFeatureResponseDto f)
        {
            if (f.IsUnlimited || !f.Limit.HasValue)
            {
                return true;
            }

            // Any non-positive limit counts as excluded, zero and negative alike.
            return f.Limit > 0;
        }

        /// <summary>
        /// Returns "∞" for unlimited or limitless features and the limit with culture group
        /// separators otherwise, e.g. a limit of 5000 gives "5,000" under an English culture.
        /// </summary>
        private static string FeatureValueDisplay(PlanFeatureResponseDto f)
        {
            if (!IsFeatureIncluded(f))
            {
                return string.Empty;
            }

            if (f.IsUnlimited || !f.Limit.HasValue)
            {
                return "∞";
            }

            return f.Limit.Value.ToString("N0");
        }

        /// <summary>
        /// With 7, a plan with 7 or fewer features never shows the toggle.
        /// </summary>
        private const int VisibleFeatureRowCount = 7;

        /// <summary>
        /// HashSet.Add returns false when the id is already present, so one call either adds or
        /// removes it.
        /// </summary>
        private void ToggleFeatureExpanded(Guid planId)
        {
            if (!_expandedFeaturePlans.Add(planId))
            {
                _expandedFeaturePlans.Remove(planId);
            }
        }

        /// <summary>
        /// Both requests run in one try block: subscription details first, then plans. A failed
        /// details response is ignored silently, but an exception there skips plan loading and goes
        /// straight to the error message.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await RunBusy(async () =>
            {
                try
                {
                    var current = await ApiService.GetAsync<ResponseModel<SubscriptionDetailsResponse>>("api/subscription/GetSubscriptionDetails");
                    // Without a successful response the context fields keep false, null and 0, so
                    // no banner and no change notes appear.
                    if (current?.IsSuccess == true && current.Data != null)
                    {
                        // Status is matched case-insensitively, and free or trial subscriptions
                        // never count as active.
                        _hasActivePlan = string.Equals(current.Data.Status, "active", StringComparison.OrdinalIgnoreCase)
                            && !current.Data.IsFreeOrTrial;
                        _currentEnd = current.Data.ExpiryDate;
                        _currentPlanId = current.Data.CurrentPlanId;
                        _currentPlanPrice = current.Data.CurrentPlanPrice;
                    }

                    var response = await ApiService.GetAsync<ResponseModel<IEnumerable<PlanResponseDto>>>("api/subscription/GetAvailablePlans");
                    if (response?.IsSuccess == true && response.Data != null)
                    {
                        // Exclude free/zero-price plans and order by the backend
                        // DisplayOrder, then price ascending as a tie-breaker.
                        _plans = response.Data
                            .Where(p => p.Price > 0)
                            .OrderBy(p => p.DisplayOrder)
                            .ThenBy(p => p.Price)
                            .ToList();
                        // Keys are de-duplicated case-insensitively, keeping the first spelling
                        // seen, then ordered by the switch rank. Unknown keys rank 3 and keep
                        // their relative order, since OrderBy is stable.
                        _availableCycles = _plans
                            .Select(GetCycleKey)
                            .Distinct(StringComparer.OrdinalIgnoreCase)
                            .OrderBy(c => c switch
                            {
                                var cycle when string.Equals(cycle, "Monthly", StringComparison.OrdinalIgnoreCase) => 0,
                                var cycle when string.Equals(cycle, "Yearly", StringComparison.OrdinalIgnoreCase) => 1,
                                var cycle when string.Equals(cycle, "3Year", StringComparison.OrdinalIgnoreCase) => 2,
                                _ => 3
                            })
                            .ToList();

                        // Yearly is preferred when present; otherwise the first tab in rank order
                        // is chosen. An empty list falls back to "Yearly", which matches no plan.
                        _selectedCycle = _availableCycles.Contains("Yearly", StringComparer.OrdinalIgnoreCase)
                            ? "Yearly"
                            : _availableCycles.FirstOrDefault() ?? "Yearly";
                    }
                    else
                    {
                        // Only a failed plans response reports an error. A null response falls
                        // back to the default text.
                        ShowError(response?.Message ?? "Failed to load available plans", 2500);
                    }
                }
                catch (Exception ex)
                {
                    ShowError($"Error loading plans: {ex.Message}", 2500);
                }
            });
        }

        private async Task StartCheckout(Guid planId)
        {
            // Blocks a second checkout, from any card, while one request is in flight.
            if (_processingPlanId.HasValue)
            {
                return;
            }

            _processingPlanId = planId;

            try
            {
                // The body carries only PlanId; the page sends no cycle or price, so the server
                // decides the amount.
                var response = await ApiService.PostAsync<ResponseModel<StartPurchaseResponseDto>>(
                    "api/inapppurchase/RenewOrUpgrade",
                    new { PlanId = planId });

                if (response?.IsSuccess == true)
                {
                    // Success alone is not enough: without a PaymentUrl the code falls through to
                    // ShowError, showing the server's message.
                    if (!string.IsNullOrWhiteSpace(response.Data?.PaymentUrl))
                    {
                        // forceLoad makes a full browser navigation, so the payment page loads
                        // outside the Blazor router, and the early return skips the error path.
                        Navigation.NavigateTo(response.Data.PaymentUrl, forceLoad: true);
                        return;
                    }
                }

                ShowError(response?.Message ?? "Unable to start payment. Please try again.", 2500);
            }
            catch (Exception ex)
            {
                ShowError($"Payment initiation failed: {ex.Message}", 2500);
            }
            finally
            {
                // Runs on every path, including after NavigateTo, so the spinner clears and
                // checkout is re-enabled whenever the page stays.
                _processingPlanId = null;
            }
        }

        /// <summary>
        /// Turns a tab key into its label. Only "3Year" is reworded, and unknown keys are shown as
        /// they are.
        /// </summary>
        private static string GetCycleLabelFromKey(string key) => key switch
        {
            _ when string.Equals(key, "Monthly", StringComparison.OrdinalIgnoreCase) => "Monthly",
            _ when string.Equals(key, "Yearly", StringComparison.OrdinalIgnoreCase) => "Yearly",
            _ when string.Equals(key, "3Year", StringComparison.OrdinalIgnoreCase) => "3 Years",
            _ => key
        };

        /// <summary>
        /// Returns "month" for Monthly and "3 years" for Yearly with a count of 3 or more.
        /// Everything else gets "year", including any unrecognized cycle.
        /// </summary>
        private static string GetCycleSuffix(PlanResponseDto plan) =>
            string.Equals(plan.BillingCycle, "Monthly", StringComparison.OrdinalIgnoreCase) ? "month" :
            (plan.BillingCycleCount >= 3 && string.Equals(plan.BillingCycle, "Yearly", StringComparison.OrdinalIgnoreCase)) ? "3 years" :
            "year";

        /// <summary>
        /// For three-year plans, Price divided by the count and rounded to a whole number, e.g.
        /// 30,000 over 3 gives 10,000; for all other plans it is null.
        /// </summary>
        private static decimal? GetYearlyEquivalent(PlanResponseDto plan) =>
            (plan.BillingCycleCount >= 3 && string.Equals(plan.BillingCycle, "Yearly", StringComparison.OrdinalIgnoreCase))
                ? Math.Round(plan.Price / plan.BillingCycleCount, 0)
                : (decimal?)null;

        /// <summary>
        /// Monthly returns null so the card shows the raw monthly price. A three-year plan at
        /// 36,000 with count 3 gives 36,000 / 36 = 1,000.00, and any other plan divides by 12, so
        /// 12,000 gives 1,000.00.
        /// </summary>
        private static decimal? GetMonthlyEquivalent(PlanResponseDto plan)
        {
            if (string.Equals(plan.BillingCycle, "Monthly", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (plan.BillingCycleCount >= 3 && string.Equals(plan.BillingCycle, "Yearly", StringComparison.OrdinalIgnoreCase))
            {
                return Math.Round(plan.Price / ((decimal)plan.BillingCycleCount * 12), 2);
            }

            return Math.Round(plan.Price / 12, 2);
        }

        /// <summary>
        /// Returns an informational note describing what will happen if <paramref name="plan"/> is
        /// chosen while an active plan still has runway left: the chosen plan is scheduled to start
        /// when the current term ends, explained as a renewal, upgrade or downgrade.
        /// </summary>
        private string GetPlanChangeMessage(PlanResponseDto plan)
        {
            // Notes appear only alongside the banner condition, so both show or hide together.
            if (!_hasActivePlan || !_currentEnd.HasValue)
            {
                return string.Empty;
            }

            var when = _currentEnd.Value.ToString("dd MMM yyyy");

            // Choosing the plan already held is worded as a renewal regardless of price.
            if (_currentPlanId.HasValue && _currentPlanId.Value == plan.Id)
            {
                return $"Renews on {when} (added to your current term).";
            }

            // Only a strictly higher price counts as an upgrade. Against a current price of 1,000,
            // a plan at 1,500 is an upgrade, while 1,000 or 800 is labeled a downgrade.
            if (plan.Price > _currentPlanPrice)
            {
                return $"Upgrade — scheduled to start on {when}.";
            }

            return $"Downgrade — scheduled to start on {when}.";
        }
    }
}
