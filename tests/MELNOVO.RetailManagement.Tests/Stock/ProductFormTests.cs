using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using Bunit.TestDoubles;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Stock;

public class ProductFormTests
{
    [Fact]
    public async Task A_new_item_is_saved_with_its_opening_stock_and_one_without_a_name_is_refused()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products/new");

        // Nothing is filled in yet, so this submit only has to bring up the validation message.
        StockPages.ClickUntil(app, "button[type=submit]", () => Assert.Contains("Item name is required", app.Markup));

        StockPages.Set(app, "Item Name", "Toor Dal");
        StockPages.Set(app, "Opening Quantity", "40");
        // The outcome is checked before each click, so once the item is saved no further click is
        // made; until then Assert.Single throws on zero items and the click is retried.
        StockPages.ClickUntil(app, "button[type=submit]", () => Assert.Single(shell.Service<Products>().All(StockPages.StoreId(shell))));
        // A successful save leaves the form for the item list.
        app.WaitForAssertion(() => Assert.EndsWith("/products", shell.Navigation.Uri), StockPages.Wait);
        var item = Assert.Single(shell.Service<Products>().All(StockPages.StoreId(shell)));
        Assert.Equal("Toor Dal", item.ProductName);
        Assert.Equal(40, item.AvailableQuantity);
        // The opening quantity is also recorded as exactly one history entry of that type.
        Assert.Equal("Opening Stock", Assert.Single(item.History).TransactionType);
    }

    [Fact]
    public async Task With_batch_tracking_an_item_is_saved_with_its_batches_and_an_expired_new_batch_is_refused()
    {
        await using var shell = await StockPages.StartPaidAsync();
        // The setting is changed before the first render, so the form opens with its batch table.
        shell.Service<ApiStandIn.Stores>().All[0].Settings["EnableBatchExpiryTracking"] = "true";
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products/new");

        // The batch row inputs only exist once the page has read the setting. Columns 1, 3 and 4
        // hold the batch number, expiry and quantity, as the check below confirms.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("table tbody tr input")), StockPages.Wait);
        StockPages.Set(app, "Item Name", "Amoxicillin 250");
        StockPages.SetInput(app, "table tbody tr td:nth-child(1) input", "AMX-1");
        // An expiry three days before today must be refused.
        StockPages.SetInput(app, "table tbody tr td:nth-child(3) input", DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"));
        StockPages.SetInput(app, "table tbody tr td:nth-child(4) input", "30");
        StockPages.ClickUntil(app, "button[type=submit]", () => Assert.Contains("A new batch is already expired", app.Markup));
        // The refused save stores nothing at all.
        Assert.Empty(shell.Service<Products>().All(StockPages.StoreId(shell)));

        // The same row is edited in place, with an expiry six months ahead that is accepted.
        StockPages.SetInput(app, "table tbody tr td:nth-child(3) input", DateTime.Today.AddMonths(6).ToString("yyyy-MM-dd"));
        StockPages.ClickUntil(app, "button[type=submit]", () => Assert.Single(shell.Service<Products>().All(StockPages.StoreId(shell))));
        app.WaitForAssertion(() => Assert.EndsWith("/products", shell.Navigation.Uri), StockPages.Wait);
        var item = Assert.Single(shell.Service<Products>().All(StockPages.StoreId(shell)));
        var batch = Assert.Single(item.Batches);
        Assert.Equal(("AMX-1", 30m, DateTime.Today.AddMonths(6)), (batch.BatchNo, batch.Quantity, batch.ExpiryDate!.Value));
        // With a single batch, the item's available stock equals that batch's 30.
        Assert.Equal(30, item.AvailableQuantity);
    }

    [Fact]
    public async Task A_pack_unit_gets_its_suggested_factor_and_prices_and_stock_entered_per_pack_are_stored_per_base_unit()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products/new");

        StockPages.Set(app, "Item Name", "Loose Tea");
        StockPages.Set(app, "Base Unit", "Gram");
        StockPages.Set(app, "Purchase Unit", "Kilogram");
        // The label starting "1 " is the conversion line; choosing Kilogram over Gram should
        // suggest 1000 there.
        app.WaitForAssertion(() => Assert.Equal("1000", StockPages.Field(app, "1 ").GetAttribute("value")), StockPages.Wait);
        StockPages.Set(app, "Sale Price", "400");
        StockPages.Set(app, "Opening Quantity", "2.5");
        // The last submit button is Save & New.
        StockPages.ClickUntil(app, "button[type=submit]:last-child", () => Assert.Single(shell.Service<Products>().All(StockPages.StoreId(shell))));
        var tea = shell.Service<Products>().All(StockPages.StoreId(shell))[0];
        Assert.Equal(("Gram", "Kilogram", 1000m), (tea.UOM, tea.SecondaryUOM, tea.SecondaryConversionFactor));
        // Entered per kilogram and stored per gram: 400 / 1000 = 0.4 per gram, and 2.5 kg × 1000 =
        // 2500 grams.
        Assert.Equal(0.4m, tea.PricePerUnit);
        Assert.Equal(2500m, tea.AvailableQuantity);

        // Save & New starts the next item with no pack unit, as it is stored.
        app.WaitForAssertion(() => Assert.Equal("", StockPages.Field(app, "Item Name").GetAttribute("value")), StockPages.Wait);
        Assert.Equal("", StockPages.Field(app, "Purchase Unit").GetAttribute("value"));
        Assert.Equal("Pieces", StockPages.Field(app, "Base Unit").GetAttribute("value"));
    }

    [Fact]
    public async Task Save_and_new_on_an_edited_item_opens_a_new_item_that_is_saved()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var rice = StockPages.AddItem(shell, "Rice", barcode: "RICE1");
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo($"/products/{rice.Id}/edit");

        app.WaitForAssertion(() => Assert.Equal("Rice", StockPages.Field(app, "Item Name").GetAttribute("value")), StockPages.Wait);
        // Save & New on an existing item must go to the new-item page.
        StockPages.ClickUntil(app, "button[type=submit]:last-child", () => Assert.EndsWith("/products/new", shell.Navigation.Uri));
        // The browser loads the page afresh, as it does on a forced load.
        if (((BunitNavigationManager)shell.Navigation).History.First().Options.ForceLoad)
        {
            await shell.Ctx.DisposeComponentsAsync();
            app = shell.Ctx.Render<Routes>();
        }
        app.WaitForAssertion(() => Assert.Equal("", StockPages.Field(app, "Item Name").GetAttribute("value")), StockPages.Wait);
        StockPages.Set(app, "Item Name", "Sugar");
        // Contains is used rather than Single, because Rice is stored as well.
        StockPages.ClickUntil(app, "button[type=submit]", () => Assert.Contains(shell.Service<Products>().All(StockPages.StoreId(shell)), p => p.ProductName == "Sugar"));
    }
}
