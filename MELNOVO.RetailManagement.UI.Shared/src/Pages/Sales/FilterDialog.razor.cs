/*
 * Renders a sales filter dialog in which the user picks a named period or a custom from/to range,
 * and closes the hosting MudBlazor dialog with a FilterDialogResult. The incoming SelectedPeriod,
 * FromDate and ToDate parameters are copied into private state only once. After that, period
 * changes and date inputs update FromDate and ToDate alongside the yyyy-MM-dd strings shown in the
 * date inputs. Apply re-reads those strings for the custom range and returns the current period
 * and dates, while Cancel closes without a result.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.Common.Domain;
using System.Globalization;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public class FilterDialog : BaseComponent
    {
        /// <summary>
        /// Set after the first OnParametersSet so that later parameter passes from the parent
        /// cannot overwrite what the user has already chosen.
        /// </summary>
        private bool _initialParametersApplied;

        /// <summary>
        /// Supplied by the hosting dialog; both Cancel and Apply close the dialog through it.
        /// </summary>
        [CascadingParameter]
        public IMudDialogInstance MudDialog { get; set; }

        [Parameter]
        public string? SelectedPeriod { get; set; }
        [Parameter]
        public DateTime? FromDate { get; set; }
        [Parameter]
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Holds the select's current option value, where the empty string stands for "All Period"
        /// and becomes a null SelectedPeriod in the result.
        /// </summary>
        private string _period = string.Empty;
        /// <summary>Session-stable strings (OnParametersSet) so re-renders do not reset date inputs.</summary>
        private string _fromDateStr = string.Empty;
        private string _toDateStr = string.Empty;

        protected override void OnParametersSet()
        {
            // Without this guard, each re-render that sets parameters again would restore the
            // caller's period and dates and discard the user's edits.
            if (_initialParametersApplied)
                return;

            _period = SelectedPeriod ?? string.Empty;
            SyncDateStringsFromModel();
            _initialParametersApplied = true;
        }

        private void SyncDateStringsFromModel()
        {
            // yyyy-MM-dd with the invariant culture is the value format an HTML date input
            // accepts, so these strings can be bound directly to the inputs. A null date becomes
            // an empty input.
            _fromDateStr = FromDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
            _toDateStr = ToDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Called after _period has been updated from the select. It recomputes FromDate and ToDate
        /// for the chosen preset, then refreshes the input strings so that the date inputs match.
        /// </summary>
        private void OnPeriodChanged()
        {
            var today = BusinessClock.Today;
            if (string.IsNullOrEmpty(_period))
            {
                FromDate = null;
                ToDate = null;
            }
            else
            {
                switch (_period)
                {
                    case "ThisMonth":
                        // Runs from the first of the current month up to today, with both values
                        // marked as UTC.
                        FromDate = new DateTime(today.Year, today.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                        ToDate = DateTime.SpecifyKind(today, DateTimeKind.Utc);
                        break;
                    case "LastMonth":
                        // Stepping back one month also handles January, which moves to December of
                        // the previous year.
                        var lm = today.AddMonths(-1);
                        FromDate = new DateTime(lm.Year, lm.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                        // Gives the last day of that month, including leap-year February, so
                        // ToDate is the month's final day at midnight.
                        var last = DateTime.DaysInMonth(lm.Year, lm.Month);
                        ToDate = new DateTime(lm.Year, lm.Month, last, 0, 0, 0, DateTimeKind.Utc);
                        break;
                    case "Last3Months":
                        // AddMonths clamps to the end of shorter months, so on the 31st of May
                        // FromDate lands on the last day of February.
                        FromDate = DateTime.SpecifyKind(today.AddMonths(-3), DateTimeKind.Utc);
                        ToDate = DateTime.SpecifyKind(today, DateTimeKind.Utc);
                        break;
                    case "ThisYear":
                        FromDate = new DateTime(today.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        ToDate = DateTime.SpecifyKind(today, DateTimeKind.Utc);
                        break;
                    case "Custom":
                        // Keeps any dates already present from the parameters or earlier edits,
                        // and fills only the missing ones: 30 days back for From and today for To.
                        if (!FromDate.HasValue)
                            FromDate = DateTime.SpecifyKind(today.AddDays(-30), DateTimeKind.Utc);
                        if (!ToDate.HasValue)
                            ToDate = DateTime.SpecifyKind(today, DateTimeKind.Utc);
                        break;
                    // Any value not in the option list behaves like "All Period" and clears both
                    // dates.
                    default:
                        FromDate = null;
                        ToDate = null;
                        break;
                }
            }

            SyncDateStringsFromModel();
        }

        /// <summary>
        /// Stores the raw input text so it survives re-renders, and parses it at once; text that
        /// cannot be parsed leaves FromDate null.
        /// </summary>
        private void OnFromDateInput(ChangeEventArgs e)
        {
            _fromDateStr = e.Value?.ToString() ?? string.Empty;
            FromDate = TryParseIsoDateOnly(_fromDateStr);
        }

        private void OnToDateInput(ChangeEventArgs e)
        {
            _toDateStr = e.Value?.ToString() ?? string.Empty;
            ToDate = TryParseIsoDateOnly(_toDateStr);
        }

        /// <summary>
        /// Returns null for blank or unparseable text. Otherwise it drops any time part and marks
        /// the date as UTC, so "2"-style partial input yields null rather than an exception. Any
        /// format the invariant culture accepts is parsed, not only yyyy-MM-dd.
        /// </summary>
        private static DateTime? TryParseIsoDateOnly(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return null;
            if (!DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                return null;
            return DateTime.SpecifyKind(d.Date, DateTimeKind.Utc);
        }

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// For the custom range, the dates are taken again from the input strings so the result
        /// matches what the inputs show. For presets, the values computed in OnPeriodChanged, or
        /// the unchanged initial parameters, are returned as they are.
        /// </summary>
        private void Apply()
        {
            if (string.Equals(_period, "Custom", StringComparison.Ordinal))
            {
                FromDate = TryParseIsoDateOnly(_fromDateStr);
                ToDate = TryParseIsoDateOnly(_toDateStr);
            }

            var result = new FilterDialogResult
            {
                SelectedPeriod = string.IsNullOrEmpty(_period) ? null : _period,
                FromDate = FromDate,
                ToDate = ToDate
            };
            // Closes with an Ok result carrying FilterDialogResult, which the caller reads as the
            // dialog's data.
            MudDialog.Close(DialogResult.Ok(result));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Fully qualified because the cascading MudDialog property shares the component's
            // name.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "d-flex flex-column gap-3");

                content.OpenElement(4, "div");
                content.AddMarkupContent(5, "<label class=\"form-label small mb-1\" for=\"sales-filter-period\">Period</label>\r\n                ");
                content.OpenElement(6, "select");
                content.AddAttribute(7, "id", "sales-filter-period");
                content.AddAttribute(8, "class", "form-select form-select-sm");
                // Selects the option that matches _period on each render.
                content.AddAttribute(9, "value", _period);
                content.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    // A null event value is treated as "All Period" before the dates are
                    // recomputed; the re-render that follows the event shows or hides the custom
                    // inputs.
                    _period = e.Value?.ToString() ?? string.Empty;
                    OnPeriodChanged();
                }));
                // Tells the renderer that the browser updates "value" itself, so its diff stays
                // consistent with the user's selection.
                content.SetUpdatesAttributeName("value");

                content.OpenElement(11, "option");
                // The empty value maps to the "All Period" case in OnPeriodChanged and Apply.
                content.AddAttribute(12, "value", string.Empty);
                content.AddContent(13, "All Period");
                content.CloseElement();
                content.AddMarkupContent(14, "\r\n                    ");
                content.OpenElement(15, "option");
                content.AddAttribute(16, "value", "ThisMonth");
                content.AddContent(17, "This Month");
                content.CloseElement();
                content.AddMarkupContent(18, "\r\n                    ");
                content.OpenElement(19, "option");
                content.AddAttribute(20, "value", "LastMonth");
                content.AddContent(21, "Last Month");
                content.CloseElement();
                content.AddMarkupContent(22, "\r\n                    ");
                content.OpenElement(23, "option");
                content.AddAttribute(24, "value", "Last3Months");
                content.AddContent(25, "Last 3 Months");
                content.CloseElement();
                content.AddMarkupContent(26, "\r\n                    ");
                content.OpenElement(27, "option");
                content.AddAttribute(28, "value", "ThisYear");
                content.AddContent(29, "This Year");
                content.CloseElement();
                content.AddMarkupContent(30, "\r\n                    ");
                content.OpenElement(31, "option");
                content.AddAttribute(32, "value", "Custom");
                content.AddContent(33, "Custom Range");
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();

                // The date inputs exist only in custom mode; for presets the dates are computed
                // and never shown.
                if (string.Equals(_period, "Custom", StringComparison.Ordinal))
                {
                    content.OpenElement(34, "div");
                    content.AddAttribute(35, "class", "row g-2");

                    content.OpenElement(36, "div");
                    content.AddAttribute(37, "class", "col-12 col-sm-6");
                    content.AddMarkupContent(38, "<label class=\"form-label small mb-1\" for=\"sales-filter-from\">From</label>\r\n                        ");
                    content.OpenElement(39, "input");
                    content.AddAttribute(40, "id", "sales-filter-from");
                    content.AddAttribute(41, "type", "date");
                    content.AddAttribute(42, "class", "form-control form-control-sm");
                    // Bound to the stored string rather than FromDate, so text that failed to
                    // parse stays visible instead of being cleared on re-render.
                    content.AddAttribute(43, "value", _fromDateStr);
                    content.AddAttribute(44, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFromDateInput));
                    content.CloseElement();
                    content.CloseElement();

                    content.AddMarkupContent(45, "\r\n                    ");

                    content.OpenElement(46, "div");
                    content.AddAttribute(47, "class", "col-12 col-sm-6");
                    content.AddMarkupContent(48, "<label class=\"form-label small mb-1\" for=\"sales-filter-to\">To</label>\r\n                        ");
                    content.OpenElement(49, "input");
                    content.AddAttribute(50, "id", "sales-filter-to");
                    content.AddAttribute(51, "type", "date");
                    content.AddAttribute(52, "class", "form-control form-control-sm");
                    content.AddAttribute(53, "value", _toDateStr);
                    content.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnToDateInput));
                    content.CloseElement();
                    content.CloseElement();

                    content.CloseElement();
                }

                content.AddMarkupContent(55, "<p class=\"form-text small text-muted mb-0\">Use payment status filters on the main screen (All / Paid / Unpaid / Partial).</p>");
                content.CloseElement();
            }));
            builder.AddAttribute(56, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(57);
                // Cancel closes the dialog through the cascading instance without producing a
                // FilterDialogResult.
                actions.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(59, "ChildContent", (RenderFragment)(label => label.AddContent(60, "Cancel")));
                actions.CloseComponent();

                actions.AddMarkupContent(61, "\r\n        ");

                actions.OpenComponent<MudButton>(62);
                actions.AddComponentParameter(63, "Color", Color.Primary);
                actions.AddComponentParameter(64, "Variant", Variant.Filled);
                // The primary filled button runs Apply, which builds the result and closes the
                // dialog.
                actions.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
                actions.AddAttribute(66, "ChildContent", (RenderFragment)(label => label.AddContent(67, "Apply")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The data returned on Apply, where a null SelectedPeriod means all periods, and null
        /// dates mean no bound on that side.
        /// </summary>
        public class FilterDialogResult
        {
            public string? SelectedPeriod { get; set; }
            public DateTime? FromDate { get; set; }
            public DateTime? ToDate { get; set; }
        }
    }
}
