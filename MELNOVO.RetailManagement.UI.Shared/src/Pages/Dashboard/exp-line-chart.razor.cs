/*
 * Plots the daily amounts of confirmed tax-invoice sales over the last 30 days as a filled line
 * and prints the period total and daily average below it. OnParametersSet sums GrandTotal per
 * calendar date and spreads the sums onto a fixed 30-day axis, using 0 for days with no sales. It
 * then derives _totalAmount and _avgAmount from that axis. BuildRenderTree only reads these
 * fields.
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
    public class ExpLineChart : BaseComponent
    {
        [Parameter]
        public IReadOnlyList<GetSales> Sales { get; set; } = Array.Empty<GetSales>();

        [Parameter]
        public string ChartCurrencySymbol { get; set; } = string.Empty;

        [Parameter]
        public bool DataReady { get; set; }

        private List<string> _labels = new();
        private List<ChartDataset> _datasets = new();
        /// <summary>
        /// Both figures are computed from the plotted values rather than from the raw sales, and
        /// they are reset to 0 while DataReady is false.
        /// </summary>
        private double _totalAmount;
        private double _avgAmount;

        protected override void OnParametersSet()
        {
            if (!DataReady)
            {
                _labels = new List<string>();
                _datasets = new List<ChartDataset>();
                _totalAmount = 0;
                _avgAmount = 0;
                return;
            }
            // start..end spans 30 days including today, which gives 30 labels.
            var end = BusinessClock.Today;
            var start = end.AddDays(-29);

            // cutoff lies one day before start. Sales on that day pass the filter and form a key,
            // but the loop begins at start and never reads that key, so those sales are neither
            // plotted nor counted in the total.
            var cutoff = BusinessClock.Today.AddDays(-30);

            var grouped = Sales
                .Where(s => s.Status == StatusEnum.Confirmed && s.SalesType == SalesTypeEnum.TaxInvoice)
                .Select(s => new
                {
                    Date = (s.InvoiceDate == default ? (DateTime?)s.CreatedDate : s.InvoiceDate)?.Date,
                    Amount = (double)s.GrandTotal
                })
                .Where(x => x.Date.HasValue && x.Date.Value >= cutoff)
                .GroupBy(x => x.Date!.Value)
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount));

            var values = new List<double>();
            _labels = new List<string>();
            for (var date = start; date <= end; date = date.AddDays(1))
            {
                _labels.Add(date.ToString("dd MMM"));
                values.Add(grouped.GetValueOrDefault(date));
            }

            // The average divides by all 30 days, including days with no sales: a total of 3,000
            // gives 100.00 per day. The Count guard keeps the average at 0 for an empty axis.
            _totalAmount = values.Sum();
            _avgAmount = values.Count > 0 ? _totalAmount / values.Count : 0;

            _datasets = new List<ChartDataset>
            {
                new()
                {
                    Label = "Sales Amount",
                    Data = values,
                    Fill = true,
                    BackgroundColor = "rgba(25, 118, 210, 0.25)",
                    BorderColor = "rgba(25, 118, 210, 1)",
                    BorderWidth = 2,
                    Tension = 0.35
                }
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card dashboard-panel p-3 w-100");
            builder.AddMarkupContent(2, "<h6 class=\"section-title mb-2\">Sales Trend (30 Days)</h6>");
            if (!DataReady)
            {
                builder.AddMarkupContent(3, "<div class=\"d-flex align-items-center justify-content-center py-4\"><div class=\"spinner\"></div></div>");
            }
            else if (_labels.Count > 0)
            {
                builder.OpenComponent<ChartJsChart>(4);
                builder.AddComponentParameter(5, "ChartType", "line");
                builder.AddComponentParameter(6, "Labels", _labels);
                builder.AddComponentParameter(7, "Datasets", _datasets);
                builder.AddComponentParameter(8, "Height", 350);
                builder.CloseComponent();
                // The caption sits inside the card below the chart. It formats both figures with
                // N2, meaning two decimals with group separators in the current culture and no
                // currency symbol.
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "class", "text-muted mt-2 mb-0 dashboard-caption");
                builder.AddMarkupContent(12, "30-day sales total: ");
                builder.AddContent(13, _totalAmount.ToString("N2"));
                builder.AddContent(14, " | Avg/day: ");
                builder.AddContent(15, _avgAmount.ToString("N2"));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(16, "<p class=\"text-muted mb-0\">No data available.</p>");
            }
            builder.CloseElement();
        }
    }
}
