/*
 * Runs the dashboard at "/" inside the full shell against an in-process API, for a paid store past
 * its setup with one customer and one stocked product. StartAsync builds that Shop record.
 * SellAsync posts tax invoices through the sales endpoint, so totals and payments are computed as
 * the API stores them. Open renders the routes, waits for the desktop sidebar, and then navigates
 * home. The tests read the stat cards, the table, the low-stock list and each chart's data, check
 * that every card and quick action leads to its page, and check that a cached snapshot shows while
 * the summary request is held back.
 */
using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Components.Charts;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.Dashboard;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Dashboard;

/// <summary>The dashboard (Home at "/") as 006 joins it, with the stand-in in-process and marked paid.</summary>
public class DashboardTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    private sealed record Shop(ShellHarness Shell, Guid StoreId, GetParty Customer, Product Soap) : IAsyncDisposable
    {
        /// <summary>
        /// Disposing a Shop disposes its harness, so `await using` on the record cleans up the
        /// whole run.
        /// </summary>
        public ValueTask DisposeAsync() => Shell.DisposeAsync();
        /// <summary>
        /// Api resolves the program's own IAPIService, so test data goes through the same client
        /// the pages use.
        /// </summary>
        public IAPIService Api => Shell.Ctx.Services.GetRequiredService<IAPIService>();

        /// <summary>The program at "/", once the shell's layout is in place.</summary>
        public IRenderedComponent<Routes> Open()
        {
            var app = Shell.Ctx.Render<Routes>();
            app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
            Shell.Navigation.NavigateTo("/");
            return app;
        }
    }

    /// <summary>A paid store past its setup, with a customer and an item in stock.</summary>
    private static async Task<Shop> StartAsync(Action<WebApplication>? routes = null)
    {
        // routes lets a test add middleware to the API pipeline; the snapshot test uses it to hold
        // one request.
        var shell = await ShellHarness.StartAsync(routes: routes);
        shell.Service<Billing>().MarkPaid();
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        store.SetupSeen = true;
        await shell.SignInAsync();
        var customer = shell.Service<ApiStandIn.Parties>().Add(store.Id,
            new CreateParty { Name = "Asha", Type = Party.TypeEnum.Customer, Mobile = "9876543210" });
        var soap = shell.Service<ApiStandIn.Products>().Add(new Product
        {
            StoreId = store.Id, ProductName = "Soap", PricePerUnit = 100, PurchasePrice = 60, AvailableQuantity = 50,
            GSTPercentage = GSTEnum.GST_18,
        });
        return new Shop(shell, store.Id, customer, soap);
    }

    /// <summary>A tax invoice of the soap at 100 + 18%, dated as the form dates it, through the stand-in's endpoint.</summary>
    private static async Task<GetSales> SellAsync(Shop shop, decimal quantity, decimal paid, DateTime? date = null,
        PaymentMode mode = PaymentMode.Cash)
    {
        // One soap at 100 plus 18% tax is 118, so a quantity of 2 gives 236. When paid is 0 the
        // payment history is empty, and the invoice is left unpaid.
        var response = await shop.Api.PostAsync<ResponseModel<GetSales>>("api/sales/AddSales", new AddSales
        {
            PartyId = shop.Customer.Id, SalesType = SalesTypeEnum.TaxInvoice, ApplyRoundOff = true,
            InvoiceDate = date ?? BusinessClock.Today,
            SalesDetails = [new AddSalesDetail { ProductId = shop.Soap.Id, Quantity = quantity, UnitPrice = 100, TaxRate = 18 }],
            PaymentHistory = paid > 0 ? [new SalesPaymentHistoryDTO { Amount = paid, PaymentMode = mode }] : [],
        });
        Assert.True(response!.IsSuccess, response.Message);
        return response.Data!;
    }

    private static IElement Card(IRenderedComponent<Routes> app, string label) =>
        app.FindAll(".stat-card").First(c => c.QuerySelector(".stat-card-label")!.TextContent == label);

    private static ChartJsChart Chart<TPanel>(IRenderedComponent<Routes> app) where TPanel : class, Microsoft.AspNetCore.Components.IComponent =>
        app.FindComponent<TPanel>().FindComponent<ChartJsChart>().Instance;

    [Fact]
    public async Task Cards_lists_charts_and_low_stock_come_from_the_stored_sales_purchases_and_stock()
    {
        await using var shop = await StartAsync();
        var shell = shop.Shell;
        var today = BusinessClock.Today;
        // Today holds 236 paid in cash plus 118 with 50 paid online, which makes Today Sales 354.
        // Outstanding is 118 - 50 = 68 on one invoice. Adding last month's fully paid 118 makes
        // Received 236 + 50 + 118 = 404 and Total Sales 472. The MOM figure is (354 - 118) / 118 =
        // +200%.
        var paid = await SellAsync(shop, 2, 236);
        var partPaid = await SellAsync(shop, 1, 50, mode: PaymentMode.Online);
        await SellAsync(shop, 1, 118, new DateTime(today.Year, today.Month, 1).AddMonths(-1));
        var supplier = shell.Service<ApiStandIn.Parties>().Add(shop.StoreId,
            new CreateParty { Name = "Ravi Supplies", Type = Party.TypeEnum.Supplier, Mobile = "9876500000" });
        // Five soaps at 100 plus 12% tax come to 560, which becomes this month's expense bar.
        var bill = await shop.Api.PostAsync<ResponseModel<GetPurchase>>("api/purchase/AddPurchase", new AddPurchase
        {
            PartyId = supplier.Id, PurchaseType = PurchaseTypeEnum.PurchaseInvoice, InvoiceDate = today,
            PurchaseDetails = [new() { ProductId = shop.Soap.Id, ProductName = "Soap", Quantity = 5, UnitPrice = 100, TaxRate = 12 }],
        });
        Assert.True(bill!.IsSuccess, bill.Message);
        // A stock of 4 lists Syrup as Critical, while the soap's 50 keeps it off the list.
        shell.Service<ApiStandIn.Products>().Add(new Product { StoreId = shop.StoreId, ProductName = "Syrup", AvailableQuantity = 4 });
        shell.Service<ApiStandIn.Expenses>().Add(shop.StoreId,
            new CreateExpense { Amount = 150, Category = "Rent", PaymentMode = PaymentMode.Cash, ExpenseDate = today });

        var app = shop.Open();

        app.WaitForAssertion(() => Assert.Contains("₹354.00", Card(app, "Today Sales").TextContent), Wait);
        Assert.Contains("₹404.00", Card(app, "Received").TextContent);
        Assert.Contains("₹68.00", Card(app, "Outstanding").TextContent);
        Assert.Contains("1 invoice due", Card(app, "Outstanding").TextContent);
        // 354 this month against 118 last month.
        Assert.Contains("₹354.00", Card(app, "Current Month Sales").TextContent);
        Assert.Contains("▲ +200.0% MOM", Card(app, "Current Month Sales").TextContent);
        Assert.Contains("₹472.00", Card(app, "Total Sales").TextContent);
        // Cash: 236 + 118 received less the 150 rent; bank: the 50 paid online. The year's running costs: the rent.
        app.WaitForAssertion(() => Assert.Contains("₹254.00", Card(app, "Cash + Bank").TextContent), Wait);
        Assert.Contains("Cash ₹204.00 · Bank ₹50.00", Card(app, "Cash + Bank").TextContent);
        Assert.Contains("₹150.00", Card(app, "Expenses (this FY)").TextContent);
        // The label comes from FinancialYear.LabelOf for today.
        Assert.Contains("FY " + FinancialYear.LabelOf(today), Card(app, "Expenses (this FY)").TextContent);

        app.WaitForAssertion(() => Assert.Contains(paid.InvoiceNo!, app.Find(".dashboard-compact-table").TextContent), Wait);
        Assert.Contains(partPaid.InvoiceNo!, app.Find(".dashboard-compact-table").TextContent);
        Assert.Contains("Partial", app.Find(".dashboard-compact-table").TextContent);
        // The badges are coloured by Bootstrap 5's class names, as the rest of the program writes them.
        Assert.NotEmpty(app.FindAll(".dashboard-compact-table .badge.text-bg-warning"));
        var lowStock = app.Find(".dashboard-low-stock-list").TextContent;
        Assert.Contains("Syrup", lowStock);
        Assert.Contains("Critical", lowStock);
        Assert.NotEmpty(app.FindAll(".dashboard-low-stock-list .badge.text-bg-warning"));
        Assert.DoesNotContain("Soap", lowStock);

        // Today's points: two invoices worth 354; this month's income 354 against the bill's 560.
        app.WaitForAssertion(() => Assert.Equal(2, Chart<ExpInvoiceCountChart>(app).Datasets[0].Data[^1]), Wait);
        Assert.Equal(354, Chart<ExpLineChart>(app).Datasets[0].Data[^1]);
        Assert.Equal((354d, 560d), (Chart<ExpColumnChart>(app).Datasets[0].Data[^1], Chart<ExpColumnChart>(app).Datasets[1].Data[^1]));
        // Index 1 is the Partial slice, which holds the single part-paid invoice.
        Assert.Equal(1, Chart<ExpPieChart>(app).Datasets[0].Data[1]);
        Assert.Equal(["Asha"], Chart<ExpTopCustomersChart>(app).Labels);
    }

    [Fact]
    public async Task Each_card_and_quick_action_opens_the_page_it_names()
    {
        await using var shop = await StartAsync();
        var app = shop.Open();
        var navigation = shop.Shell.Navigation;

        // Returns home, then clicks the target only while the path differs from url, compared
        // base-relative with the leading slash trimmed and including any query string. The click
        // sits inside WaitForAssertion, so a click lost to a re-render is tried again, and no
        // click follows once the URL matches.
        void Opens(Func<IElement> target, string url)
        {
            navigation.NavigateTo("/");
            app.WaitForAssertion(() =>
            {
                if (navigation.ToBaseRelativePath(navigation.Uri) != url.TrimStart('/')) target().Click();
                Assert.Equal(url.TrimStart('/'), navigation.ToBaseRelativePath(navigation.Uri));
            }, Wait);
        }

        foreach (var (label, url) in new[]
                 {
                     ("Today Sales", "/sales"), ("Received", "/sales"), ("Outstanding", "/sales?paymentStatus=Unpaid"),
                     ("Current Month Sales", "/sales"), ("Total Sales", "/sales"),
                     ("Cash + Bank", "/accounting/balance-sheet"), ("Expenses (this FY)", "/expenses"),
                 })
            Opens(() => Card(app, label), url);

        // Each quick action is found by the text of its label.
        foreach (var (label, url) in new[]
                 {
                     ("New Sale", "/sales/new"), ("New Purchase", "/purchases/new?type=1"), ("Add Product", "/products/new"),
                     ("Parties", "/customers"), ("Products", "/products"), ("Sales", "/sales"), ("Purchase", "/purchases"),
                     ("Expenses", "/expenses"), ("Payment In", "/sales/payment-in"),
                 })
            Opens(() => app.FindAll(".dash-quick-item").First(b => b.QuerySelector(".dash-quick-label")!.TextContent == label), url);
    }

    [Fact]
    public async Task A_second_visit_paints_the_cached_snapshot_before_the_refresh()
    {
        // Once hold is true, requests for the sales summary wait on held until the test completes
        // it.
        var hold = false;
        var held = new TaskCompletionSource();
        await using var shop = await StartAsync(api => api.Use(async (context, next) =>
        {
            if (hold && context.Request.Path == "/api/sales/ViewSalesSummary") await held.Task;
            await next();
        }));
        var shell = shop.Shell;
        await SellAsync(shop, 1, 118);
        var app = shop.Open();
        app.WaitForAssertion(() => Assert.Contains("₹118.00", Card(app, "Today Sales").TextContent), Wait);

        // The first visit left its snapshot in local storage; the browser hands it back from now on.
        string? snapshot = null;
        // The snapshot is the value of the last localStorage.setItem call under the key
        // dashboard_cache. The call is retried because that write can come after the first render.
        app.WaitForAssertion(() => snapshot = (string)shell.Ctx.JSInterop.Invocations["localStorage.setItem"]
            .Last(i => (string?)i.Arguments[0] == "dashboard_cache").Arguments[1]!, Wait);
        // From here on getItem returns the stored snapshot, as a browser would.
        shell.Ctx.JSInterop.Setup<string>("localStorage.getItem", "dashboard_cache").SetResult(snapshot!);

        // The new 236 sale is stored while the summary is held back, so the cached 118 is what
        // must show.
        await SellAsync(shop, 2, 236);
        hold = true;
        // Going to another page and back makes Home load again.
        shell.Navigation.NavigateTo("/help");
        shell.Navigation.NavigateTo("/");

        // While the summary is still on its way, the cached figures and charts show, with no progress bar.
        app.WaitForAssertion(() => Assert.Contains("₹118.00", Card(app, "Today Sales").TextContent), Wait);
        // Five canvases means every chart panel is drawn from the cache.
        app.WaitForAssertion(() => Assert.Equal(5, app.FindAll(".dashboard-panel canvas").Count), Wait);
        Assert.Empty(app.FindAll(".dashboard-progress"));

        // Releasing the summary brings the fresh figure of 118 + 236 = 354.
        held.SetResult();
        app.WaitForAssertion(() => Assert.Contains("₹354.00", Card(app, "Today Sales").TextContent), Wait);
    }
}
