/*
 * Drives the reports pages end to end through the rendered Routes component, with API calls
 * answered inside the process. A Shop fixture seeds a store, parties and an item, creates sales
 * and purchases through IAPIService, and opens a URL once the layout is up. The tests read the
 * report table, the summary cards and the filter fields through small DOM helpers, and they wait
 * because loads finish asynchronously. Downloads go to a Saver registered as IShareService, so
 * each Excel or PDF export can be counted, named and then opened with ClosedXML.
 */
using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using ClosedXML.Excel;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Reports;

/// <summary>The report tabs as the web host joins them, with the stand-in in-process and marked paid.</summary>
public class ReportTests
{
    /// <summary>
    /// This is the upper bound for every WaitForAssertion in these tests; bUnit re-runs the
    /// assertion after each render until it passes or this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// A paid store in Maharashtra (27) with a customer without GSTIN, a trader in Karnataka with one,
    /// a supplier and an item in stock; downloads land in <see cref="Saved"/>.
    /// </summary>
    private sealed class Shop : IAsyncDisposable
    {
        public required ShellHarness Shell { get; init; }
        public required Guid StoreId { get; init; }
        public required GetParty Asha { get; init; }
        public required GetParty Trader { get; init; }
        public required GetParty Supplier { get; init; }
        public required Product Item { get; init; }
        public required List<(string Name, byte[] Bytes)> Saved { get; init; }
        public IRenderedComponent<Routes> App { get; private set; } = null!;
        private IAPIService Api => Shell.Ctx.Services.GetRequiredService<IAPIService>();

        /// <summary>
        /// The store settings and the Saver are set up before sign-in. The parties and the product
        /// are added after it, all under the first store's id.
        /// </summary>
        public static async Task<Shop> StartAsync(bool paid = true)
        {
            var shell = await ShellHarness.StartAsync();
            // Without MarkPaid the store stays unpaid, and the expiry test relies on that through
            // paid: false.
            if (paid) shell.Service<Billing>().MarkPaid();
            var store = shell.Service<ApiStandIn.Stores>().All[0];
            store.SetupSeen = true;
            (store.StateCode, store.GSTIN) = ("27", "27AAAAA0000A1Z5");
            List<(string, byte[])> saved = [];
            // Every save the report pages make through IShareService lands in the shared saved
            // list.
            shell.Ctx.Services.AddScoped<IShareService>(_ => new Saver(saved));
            await shell.SignInAsync();
            var parties = shell.Service<ApiStandIn.Parties>();
            var shop = new Shop
            {
                Shell = shell,
                Saved = saved,
                StoreId = store.Id,
                Asha = parties.Add(store.Id, new CreateParty { Name = "Asha", Type = Party.TypeEnum.Customer, Mobile = "9876543210" }),
                Trader = parties.Add(store.Id, new CreateParty
                    { Name = "Trader", Type = Party.TypeEnum.Customer, Mobile = "9876500000", GSTIN = "29ABCDE1234F1Z5" }),
                Supplier = parties.Add(store.Id, new CreateParty { Name = "Ravi Supplies", Type = Party.TypeEnum.Supplier, Mobile = "9800000000" }),
                Item = shell.Service<ApiStandIn.Products>().Add(new Product
                    { StoreId = store.Id, ProductName = "Soap", HSNCode = "3401", PricePerUnit = 100, AvailableQuantity = 1000 }),
            };
            return shop;
        }

        /// <summary>Opens the app at <paramref name="url"/> once the shell's layout is up.</summary>
        public IRenderedComponent<Routes> Open(string url)
        {
            // Renders the whole app and waits for the desktop sidebar before navigating, so the
            // URL is applied to a layout that is already up.
            App = Shell.Ctx.Render<Routes>();
            App.WaitForAssertion(() => Assert.NotEmpty(App.FindAll("aside.desktop-sidebar")), Wait);
            Shell.Navigation.NavigateTo(url);
            return App;
        }

        /// <summary>A tax invoice of <paramref name="quantity"/> at 100 with 18% GST, saved through the stand-in.</summary>
        public async Task<GetSales> SellAsync(GetParty party, decimal quantity, decimal paid = 0, int daysAgo = 0,
            string placeOfSupply = "27-Maharashtra")
        {
            // Each line is quantity × 100 plus 18% tax, so 1 unit totals 118, 2 total 236 and 3
            // total 354. daysAgo moves the UTC invoice date back from now, and a payment is added
            // only when paid is above zero.
            var response = await Api.PostAsync<ResponseModel<GetSales>>("api/sales/AddSales", new AddSales
            {
                PartyId = party.Id, InvoiceDate = DateTime.UtcNow.AddDays(-daysAgo), PlaceOfSupply = placeOfSupply,
                SalesDetails = [new AddSalesDetail { ProductId = Item.Id, Quantity = quantity, UnitPrice = 100, TaxRate = 18 }],
                PaymentHistory = paid > 0 ? [new SalesPaymentHistoryDTO { Amount = paid, PaymentMode = PaymentMode.Cash }] : [],
            });
            // Fails the test with the API's own message if the sale is refused.
            Assert.True(response!.IsSuccess, response.Message);
            return response.Data!;
        }

        /// <summary>A purchase bill of <paramref name="quantity"/> at 100 with 12% GST, saved through the stand-in.</summary>
        public async Task<GetPurchase> BuyAsync(decimal quantity, decimal paid = 0, int daysAgo = 0)
        {
            // Round-off is turned off so a bill comes to exactly quantity × 112 at 12% tax, for
            // example 112 for one unit. A payment is an outgoing cash amount.
            var response = await Api.PostAsync<ResponseModel<GetPurchase>>("api/purchase/AddPurchase", new AddPurchase
            {
                PartyId = Supplier.Id, PurchaseType = PurchaseTypeEnum.PurchaseInvoice, ApplyRoundOff = false,
                InvoiceDate = DateTime.UtcNow.AddDays(-daysAgo),
                PurchaseDetails = [new() { ProductId = Item.Id, ProductName = Item.ProductName, Quantity = quantity, UnitPrice = 100, TaxRate = 12 }],
                PaymentHistory = paid > 0 ? [new() { Amount = paid, PaymentType = PaymentType.OUT, PaymentMode = PaymentMode.Cash }] : [],
            });
            Assert.True(response?.IsSuccess, response?.Message);
            return response!.Data!;
        }

        /// <summary>
        /// Disposing the shop disposes the whole shell harness with its context.
        /// </summary>
        public ValueTask DisposeAsync() => Shell.DisposeAsync();
    }

    /// <summary>What the download buttons hand a native host to save.</summary>
    private sealed class Saver(List<(string Name, byte[] Bytes)> saved) : IShareService
    {
        public Task<string?> SaveFileToFileSystemAsync(byte[] bytes, string fileName, string mimeType)
        {
            // Records the name and bytes and returns the file name as the saved path. The lock
            // keeps saves that finish on different continuations from adding to the list at the
            // same time.
            lock (saved) saved.Add((fileName, bytes));
            return Task.FromResult<string?>(fileName);
        }

        /// <summary>
        /// Native sharing reports as unsupported and the other share calls do nothing, so only
        /// SaveFileToFileSystemAsync leaves a trace.
        /// </summary>
        public bool IsNativeShareSupported => false;
        public Task OpenWhatsAppAsync(string phone, string message) => Task.CompletedTask;
        public Task OpenSmsAsync(string phone, string message) => Task.CompletedTask;
        public Task ShareTextAsync(string text, string title = "Invoice") => Task.CompletedTask;
        public Task SharePdfBytesAsync(byte[] pdfBytes, string fileName) => Task.CompletedTask;
        public Task SharePdfToWhatsAppAsync(byte[] pdfBytes, string fileName, string message = "") => Task.CompletedTask;
        public Task<string?> SaveToFileSystemAsync(byte[] pdfBytes, string fileName) => Task.FromResult<string?>(null);
    }

    /// <summary>The select or input under the filter label <paramref name="label"/>.</summary>
    private static IElement Field(IRenderedComponent<Routes> app, string label) =>
        app.FindAll("label").First(l => l.TextContent.Trim() == label).ParentElement!.QuerySelector("input, select")!;

    /// <summary>The rows of the report table.</summary>
    private static string Rows(IRenderedComponent<Routes> app) =>
        string.Join("\n", app.FindAll(".mud-table-body tr").Select(r => r.TextContent));

    /// <summary>The four summary cards' values, the amounts in full.</summary>
    private static string[] Cards(IRenderedComponent<Routes> app) =>
        app.FindAll(".sales-list-summary h5").Select(h => h.GetAttribute("title") ?? h.TextContent.Trim()).ToArray();

    [Fact]
    public async Task Sale_and_purchase_tabs_change_their_rows_by_status_search_and_period_and_the_cards_by_period()
    {
        await using var shop = await Shop.StartAsync();
        // Sales of 1, 2 and 3 units total 118, 236 and 354, and only the first is paid in full.
        // The third is 40 days old, which always lies before the first of the current month.
        var paid = await shop.SellAsync(shop.Asha, 1, paid: 118);
        var trader = await shop.SellAsync(shop.Trader, 2);
        var old = await shop.SellAsync(shop.Asha, 3, daysAgo: 40);
        // Bills of 1 and 2 units total 112 and 224, and only the first is paid.
        var paidBill = await shop.BuyAsync(1, paid: 112);
        var dueBill = await shop.BuyAsync(2);
        // The bare route, as the global search opens it, goes on to the Sale tab with its cards.
        var app = shop.Open("/reports");

        app.WaitForAssertion(() => Assert.All(new[] { paid, trader, old }, s => Assert.Contains(s.InvoiceNo!, Rows(app))), Wait);
        // All three sales give 708 billed, 118 received, 590 due and a count of 3.
        app.WaitForAssertion(() => Assert.Equal(["₹708.00", "₹118.00", "₹590.00", "3"], Cards(app)), Wait);
        // Unpaid drops the fully paid sale and keeps the trader's sale, which is still owed.
        Field(app, "Payment").Change("Unpaid");
        app.WaitForAssertion(() => Assert.DoesNotContain(paid.InvoiceNo!, Rows(app)), Wait);
        Assert.Contains(trader.InvoiceNo!, Rows(app));
        // Searching the customer's name drops the trader's sale and leaves the old unpaid one.
        Field(app, "Search").Input("Asha");
        app.WaitForAssertion(() => Assert.DoesNotContain(trader.InvoiceNo!, Rows(app)), Wait);
        Assert.Contains(old.InvoiceNo!, Rows(app));
        // This month removes the old sale, the only row left, so the table empties.
        Field(app, "Period").Change("ThisMonth");
        app.WaitForAssertion(() => Assert.Contains("No Transaction Found", app.Markup), Wait);
        // The cards follow the period but not the payment filter or the search. They show the two
        // sales of this month: 118 + 236 = 354 billed, 118 received and 236 due.
        app.WaitForAssertion(() => Assert.Equal(["₹354.00", "₹118.00", "₹236.00", "2"], Cards(app)), Wait);

        shop.Shell.Navigation.NavigateTo("/reports/Purchase");
        // The purchase cards show 112 + 224 = 336 billed, 112 paid and 224 due.
        app.WaitForAssertion(() => Assert.Equal(["₹336.00", "₹112.00", "₹224.00", "2"], Cards(app)), Wait);
        app.WaitForAssertion(() => Assert.Contains(dueBill.InvoiceNo!, Rows(app)), Wait);
        // Fully paid keeps only the bill that was paid when it was created.
        Field(app, "Payment").Change("FullyPaid");
        app.WaitForAssertion(() => Assert.DoesNotContain(dueBill.InvoiceNo!, Rows(app)), Wait);
        Assert.Contains(paidBill.InvoiceNo!, Rows(app));
    }

    [Fact]
    public async Task All_transactions_merges_sales_and_purchases_newest_first_filters_by_type_and_pages_by_25()
    {
        await using var shop = await Shop.StartAsync();
        var oldest = await shop.SellAsync(shop.Asha, 1, daysAgo: 25);
        // Sales from 25 days old down to 1 day old, plus one bill today, make 26 entries, one more
        // than a page holds.
        for (var daysAgo = 24; daysAgo >= 1; daysAgo--) await shop.SellAsync(shop.Asha, 1, daysAgo: daysAgo);
        var bill = await shop.BuyAsync(1);
        var app = shop.Open("/reports/AllTransactions");

        var oldestDate = oldest.InvoiceDate.ToString("dd/MM/yyyy");
        // Page one holds 25 rows, newest first, so today's bill leads and the 25-day-old sale is
        // pushed to page two.
        app.WaitForAssertion(() => Assert.Contains("of 26", app.Markup), Wait);
        var rows = app.FindAll(".mud-table-body tr");
        Assert.Equal(25, rows.Count);
        Assert.Contains("Ravi Supplies", rows[0].TextContent);
        Assert.Contains(bill.InvoiceNo!, rows[0].TextContent);
        Assert.DoesNotContain(oldestDate, Rows(app));

        // Page two holds just the oldest sale.
        app.FindAll(".mud-pagination button").First(b => b.TextContent.Trim() == "2").Click();
        app.WaitForAssertion(() => Assert.Contains(oldestDate, Assert.Single(app.FindAll(".mud-table-body tr")).TextContent), Wait);

        // Filtering the type to Purchase leaves only the one bill.
        Field(app, "Type").Change("Purchase");
        app.WaitForAssertion(() => Assert.Contains("Ravi Supplies", Assert.Single(app.FindAll(".mud-table-body tr")).TextContent), Wait);
    }

    [Fact]
    public async Task Party_statement_of_a_customer_picked_by_typing_runs_its_balance_from_the_earlier_invoice()
    {
        await using var shop = await Shop.StartAsync();
        // Three units 40 days ago leave 354 owed before today, and today's sale of 118 is paid in
        // full.
        await shop.SellAsync(shop.Asha, 3, daysAgo: 40);
        await shop.SellAsync(shop.Asha, 1, paid: 118);
        var app = shop.Open("/reports/PartyStatement");

        // Typing part of the name opens the party suggestions. Each step is retried because the
        // picker re-renders as its data loads.
        app.WaitForAssertion(() => app.Find("input[placeholder='Search party name or mobile...']").Input("Ash"), Wait);
        app.WaitForAssertion(() => app.FindAll(".dropdown-item").First(i => i.TextContent.Contains("Asha")).Click(), Wait);
        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent.Contains("Load Statement")).Click(), Wait);

        // 354 owed from last month; today's invoice of 118 and its payment of 118.
        app.WaitForAssertion(() => Assert.Equal(["₹472.00", "₹354.00"],
            app.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Last().TextContent.Trim())), Wait);
        // The earlier invoice becomes the opening balance rather than a row, so the rows start at
        // 354 + 118 = 472 and return to 354 after the payment.
        Assert.Contains("Opening: ₹354.00", app.Find(".card-header").TextContent);
        // The closing balance equals the opening because today's invoice is settled, and it
        // carries the To Pay label.
        Assert.Contains("₹354.00 (To Pay)", app.Find("tfoot").TextContent);
    }

    [Fact]
    public async Task Gst_returns_of_the_month_split_a_b2b_and_a_b2c_sale_and_set_the_purchase_tax_off()
    {
        await using var shop = await Shop.StartAsync();
        // One unit goes to the home state, two units to the out-of-state trader with a GSTIN, and
        // there is one bill. A five-unit sale 40 days back falls outside this month's return.
        await shop.SellAsync(shop.Asha, 1);
        await shop.SellAsync(shop.Trader, 2, placeOfSupply: "29-Karnataka");
        await shop.BuyAsync(1);
        await shop.SellAsync(shop.Asha, 5, daysAgo: 40);
        var app = shop.Open("/reports/GSTReport");

        // The B2B sale to Karnataka bears IGST; the B2C sale at home CGST and SGST in halves.
        app.WaitForAssertion(() => Assert.Contains("29ABCDE1234F1Z5", app.Markup), Wait);
        // The B2B row has a taxable value of 2 × 100 = 200 and IGST at 18% of 36.
        var b2b = app.FindAll("tr").First(r => r.TextContent.Contains("29ABCDE1234F1Z5")).TextContent;
        Assert.Contains("200.00", b2b);
        Assert.Contains("36.00", b2b);
        var b2c = app.FindAll("tr").First(r => r.TextContent.StartsWith("27-Maharashtra")).QuerySelectorAll("td").Select(c => c.TextContent);
        // The B2C row has 100 taxable at 18%, split as 9 CGST and 9 SGST, no IGST, and one
        // invoice.
        Assert.Equal(["27-Maharashtra", "18%", "100.00", "9.00", "9.00", "0.00", "1"], b2c);
        // Output tax is 9 + 9 + 36 = 54; the old five-unit sale would have added 90 if it were
        // counted.
        Assert.Contains("₹54.00", app.Markup);

        app.FindAll("a").First(a => a.TextContent == "GSTR-3B").Click();
        // Output 9 + 9 + 36 less the bill's 6 + 6 of credit: 3 + 3 + 36 to pay.
        app.WaitForAssertion(() => Assert.Equal(["Total", "₹54.00", "₹12.00", "₹42.00"],
            app.FindAll("tr").First(r => r.TextContent.StartsWith("Total") && r.TextContent.Contains("₹42")).QuerySelectorAll("td").Select(c => c.TextContent)), Wait);
    }

    [Fact]
    public async Task Each_tab_downloads_its_rows_as_excel_and_pdf()
    {
        await using var shop = await Shop.StartAsync();
        var sale = await shop.SellAsync(shop.Trader, 2, placeOfSupply: "29-Karnataka");
        var bill = await shop.BuyAsync(1);
        var app = shop.Open("/reports/Sale");

        void Download(string rowsShow)
        {
            // Waits for the tab's content to show. Then, for Excel and then PDF, it waits until
            // the button is enabled, clicks it and waits for exactly one more saved file.
            app.WaitForAssertion(() => Assert.Contains(rowsShow, app.Markup), Wait);
            foreach (var format in new[] { "Excel", "PDF" })
            {
                var count = shop.Saved.Count;
                app.WaitForAssertion(() => Assert.Null(app.FindAll("button").First(b => b.TextContent.Trim().EndsWith(format)).GetAttribute("disabled")), Wait);
                app.FindAll("button").First(b => b.TextContent.Trim().EndsWith(format)).Click();
                app.WaitForAssertion(() => Assert.Equal(count + 1, shop.Saved.Count), Wait);
            }
        }

        Download(sale.InvoiceNo!);
        shop.Shell.Navigation.NavigateTo("/reports/Purchase");
        Download(bill.InvoiceNo!);
        shop.Shell.Navigation.NavigateTo("/reports/AllTransactions");
        Download("Ravi Supplies");
        shop.Shell.Navigation.NavigateTo("/reports/PartyStatement");
        app.WaitForAssertion(() => app.Find("input[placeholder='Search party name or mobile...']").Input("Trad"), Wait);
        app.WaitForAssertion(() => app.FindAll(".dropdown-item").First(i => i.TextContent.Contains("Trader")).Click(), Wait);
        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent.Contains("Load Statement")).Click(), Wait);
        Download("Closing:");
        shop.Shell.Navigation.NavigateTo("/reports/GSTReport");
        Download("Table 4A");
        app.FindAll("a").First(a => a.TextContent == "GSTR-3B").Click();
        Download("Table 3.1");

        // Drops whatever follows the last underscore but keeps the extension, so names compare
        // apart from any suffix the export adds. The order is tab order, with Excel before PDF.
        var names = shop.Saved.Select(s => s.Name[..s.Name.LastIndexOf('_')] + Path.GetExtension(s.Name));
        Assert.Equal(["Sales_Report.xlsx", "Sales_Report.pdf", "Purchase_Report.xlsx", "Purchase_Report.pdf",
            "All_Transactions.xlsx", "All_Transactions.pdf", "Statement_Trader.xlsx", "Statement_Trader.pdf",
            "GSTR-1.xlsx", "GSTR-1.pdf", "GSTR-3B.xlsx", "GSTR-3B.pdf"], names);
        // Every PDF starts with the %PDF header bytes.
        Assert.All(shop.Saved.Where(s => s.Name.EndsWith(".pdf")), s => Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(s.Bytes, 0, 4)));
        // Reads every used cell of the first sheet, or of a named sheet, of the saved file at that
        // index. Even indexes are the workbooks because Excel is saved before PDF.
        string Cells(int index, string sheet = "") =>
            string.Join(" ", (sheet == "" ? new XLWorkbook(new MemoryStream(shop.Saved[index].Bytes)).Worksheet(1)
                : new XLWorkbook(new MemoryStream(shop.Saved[index].Bytes)).Worksheet(sheet)).CellsUsed().Select(c => c.GetFormattedString()));
        Assert.Contains(sale.InvoiceNo!, Cells(0));
        Assert.Contains(bill.InvoiceNo!, Cells(2));
        Assert.Contains("Ravi Supplies", Cells(4));
        Assert.Contains("Closing balance", Cells(6));
        // The GSTR-1 workbook keeps its B2B rows on the sheet named b2b.
        Assert.Contains("29ABCDE1234F1Z5", Cells(8, "b2b"));
        Assert.Contains("Net tax payable", Cells(10));
    }

    [Fact]
    public async Task Day_book_and_all_parties_show_the_placeholder_tab()
    {
        await using var shop = await Shop.StartAsync();
        var app = shop.Open("/reports/DayBook");
        // DayBook has no dedicated component and renders the placeholder text.
        app.WaitForAssertion(() => Assert.Contains("This report tab will load its dedicated component.", app.Markup), Wait);
        shop.Shell.Navigation.NavigateTo("/reports/AllParties");
        // Waits for the URI to change first, so text still on screen from DayBook can't pass the
        // AllParties check.
        app.WaitForAssertion(() => Assert.Contains("/reports/AllParties", shop.Shell.Navigation.Uri), Wait);
        app.WaitForAssertion(() => Assert.Contains("This report tab will load its dedicated component.", app.Markup), Wait);
    }

    [Fact]
    public async Task An_unpaid_store_meets_the_expiry_message_on_the_gst_returns_and_on_a_download()
    {
        await using var shop = await Shop.StartAsync(paid: false);
        var app = shop.Open("/reports/GSTReport");

        // For an unpaid store, the GST tab shows the expiry alert instead of the returns.
        app.WaitForAssertion(() => Assert.Contains("Your subscription has expired", app.Find(".alert-danger").TextContent), Wait);
        shop.Shell.Navigation.NavigateTo("/reports/Sale");
        app.WaitForAssertion(() => Assert.Contains("No Transaction Found", app.Markup), Wait);
        // The export button can still be clicked with no rows. The refused 403 shows in a snackbar
        // and nothing reaches the Saver.
        app.FindAll("button").First(b => b.TextContent.Trim().EndsWith("Excel")).Click();
        app.WaitForAssertion(() => Assert.Contains("HTTP 403: Your subscription has expired", app.Find(".mud-snackbar").TextContent), Wait);
        Assert.Empty(shop.Saved);
    }
}
