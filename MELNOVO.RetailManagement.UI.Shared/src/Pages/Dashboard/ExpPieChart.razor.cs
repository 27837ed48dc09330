/*
 * Shows a doughnut chart that counts payment statuses of confirmed tax invoices dated within the
 * last 30 business-clock days. OnParametersSet rebuilds the label list and one dataset each time
 * parameters arrive, or clears both while DataReady is false. BuildRenderTree then reads those two
 * fields to choose between a spinner, the chart or a no-data message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.Charts;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Dashboard;

public class ExpPieChart : BaseComponent
{
    private List<string> _labels = new List<string>();
    private List<ChartDataset> _datasets = new List<ChartDataset>();

    [Parameter]
    public bool DataReady { get; set; }

    [Parameter]
    public IReadOnlyList<GetSales> Sales { get; set; } = Array.Empty<GetSales>();

    protected override void OnParametersSet()
    {
        if (!DataReady)
        {
            _labels = new List<string>();
            _datasets = new List<ChartDataset>();
            return;
        }

        // The comparison is inclusive, so a sale dated exactly 30 days before today is kept.
        var cutoff = Domain.BusinessClock.Today.AddDays(-30);
        // A sale's date is the date part of InvoiceDate, or of CreatedDate when InvoiceDate is
        // default. When neither is set, the `is { } d` pattern fails and the sale is dropped.
        var activeInvoices = Sales
            .Where(s => s.Status == Domain.StatusEnum.Confirmed
                        && s.SalesType == Domain.SalesTypeEnum.TaxInvoice
                        && (s.InvoiceDate != default
                            ? s.InvoiceDate.Date
                            : s.CreatedDate?.Date ?? (DateTime?)null) is { } d
                        && d >= cutoff)
            .ToList();

        // Each invoice lands in at most one slice. A payment status other than these three is
        // filtered in but counted nowhere.
        var paid    = activeInvoices.Count(s => s.PaymentStatus == Domain.PaymentStatus.FullyPaid);
        var partial = activeInvoices.Count(s => s.PaymentStatus == Domain.PaymentStatus.PartiallyPaid);
        var unpaid  = activeInvoices.Count(s => s.PaymentStatus == Domain.PaymentStatus.Unpaid);

        // Labels, Data values and both colour lists are matched by index, so their order must stay
        // identical.
        _labels = new List<string> { "Paid", "Partial", "Unpaid" };
        _datasets = new List<ChartDataset>
        {
            new()
            {
                Label = "Invoices",
                Data = new List<double> { paid, partial, unpaid },
                BackgroundColors = new List<string>
                {
                    "rgba(76, 175, 80, 0.7)",
                    "rgba(255, 152, 0, 0.7)",
                    "rgba(244, 67, 54, 0.7)",
                },
                BorderColors = new List<string>
                {
                    "rgba(76, 175, 80, 1)",
                    "rgba(255, 152, 0, 1)",
                    "rgba(244, 67, 54, 1)",
                },
                BorderWidth = 1,
            },
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants so the renderer can match frames between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card dashboard-panel p-3 w-100");
        builder.AddMarkupContent(2,
            "<div class=\"mb-2\"><h6 class=\"section-title mb-0\">Payment Status</h6>\n" +
            "        <p class=\"text-muted mb-0 dashboard-caption\">Invoice Distribution</p></div>");

        if (!DataReady)
        {
            builder.AddMarkupContent(3,
                "<div class=\"d-flex align-items-center justify-content-center py-4\"><div class=\"spinner\"></div></div>");
        }
        else if (_labels.Count > 0)
        {
            builder.OpenComponent<ChartJsChart>(4);
            builder.AddComponentParameter(5, "ChartType", "doughnut");
            builder.AddComponentParameter(6, "Labels", _labels);
            builder.AddComponentParameter(7, "Datasets", _datasets);
            builder.AddComponentParameter(8, "Height", 280);
            builder.CloseComponent();
        }
        else
        {
            builder.AddMarkupContent(9, "<p class=\"text-muted mb-0\">No data available.</p>");
        }

        builder.CloseElement();
    }
}
