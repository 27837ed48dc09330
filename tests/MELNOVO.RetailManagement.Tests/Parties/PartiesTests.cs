/*
 * Drives the parties pages through bUnit against the in-process ApiStandIn services. Each test
 * starts its own shell with OpenAsync, puts parties, sales or purchase bills straight into those
 * services, and then navigates, clicks and types in the rendered Routes. It checks both the markup
 * and what the services now hold. Button, Click, Cards and Pane read the DOM by button text and
 * CSS class. Every step that waits on an async render runs inside WaitForAssertion, bounded by the
 * shared Wait, and each test disposes its shell with await using.
 */
using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using System.Net;
using ClosedXML.Excel;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using Microsoft.AspNetCore.Components.Forms;

namespace MELNOVO.RetailManagement.Tests.Parties;

/// <summary>The parties pages as the web host joins them, with the stand-in in-process and marked paid.</summary>
public class PartiesTests
{
    /// <summary>
    /// Upper bound for every WaitForAssertion here; a retry stops as soon as its assertion passes,
    /// so the full wait is only spent when a step fails.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Steps run in this order: billing is marked paid and the first store's SetupSeen is set
    /// before sign-in and render, so the app starts with both in place, and the url is opened only
    /// once the sidebar shows. The id returned is the first store's, which every test seeds into.
    /// </summary>
    private static async Task<(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId)> OpenAsync(string url)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        shell.Service<ApiStandIn.Stores>().All[0].SetupSeen = true;
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        shell.Navigation.NavigateTo(url);
        return (shell, app, shell.Service<ApiStandIn.Stores>().All[0].Id);
    }

    /// <summary>
    /// First throws when no button's trimmed text equals text exactly; inside WaitForAssertion that
    /// throw becomes a retry instead of a failure.
    /// </summary>
    private static IElement Button(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>
    /// Finding and clicking are retried together, so a button that only appears after a later
    /// render is still clicked, once, as soon as it is found.
    /// </summary>
    private static void Click(IRenderedComponent<Routes> app, string text) =>
        app.WaitForAssertion(() => Button(app, text).Click(), Wait);

    /// <summary>
    /// Writes straight into the Parties service, so a page shows the party only when it loads its
    /// data after this call. Every party gets the same +91 mobile, which the marketing test's link
    /// depends on.
    /// </summary>
    private static GetParty AddParty(ShellHarness shell, Guid storeId, string name, Party.TypeEnum type = Party.TypeEnum.Customer) =>
        shell.Service<ApiStandIn.Parties>().Add(storeId, new CreateParty { Name = name, Type = type, CountryCode = "+91", Mobile = "9876543210" });

    [Fact]
    public async Task Adds_a_customer_from_the_list_and_a_supplier_from_parties_new_and_refuses_a_missing_name()
    {
        var (shell, app, storeId) = await OpenAsync("/customers");
        await using var _ = shell;

        // The form is submitted empty first, so the required-name message must appear before any
        // name is typed.
        Click(app, "New Party");
        app.WaitForAssertion(() => app.Find("form").Submit(), Wait);
        app.WaitForAssertion(() => Assert.Contains("Name is required", app.Markup), Wait);

        app.Find("input[placeholder='Enter Name']").Change("Asha Traders");
        app.Find("form").Submit();
        // The saved party is selected and shown in the detail pane.
        app.WaitForAssertion(() => Assert.Contains("Asha Traders", app.Find(".split-detail-pane").TextContent), Wait);

        // The type is never set on this route's form, yet the final assertion expects Supplier, so
        // this test relies on the form's starting type here.
        shell.Navigation.NavigateTo("/parties/new");
        // Wrapped in a wait because the name box exists only after the new page renders.
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter Name']").Change("Ravi Supplies"), Wait);
        app.Find("form").Submit();
        // Saving from /parties/new returns to the list at /customers.
        app.WaitForAssertion(() => Assert.EndsWith("/customers", shell.Navigation.Uri), Wait);

        // Both parties must be stored, in this order and with these types.
        var parties = shell.Service<ApiStandIn.Parties>().All(storeId);
        Assert.Equal([("Asha Traders", Party.TypeEnum.Customer), ("Ravi Supplies", Party.TypeEnum.Supplier)],
            parties.Select(p => (p.Name!, p.Type)));
    }

    /// <summary>
    /// Party names on the visible list cards, in display order; the class chain picks only each
    /// card's title text.
    /// </summary>
    private static IReadOnlyList<string> Cards(IRenderedComponent<Routes> app) =>
        app.FindAll(".mud-paper.list-item-card .fw-medium.text-truncate").Select(c => c.TextContent.Trim()).ToList();

    /// <summary>
    /// Detail-pane text with each whitespace run collapsed to one space, so a phrase like "Closing
    /// Balance₹200.00 To Pay" matches whatever line breaks the markup has. A label and an amount in
    /// adjacent elements join with no space, as in "Opening Balance₹1,000.00".
    /// </summary>
    private static string Pane(IRenderedComponent<Routes> app) =>
        System.Text.RegularExpressions.Regex.Replace(app.Find(".split-detail-pane").TextContent, @"\s+", " ");

    [Fact]
    public async Task Lists_parties_by_tab_search_and_page_shows_a_selected_ones_tabs_and_opens_one_by_link()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        // 21 customers plus 2 suppliers make 23 parties; the zero-padded numbers keep name order
        // equal to number order.
        for (var i = 1; i <= 21; i++) AddParty(shell, storeId, $"Customer {i:00}");
        AddParty(shell, storeId, "Anil Supplies", Party.TypeEnum.Supplier);
        var supplier = AddParty(shell, storeId, "Ravi Supplies", Party.TypeEnum.Supplier);

        shell.Navigation.NavigateTo("/customers");
        // Page size is 20. The page-2 result below is what name order gives: page 1 holds Anil
        // Supplies and Customer 01 to 19, which leaves Customer 20, Customer 21 and Ravi Supplies.
        app.WaitForAssertion(() => Assert.Equal(20, Cards(app).Count), Wait);
        // A party is already selected without a click, with its Summary shown.
        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);
        app.FindAll(".mud-pagination button").First(b => b.TextContent.Trim() == "2").Click();
        app.WaitForAssertion(() => Assert.Equal(["Customer 20", "Customer 21", "Ravi Supplies"], Cards(app)), Wait);

        // The Suppliers tab narrows the list to the two suppliers.
        Click(app, "Suppliers");
        app.WaitForAssertion(() => Assert.Equal(["Anil Supplies", "Ravi Supplies"], Cards(app)), Wait);
        // Switching back to All makes the search cover both types. The lowercase query still finds
        // "Customer 07", so the search ignores case.
        Click(app, "All");
        app.Find("input[placeholder='Search customers/suppliers...']").Input("customer 07");
        app.WaitForAssertion(() => Assert.Equal(["Customer 07"], Cards(app)), Wait);
        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);

        // Aging, Sales and Statement are tabs of the selected party's pane; each click swaps the
        // pane's content.
        Click(app, "Aging");
        app.WaitForAssertion(() => Assert.Contains("Outstanding Amount", Pane(app)), Wait);
        Click(app, "Sales");
        app.WaitForAssertion(() => Assert.Contains("No recent sales found for this customer.", Pane(app)), Wait);
        Click(app, "Statement");
        app.WaitForAssertion(() => Assert.Contains("Generate Statement", Pane(app)), Wait);

        // The detour through "/" makes the customers page open from another page with the id
        // already in the route, as a link would open it.
        shell.Navigation.NavigateTo("/");
        shell.Navigation.NavigateTo($"/customers/{supplier.Id}");
        app.WaitForAssertion(() => Assert.Contains("Ravi Supplies", Pane(app)), Wait);
        // A supplier's pane offers Bills, and the Suppliers tab is marked active to match the
        // opened party's type.
        Assert.Contains("Bills", Pane(app));
        Assert.Contains("active", Button(app, "Suppliers").ClassName);
    }

    [Fact]
    public async Task Edits_a_party_and_deletes_it_after_confirming()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        // Added after OpenAsync has already opened "/", so /customers is opened next to load the
        // list with this party in it.
        var party = AddParty(shell, storeId, "Asha Traders");
        shell.Navigation.NavigateTo("/customers");

        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);
        // The selector is scoped to the detail pane, so only the pane's Edit button is pressed.
        app.Find(".split-detail-pane button[title='Edit']").Click();
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter Name']").Change("Asha Stores"), Wait);
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.Contains("Asha Stores", Pane(app)), Wait);
        // Checks that the rename reached the service, not only the screen.
        Assert.Equal("Asha Stores", shell.Service<ApiStandIn.Parties>().Find(party.Id)!.Name);

        // The pane's Delete button opens a confirmation; the text-matched Delete click that
        // follows confirms it.
        app.Find(".split-detail-pane button[title='Delete']").Click();
        Click(app, "Delete");
        // The party is gone from the service, and since it was the only one, the list ends up
        // empty.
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
        // Dates are relative to now. Per the asserts, INV-1 at 45 days back falls before the
        // statement's range, while INV-2 and its payment fall inside it.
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
        // Worked: INV-1's 1000 is carried in as the opening balance. In range, INV-2 debits 500
        // and its payment credits 200, so closing is 1000 + 500 - 200 = 1300. INV-1 itself is
        // never listed as a row.
        app.WaitForAssertion(() => Assert.Contains("INV-2", Pane(app)), Wait);
        var pane = Pane(app);
        Assert.Contains("Opening Balance₹1,000.00", pane);
        Assert.Contains("Total Debits₹500.00", pane);
        Assert.Contains("Total Credits₹200.00", pane);
        Assert.Contains("Closing Balance₹1,300.00", pane);
        Assert.Contains("Outstanding Due", pane);
        Assert.DoesNotContain("INV-1", pane);
    }

    [Fact]
    public async Task Bulk_import_fills_the_downloaded_template_stores_the_good_row_and_reports_the_bad_one()
    {
        var (shell, app, storeId) = await OpenAsync("/customers");
        await using var _ = shell;
        // The matcher accepts every call to downloadBytesAsFile, so each call is recorded and its
        // arguments can be read back.
        var download = shell.Ctx.JSInterop.SetupModule("./_content/MELNOVO.RetailManagement.UI.Shared/js/fileDownload.js");
        download.SetupVoid("downloadBytesAsFile", _ => true);

        Click(app, "Bulk Upload");
        // A click that lands while the dialog is still starting can be lost: click until one downloads.
        app.WaitForAssertion(() =>
        {
            // Clicks only while nothing has been recorded yet, so a retry after a successful
            // download does not download a second time.
            if (download.Invocations["downloadBytesAsFile"].Count == 0) Button(app, "Download Template").Click();
            Assert.NotEmpty(download.Invocations["downloadBytesAsFile"]);
        }, Wait);
        // The first argument of the first download is the template workbook's bytes.
        var template = (byte[])download.Invocations["downloadBytesAsFile"][0].Arguments[0]!;

        using var workbook = new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheets.First();
        // Maps each header text in row 1 to its column number, so cells are filled by header name
        // whatever the column order; a missing header throws at lookup.
        var column = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString(), c => c.Address.ColumnNumber);
        // Row 2 is a complete supplier row and should be stored.
        sheet.Cell(2, column["Name"]).Value = "Meena Stores";
        sheet.Cell(2, column["Type"]).Value = "Supplier";
        sheet.Cell(2, column["Mobile"]).Value = "9000000001";
        // Row 3 has no name and a non-numeric credit limit, so it fails on two fields, both
        // reported under Row 3.
        sheet.Cell(3, column["Type"]).Value = "Customer";
        sheet.Cell(3, column["Credit Limit"]).Value = "lots";
        using var filled = new MemoryStream();
        workbook.SaveAs(filled);

        // The filled workbook goes through the page's InputFile component as parties.xlsx.
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(filled.ToArray(), "parties.xlsx"));
        Click(app, "Upload File");
        app.WaitForAssertion(() => Assert.Contains("1 Imported", app.Markup), Wait);
        Assert.Contains("1 Failed", app.Markup);
        var report = app.Find(".mud-dialog").TextContent;
        Assert.Contains("Row 3", report);
        Assert.Contains("Name: Name is required.", report);
        Assert.Contains("Credit Limit: Credit Limit must be a number.", report);
        // Only the good row is stored; the failed row adds no party.
        var stored = Assert.Single(shell.Service<ApiStandIn.Parties>().All(storeId));
        Assert.Equal(("Meena Stores", Party.TypeEnum.Supplier, "9000000001"), (stored.Name, stored.Type, stored.Mobile));
    }

    [Fact]
    public async Task Marketing_sends_the_filled_template_to_picked_customers_on_whatsapp_from_the_button_and_from_marketing()
    {
        var (shell, app, storeId) = await OpenAsync("/customers");
        await using var _ = shell;
        AddParty(shell, storeId, "Asha Traders");
        AddParty(shell, storeId, "Ravi Supplies", Party.TypeEnum.Supplier);

        // The Marketing button opens a dialog; the rest of the flow is driven from the /marketing
        // page.
        Click(app, "Marketing");
        app.WaitForAssertion(() => Assert.Contains("WhatsApp Marketing", app.Find(".mud-dialog").TextContent), Wait);
        shell.Navigation.NavigateTo("/marketing");
        // Send to customers, then Select customers, opens a table that lists customers only, so
        // the supplier is absent.
        Click(app, "Send to customers");
        Click(app, "Select customers");
        app.WaitForAssertion(() => Assert.Contains("Asha Traders", app.Find(".mud-table").TextContent), Wait);
        Assert.DoesNotContain("Ravi Supplies", app.Find(".mud-table").TextContent);
        app.FindAll(".mud-table input[type=checkbox]").First().Change(true);
        Click(app, "Use Selected");
        Click(app, "Prepare links");
        // The "(1/1)" label counts the prepared links: one customer picked gives one link.
        Click(app, "Open Next (1/1)");

        // JS "open" must be invoked exactly once. In the link, the phone is 91 taken from the
        // party's "+91" followed by its mobile, and the text is the template message URL-encoded.
        var link = (string)Assert.Single(shell.Ctx.JSInterop.Invocations["open"]).Arguments[0]!;
        Assert.StartsWith("https://api.whatsapp.com/send?phone=919876543210&text=", link);
        Assert.Contains(WebUtility.UrlEncode("We have new arrivals and offers waiting for you."), link);
    }

    [Fact]
    public async Task Global_search_finds_a_party_by_name_and_opens_it()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        AddParty(shell, storeId, "Asha Traders");
        AddParty(shell, storeId, "Ravi Supplies", Party.TypeEnum.Supplier);
        AddParty(shell, storeId, "Zara Mart");

        // The desktop trigger opens a search whose input and results carry the mobile-search
        // classes; each step waits for the previous render.
        app.WaitForAssertion(() => app.Find(".desktop-search-trigger").Click(), Wait);
        // A lowercase query still finds "Zara Mart".
        app.WaitForAssertion(() => app.Find("input.mobile-search-input").Input("zara"), Wait);
        app.WaitForAssertion(() => app.FindAll("button.mobile-search-result").Single(b => b.TextContent.Contains("Zara Mart")).Click(), Wait);

        // Opening a result lands on the list narrowed to that one party, with it selected in the
        // pane.
        app.WaitForAssertion(() => Assert.Equal(["Zara Mart"], Cards(app)), Wait);
        app.WaitForAssertion(() => Assert.Contains("Zara Mart", Pane(app)), Wait);
    }

    [Fact]
    public async Task To_collect_and_to_pay_show_the_totals_and_filter_to_customers_who_owe_and_suppliers_owed()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        var owing = AddParty(shell, storeId, "Asha Traders");
        var settled = AddParty(shell, storeId, "Bala Stores");
        var owed = AddParty(shell, storeId, "Ravi Supplies", Party.TypeEnum.Supplier);
        AddParty(shell, storeId, "Sun Supplies", Party.TypeEnum.Supplier);
        var sales = shell.Service<ApiStandIn.Sales>();
        // Worked: one customer owes 500 unpaid, the other paid 800 of 800 and owes nothing, one
        // supplier is owed 300 on a purchase invoice, and the fourth party has no documents. So
        // the first stat card reads 500 and the second 300.
        sales.Add(storeId, new GetSales { PartyId = owing.Id, SalesType = SalesTypeEnum.TaxInvoice, GrandTotal = 500 });
        sales.Add(storeId, new GetSales { PartyId = settled.Id, SalesType = SalesTypeEnum.TaxInvoice, GrandTotal = 800, PaidAmount = 800 });
        shell.Service<PurchaseBills>().Add(storeId, new GetPurchase { PartyId = owed.Id, PurchaseType = PurchaseTypeEnum.PurchaseInvoice, GrandTotal = 300 });
        shell.Navigation.NavigateTo("/customers");

        app.WaitForAssertion(() => Assert.Equal(4, Cards(app).Count), Wait);
        app.WaitForAssertion(() =>
        {
            Assert.Contains("₹500.00", app.FindAll(".sales-list-stat-card")[0].TextContent);
            Assert.Contains("₹300.00", app.FindAll(".sales-list-stat-card")[1].TextContent);
        }, Wait);

        // The first card narrows the list to customers who owe.
        app.FindAll(".sales-list-stat-card")[0].Click();
        app.WaitForAssertion(() => Assert.Equal(["Asha Traders"], Cards(app)), Wait);
        Assert.Contains("Showing: To Collect (customer receivables)", app.Markup);
        // Clicking the second card replaces the first card's filter instead of adding to it.
        app.FindAll(".sales-list-stat-card")[1].Click();
        app.WaitForAssertion(() => Assert.Equal(["Ravi Supplies"], Cards(app)), Wait);
        // Clicking the active card again clears the filter, and all four parties return.
        app.FindAll(".sales-list-stat-card")[1].Click();
        app.WaitForAssertion(() => Assert.Equal(4, Cards(app).Count), Wait);
    }

    [Fact]
    public async Task A_customers_sales_card_lists_that_customers_sales_alone()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        var asha = AddParty(shell, storeId, "Asha Traders");
        var bala = AddParty(shell, storeId, "Bala Stores");
        var sales = shell.Service<ApiStandIn.Sales>();
        sales.Add(storeId, new GetSales { InvoiceNo = "INV-A1", PartyId = asha.Id, SalesType = SalesTypeEnum.TaxInvoice, GrandTotal = 500 });
        sales.Add(storeId, new GetSales { InvoiceNo = "INV-B1", PartyId = bala.Id, SalesType = SalesTypeEnum.TaxInvoice, GrandTotal = 800 });
        shell.Navigation.NavigateTo($"/customers/{asha.Id}");

        // The pane's "Total Sales" card leads to the sales list filtered by this customer's
        // partyId, so the other customer's invoice is absent.
        app.WaitForAssertion(() => app.FindAll(".split-detail-pane .mud-paper").First(c => c.TextContent.Contains("Total Sales")).Click(), Wait);
        app.WaitForAssertion(() => Assert.Contains($"/sales?partyId={asha.Id}", shell.Navigation.Uri), Wait);
        app.WaitForAssertion(() => Assert.Contains("INV-A1", app.Markup), Wait);
        Assert.DoesNotContain("INV-B1", app.Markup);
    }

    [Fact]
    public async Task A_suppliers_statement_credits_bills_and_reads_to_pay_and_an_overpaid_customers_reads_advance_credit()
    {
        var (shell, app, storeId) = await OpenAsync("/");
        await using var _ = shell;
        var customer = AddParty(shell, storeId, "Asha Traders");
        var supplier = AddParty(shell, storeId, "Ravi Supplies", Party.TypeEnum.Supplier);
        // Both documents are dated two days back so they fall inside the statement's range.
        var day = DateTime.UtcNow.AddDays(-2);
        // The customer paid 700 on a 500 invoice, so 200 is overpaid.
        shell.Service<ApiStandIn.Sales>().Add(storeId, new GetSales { PartyId = customer.Id, InvoiceNo = "INV-1", SalesType = SalesTypeEnum.TaxInvoice, InvoiceDate = day, GrandTotal = 500, PaidAmount = 700 });
        shell.Service<PurchaseBills>().Add(storeId, new GetPurchase { PartyId = supplier.Id, InvoiceNo = "BILL-1", PurchaseType = PurchaseTypeEnum.PurchaseInvoice, InvoiceDate = day, GrandTotal = 300, PaidAmount = 100 });

        shell.Navigation.NavigateTo($"/customers/{supplier.Id}");
        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);
        Click(app, "Statement");
        Click(app, "Generate Statement");
        app.WaitForAssertion(() => Assert.Contains("BILL-1", Pane(app)), Wait);
        // The supplier side is reversed: the 300 bill is a credit and the 100 payment a debit, so
        // closing is 300 - 100 = 200, labelled To Pay.
        Assert.Contains("Total Debits₹100.00", Pane(app));
        Assert.Contains("Total Credits₹300.00", Pane(app));
        Assert.Contains("Closing Balance₹200.00 To Pay", Pane(app));

        shell.Navigation.NavigateTo("/");
        shell.Navigation.NavigateTo($"/customers/{customer.Id}");
        app.WaitForAssertion(() => Assert.Contains("Asha Traders", Pane(app)), Wait);
        app.WaitForAssertion(() => Assert.Contains("Summary", Pane(app)), Wait);
        Click(app, "Statement");
        Click(app, "Generate Statement");
        app.WaitForAssertion(() => Assert.Contains("INV-1", Pane(app)), Wait);
        // The customer's 700 paid on 500 leaves 200 in the party's favour, labelled Advance
        // Credit.
        Assert.Contains("Closing Balance₹200.00 Advance Credit", Pane(app));
    }
}
