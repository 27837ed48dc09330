/*
 * Charts, as a single line, how many confirmed tax invoices fall on each of the last 30 days.
 * OnParametersSet counts sales per calendar date into a dictionary, then walks the 30-day range to
 * build labels and counts in matching order, filling days with no invoices with 0. BuildRenderTree
 * shows a spinner, the chart or an empty-state message.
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
    public class ExpInvoiceCountChart : BaseComponent
    {
        [Parameter]
        public IReadOnlyList<GetSales> Sales { get; set; } = Array.Empty<GetSales>();
        [Parameter]
        public bool DataReady { get; set; }

        private List<string> _labels = new();
        private List<ChartDataset> _datasets = new();

        protected override void OnParametersSet()
        {
            if (!DataReady)
            {
                _labels = new List<string>();
                _datasets = new List<ChartDataset>();
                return;
            }
            // start is 29 days before end, so the inclusive loop covers exactly 30 days, today
            // included.
            var end = BusinessClock.Today;
            var start = end.AddDays(-29);

            // Keys are truncated with .Date, so a lookup by loop date matches only when
            // BusinessClock.Today has no time of day. Only a lower bound is applied; a date after
            // today forms a key that the loop never reads.
            var grouped = Sales
                .Where(s => s.Status == StatusEnum.Confirmed && s.SalesType == SalesTypeEnum.TaxInvoice)
                .Select(s => (s.InvoiceDate == default ? s.CreatedDate : s.InvoiceDate)?.Date)
                .Where(d => d.HasValue && d.Value >= start)
                .GroupBy(d => d!.Value)
                .ToDictionary(g => g.Key, g => (double)g.Count());

            var values = new List<double>();
            _labels = new List<string>();
            // Labels and counts are added in the same pass, so a day with no key still gets a 0
            // and the two lists stay aligned.
            for (var date = start; date <= end; date = date.AddDays(1))
            {
                _labels.Add(date.ToString("dd MMM"));
                values.Add(grouped.GetValueOrDefault(date));
            }

            _datasets = new List<ChartDataset>
            {
                new()
                {
                    Label = "Invoices",
                    Data = values,
                    Fill = false,
                    BackgroundColor = "rgba(3, 169, 244, 0.2)",
                    BorderColor = "rgba(3, 169, 244, 1)",
                    Tension = 0.25
                }
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card dashboard-panel p-3 w-100 h-100");
            builder.AddMarkupContent(2, "<h6 class=\"section-title mb-2\">Daily Invoice Count (30 Days)</h6>");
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
                builder.AddComponentParameter(8, "Height", 260);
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
