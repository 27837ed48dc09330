/*
 * UI tests for the sales pages, run against an in-process API through the program's own services
 * and the full router. OpenAsync builds a paid, signed-in store with a customer, a plain item and
 * a batch-tracked item, renders Routes, and waits for the layout before it opens a page. SellAsync
 * stores invoices, proformas and credit notes straight through the API, so tests can start from
 * existing sales. Each test then clicks through the rendered markup and checks the stored records
 * and stock kept by the ApiStandIn services. Nearly every UI step runs inside WaitForAssertion,
 * because loads and saves finish in the background.
 */
using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Invoicing;

/// <summary>The sales pages as the web host joins them, with the stand-in in-process and marked paid.</summary>
public class SalesTests
{
    /// <summary>
    /// One time limit for every WaitForAssertion here. WaitForAssertion reruns its lambda after
    /// each render until the lambda stops throwing, so a lookup or click simply waits for its
    /// element.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Holds what a test needs from OpenAsync. Disposing it disposes the whole harness, so `await
    /// using` on a Shop tears down both the rendered app and the in-process API.
    /// </summary>
    private sealed record Shop(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId, GetParty Customer,
        Product Soap, Product Syrup) : IAsyncDisposable
    {
        public ValueTask DisposeAsync() => Shell.DisposeAsync();
        /// <summary>
        /// Resolved from the test context, so calls go through the program's own client and the
        /// signed-in token, not straight to the API host.
        /// </summary>
        public IAPIService Api => Shell.Ctx.Services.GetRequiredService<IAPIService>();
        /// <summary>
        /// Resolved from the API host's services; tests read stored sales from it to check what the
        /// UI saved.
        /// </summary>
        public ApiStandIn.Sales Sales => Shell.Service<ApiStandIn.Sales>();
    }

    /// <summary>
    /// A paid store that has finished setup (else its setup dialog takes the page), with batch
    /// tracking on, a customer, an item in stock and a batch-tracked item.
    /// </summary>
    private static async Task<Shop> OpenAsync(string url)
    {
        // Each call builds a fresh API host and test context, so no sales or stock carry over
        // between tests.
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        // Sign-in has to come before any page renders, so the first render already sees an
        // authenticated user.
        await shell.SignInAsync();
        // The first store in the API's list is used. Its flags are changed on the live object, so
        // these changes apply before any page reads them.
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        store.SetupSeen = true;
        store.Settings["EnableBatchExpiryTracking"] = "true";
        var customer = shell.Service<ApiStandIn.Parties>().Add(store.Id,
            new CreateParty { Name = "Asha", Type = Party.TypeEnum.Customer, CountryCode = "+91", Mobile = "9876543210" });
        var products = shell.Service<ApiStandIn.Products>();
        // Soap is the item most checks use: 10 in stock, sold at 100 with a cost of 60 and 18%
        // GST, so one unit comes to 118.00.
        var soap = products.Add(new Product
        {
            StoreId = store.Id, ProductName = "Soap", PricePerUnit = 100, PurchasePrice = 60, AvailableQuantity = 10,
            GSTPercentage = GSTEnum.GST_18,
        });
        // Syrup has a single batch B1 of 5 units expiring a year from now. A sale of Syrup takes
        // one unit from both the product and that batch.
        var syrup = products.Add(new Product
        {
            StoreId = store.Id, ProductName = "Syrup", PricePerUnit = 80, EnableBatchTracking = true, GSTPercentage = GSTEnum.GST_12,
        }, [new ProductBatch { BatchNo = "B1", ExpiryDate = DateTime.UtcNow.AddYears(1), Quantity = 5, PurchasePrice = 40, SalePrice = 80 }]);
        var app = shell.Ctx.Render<Routes>();
        // The target page is opened only once the desktop sidebar shows that the layout is in
        // place.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        shell.Navigation.NavigateTo(url);
        return new Shop(shell, app, store.Id, customer, soap, syrup);
    }

    /// <summary>A tax invoice stored through the stand-in's own endpoint, as the form would send it.</summary>
    private static async Task<GetSales> SellAsync(Shop shop, decimal quantity, decimal paid = 0,
        SalesTypeEnum type = SalesTypeEnum.TaxInvoice, Guid? linked = null, decimal discount = 0)
    {
        // One Soap line at 100 with 18% tax and round-off applied. For example, quantity 3 gives
        // 354 and quantity 2 with a 10% discount gives 212.40, stored as 212. A cash payment is
        // added only when paid is above zero.
        var body = new AddSales
        {
            PartyId = shop.Customer.Id, SalesType = type, LinkedInvoiceId = linked, ApplyRoundOff = true,
            SalesDetails = [new AddSalesDetail { ProductId = shop.Soap.Id, Quantity = quantity, UnitPrice = 100, TaxRate = 18, DiscountPercentage = discount }],
            PaymentHistory = paid > 0 ? [new SalesPaymentHistoryDTO { Amount = paid, PaymentMode = PaymentMode.Cash }] : [],
        };
        var response = await shop.Api.PostAsync<ResponseModel<GetSales>>("api/sales/AddSales", body);
        // On failure the API's message becomes the assertion message.
        Assert.True(response!.IsSuccess, response.Message);
        return response.Data!;
    }

    /// <summary>
    /// Matches the trimmed text exactly and throws while no such button exists. Inside
    /// WaitForAssertion that throw makes the click wait until the button appears.
    /// </summary>
    private static IElement Button(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("button").First(b => b.TextContent.Trim() == text);

    [Fact]
    public async Task New_invoice_with_two_items_a_discount_and_a_part_payment_is_previewed_listed_and_moves_stock()
    {
        // The form opens with type=1 in the query; the estimate test opens the proforma form with
        // type=0.
        await using var shop = await OpenAsync("/sales/new?type=1");
        var app = shop.App;

        // The number preview comes last in the form's start-up; after it the form keeps its input.
        app.WaitForAssertion(() => Assert.Equal("-00001", app.Find(".tax-inv-content input[readonly]").GetAttribute("value")), Wait);
        // Typing part of the name brings up the customer dropdown; picking Asha sets the party on
        // the stored sale.
        app.WaitForAssertion(() => app.Find("input[placeholder='Type mobile or name']").Input("Ash"), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-dropdown-item").First(i => i.TextContent.Contains("Asha")).Click(), Wait);
        // The first row is Syrup, with its batch picked, before it becomes Soap.
        app.WaitForAssertion(() => app.Find(".tax-inv-desktop-lines input[placeholder='Search item...']").Input("Syr"), Wait);
        // The row shows an expiry ("Exp ") only once a batch is chosen. The next steps then switch
        // this same row to Soap, which checks that a line leaving a batch item keeps no batch.
        app.WaitForAssertion(() => app.FindAll(".tax-inv-desktop-lines .tax-inv-dropdown-item").First(i => i.TextContent.Contains("Syrup")).Click(), Wait);
        app.WaitForAssertion(() => Assert.Contains("Exp ", app.Find(".tax-inv-desktop-lines").TextContent), Wait);
        app.WaitForAssertion(() => app.Find(".tax-inv-desktop-lines input[placeholder='Search item...']").Input("Soa"), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-desktop-lines .tax-inv-dropdown-item").First(i => i.TextContent.Contains("Soap")).Click(), Wait);
        // The second row gets Syrup, so the invoice ends with Soap and Syrup lines.
        app.WaitForAssertion(() => Button(app, "+ Add Row").Click(), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-desktop-lines input[placeholder='Search item...']")[1].Input("Syr"), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-desktop-lines .tax-inv-dropdown-item").First(i => i.TextContent.Contains("Syrup")).Click(), Wait);
        app.WaitForAssertion(() => Assert.Contains("Exp ", app.Find(".tax-inv-desktop-lines").TextContent), Wait);

        // The item pick still finishes in the background; each change is made again until it holds.
        IElement SoapLine() => app.FindAll(".tax-inv-desktop-lines tr.rm-line")[0];
        app.WaitForAssertion(() =>
        {
            SoapLine().QuerySelector("input[type=number]")!.Change("2");
            SoapLine().QuerySelector(".rm-c-disc input")!.Change("10");
            Assert.Contains("₹212.40", SoapLine().TextContent);
        }, Wait);
        // The payment checkbox is cleared and 100 is entered, which the stored sale later shows as
        // PaidAmount.
        app.WaitForAssertion(() => app.Find("section[aria-label=Payment] input[type=checkbox]").Change(false), Wait);
        app.WaitForAssertion(() => app.Find("section[aria-label=Payment] input[type=number]").Change("100"), Wait);
        // 2 x 100 less 10% = 180 + 18% = 212.40; 80 + 12% = 89.60; 302.00 in all.
        app.WaitForAssertion(() => Assert.Contains("₹302.00", app.Find(".tax-inv-grand-total").TextContent), Wait);
        app.WaitForAssertion(() => app.Find("#sales-form-submit").Submit(), Wait);

        app.WaitForAssertion(() => Assert.EndsWith("/preview", shop.Shell.Navigation.Uri), Wait);
        // Exactly one sale was stored, so the submit did not also save a draft or a copy.
        var sale = Assert.Single(shop.Sales.All(shop.StoreId));
        // 100 paid of 302 gives PartiallyPaid. The number matches the preview shown before saving.
        Assert.Equal(("-00001", 302m, 100m, PaymentStatus.PartiallyPaid, shop.Customer.Id),
            (sale.InvoiceNo, sale.GrandTotal, sale.PaidAmount, sale.PaymentStatus, sale.PartyId));
        // Soap falls from 10 to 8. Syrup and its only batch each fall from 5 to 4.
        Assert.Equal((8m, 4m, 4m), (shop.Soap.AvailableQuantity, shop.Syrup.AvailableQuantity, shop.Syrup.Batches[0].Quantity));
        // Soap is not batch-tracked, so its line carries no batch even though the row first held
        // Syrup with a batch picked.
        Assert.Null(sale.SalesDetails.Single(d => d.ProductId == shop.Soap.Id).BatchId);
        app.WaitForAssertion(() => Assert.Contains("Syrup", app.Find("#sale-preview-print-area").TextContent), Wait);

        shop.Shell.Navigation.NavigateTo("/sales");
        app.WaitForAssertion(() => Assert.Contains("-00001", app.Markup), Wait);
        // 202 is 302 less the 100 paid.
        app.WaitForAssertion(() => Assert.Contains("202", app.Find(".sales-list-summary").TextContent), Wait);
    }

    [Fact]
    public async Task Voids_an_unpaid_invoice_with_a_reason_and_refuses_to_void_a_paid_one()
    {
        // Opens a neutral page first; the sales below are made through the API, and then the list
        // is opened with a search.
        await using var shop = await OpenAsync("/help");
        // One Soap fully paid at 118; three Soap unpaid at 354. Soap stock drops from 10 to 6.
        var paid = await SellAsync(shop, 1, paid: 118);
        var unpaid = await SellAsync(shop, 3);
        shop.Shell.Navigation.NavigateTo("/sales?search=" + unpaid.InvoiceNo);
        var app = shop.App;

        // The search narrows the list to the wanted invoice; the last matching void button is
        // clicked.
        app.WaitForAssertion(() => app.FindAll("[title='Void invoice']").Last().Click(), Wait);
        app.WaitForAssertion(() => app.Find("textarea").Input("Customer changed mind"), Wait);
        app.WaitForAssertion(() => Button(app, "Cancel Invoice").Click(), Wait);
        // Waits on the stored status, because the cancel request finishes after the click.
        app.WaitForAssertion(() => Assert.Equal(StatusEnum.Cancelled, shop.Sales.Find(shop.StoreId, unpaid.Id)!.Status), Wait);
        // Cancelling gives back the 3 units: 6 becomes 9.
        Assert.Equal(9m, shop.Soap.AvailableQuantity);
        // The audit history holds exactly one Cancelled entry for the voided sale.
        Assert.Equal("Cancelled", Assert.Single(await HistoryAsync(shop, unpaid.Id), e => e.Action == "Cancelled").Action);

        // Going to another page first makes the sales page open again with the new search, instead
        // of staying on the earlier result.
        shop.Shell.Navigation.NavigateTo("/help");
        shop.Shell.Navigation.NavigateTo("/sales?search=" + paid.InvoiceNo);
        app.WaitForAssertion(() => app.FindAll("[title='Void invoice']").Last().Click(), Wait);
        // The UI refuses with its message and leaves the paid sale Confirmed. The API call below
        // shows the server refuses on its own as well.
        app.WaitForAssertion(() => Assert.Contains("Delete the recorded payments first", app.Markup), Wait);
        Assert.Equal(StatusEnum.Confirmed, shop.Sales.Find(shop.StoreId, paid.Id)!.Status);
        var refused = await shop.Api.PostAsync<ResponseModel<GetSales>>($"api/sales/CancelSale/{paid.Id}", new CancelSalesRequest { Reason = "x" });
        Assert.False(refused!.IsSuccess);
    }

    [Fact]
    public async Task Edits_an_invoice_through_the_form_and_its_stock_follows()
    {
        await using var shop = await OpenAsync("/help");
        // Two Soap sales of 1 and 3 leave 6 in stock. The first exists so the form can be moved
        // from one edit page to another.
        var other = await SellAsync(shop, 1);
        var sale = await SellAsync(shop, 3);
        var app = shop.App;
        IElement Line() => app.FindAll(".tax-inv-desktop-lines tr.rm-line")[0];
        // Reads the quantity from the input's value attribute, which shows what the loaded sale
        // put there.
        string Quantity() => Line().QuerySelector("input[type=number]")!.GetAttribute("value")!;

        // The same form goes from one sale's edit page to another's and loads the second sale.
        shop.Shell.Navigation.NavigateTo($"/sales/{other.Id}/edit");
        app.WaitForAssertion(() => Assert.Equal("1", Quantity()), Wait);
        shop.Shell.Navigation.NavigateTo($"/sales/{sale.Id}/edit");
        app.WaitForAssertion(() => Assert.Equal("3", Quantity()), Wait);
        app.WaitForAssertion(() => Assert.Contains("Soap", Line().InnerHtml), Wait);
        // Quantity 5 at 118 each gives 590.00. The change is repeated until the total shows it,
        // because the load may still overwrite the field.
        app.WaitForAssertion(() =>
        {
            Line().QuerySelector("input[type=number]")!.Change("5");
            Assert.Contains("₹590.00", app.Find(".tax-inv-grand-total").TextContent);
        }, Wait);
        app.WaitForAssertion(() => app.Find("#sales-form-submit").Submit(), Wait);

        app.WaitForAssertion(() => Assert.EndsWith($"/sales/{sale.Id}/preview", shop.Shell.Navigation.Uri), Wait);
        var stored = shop.Sales.Find(shop.StoreId, sale.Id)!;
        // Editing keeps the invoice number and stores the new quantity and total.
        Assert.Equal((sale.InvoiceNo, 590m, 5m), (stored.InvoiceNo, stored.GrandTotal, stored.SalesDetails[0].Quantity));
        // Stock follows the edit: 10 less 1 less 5 leaves 4.
        Assert.Equal(4m, shop.Soap.AvailableQuantity);
    }

    /// <summary>
    /// Reads the audit trail for one sale through the program's API client. The null-forgiving
    /// operators make a missing reply fail with an exception.
    /// </summary>
    private static async Task<List<AuditHistoryEntry>> HistoryAsync(Shop shop, Guid id) =>
        (await shop.Api.GetAsync<ResponseModel<List<AuditHistoryEntry>>>($"api/audit/History?type=Sales&id={id}"))!.Data!;

    [Fact]
    public async Task Credit_note_against_an_invoice_returns_stock_and_marks_the_invoice_returned()
    {
        await using var shop = await OpenAsync("/help");
        // Four Soap fully paid (4 x 118 = 472). A credit note for 1 Soap is linked to it.
        var invoice = await SellAsync(shop, 4, paid: 472);
        var note = await SellAsync(shop, 1, type: SalesTypeEnum.CreditNote, linked: invoice.Id);

        var original = shop.Sales.Find(shop.StoreId, invoice.Id)!;
        // The note's 118 is recorded on the invoice, which becomes PartiallyReturned and gets its
        // payments locked.
        Assert.Equal((118m, PaymentStatus.PartiallyReturned, true), (original.ReturnNoteTotal, original.PaymentStatus, original.ArePaymentsLocked));
        Assert.Equal((SalesTypeEnum.CreditNote, PaymentStatus.Unpaid, "Pending Refund"), (note.SalesType, note.PaymentStatus, note.StatusLabel));
        // 10 less 4 sold plus 1 returned leaves 7.
        Assert.Equal(7m, shop.Soap.AvailableQuantity);
        var profit = (await shop.Api.GetAsync<ResponseModel<BillProfit>>($"api/sales/ViewBillProfit/{invoice.Id}"))!.Data!;
        // Profit counts only what was kept. 3 units: 300 taxable less 3 x 60 cost = 120, with one
        // return note.
        Assert.Equal((300m, 180m, 120m, 1), (profit.TaxableAmount, profit.CostOfGoods, profit.Profit, profit.ReturnNotes));

        // Payments of an invoice with a return are locked; the refund on the note settles it.
        var locked = await shop.Api.DeleteAsync<ResponseModel<bool>>($"api/sales/DeletePayment/{original.PaymentHistory[0].Id}");
        // Deleting a payment of the locked invoice is refused.
        Assert.False(locked!.IsSuccess);
        // An outgoing cash payment of the full 118 on the note marks it Refunded.
        var refund = new AddNewSalesPayment { SalesId = note.Id, Amount = 118, PaymentType = PaymentType.OUT, PaymentMode = PaymentMode.Cash };
        Assert.True((await shop.Api.PostAsync<ResponseModel<SalesPaymentHistoryDTO>>("api/sales/AddPayment", refund))!.IsSuccess);
        Assert.Equal("Refunded", shop.Sales.Find(shop.StoreId, note.Id)!.StatusLabel);
    }

    [Fact]
    public async Task A_sale_with_no_lines_is_refused()
    {
        await using var shop = await OpenAsync("/help");
        // A sale with an empty line list fails with this message and stores nothing.
        var response = await shop.Api.PostAsync<ResponseModel<GetSales>>("api/sales/AddSales",
            new AddSales { PartyId = shop.Customer.Id, SalesDetails = [] });
        Assert.False(response!.IsSuccess);
        Assert.Contains("At least one product must be added", response.Message);
        Assert.Empty(shop.Sales.All(shop.StoreId));
    }

    [Fact]
    public async Task Payment_in_records_a_payment_on_an_open_invoice_and_the_list_deletes_it()
    {
        await using var shop = await OpenAsync("/help");
        // Two Soap give an open sale of 236.
        var sale = await SellAsync(shop, 2);
        shop.Shell.Navigation.NavigateTo($"/sales/payment-in?invoiceId={sale.Id}");
        var app = shop.App;

        // The invoice id in the query picks the sale. 100 of 236 makes it PartiallyPaid.
        app.WaitForAssertion(() => app.Find("form input.form-control").Change("100"), Wait);
        app.WaitForAssertion(() => app.Find("form").Submit(), Wait);
        app.WaitForAssertion(() => Assert.Equal(100m, shop.Sales.Find(shop.StoreId, sale.Id)!.PaidAmount), Wait);
        Assert.Equal(PaymentStatus.PartiallyPaid, shop.Sales.Find(shop.StoreId, sale.Id)!.PaymentStatus);

        shop.Shell.Navigation.NavigateTo("/sales?search=" + sale.InvoiceNo);
        // Opens the payments of the searched sale, deletes the one payment and confirms, which
        // brings it back to 0 and Unpaid.
        app.WaitForAssertion(() => Button(app, "Payments").Click(), Wait);
        app.WaitForAssertion(() => app.FindAll("[title='Delete payment']").First().Click(), Wait);
        app.WaitForAssertion(() => Button(app, "Delete").Click(), Wait);
        app.WaitForAssertion(() => Assert.Equal(0m, shop.Sales.Find(shop.StoreId, sale.Id)!.PaidAmount), Wait);
        Assert.Equal(PaymentStatus.Unpaid, shop.Sales.Find(shop.StoreId, sale.Id)!.PaymentStatus);
    }

    [Fact]
    public async Task The_share_link_opens_the_invoice_signed_out_and_downloads_its_pdf()
    {
        await using var shop = await OpenAsync("/help");
        var sale = await SellAsync(shop, 1);
        shop.Shell.Navigation.NavigateTo($"/sales/{sale.Id}/preview");
        var app = shop.App;
        app.WaitForAssertion(() => Button(app, "Share link").Click(), Wait);
        // The share link appears in the info alert once created. Its path and query are used later
        // with no one signed in.
        app.WaitForAssertion(() => Assert.Contains("/invoice/view/", app.Find(".alert-info a").GetAttribute("href")), Wait);
        var link = new Uri(app.Find(".alert-info a").GetAttribute("href")!);

        // Clearing the stored token signs the user out, because the authentication state is read
        // from that token.
        await shop.Shell.Storage.RemoveTokenAsync();
        // A call of the signed-in page still on its way may send the visitor to sign-in: go again.
        app.WaitForAssertion(() =>
        {
            // Navigates again only when the current address has drifted off the link.
            if (!shop.Shell.Navigation.Uri.EndsWith(link.PathAndQuery)) shop.Shell.Navigation.NavigateTo(link.PathAndQuery);
            Assert.Contains("Soap", app.Find("#inv-public-print-area").TextContent);
        }, Wait);
        // Called outside WaitForAssertion because the public page has already rendered.
        app.FindAll("button").First(b => b.TextContent.Contains("Download PDF")).Click();
        // The PDF is handed to JavaScript; the third argument is the file name, made from the
        // invoice number.
        app.WaitForAssertion(() => Assert.Contains(shop.Shell.Ctx.JSInterop.Invocations,
            i => i.Identifier == "invoicePdfInterop.downloadInvoicePdf" && (string?)i.Arguments[2] == sale.InvoiceNo + ".pdf"), Wait);
    }

    [Fact]
    public async Task Estimates_convert_to_an_invoice_and_delete_and_proformas_open_their_invoice()
    {
        await using var shop = await OpenAsync("/sales/estimate");
        var app = shop.App;

        // New Estimate opens the proforma form, and what it saves is listed as an estimate.
        app.WaitForAssertion(() => Button(app, "+ New Estimate").Click(), Wait);
        // The New Estimate button opens the proforma form at type=0.
        app.WaitForAssertion(() => Assert.Contains("New Proforma Invoice", app.Markup), Wait);
        Assert.EndsWith("/sales/new?type=0", shop.Shell.Navigation.Uri);
        app.WaitForAssertion(() => app.Find("input[placeholder='Type mobile or name']").Input("Ash"), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-dropdown-item").First(i => i.TextContent.Contains("Asha")).Click(), Wait);
        app.WaitForAssertion(() => app.Find(".tax-inv-desktop-lines input[placeholder='Search item...']").Input("Soa"), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-desktop-lines .tax-inv-dropdown-item").First(i => i.TextContent.Contains("Soap")).Click(), Wait);
        // One Soap on the form gives 118.00.
        app.WaitForAssertion(() => Assert.Contains("₹118.00", app.Find(".tax-inv-grand-total").TextContent), Wait);
        app.WaitForAssertion(() => app.Find("#sales-form-submit").Submit(), Wait);
        app.WaitForAssertion(() => Assert.EndsWith("/preview", shop.Shell.Navigation.Uri), Wait);
        var first = Assert.Single(shop.Sales.All(shop.StoreId));
        // What the estimate form saved is a proforma.
        Assert.Equal(SalesTypeEnum.Proforma, first.SalesType);

        // Two more proformas of 2 Soap, one with a 10% line discount. Proformas move no stock, as
        // the count of 9 below shows.
        var second = await SellAsync(shop, 2, type: SalesTypeEnum.Proforma);
        var discounted = await SellAsync(shop, 2, type: SalesTypeEnum.Proforma, discount: 10);
        shop.Shell.Navigation.NavigateTo("/sales/estimate");

        // Finds a table row by invoice number; it is looked up again on each retry.
        IElement Row(string number) => app.FindAll("tr").First(r => r.TextContent.Contains(number));
        app.WaitForAssertion(() => Row(first.InvoiceNo!).QuerySelector("[title='Convert to Invoice']")!.Click(), Wait);
        app.WaitForAssertion(() => Button(app, "Convert").Click(), Wait);
        // Converting removes the proforma, so Find returns null, and stores a tax invoice.
        app.WaitForAssertion(() => Assert.Null(shop.Sales.Find(shop.StoreId, first.Id)), Wait);
        var invoice = Assert.Single(shop.Sales.All(shop.StoreId), s => s.SalesType == SalesTypeEnum.TaxInvoice);
        // The new invoice is 118, and only it takes stock: 10 becomes 9.
        Assert.Equal((118m, 9m), (invoice.GrandTotal, shop.Soap.AvailableQuantity));

        // The line's discount is not taken off a second time: 2 x 100 less 10% = 180 + 18% = 212.40, rounded.
        app.WaitForAssertion(() => Row(discounted.InvoiceNo!).QuerySelector("[title='Convert to Invoice']")!.Click(), Wait);
        app.WaitForAssertion(() => Button(app, "Convert").Click(), Wait);
        app.WaitForAssertion(() => Assert.Null(shop.Sales.Find(shop.StoreId, discounted.Id)), Wait);
        // Converted with the 10% discount applied once, the invoice is 212.40, which round-off
        // stores as 212.
        Assert.Contains(shop.Sales.All(shop.StoreId), s => s.SalesType == SalesTypeEnum.TaxInvoice && s.GrandTotal == 212m);

        // The third button in the row is the delete action, confirmed by the Delete button in the
        // dialog.
        app.WaitForAssertion(() => Row(second.InvoiceNo!).QuerySelectorAll("button")[2].Click(), Wait);
        app.WaitForAssertion(() => Button(app, "Delete").Click(), Wait);
        app.WaitForAssertion(() => Assert.Null(shop.Sales.Find(shop.StoreId, second.Id)), Wait);

        var proforma = await SellAsync(shop, 1, type: SalesTypeEnum.Proforma);
        // Twenty later invoices fill a page of sales; the proforma list still holds the proforma.
        for (var i = 0; i < 20; i++) await SellAsync(shop, 0.1m);
        shop.Shell.Navigation.NavigateTo("/proforma-invoices");
        // The View action opens the proforma's preview at /sales/{id}.
        app.WaitForAssertion(() => Row(proforma.InvoiceNo!).QuerySelector("[aria-label=View]")!.Click(), Wait);
        app.WaitForAssertion(() => Assert.Contains("Soap", app.Find("#sale-preview-print-area").TextContent), Wait);
        Assert.EndsWith($"/sales/{proforma.Id}", shop.Shell.Navigation.Uri);
    }

    [Fact]
    public async Task The_sales_list_searches_filters_by_status_and_shows_payments_and_history()
    {
        await using var shop = await OpenAsync("/help");
        // One Soap paid in full (118) and two Soap unpaid (236).
        var paid = await SellAsync(shop, 1, paid: 118);
        var open = await SellAsync(shop, 2);
        // The FullyPaid filter from the query shows the paid sale only.
        shop.Shell.Navigation.NavigateTo("/sales?paymentStatus=FullyPaid");
        var app = shop.App;

        app.WaitForAssertion(() =>
        {
            Assert.Contains(paid.InvoiceNo!, app.Markup);
            Assert.DoesNotContain(open.InvoiceNo!, app.Markup);
        }, Wait);
        shop.Shell.Navigation.NavigateTo("/help");
        // Goes through /help first so the sales page opens again with the search.
        shop.Shell.Navigation.NavigateTo("/sales?search=" + open.InvoiceNo);
        app.WaitForAssertion(() => Assert.Contains(open.InvoiceNo!, app.Markup), Wait);
        app.WaitForAssertion(() => Assert.DoesNotContain(paid.InvoiceNo!, app.Markup), Wait);
        var list = (await shop.Api.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>("api/sales/ViewSalesList?page=2&size=1&paymentStatus=Unpaid"))!.Data!;
        // Only one sale is Unpaid. With one item per page that is one page, so page 2 comes back
        // empty but still gives the totals.
        Assert.Equal((1, 1, 0), (list.TotalCount, list.TotalPages, list.Items!.Count));

        app.WaitForAssertion(() => app.Find("[title='Who changed what, and when']").Click(), Wait);
        // The history dialog lists the creation of the sale.
        app.WaitForAssertion(() => Assert.Contains("created", app.Find(".mud-dialog").TextContent), Wait);
    }

    [Fact]
    public async Task WhatsApp_from_the_preview_opens_the_filled_message()
    {
        await using var shop = await OpenAsync("/help");
        // 18 paid of 118 leaves 100 due, which the message must show.
        var sale = await SellAsync(shop, 1, paid: 18);
        shop.Shell.Navigation.NavigateTo($"/sales/{sale.Id}/preview");
        var app = shop.App;

        app.WaitForAssertion(() => Button(app, "WhatsApp").Click(), Wait);
        app.WaitForAssertion(() => Assert.Contains(shop.Shell.Ctx.JSInterop.Invocations, i => i.Identifier == "open"), Wait);
        var link = (string)shop.Shell.Ctx.JSInterop.Invocations.First(i => i.Identifier == "open").Arguments[0]!;
        // The phone is the customer's country code and mobile without the plus.
        Assert.StartsWith("https://api.whatsapp.com/send?phone=919876543210&text=", link);
        // Takes everything after text=, turns form-encoded '+' into spaces, then unescapes.
        var text = Uri.UnescapeDataString(link[(link.IndexOf("text=") + 5)..].Replace('+', ' '));
        Assert.Contains($"Invoice: {sale.InvoiceNo}", text);
        Assert.Contains("Due: ₹100.00", text);
        Assert.Contains("/invoice/view/", text);
    }
    [Fact]
    public async Task Global_search_finds_a_sale_by_its_invoice_number_and_opens_it()
    {
        await using var shop = await OpenAsync("/help");
        var app = shop.App;
        // Waits for the layout, so the search trigger is there before the sale is made.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        var sale = await SellAsync(shop, 1);

        app.WaitForAssertion(() => app.Find(".desktop-search-trigger").Click(), Wait);
        app.WaitForAssertion(() => app.Find("input.mobile-search-input").Input(sale.InvoiceNo), Wait);
        // Exactly one result must match the invoice number. Clicking it goes to the sales list
        // searched by that number and closes the search overlay.
        app.WaitForAssertion(() => app.FindAll("button.mobile-search-result").Single(b => b.TextContent.Contains(sale.InvoiceNo!)).Click(), Wait);

        app.WaitForAssertion(() => Assert.Contains("/sales?search=", shop.Shell.Navigation.Uri), Wait);
        app.WaitForAssertion(() =>
        {
            Assert.Empty(app.FindAll(".global-search-overlay"));
            Assert.Contains(sale.InvoiceNo!, app.Markup);
        }, Wait);
    }

    [Fact]
    public async Task Payment_in_collects_two_open_invoices_in_one_go()
    {
        await using var shop = await OpenAsync("/help");
        var app = shop.App;
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        // The first sale is 118 unpaid; the second is 236 with 36 paid, so 200 is due.
        var first = await SellAsync(shop, 1);
        var second = await SellAsync(shop, 2, paid: 36);
        shop.Shell.Navigation.NavigateTo("/sales/payment-in");

        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody input[type=checkbox]").Count), Wait);
        // Changed without waiting, because the wait above already found both row checkboxes. The
        // header checkbox selects both rows.
        app.Find("thead input[type=checkbox]").Change(true);
        app.WaitForAssertion(() => Button(app, "Bulk Payment (2)").Click(), Wait);
        app.WaitForAssertion(() => Button(app, "Confirm").Click(), Wait);

        // A bulk payment settles each selected invoice in full: the first reaches 118 and the
        // second 236.
        app.WaitForAssertion(() => Assert.Equal(PaymentStatus.FullyPaid, shop.Sales.Find(shop.StoreId, second.Id)!.PaymentStatus), Wait);
        Assert.Equal((118m, PaymentStatus.FullyPaid), (shop.Sales.Find(shop.StoreId, first.Id)!.PaidAmount, shop.Sales.Find(shop.StoreId, first.Id)!.PaymentStatus));
        Assert.Equal(236m, shop.Sales.Find(shop.StoreId, second.Id)!.PaidAmount);
    }
}
