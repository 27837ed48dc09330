/*
 * Drives the purchase pages through bUnit against the in-process ApiStandIn services. OpenAsync
 * builds a paid, signed-in store with opening balances, one supplier and one batch-tracked item,
 * runs an optional seed before the app renders, and returns everything in a Shop. SaveAsync posts
 * bills through the program's IAPIService, so seeded bills get invoice numbers and move stock like
 * bills saved from the form. Pick, PickSupplier, PickItem, Line and Save drive the purchase form;
 * the tests then compare stored bills, payments and item stock with worked totals. The last test
 * checks AddPurchase's total arithmetic with no UI.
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

namespace MELNOVO.RetailManagement.Tests.Purchases;

/// <summary>The purchase pages as the web host joins them, with the stand-in in-process and marked paid.</summary>
public class PurchaseTests
{
    /// <summary>
    /// Upper bound for each WaitForAssertion; Pick also uses it as its overall deadline.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Supplier and Item are the objects the services hold, so later reads such as
    /// shop.Item.AvailableQuantity see stock changes made after OpenAsync.
    /// </summary>
    private sealed record Shop(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId, GetParty Supplier, Product Item);

    /// <summary>A paid, signed-in store with one supplier and one batch-tracked item, the app open at <paramref name="url"/>.</summary>
    private static async Task<Shop> OpenAsync(string url, Func<ShellHarness, Guid, GetParty, Product, Task>? seed = null)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        shell.Service<ApiStandIn.Stores>().All[0].SetupSeen = true;
        await shell.SignInAsync();
        var storeId = shell.Service<ApiStandIn.Stores>().All[0].Id;
        // Money in the books, so that paying a bill meets no low-balance question.
        shell.Service<OpeningBalances>().Save(storeId, 100000, 100000);
        var supplier = shell.Service<ApiStandIn.Parties>().Add(storeId,
            new CreateParty { Name = "Ravi Supplies", Type = Party.TypeEnum.Supplier, Mobile = "9876543210" });
        var item = shell.Service<ApiStandIn.Products>().Add(new Product
        {
            StoreId = storeId, ProductName = "Paracetamol", PurchasePrice = 50, PricePerUnit = 70, EnableBatchTracking = true,
        });
        // The seed runs after the supplier and item exist but before render, so the first page
        // load already sees the seeded bills.
        if (seed is not null) await seed(shell, storeId, supplier, item);
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        shell.Navigation.NavigateTo(url);
        return new Shop(shell, app, storeId, supplier, item);
    }

    /// <summary>A bill saved through the program's API service: <paramref name="quantity"/> of the item at 100, 12% GST.</summary>
    private static async Task<GetPurchase> SaveAsync(ShellHarness shell, GetParty supplier, Product item, decimal quantity,
        decimal paid, PurchaseTypeEnum type = PurchaseTypeEnum.PurchaseInvoice, Guid? linked = null)
    {
        var api = shell.Ctx.Services.GetRequiredService<IAPIService>();
        // Worked: each unit costs 100 plus 12% GST, so quantity 10 gives 1000 + 120 = 1120,
        // quantity 1 gives 112 and quantity 2 gives 224. Round-off is off, so these totals stay
        // exact.
        var response = await api.PostAsync<ResponseModel<GetPurchase>>("api/purchase/AddPurchase", new AddPurchase
        {
            PartyId = supplier.Id, PurchaseType = type, LinkedPurchaseId = linked, ApplyRoundOff = false,
            PurchaseDetails = [new() { ProductId = item.Id, ProductName = item.ProductName, Quantity = quantity, UnitPrice = 100, TaxRate = 12 }],
            PaymentHistory = paid > 0 ? [new() { Amount = paid, PaymentType = PaymentType.OUT, PaymentMode = PaymentMode.Cash }] : [],
        });
        // On failure, the API's message becomes the assertion message.
        Assert.True(response?.IsSuccess, response?.Message);
        return response!.Data!;
    }

    private static IElement Button(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>
    /// Once the form has started (its document number shows), types into the box until the
    /// dropdown offers <paramref name="name"/>, then picks it.
    /// </summary>
    private static void Pick(IRenderedComponent<Routes> app, Func<IElement> box, Action<IElement> type, string name)
    {
        // Waits until some input's value ends in a hyphen and five digits, the document number, as
        // the sign that the form has finished starting.
        app.WaitForAssertion(() => Assert.Matches("value=\"[^\"]*-\\d{5}\"", app.Markup), Wait);
        // A step that lands while the form is still starting renders nothing, so each try waits a second.
        var until = DateTime.UtcNow + Wait;
        // Each try is a one-second WaitForAssertion. Its throw is swallowed only while the overall
        // deadline has not passed; after that it reaches the test.
        while (true)
        {
            try
            {
                app.WaitForAssertion(() =>
                {
                    // A name already in the box from an earlier try ends the try at once.
                    if (box().GetAttribute("value") == name) return;
                    // Dropdown items are looked for under the box's parent; the first item whose
                    // text contains the name is chosen.
                    var choice = box().ParentElement!.QuerySelectorAll(".tax-inv-dropdown-item").FirstOrDefault(d => d.TextContent.Contains(name));
                    if (choice is not null) choice.Click();
                    else if (string.IsNullOrEmpty(box().GetAttribute("value"))) type(box());
                    Assert.Equal(name, box().GetAttribute("value"));
                }, TimeSpan.FromSeconds(1));
                return;
            }
            catch (Exception) when (DateTime.UtcNow < until) { }
        }
    }

    /// <summary>
    /// Focusing the supplier box is all the typing this box needs before its dropdown is searched.
    /// </summary>
    private static void PickSupplier(IRenderedComponent<Routes> app, string name) =>
        Pick(app, () => app.Find("input[placeholder='Type mobile or name']"), box => box.Focus(), name);

    private static IElement Line(IRenderedComponent<Routes> app, int index) => app.FindAll("tr.rm-line")[index];

    /// <summary>
    /// Types the first four characters of the name to filter the item dropdown; a name shorter than
    /// four characters throws here.
    /// </summary>
    private static void PickItem(IRenderedComponent<Routes> app, int line, string name) =>
        Pick(app, () => Line(app, line).QuerySelector("input[placeholder='Search item...']")!, box => box.Input(name[..4]), name);

    /// <summary>
    /// Waits until the button is enabled and clicks it, then submits the form by its id.
    /// </summary>
    private static void Save(IRenderedComponent<Routes> app, string text)
    {
        app.WaitForAssertion(() =>
        {
            Assert.False(Button(app, text).HasAttribute("disabled"));
            Button(app, text).Click();
        }, Wait);
        app.Find("#purchase-form-submit").Submit();
    }

    [Fact]
    public async Task A_bill_with_a_new_batch_and_a_new_item_raises_stock_makes_the_item_and_previews_and_needs_a_supplier()
    {
        // Type=1 opens the form whose save button reads "Save Invoice", a purchase invoice.
        var shop = await OpenAsync("/purchases/new?Type=1");
        var (shell, app) = (shop.Shell, shop.App);
        await using var _ = shell;

        PickItem(app, 0, "Paracetamol");
        // Batch number and expiry are typed per line; the quantity box is the input with min
        // 0.001.
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[placeholder='Batch no']")!.Input("B-77"), Wait);
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[type='date']")!.Change("2028-03-31"), Wait);
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[min='0.001']")!.Change("10"), Wait);
        app.WaitForAssertion(() => app.Find(".tax-inv-add-row-btn").Click(), Wait);
        // A name not in the catalog, typed and never picked, becomes a new item with this line's
        // quantity of 5 and price of 20 (the step 0.01 box).
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("input[placeholder='Search item...']")!.Input("Gauze Roll"), Wait);
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("input[min='0.001']")!.Change("5"), Wait);
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("input[step='0.01']")!.Change("20"), Wait);

        // No supplier yet: the bill cannot be saved.
        Assert.True(Button(app, "Save Invoice").HasAttribute("disabled"));

        PickSupplier(app, "Ravi Supplies");
        Save(app, "Save Invoice");

        // A saved bill opens its preview.
        app.WaitForAssertion(() => Assert.EndsWith("/preview", shell.Navigation.Uri), Wait);
        var bill = Assert.Single(shell.Service<PurchaseBills>().All(shop.StoreId));
        Assert.Equal((shop.Supplier.Id, 2), (bill.PartyId, bill.PurchaseDetails!.Count));
        app.WaitForAssertion(() => Assert.Contains(bill.InvoiceNo!, app.Markup), Wait);

        // The bill created one batch on the item carrying the typed number, expiry and quantity,
        // and the stock rose by 10.
        var batch = Assert.Single(shop.Item.Batches);
        Assert.Equal(("B-77", new DateTime(2028, 3, 31), 10m), (batch.BatchNo, batch.ExpiryDate, batch.Quantity));
        Assert.Equal(10m, shop.Item.AvailableQuantity);
        // The new product's stock is the bill's quantity, and its purchase price is the line's
        // price.
        var gauze = shell.Service<ApiStandIn.Products>().FindByName(shop.StoreId, "Gauze Roll");
        Assert.Equal((5m, 20m), (gauze!.AvailableQuantity, gauze.PurchasePrice));
    }

    [Fact]
    public async Task An_order_is_listed_and_edited_and_a_return_refund_is_capped_by_the_bill_due()
    {
        // Type=0 opens the purchase order form.
        var shop = await OpenAsync("/purchases/new?Type=0");
        var (shell, app) = (shop.Shell, shop.App);
        await using var _ = shell;

        PickItem(app, 0, "Paracetamol");
        PickSupplier(app, "Ravi Supplies");
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[min='0.001']")!.Change("4"), Wait);
        Save(app, "Save Order");
        app.WaitForAssertion(() => Assert.EndsWith("/preview", shell.Navigation.Uri), Wait);
        var order = Assert.Single(shell.Service<PurchaseBills>().All(shop.StoreId));
        // An order records no payment and adds no stock.
        Assert.Equal((PurchaseTypeEnum.PurchaseOrder, 0m, 0m), (order.PurchaseType, order.PaidAmount, shop.Item.AvailableQuantity));

        shell.Navigation.NavigateTo("/purchase-orders");
        app.WaitForAssertion(() => Assert.Contains(order.InvoiceNo!, app.Find("table").TextContent), Wait);
        shell.Navigation.NavigateTo($"/purchases/{order.Id}/edit");
        // The edit page reopens with the saved quantity of 4 before it is changed to 6.
        app.WaitForAssertion(() => Assert.Equal("4", Line(app, 0).QuerySelector("input[min='0.001']")!.GetAttribute("value")), Wait);
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[min='0.001']")!.Change("6"), Wait);
        Save(app, "Save Order");
        app.WaitForAssertion(() => Assert.EndsWith($"/purchases/{order.Id}/preview", shell.Navigation.Uri), Wait);
        app.WaitForAssertion(() => Assert.Equal(6m, shell.Service<PurchaseBills>().Find(shop.StoreId, order.Id)!.PurchaseDetails![0].Quantity), Wait);

        // A bill of 1120 with 800 paid leaves 320 due: a return of 560 refunds at most 560 - 320.
        var bill = await SaveAsync(shell, shop.Supplier, shop.Item, 10, 800);
        // Type=2 opens the return form; choosing the bill by its number fills the first line with
        // the bill's item.
        shell.Navigation.NavigateTo("/purchases/new?Type=2");
        Pick(app, () => app.Find("input[placeholder='Search invoice no...']"), box => box.Focus(), bill.InvoiceNo!);
        app.WaitForAssertion(() => Assert.Equal("Paracetamol", Line(app, 0).QuerySelector("input[placeholder='Search item...']")!.GetAttribute("value")), Wait);
        // Returns 5 of the 10 units bought.
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[min='0.001']")!.Change("5"), Wait);
        Save(app, "Save Return");
        // Waits for the two non-order documents, the bill and the return, to be stored.
        app.WaitForAssertion(() => Assert.Equal(2, shell.Service<PurchaseBills>().All(shop.StoreId).Count(p => p.PurchaseType != PurchaseTypeEnum.PurchaseOrder)), Wait);
        var purchaseReturn = shell.Service<PurchaseBills>().All(shop.StoreId).Single(p => p.PurchaseType == PurchaseTypeEnum.PurchaseReturn);
        // Return total is 5 × 100 + 12% = 560; the refund is 560 - 320 due = 240.
        Assert.Equal((560m, 240m, bill.Id), (purchaseReturn.GrandTotal, purchaseReturn.PaidAmount, purchaseReturn.LinkedPurchaseId!.Value));
        // Stock is 10 in from the bill less 5 returned; the order added none.
        Assert.Equal(5m, shop.Item.AvailableQuantity);
    }

    [Fact]
    public async Task Payment_out_pays_one_bill_in_part_refuses_more_than_its_due_and_bulk_pays_two()
    {
        var bills = new List<GetPurchase>();
        var shop = await OpenAsync("/purchases/payment-out", async (shell, _, supplier, item) =>
        {
            // Three bills of 1120, 112 and 224, all unpaid.
            foreach (var quantity in new[] { 10m, 1m, 2m })
                bills.Add(await SaveAsync(shell, supplier, item, quantity, 0));
            // An order, and a return of 224 against the first bill of 1120, which then owes 896.
            await SaveAsync(shell, supplier, item, 3, 0, PurchaseTypeEnum.PurchaseOrder);
            await SaveAsync(shell, supplier, item, 2, 0, PurchaseTypeEnum.PurchaseReturn, bills[0].Id);
        });
        var (shell, app) = (shop.Shell, shop.App);
        await using var _ = shell;
        // Row finds a table row by invoice number, Stored reads the bill's current copy from the
        // service, and Prefilled parses the modal's amount box.
        IElement Row(GetPurchase bill) => app.FindAll("table tbody tr").First(r => r.TextContent.Contains(bill.InvoiceNo!));
        GetPurchase Stored(GetPurchase bill) => shell.Service<PurchaseBills>().Find(shop.StoreId, bill.Id)!;
        decimal Prefilled() => decimal.Parse(app.Find(".modal input[step='0.01']").GetAttribute("value")!);

        // The bills alone are offered: not the order, nor the return.
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll("table tbody tr").Count), Wait);
        // The first bill shows 1120 - 224 returned = 896 due.
        Assert.Contains("₹896.00", Row(bills[0]).TextContent);
        app.WaitForAssertion(() => Row(bills[0]).QuerySelector("button")!.Click(), Wait);
        app.WaitForAssertion(() => Assert.Equal(896m, Prefilled()), Wait);
        // 2000 is more than the 896 due.
        app.WaitForAssertion(() => app.Find(".modal input[step='0.01']").Change("2000"), Wait);
        app.Find(".modal form").Submit();
        // The refusal comes after the cash/bank check and the post, not with the first render.
        app.WaitForAssertion(() => Assert.Contains("The payment is more than", app.Markup), Wait);
        // After the refusal, the submit button is enabled again, and the stored paid amount stays
        // 0, so nothing was recorded.
        app.WaitForAssertion(() => Assert.False(app.Find(".modal button[type='submit']").HasAttribute("disabled")), Wait);
        Assert.Equal(0m, Stored(bills[0]).PaidAmount);

        // Paying 500 leaves the bill partly paid with 396 due.
        app.Find(".modal input[step='0.01']").Change("500");
        app.Find(".modal form").Submit();
        app.WaitForAssertion(() => Assert.Equal((500m, PaymentStatus.PartiallyPaid), (Stored(bills[0]).PaidAmount, Stored(bills[0]).PaymentStatus)), Wait);
        app.Find(".modal .btn-close").Click();

        // Ticking bills 2 and 3 makes the bulk button's label count two.
        app.WaitForAssertion(() => Row(bills[1]).QuerySelector("input[type='checkbox']")!.Change(true), Wait);
        app.WaitForAssertion(() => Row(bills[2]).QuerySelector("input[type='checkbox']")!.Change(true), Wait);
        app.WaitForAssertion(() => Button(app, "Bulk Payment (2)").Click(), Wait);
        app.WaitForAssertion(() => Button(app, "Confirm").Click(), Wait);
        // Bulk payment pays each ticked bill's full due, 112 and 224, and leaves the first bill
        // untouched.
        app.WaitForAssertion(() => Assert.Equal([112m, 224m], bills.Skip(1).Select(b => Stored(b).PaidAmount)), Wait);
        Assert.Equal(500m, Stored(bills[0]).PaidAmount);

        // What the first bill still owes after its return is offered and taken; then it is paid,
        // and the suppliers' To Pay and the supplier's balance agree with it.
        app.WaitForAssertion(() => Row(bills[0]).QuerySelector("button")!.Click(), Wait);
        // Worked: 896 - 500 = 396 is offered, and submitting it unchanged pays the bill off.
        app.WaitForAssertion(() => Assert.Equal(396m, Prefilled()), Wait);
        app.Find(".modal form").Submit();
        // PaidAmount stops at 896, the 1120 bill less the 224 return, and the status reads
        // FullyPaid.
        app.WaitForAssertion(() => Assert.Equal((896m, PaymentStatus.FullyPaid), (Stored(bills[0]).PaidAmount, Stored(bills[0]).PaymentStatus)), Wait);
        var api = shell.Ctx.Services.GetRequiredService<IAPIService>();
        // The purchase summary from the API shows nothing outstanding and three paid bills, and
        // the supplier's stored balance is zero.
        var summary = (await api.GetAsync<ResponseModel<PurchaseSummary>>("api/purchase/ViewPurchaseSummary"))!.Data!;
        Assert.Equal((0m, 3), (summary.TotalOutstanding, summary.PaidBills));
        Assert.Equal(0m, shell.Service<ApiStandIn.Parties>().Find(shop.StoreId, shop.Supplier.Id)!.Balance);
    }

    [Fact]
    public async Task A_voided_bill_takes_its_stock_back_and_the_bill_list_searches_and_pages()
    {
        var bills = new List<GetPurchase>();
        var shop = await OpenAsync("/purchases", async (shell, storeId, supplier, item) =>
        {
            // 21 one-unit bills for the shop's supplier, one for a second supplier, and one order.
            for (var i = 0; i < 21; i++) bills.Add(await SaveAsync(shell, supplier, item, 1, 0));
            var other = shell.Service<ApiStandIn.Parties>().Add(storeId, new CreateParty { Name = "Meera Agencies", Type = Party.TypeEnum.Supplier });
            await SaveAsync(shell, other, item, 1, 0);
            await SaveAsync(shell, supplier, item, 1, 0, PurchaseTypeEnum.PurchaseOrder);
        });
        var (shell, app) = (shop.Shell, shop.App);
        await using var _ = shell;

        // 22 bills are counted, the order excluded, and 20 are shown on the first page.
        app.WaitForAssertion(() => Assert.Contains("Showing 20 of 22", app.Markup), Wait);
        app.Find("input[placeholder='Search bill, supplier...']").Input("Meera");
        // The search runs on the Enter key.
        app.Find("input[placeholder='Search bill, supplier...']").KeyUp("Enter");
        // The third cell of the single remaining row holds the supplier name.
        app.WaitForAssertion(() => Assert.Equal("Meera Agencies", Assert.Single(app.FindAll("table tbody tr")).Children[2].TextContent), Wait);

        // 22 units came from the 22 bills; the order added none.
        Assert.Equal(22m, shop.Item.AvailableQuantity);
        shell.Navigation.NavigateTo($"/purchases/{bills[0].Id}/edit");
        // Void is reached from the bill's edit page; the dialog takes a reason and Cancel Invoice
        // confirms it.
        app.WaitForAssertion(() => Button(app, "Void").Click(), Wait);
        app.WaitForAssertion(() => app.Find(".mud-dialog textarea").Input("Wrong supplier"), Wait);
        app.WaitForAssertion(() => Button(app, "Cancel Invoice").Click(), Wait);
        app.WaitForAssertion(() => Assert.EndsWith("/purchases", shell.Navigation.Uri), Wait);
        var voided = shell.Service<PurchaseBills>().Find(shop.StoreId, bills[0].Id)!;
        Assert.Equal((StatusEnum.Cancelled, "Wrong supplier"), (voided.Status, voided.CancelReason));
        // Voiding took the bill's one unit back out of stock.
        Assert.Equal(21m, shop.Item.AvailableQuantity);
    }

    [Fact]
    public async Task Pack_sizes_turn_bought_boxes_into_stock_units_for_an_existing_item_and_a_new_one()
    {
        var shop = await OpenAsync("/purchases/new?Type=1");
        var (shell, app) = (shop.Shell, shop.App);
        await using var _ = shell;

        PickItem(app, 0, "Paracetamol");
        // The line's unit is switched to Box.
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("select")!.Change("Box"), Wait);
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[min='0.001']")!.Change("2"), Wait);
        PickSupplier(app, "Ravi Supplies");
        // An existing item bought in a unit it has no pack for needs the pack size first.
        app.WaitForAssertion(() => Assert.True(Button(app, "Save Invoice").HasAttribute("disabled")), Wait);
        // A pack size of 12 per box turns 2 boxes into 24 stock units, and the save button then
        // enables.
        app.WaitForAssertion(() => Line(app, 0).QuerySelector("input[placeholder='e.g. 10']")!.Change("12"), Wait);

        app.WaitForAssertion(() => app.Find(".tax-inv-add-row-btn").Click(), Wait);
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("input[placeholder='Search item...']")!.Input("Cotton Pack"), Wait);
        // Blur leaves the name box holding the typed new-item name, with nothing picked from the
        // dropdown.
        Line(app, 1).QuerySelector("input[placeholder='Search item...']")!.Blur();
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("select")!.Change("Box"), Wait);
        // The new item is sold in Pieces with 10 per box, so 3 boxes become 30 pieces.
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("select[aria-label='Sold in']")!.Change("Pieces"), Wait);
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("input[placeholder='e.g. 10']")!.Change("10"), Wait);
        app.WaitForAssertion(() => Line(app, 1).QuerySelector("input[min='0.001']")!.Change("3"), Wait);
        Save(app, "Save Invoice");

        app.WaitForAssertion(() => Assert.EndsWith("/preview", shell.Navigation.Uri), Wait);
        Assert.Equal(24m, shop.Item.AvailableQuantity);
        var cotton = shell.Service<ApiStandIn.Products>().FindByName(shop.StoreId, "Cotton Pack")!;
        // The new item stores Pieces as its unit and Box as its second unit with factor 10, and 30
        // in stock.
        Assert.Equal(("Pieces", "Box", 10m, 30m), (cotton.UOM, cotton.SecondaryUOM, cotton.SecondaryConversionFactor, cotton.AvailableQuantity));
    }

    [Fact]
    public void Purchase_totals_take_line_then_additional_discount_before_gst_then_round_off()
    {
        // AdditionalDiscount 5 is taken as a percent and spread over the lines before GST. Line
        // one is 180 × 0.95 = 171 at 12%, giving 20.52; line two is 49.99 × 0.95 = 47.4905 at 5%,
        // giving 2.374525.
        var purchase = new AddPurchase
        {
            AdditionalDiscount = 5,
            PurchaseDetails =
            [
                new() { Quantity = 2, UnitPrice = 100, DiscountPercentage = 10, TaxRate = 12 },
                new() { Quantity = 1, UnitPrice = 49.99m, TaxRate = 5 },
            ],
            PaymentHistory = [],
        };

        // 200 - 20 + 49.99 = 229.99, less 5% = 218.4905; GST 20.52 + 2.374525 = 22.894525.
        Assert.Equal((229.99m, 218.4905m, 22.894525m), (purchase.SubtotalAfterItemDiscount(), purchase.TaxableAmount(), purchase.CalculateTotalTax()));
        // 218.4905 + 22.894525 = 241.385025, which rounds to 241, so the round-off is -0.385025.
        Assert.Equal((-0.385025m, 241m), (purchase.CalculateRoundOff(), purchase.FinalTotal()));
        // With round-off off, FinalTotal returns the unrounded sum.
        purchase.ApplyRoundOff = false;
        Assert.Equal(241.385025m, purchase.FinalTotal());
    }
}
