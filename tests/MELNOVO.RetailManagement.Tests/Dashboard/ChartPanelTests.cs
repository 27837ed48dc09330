/*
 * Renders each dashboard chart panel on its own, in a bUnit context with MudBlazor services. It
 * then reads the labels and data handed to the panel's ChartJsChart child, which checks the
 * panel's own filtering and grouping. Render builds the panel by hand, passing Sales, optional
 * Purchases and DataReady as true, as Home passes them. Sale makes a confirmed, fully paid tax
 * invoice for a named party unless told otherwise, so each case changes only the field it is
 * about. All dates are counted from BusinessClock.Today.
 */
using Bunit;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Components.Charts;
using MELNOVO.RetailManagement.UI.Shared.Pages.Dashboard;
using Microsoft.AspNetCore.Components;
using MudBlazor.Services;

namespace MELNOVO.RetailManagement.Tests.Dashboard;

/// <summary>The dashboard panels' own arithmetic over the lists that Home hands them.</summary>
public class ChartPanelTests : IAsyncDisposable
{
    private readonly BunitContext _ctx = new();
    private static readonly DateTime Today = BusinessClock.Today;
    /// <summary>
    /// The first day of the current month is the anchor for the six monthly buckets.
    /// </summary>
    private static readonly DateTime Month = new(Today.Year, Today.Month, 1);

    public ChartPanelTests()
    {
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        _ctx.Services.AddMudServices();
    }

    public ValueTask DisposeAsync() => _ctx.DisposeAsync();

    /// <summary>
    /// A null party leaves Party null, which the top-customers panel labels Unknown.
    /// </summary>
    private static GetSales Sale(DateTime date, decimal total, string? party = "Asha",
        PaymentStatus payment = PaymentStatus.FullyPaid, StatusEnum status = StatusEnum.Confirmed,
        SalesTypeEnum type = SalesTypeEnum.TaxInvoice) => new()
    {
        InvoiceDate = date, GrandTotal = total, PaymentStatus = payment, Status = status, SalesType = type,
        Party = party is null ? null : new PartyData { Name = party },
    };

    private IRenderedComponent<TPanel> Render<TPanel>(List<GetSales> sales, List<GetPurchase>? purchases = null)
        where TPanel : class, IComponent =>
        _ctx.Render(b =>
        {
            b.OpenComponent<TPanel>(0);
            b.AddComponentParameter(1, "Sales", (IReadOnlyList<GetSales>)sales);
            if (purchases is not null) b.AddComponentParameter(2, "Purchases", (IReadOnlyList<GetPurchase>)purchases);
            b.AddComponentParameter(3, "DataReady", true);
            b.CloseComponent();
        }).FindComponent<TPanel>();

    private static ChartJsChart Chart<TPanel>(IRenderedComponent<TPanel> panel) where TPanel : class, IComponent =>
        panel.FindComponent<ChartJsChart>().Instance;

    [Fact]
    public void Thirty_day_series_count_and_sum_confirmed_invoices_per_day_from_29_days_ago_to_today()
    {
        List<GetSales> sales =
        [
            Sale(Today, 100), Sale(Today, 50), Sale(Today.AddDays(-29), 30), Sale(Today.AddDays(-30), 1000),
            Sale(Today, 7, status: StatusEnum.Cancelled), Sale(Today, 9, type: SalesTypeEnum.Proforma),
            // No invoice date: the created date counts.
            new() { InvoiceDate = default, CreatedDate = Today.AddDays(-1), GrandTotal = 20, Status = StatusEnum.Confirmed, SalesType = SalesTypeEnum.TaxInvoice },
        ];

        // The window runs from day -29 to today, giving 30 labels. Today holds 100 + 50 = 150,
        // with the cancelled 7 and the proforma 9 left out; day -1 holds 20 through its created
        // date; day -29 holds 30; day -30's 1000 falls outside. The total is 200, and 200 / 30
        // gives the 6.67 daily average.
        var trend = Render<ExpLineChart>(sales);
        var amounts = Chart(trend);
        Assert.Equal(30, amounts.Labels.Count);
        Assert.Equal(Today.AddDays(-29).ToString("dd MMM"), amounts.Labels[0]);
        Assert.Equal((30d, 20d, 150d), (amounts.Datasets[0].Data[0], amounts.Datasets[0].Data[28], amounts.Datasets[0].Data[29]));
        Assert.Contains("30-day sales total: 200.00 | Avg/day: 6.67", trend.Markup);

        var counts = Chart(Render<ExpInvoiceCountChart>(sales)).Datasets[0].Data;
        // The counts come from the same invoices: 1 at day -29, 1 at day -1 (index 28) and 2
        // today, which sums to 4.
        Assert.Equal((1d, 1d, 2d, 4d), (counts[0], counts[28], counts[29], counts.Sum()));
    }

    [Fact]
    public void Six_months_of_income_against_expense_sum_confirmed_invoices_and_purchase_bills_per_month()
    {
        // The third sale lies in the month before the oldest bucket, so its 999 is dropped.
        List<GetSales> sales = [Sale(Today, 100), Sale(Month.AddMonths(-5), 200), Sale(Month.AddMonths(-6).AddDays(27), 999)];
        GetPurchase Bill(DateTime date, decimal total, PurchaseTypeEnum type = PurchaseTypeEnum.PurchaseInvoice,
            StatusEnum status = StatusEnum.Confirmed) =>
            new() { InvoiceDate = date, GrandTotal = total, PurchaseType = type, Status = status };
        List<GetPurchase> bills =
        [
            Bill(Today, 40), Bill(Month.AddMonths(-3), 60), Bill(Today, 500, PurchaseTypeEnum.PurchaseOrder),
            Bill(Today, 300, status: StatusEnum.Cancelled),
        ];

        var chart = Chart(Render<ExpColumnChart>(sales, bills));

        Assert.Equal(Enumerable.Range(-5, 6).Select(m => Month.AddMonths(m).ToString("MMM yy")), chart.Labels);
        // Income is 200 in the oldest month and 100 in this one. Expense takes only confirmed
        // purchase invoices, 60 three months back and 40 now; the purchase order and the cancelled
        // bill are left out.
        Assert.Equal([200d, 0, 0, 0, 0, 100], chart.Datasets[0].Data);
        Assert.Equal([0d, 0, 60, 0, 0, 40], chart.Datasets[1].Data);
    }

    [Fact]
    public void Payment_status_counts_paid_partial_and_unpaid_invoices_of_the_last_30_days()
    {
        List<GetSales> sales =
        [
            Sale(Today, 1), Sale(Today.AddDays(-30), 1), Sale(Today.AddDays(-31), 1),
            Sale(Today, 1, payment: PaymentStatus.PartiallyPaid), Sale(Today, 1, payment: PaymentStatus.Unpaid),
            Sale(Today, 1, payment: PaymentStatus.OverPaid),
            Sale(Today, 1, payment: PaymentStatus.Unpaid, status: StatusEnum.Cancelled),
        ];

        var chart = Chart(Render<ExpPieChart>(sales));

        // Paid counts today's sale and the one 30 days back, which lies inside this window
        // although the trend window stops at day -29. Day -31 is outside. The overpaid sale adds
        // to no slice, and the cancelled one is left out.
        Assert.Equal(["Paid", "Partial", "Unpaid"], chart.Labels);
        Assert.Equal([2d, 1, 1], chart.Datasets[0].Data);
    }

    [Fact]
    public void Top_customers_are_the_five_largest_by_total_in_the_range_picked()
    {
        List<GetSales> sales =
        [
            Sale(Today.AddDays(-60), 1000, "Old"), Sale(Today, 200), Sale(Today, 100), Sale(Today, 250, "Bala"),
            Sale(Today, 200, null), Sale(Today, 150, "Chitra"), Sale(Today, 100, "Dev"), Sale(Today, 50, "Esha"),
        ];

        var panel = Render<ExpTopCustomersChart>(sales);
        // The default range takes in the 60-day-old sale at 1000. The default party's two sales
        // add up to 300, and the party-less sale shows as Unknown with 200. Only five are kept, so
        // the 100 and 50 entries fall off.
        Assert.Equal(["Old", "Asha", "Bala", "Unknown", "Chitra"], Chart(panel).Labels);
        Assert.Equal([1000d, 300, 250, 200, 150], Chart(panel).Datasets[0].Data);

        // "30d" drops the 60-day-old sale, letting the 100 entry into fifth place. "3m" brings the
        // old sale back at the top.
        panel.Find("select").Change("30d");
        Assert.Equal(["Asha", "Bala", "Unknown", "Chitra", "Dev"], Chart(panel).Labels);
        Assert.Contains("(Last 30 Days)", panel.Markup);
        panel.Find("select").Change("3m");
        Assert.Equal("Old", Chart(panel).Labels[0]);
    }
}
