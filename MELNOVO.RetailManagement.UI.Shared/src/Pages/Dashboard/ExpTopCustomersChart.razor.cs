/*
 * Shows a bar chart of the five customers with the highest summed GrandTotal on confirmed tax
 * invoices, with a select that limits the window to all time, 30 days, 3 months or 6 months.
 * _selectedRange is the shared state: OnRangeChanged sets it and recomputes, IsInSelectedRange
 * filters by it, GetRangeLabel titles the heading from it, and the select's value is bound to it.
 * OnParametersSet clears the chart fields while DataReady is false and otherwise recomputes
 * through UpdateChartData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.Charts;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Dashboard;

public class ExpTopCustomersChart : BaseComponent
{
    private List<string> _labels = new List<string>();
    private List<ChartDataset> _datasets = new List<ChartDataset>();
    /// <summary>
    /// Any value other than "30d", "3m" or "6m" is treated as all time by both switches.
    /// </summary>
    private string _selectedRange = "all";

    [Parameter]
    public bool DataReady { get; set; }

    [Parameter]
    public IReadOnlyList<GetSales> Sales { get; set; } = Array.Empty<GetSales>();

    [Parameter]
    public string ChartCurrencySymbol { get; set; } = string.Empty;

    protected override void OnParametersSet()
    {
        if (!DataReady)
        {
            _labels = new List<string>();
            _datasets = new List<ChartDataset>();
            return;
        }

        UpdateChartData();
    }

    private void OnRangeChanged(ChangeEventArgs args)
    {
        // A null event or value falls back to "all". If data is not ready, only the choice is
        // stored, and it is applied at the next OnParametersSet with ready data.
        _selectedRange = args?.Value?.ToString() ?? "all";
        if (DataReady)
        {
            UpdateChartData();
        }
    }

    private void UpdateChartData()
    {
        // Today is read once so every sale is compared against the same date.
        var today = Domain.BusinessClock.Today;

        var topCustomers = Sales
            .Where(s => s.Status == Domain.StatusEnum.Confirmed
                        && s.SalesType == Domain.SalesTypeEnum.TaxInvoice
                        && IsInSelectedRange(s, today))
            .GroupBy(s => string.IsNullOrWhiteSpace(s.Party?.Name) ? "Unknown" : s.Party!.Name)
            .Select(g => new { Name = g.Key, Amount = g.Sum(x => (double)x.GrandTotal) })
            .OrderByDescending(x => x.Amount)
            .Take(5)
            .ToList();

        // Labels and Data come from the same ordered list, so each bar's name and amount stay
        // aligned.
        _labels = topCustomers.Select(x => x.Name).ToList();
        _datasets = new List<ChartDataset>
        {
            new()
            {
                Label = "Sales Amount",
                Data = topCustomers.Select(x => x.Amount).ToList(),
                BackgroundColor = "rgba(33, 150, 243, 0.65)",
                BorderColor = "rgba(33, 150, 243, 1)",
            },
        };
    }

    private bool IsInSelectedRange(GetSales sale, DateTime today)
    {
        // This uses the same date fallback as the payment-status chart; a sale with no usable date
        // is excluded even under "all".
        var d = sale.InvoiceDate != default
            ? sale.InvoiceDate.Date
            : sale.CreatedDate?.Date;
        if (d == null) return false;

        // AddMonths clamps to the end of the month, so going back from a 31st can land on the 28th
        // to 30th. All comparisons are inclusive.
        return _selectedRange switch
        {
            "30d" => d.Value >= today.AddDays(-30),
            "3m" => d.Value >= today.AddMonths(-3),
            "6m" => d.Value >= today.AddMonths(-6),
            _ => true
        };
    }

    private string GetRangeLabel() => _selectedRange switch
    {
        "30d" => "Last 30 Days",
        "3m" => "Last 3 Months",
        "6m" => "Last 6 Months",
        _ => "All Time"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card dashboard-panel p-3 w-100 h-100");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-between align-items-center mb-2");

        builder.OpenElement(4, "h6");
        builder.AddAttribute(5, "class", "section-title mb-0");
        // The heading is built from three content frames so that only the range label changes when
        // the selection changes.
        builder.AddContent(6, "Top Customers by Sales (");
        builder.AddContent(7, GetRangeLabel());
        builder.AddContent(8, ")");
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n        ");

        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "class", "form-select form-select-sm w-auto");
        // Binding value keeps the dropdown showing the current range after a rerender.
        builder.AddAttribute(12, "value", _selectedRange);
        // The callback targets this component, so a change triggers a rerender that picks up the
        // recomputed fields.
        builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRangeChanged));

        builder.OpenElement(14, "option");
        builder.AddAttribute(15, "value", "all");
        builder.AddContent(16, "All Time");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n            ");

        builder.OpenElement(18, "option");
        builder.AddAttribute(19, "value", "30d");
        builder.AddContent(20, "Last 30 Days");
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n            ");

        builder.OpenElement(22, "option");
        builder.AddAttribute(23, "value", "3m");
        builder.AddContent(24, "Last 3 Months");
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n            ");

        builder.OpenElement(26, "option");
        builder.AddAttribute(27, "value", "6m");
        builder.AddContent(28, "Last 6 Months");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // The spinner shows until data is ready. An empty top-five list, such as when no sale
        // falls in the range, shows the text instead.
        if (!DataReady)
        {
            builder.AddMarkupContent(29,
                "<div class=\"d-flex align-items-center justify-content-center py-4\"><div class=\"spinner\"></div></div>");
        }
        else if (_labels.Count > 0)
        {
            builder.OpenComponent<ChartJsChart>(30);
            builder.AddComponentParameter(31, "ChartType", "bar");
            builder.AddComponentParameter(32, "Labels", _labels);
            builder.AddComponentParameter(33, "Datasets", _datasets);
            builder.AddComponentParameter(34, "Height", 260);
            builder.CloseComponent();
        }
        else
        {
            builder.AddMarkupContent(35, "<p class=\"text-muted mb-0\">No customer sales available.</p>");
        }

        builder.CloseElement();
    }
}
