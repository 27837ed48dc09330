using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Parties;

/// <summary>The parties pages as 006 joins them, with the stand-in in-process and marked paid.</summary>
public class PartiesTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    private static async Task<(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId)> OpenAsync(string url)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();
        shell.Navigation.NavigateTo(url);
        return (shell, app, shell.Service<ApiStandIn.Stores>().All[0].Id);
    }

    private static IElement Button(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("button").First(b => b.TextContent.Trim() == text);

    private static void Click(IRenderedComponent<Routes> app, string text) =>
        app.WaitForAssertion(() => Button(app, text).Click(), Wait);

    private static GetParty AddParty(ShellHarness shell, Guid storeId, string name, Party.TypeEnum type = Party.TypeEnum.Customer) =>
        shell.Service<ApiStandIn.Parties>().Add(storeId, new CreateParty { Name = name, Type = type, CountryCode = "+91", Mobile = "9876543210" });

    [Fact]
    public async Task Adds_a_customer_from_the_list_and_a_supplier_from_parties_new_and_refuses_a_missing_name()
    {
        var (shell, app, storeId) = await OpenAsync("/customers");
        await using var _ = shell;

        Click(app, "New Party");
        app.WaitForAssertion(() => app.Find("form").Submit(), Wait);
        app.WaitForAssertion(() => Assert.Contains("Name is required", app.Markup), Wait);

        app.Find("input[placeholder='Enter Name']").Change("Asha Traders");
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.Contains("Asha Traders", app.Find(".split-detail-pane").TextContent), Wait);

        shell.Navigation.NavigateTo("/parties/new");
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter Name']").Change("Ravi Supplies"), Wait);
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.EndsWith("/customers", shell.Navigation.Uri), Wait);

        var parties = shell.Service<ApiStandIn.Parties>().All(storeId);
        Assert.Equal([("Asha Traders", Party.TypeEnum.Customer), ("Ravi Supplies", Party.TypeEnum.Supplier)],
            parties.Select(p => (p.Name!, p.Type)));
    }

    private static IReadOnlyList<string> Cards(IRenderedComponent<Routes> app) =>
        app.FindAll(".mud-paper.list-item-card .fw-medium.text-truncate").Select(c => c.TextContent.Trim()).ToList();

    private static string Pane(IRenderedComponent<Routes> app) => app.Find(".split-detail-pane").TextContent;

    [Fact]
    public async Task Lists_parties_by_tab_search_and_page_shows_a_selected_ones_tabs_and_opens_one_by_link()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        for (var i = 1; i <= 21; i++) AddParty(shell, storeId, $"Customer {i:00}");
        var supplier = AddParty(shell, storeId, "Ravi Supplies", Party.TypeEnum.Supplier);

        shell.Navigation.NavigateTo("/customers");
        app.WaitForAssertion(() => Assert.Equal(20, Cards(app).Count), Wait);
        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);
        app.FindAll(".mud-pagination button").First(b => b.TextContent.Trim() == "2").Click();
        app.WaitForAssertion(() => Assert.Equal(["Customer 21", "Ravi Supplies"], Cards(app)), Wait);

        Click(app, "Suppliers");
        app.WaitForAssertion(() => Assert.Equal(["Ravi Supplies"], Cards(app)), Wait);
        Click(app, "All");
        app.Find("input[placeholder='Search customers/suppliers...']").Input("customer 07");
        app.WaitForAssertion(() => Assert.Equal(["Customer 07"], Cards(app)), Wait);
        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);

        Click(app, "Aging");
        app.WaitForAssertion(() => Assert.Contains("Outstanding Amount", Pane(app)), Wait);
        Click(app, "Sales");
        app.WaitForAssertion(() => Assert.Contains("No recent sales found for this customer.", Pane(app)), Wait);
        Click(app, "Statement");
        app.WaitForAssertion(() => Assert.Contains("Generate Statement", Pane(app)), Wait);

        shell.Navigation.NavigateTo("/");
        shell.Navigation.NavigateTo($"/customers/{supplier.Id}");
        app.WaitForAssertion(() => Assert.Contains("Ravi Supplies", Pane(app)), Wait);
        Assert.Contains("Bills", Pane(app));
        Assert.Contains("active", Button(app, "Suppliers").ClassName);
    }

    [Fact]
    public async Task Edits_a_party_and_deletes_it_after_confirming()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        var party = AddParty(shell, storeId, "Asha Traders");
        shell.Navigation.NavigateTo("/customers");

        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);
        app.Find(".split-detail-pane button[title='Edit']").Click();
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter Name']").Change("Asha Stores"), Wait);
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.Contains("Asha Stores", Pane(app)), Wait);
        Assert.Equal("Asha Stores", shell.Service<ApiStandIn.Parties>().Find(party.Id)!.Name);

        app.Find(".split-detail-pane button[title='Delete']").Click();
        Click(app, "Delete");
        app.WaitForAssertion(() => Assert.Null(shell.Service<ApiStandIn.Parties>().Find(party.Id)), Wait);
        app.WaitForAssertion(() => Assert.Empty(Cards(app)), Wait);
    }

    [Fact]
    public async Task Generates_a_statement_of_the_sales_and_payments_in_the_range()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        var party = AddParty(shell, storeId, "Asha Traders");
        var sales = shell.Service<ApiStandIn.Sales>();
        var now = DateTime.UtcNow;
        sales.Add(storeId, new GetSales { PartyId = party.Id, InvoiceNo = "INV-1", SalesType = SalesTypeEnum.TaxInvoice, InvoiceDate = now.AddDays(-45), GrandTotal = 1000 });
        sales.Add(storeId, new GetSales
        {
            PartyId = party.Id, InvoiceNo = "INV-2", SalesType = SalesTypeEnum.TaxInvoice, InvoiceDate = now.AddDays(-5), GrandTotal = 500, PaidAmount = 200,
            PaymentHistory = [new SalesPaymentHistoryDTO { Amount = 200, PaymentDate = now.AddDays(-3) }],
        });
        shell.Navigation.NavigateTo("/customers");

        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);
        Click(app, "Statement");
        Click(app, "Generate Statement");
        app.WaitForAssertion(() => Assert.Contains("INV-2", Pane(app)), Wait);
        var pane = Pane(app);
        Assert.Contains("Opening Balance₹1,000.00", pane);
        Assert.Contains("Total Debits₹500.00", pane);
        Assert.Contains("Total Credits₹200.00", pane);
        Assert.Contains("Closing Balance₹1,300.00", pane);
        Assert.Contains("Outstanding Due", pane);
        Assert.DoesNotContain("INV-1", pane);
    }
}
