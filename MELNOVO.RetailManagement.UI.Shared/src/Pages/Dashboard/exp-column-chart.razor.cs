/*
 * Builds a two-series bar chart that compares monthly income with expense over the current month
 * and the five months before it. OnParametersSet keeps confirmed tax-invoice sales and confirmed
 * purchase invoices and buckets their grand totals by calendar month through BuildMonthlyTotals.
 * It then walks the six months in order to produce labels and data lists that line up.
 * BuildRenderTree reads only the fields that OnParametersSet fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.Charts;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Dashboard
{
    public class ExpColumnChart : BaseComponent
    {
        [Parameter]
        public IReadOnlyList<GetSales> Sales { get; set; } = Array.Empty<GetSales>();

        [Parameter]
        public IReadOnlyList<GetPurchase> Purchases { get; set; } = Array.Empty<GetPurchase>();

        [Parameter]
        public string ChartCurrencySymbol { get; set; } = string.Empty;

        [Parameter]
        public bool DataReady { get; set; }

        /// <summary>
        /// Both fields are replaced with new lists on each parameter set rather than changed in
        /// place, and index i of each dataset's Data matches _labels[i].
        /// </summary>
        private List<string> _labels = new();
        private List<ChartDataset> _datasets = new();

        protected override void OnParametersSet()
        {
            // Drops the previous results while data is loading; BuildRenderTree shows a spinner in
            // that state.
            if (!DataReady)
            {
                _labels = new List<string>();
                _datasets = new List<ChartDataset>();
                return;
            }
            // now is the first day of the current month and start is the first day five months
            // earlier, so the inclusive window holds six buckets: if today falls in March, start
            // is 1 October and the labels run from Oct to Mar.
            var now = new DateTime(BusinessClock.Today.Year, BusinessClock.Today.Month, 1);

            var start = now.AddMonths(-5);
            // Each row is dated by InvoiceDate, with CreatedDate used instead when the invoice
            // date is the default value.
            var incomeValues = BuildMonthlyTotals(
                Sales.Where(s => s.Status == StatusEnum.Confirmed && s.SalesType == SalesTypeEnum.TaxInvoice)
                     .Select(s => new Tuple<DateTime?, double>(s.InvoiceDate != default ? s.InvoiceDate : s.CreatedDate, (double)s.GrandTotal)),
                start,
                now);

            var expenseValues = BuildMonthlyTotals(
                Purchases.Where(p => p.Status == StatusEnum.Confirmed && p.PurchaseType == PurchaseTypeEnum.PurchaseInvoice)
                         .Select(p => new Tuple<DateTime?, double>(p.InvoiceDate != default ? p.InvoiceDate : p.CreatedDate, (double)p.GrandTotal)),
                start,
                now);

            _labels = new List<string>();
            var incomeData = new List<double>();
            var expenseData = new List<double>();

            // Stepping through first-of-month dates produces exactly the keys that
            // BuildMonthlyTotals creates, so GetValueOrDefault gives 0 for a month with no rows
            // instead of skipping it. This keeps both series the same length as _labels.
            for (var date = start; date <= now; date = date.AddMonths(1))
            {
                _labels.Add(date.ToString("MMM yy"));
                incomeData.Add(incomeValues.GetValueOrDefault(date));
                expenseData.Add(expenseValues.GetValueOrDefault(date));
            }

            _datasets = new List<ChartDataset>
            {
                new() { Label = "Income", Data = incomeData, BackgroundColor = "rgba(161, 110, 229, 0.65)", BorderColor = "rgba(161, 110, 229, 1)" },
                new() { Label = "Expense", Data = expenseData, BackgroundColor = "rgba(68, 114, 196, 0.65)", BorderColor = "rgba(68, 114, 196, 1)" }
            };
        }

        /// <summary>
        /// Sums amounts per month, keyed by the first day of that month. Rows with no date or
        /// outside start..end are skipped, and a month with no rows gets no key.
        /// </summary>
        private static Dictionary<DateTime, double> BuildMonthlyTotals(
            IEnumerable<Tuple<DateTime?, double>> rows,
            DateTime start,
            DateTime end)
        {
            var totals = new Dictionary<DateTime, double>();

            foreach (var row in rows)
            {
                if (!row.Item1.HasValue)
                    continue;
                // Setting the day to 1 drops the day and time, so every date in a month lands in
                // the same bucket.
                var dt = new DateTime(row.Item1.Value.Year, row.Item1.Value.Month, 1);
                if (dt < start || dt > end)
                    continue;

                totals[dt] = totals.GetValueOrDefault(dt) + row.Item2;
            }

            return totals;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card dashboard-panel p-3 w-100");
            builder.AddMarkupContent(2, "<h6 class=\"section-title mb-2\">Income vs Expense (6 Months)</h6>");
            if (!DataReady)
            {
                builder.AddMarkupContent(3, "<div class=\"d-flex align-items-center justify-content-center py-4\"><div class=\"spinner\"></div></div>");
            }
            else if (_labels.Count > 0)
            {
                builder.OpenComponent<ChartJsChart>(4);
                builder.AddComponentParameter(5, "ChartType", "bar");
                builder.AddComponentParameter(6, "Labels", _labels);
                builder.AddComponentParameter(7, "Datasets", _datasets);
                builder.AddComponentParameter(8, "Height", 350);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(9, "<p class=\"text-muted mb-0\">No data available.</p>");
            }
            builder.CloseElement();
        }
    }
}
