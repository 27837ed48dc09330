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

/// <summary>The sales pages as 006 joins them, with the stand-in in-process and marked paid.</summary>
public class SalesTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private sealed record Shop(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId, GetParty Customer,
        Product Soap, Product Syrup) : IAsyncDisposable
    {
        public ValueTask DisposeAsync() => Shell.DisposeAsync();
        public IAPIService Api => Shell.Ctx.Services.GetRequiredService<IAPIService>();
        public ApiStandIn.Sales Sales => Shell.Service<ApiStandIn.Sales>();
    }

    /// <summary>
    /// A paid store that has finished setup (else its setup dialog takes the page), with batch
    /// tracking on, a customer, an item in stock and a batch-tracked item.
    /// </summary>
    private static async Task<Shop> OpenAsync(string url)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        await shell.SignInAsync();
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        store.SetupSeen = true;
        store.Settings["EnableBatchExpiryTracking"] = "true";
        var customer = shell.Service<ApiStandIn.Parties>().Add(store.Id,
            new CreateParty { Name = "Asha", Type = Party.TypeEnum.Customer, CountryCode = "+91", Mobile = "9876543210" });
        var products = shell.Service<ApiStandIn.Products>();
        var soap = products.Add(new Product
        {
            StoreId = store.Id, ProductName = "Soap", PricePerUnit = 100, PurchasePrice = 60, AvailableQuantity = 10,
            GSTPercentage = GSTEnum.GST_18,
        });
        var syrup = products.Add(new Product
        {
            StoreId = store.Id, ProductName = "Syrup", PricePerUnit = 80, EnableBatchTracking = true, GSTPercentage = GSTEnum.GST_12,
        }, [new ProductBatch { BatchNo = "B1", ExpiryDate = DateTime.UtcNow.AddYears(1), Quantity = 5, PurchasePrice = 40, SalePrice = 80 }]);
        var app = shell.Ctx.Render<Routes>();
        shell.Navigation.NavigateTo(url);
        return new Shop(shell, app, store.Id, customer, soap, syrup);
    }

    /// <summary>A tax invoice stored through the stand-in's own endpoint, as the form would send it.</summary>
    private static async Task<GetSales> SellAsync(Shop shop, decimal quantity, decimal paid = 0,
        SalesTypeEnum type = SalesTypeEnum.TaxInvoice, Guid? linked = null)
    {
        var body = new AddSales
        {
            PartyId = shop.Customer.Id, SalesType = type, LinkedInvoiceId = linked, ApplyRoundOff = true,
            SalesDetails = [new AddSalesDetail { ProductId = shop.Soap.Id, ProductName = "Soap", Quantity = quantity, UnitPrice = 100 }],
            PaymentHistory = paid > 0 ? [new SalesPaymentHistoryDTO { Amount = paid, PaymentMode = PaymentMode.Cash }] : [],
        };
        var response = await shop.Api.PostAsync<ResponseModel<GetSales>>("api/sales/AddSales", body);
        Assert.True(response!.IsSuccess, response.Message);
        return response.Data!;
    }

    private static IElement Button(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("button").First(b => b.TextContent.Trim() == text);

    [Fact]
    public async Task New_invoice_with_two_items_a_discount_and_a_part_payment_is_previewed_listed_and_moves_stock()
    {
        await using var shop = await OpenAsync("/sales/new?type=1");
        var app = shop.App;

        // The number preview comes last in the form's start-up; after it the form keeps its input.
        app.WaitForAssertion(() => Assert.Equal("-00001", app.Find(".tax-inv-content input[readonly]").GetAttribute("value")), Wait);
        app.WaitForAssertion(() => app.Find("input[placeholder='Type mobile or name']").Input("Ash"), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-dropdown-item").First(i => i.TextContent.Contains("Asha")).Click(), Wait);
        app.WaitForAssertion(() => app.Find(".tax-inv-desktop-lines input[placeholder='Search item...']").Input("Soa"), Wait);
        app.WaitForAssertion(() => app.FindAll(".tax-inv-desktop-lines .tax-inv-dropdown-item").First(i => i.TextContent.Contains("Soap")).Click(), Wait);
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
        app.WaitForAssertion(() => app.Find("section[aria-label=Payment] input[type=checkbox]").Change(false), Wait);
        app.WaitForAssertion(() => app.Find("section[aria-label=Payment] input[type=number]").Change("100"), Wait);
        // 2 x 100 less 10% = 180 + 18% = 212.40; 80 + 12% = 89.60; 302.00 in all.
        app.WaitForAssertion(() => Assert.Contains("₹302.00", app.Find(".tax-inv-grand-total").TextContent), Wait);
        app.WaitForAssertion(() => app.Find("#sales-form-submit").Submit(), Wait);

        app.WaitForAssertion(() => Assert.EndsWith("/preview", shop.Shell.Navigation.Uri), Wait);
        var sale = Assert.Single(shop.Sales.All(shop.StoreId));
        Assert.Equal(("-00001", 302m, 100m, PaymentStatus.PartiallyPaid, shop.Customer.Id),
            (sale.InvoiceNo, sale.GrandTotal, sale.PaidAmount, sale.PaymentStatus, sale.PartyId));
        Assert.Equal((8m, 4m, 4m), (shop.Soap.AvailableQuantity, shop.Syrup.AvailableQuantity, shop.Syrup.Batches[0].Quantity));
        app.WaitForAssertion(() => Assert.Contains("Syrup", app.Find("#sale-preview-print-area").TextContent), Wait);

        shop.Shell.Navigation.NavigateTo("/sales");
        app.WaitForAssertion(() => Assert.Contains("-00001", app.Markup), Wait);
        app.WaitForAssertion(() => Assert.Contains("202", app.Find(".sales-list-summary").TextContent), Wait);
    }
}
