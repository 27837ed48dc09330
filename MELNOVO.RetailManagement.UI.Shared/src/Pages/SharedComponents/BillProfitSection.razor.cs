/*
 * Shows a collapsible card with one bill's profit breakdown, wrapped in an AuthorizeView so it
 * appears only to users who meet the ReportsFeature.AccountingReport policy. Nothing is fetched
 * until the user opens the card: ToggleAsync then calls LoadAsync, which requests a BillProfit
 * from api/sales/ViewBillProfit/{SaleId} and stores it, or an error message, in the component's
 * fields. BuildCard reads those fields to choose one of four panel states: calculating, error, not
 * applicable, or the figures. OnParametersSetAsync reloads when the parent switches SaleId while
 * the card is open, and _loadedFor lets a reopened card skip a new request for the same bill.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    // Profit on one bill, for a signed-in user with the accounting report.
    public class BillProfitSection : BaseComponent
    {
        /// <summary>
        /// Used only by LoadAsync to fetch the profit figures.
        /// </summary>
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Parameter, EditorRequired] public Guid SaleId { get; set; }

        /// <summary>
        /// Whether the panel is expanded; it starts collapsed, so nothing loads on first render.
        /// </summary>
        private bool _open;
        private bool _loading;
        private string? _error;
        private BillProfit? _profit;
        /// <summary>
        /// The SaleId of the last successful load. It is set only on success, so after a failed
        /// load the next open tries again.
        /// </summary>
        private Guid _loadedFor;
        /// <summary>
        /// The SaleId seen at the previous parameter set; OnParametersSetAsync compares against it
        /// to detect a switch to another bill.
        /// </summary>
        private Guid _lastSaleId;

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Whether or not the first call counts as a change, the card starts closed, so no
            // request goes out before the user opens it.
            bool changed = _lastSaleId != SaleId;
            _lastSaleId = SaleId;
            // A closed card is not reloaded here. ToggleAsync notices that _loadedFor differs from
            // SaleId the next time the card opens.
            if (changed && _open)
                await LoadAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "ReportsFeature.AccountingReport");
            // The AuthenticationState argument is ignored; the fragment only renders the card when
            // the policy passes. With no NotAuthorized content, other users see nothing.
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment<AuthenticationState>)(_ => BuildCard));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers restart at 0 because this is a separate render fragment from
        /// BuildRenderTree.
        /// </summary>
        private void BuildCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card border mt-2 d-print-none rm-profit-card");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "btn btn-light w-100 d-flex justify-content-between align-items-center text-start py-2");
            // Mirrors _open so assistive technology can tell whether the panel is expanded.
            builder.AddAttribute(5, "aria-expanded", _open);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
            builder.AddMarkupContent(7, "<span class=\"fw-semibold\">Profit on this bill</span>");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "text-muted small");
            builder.AddContent(10, _open ? "Hide" : "Show");
            builder.CloseElement();
            builder.CloseElement();

            if (_open)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "p-3 pt-2");
                // The branches are checked in a fixed order: loading, error, not applicable,
                // figures. LoadAsync clears _profit before fetching, so old figures never show
                // during a reload.
                if (_loading)
                {
                    builder.AddMarkupContent(13, "<div class=\"text-muted small\">Calculating…</div>");
                }
                else if (_error != null)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "text-danger small");
                    builder.AddContent(16, _error);
                    builder.CloseElement();
                }
                else if (_profit is { Applicable: false })
                {
                    builder.AddMarkupContent(17, "<div class=\"text-muted small\">Profit is shown only for active tax invoices.</div>");
                }
                else if (_profit != null)
                {
                    builder.OpenElement(18, "dl");
                    builder.AddAttribute(19, "class", "row mb-1 small");

                    builder.AddMarkupContent(20, "<dt class=\"col-7 fw-normal\">Sale value (before GST)</dt>");
                    builder.OpenElement(21, "dd");
                    builder.AddAttribute(22, "class", "col-5 text-end mb-1");
                    builder.AddContent(23, Money(_profit.TaxableAmount));
                    builder.CloseElement();

                    builder.AddMarkupContent(24, "<dt class=\"col-7 fw-normal\">Cost of goods</dt>");
                    builder.OpenElement(25, "dd");
                    builder.AddAttribute(26, "class", "col-5 text-end mb-1");
                    // The minus sign is only text. The component does no arithmetic, and the
                    // Profit row shows the server's own figure rather than a sum of these rows.
                    builder.AddMarkupContent(27, "− ");
                    builder.AddContent(28, Money(_profit.CostOfGoods));
                    builder.CloseElement();

                    builder.OpenElement(29, "dt");
                    builder.AddAttribute(30, "class", "col-7 fw-normal");
                    builder.AddContent(31, "Linked expenses");
                    // The count is appended only when it is positive, e.g. 2 expenses give "Linked
                    // expenses (2)".
                    builder.AddContent(32, _profit.LinkedExpenseCount > 0 ? $" ({_profit.LinkedExpenseCount})" : "");
                    builder.CloseElement();
                    builder.OpenElement(33, "dd");
                    builder.AddAttribute(34, "class", "col-5 text-end mb-1");
                    builder.AddMarkupContent(35, "− ");
                    builder.AddContent(36, Money(_profit.LinkedExpenses));
                    builder.CloseElement();

                    builder.AddMarkupContent(37, "<dt class=\"col-7 border-top pt-1\">Profit</dt>");
                    builder.OpenElement(38, "dd");
                    // Only a negative profit is red; zero and above get text-success.
                    builder.AddAttribute(39, "class", "col-5 text-end border-top pt-1 fw-bold " + (_profit.Profit < 0 ? "text-danger" : "text-success"));
                    builder.AddContent(40, Money(_profit.Profit));
                    builder.AddContent(41, " ");
                    builder.OpenElement(42, "span");
                    builder.AddAttribute(43, "class", "fw-normal text-muted");
                    builder.AddContent(44, "(");
                    // The format "0.#" keeps at most one decimal in the current culture, e.g.
                    // 12.345 shows as "12.3" and 12 as "12".
                    builder.AddContent(45, _profit.MarginPercent.ToString("0.#"));
                    builder.AddContent(46, "%)");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    // This note appears only when the bill has credit notes against it.
                    if (_profit.ReturnNotes > 0)
                        builder.AddMarkupContent(47, "<div class=\"form-text\">Returned goods (credit notes) are already taken out.</div>");

                    // The count of items without a cost is printed before the warning text.
                    if (_profit.ItemsWithoutCost > 0)
                    {
                        builder.OpenElement(48, "div");
                        builder.AddAttribute(49, "class", "form-text text-warning-emphasis");
                        builder.AddContent(50, _profit.ItemsWithoutCost);
                        builder.AddMarkupContent(51, " item(s) have no cost recorded, so the profit may look higher than it is.");
                        builder.CloseElement();
                    }

                    builder.AddMarkupContent(52, "<div class=\"form-text\">Add a delivery or special-pack cost with Expenses → Add, using “Linked invoice”.</div>");
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Indian digit grouping: 12,34,567.50.
        private static string Money(decimal v)
        {
            bool neg = v < 0;
            // Formatting with the invariant culture fixes the separator as '.', which the split
            // below depends on. Rounding to two places happens here.
            string s = Math.Abs(v).ToString("0.00", CultureInfo.InvariantCulture);
            int dot = s.IndexOf('.');
            string intPart = s.Substring(0, dot);
            string frac = s.Substring(dot);

            // Tracing 1234567.5: head "1234" and tail "567"; the loop takes "34", and "12" is left
            // over, giving "12,34,567". Values under 1000 skip grouping.
            if (intPart.Length > 3)
            {
                string head = intPart.Substring(0, intPart.Length - 3);
                string tail = intPart.Substring(intPart.Length - 3);
                var groups = new List<string>();
                while (head.Length > 2)
                {
                    groups.Insert(0, head.Substring(head.Length - 2));
                    head = head.Substring(0, head.Length - 2);
                }
                if (head.Length > 0) groups.Insert(0, head);
                intPart = string.Join(",", groups) + "," + tail;
            }
            // The sign comes from the original value and uses the Unicode minus before the rupee
            // symbol, e.g. −₹1,250.00.
            return (neg ? "−" : "") + "₹" + intPart + frac;
        }

        private async Task ToggleAsync()
        {
            // Closing keeps _profit, so reopening the same bill shows the cached figures without a
            // request.
            _open = !_open;
            // collect only when opening, and once per bill
            if (_open && (_profit == null || _loadedFor != SaleId))
                await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Resetting all three first means the render that Blazor performs when the handler
            // first awaits shows only "Calculating…".
            _loading = true;
            _error = null;
            _profit = null;
            try
            {
                var response = await ApiService
                    .GetAsync<ResponseModel<BillProfit>>($"api/sales/ViewBillProfit/{SaleId}");
                // Both the success flag and non-null Data are required. Otherwise the server's
                // Message is shown, or the fallback text when it has none.
                if (response?.IsSuccess == true && response.Data != null)
                {
                    _profit = response.Data;
                    _loadedFor = SaleId;
                }
                else
                {
                    _error = response?.Message ?? "Could not calculate the profit.";
                }
            }
            catch
            {
                // Any exception, network failures included, becomes the same generic message; its
                // details are not shown.
                _error = "Could not calculate the profit.";
            }
            finally
            {
                // Runs on every path, so the panel never stays stuck on "Calculating…".
                _loading = false;
            }
        }
    }
}
