/*
 * Covers the products page end to end: paging, the stock filters, search, and the detail view with
 * batches and history. It then edits and deletes an item. Items are placed in the API's store
 * before rendering. Edits are checked on the same Product objects, which the API changes in place.
 */
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Stock;

public class ProductsPageTests
{
    [Fact]
    public async Task The_list_pages_searches_and_filters_and_a_selected_item_shows_its_batches_and_history()
    {
        await using var shell = await StockPages.StartPaidAsync();
        // Twenty stocked items, each above its minimum, fill the first page.
        for (var i = 1; i <= 20; i++) StockPages.AddItem(shell, $"Item {i:00}", quantity: 50, minStock: 10);
        // AddItem stores minStock as ReservedStock, so 4 against 10 makes this the only low-stock
        // item.
        StockPages.AddItem(shell, "Low Salt", quantity: 4, minStock: 10);
        // Zero quantity makes this the only out-of-stock goods item.
        StockPages.AddItem(shell, "Zero Oil", quantity: 0);
        StockPages.AddItem(shell, "Repair Visit", service: true);
        var products = shell.Service<Products>();
        // A batch-tracked item whose stock comes from its one batch of 12.
        var batched = products.Add(new Product { StoreId = StockPages.StoreId(shell), ProductName = "Cough Syrup", EnableBatchTracking = true },
            [new ProductBatch { BatchNo = "CS-7", Quantity = 12, ExpiryDate = DateTime.Today.AddYears(1) }]);
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products");

        // Twenty-four items in all: twenty on page one and four on page two.
        app.WaitForAssertion(() => Assert.Equal(20, app.FindAll(".list-item-card").Count), StockPages.Wait);
        // The pager button is clicked inside a retry until it exists.
        app.WaitForAssertion(() => app.Find("button[aria-label='Page 2']").Click(), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Equal(4, app.FindAll(".list-item-card").Count), StockPages.Wait);

        StockPages.ClickButton(app, "Low Stock");
        app.WaitForAssertion(() => Assert.Contains("Low Salt", Assert.Single(app.FindAll(".list-item-card")).TextContent), StockPages.Wait);
        // The service item also has no stock, yet the out-of-stock filter lists only Zero Oil.
        StockPages.ClickButton(app, "Out of Stock");
        app.WaitForAssertion(() => Assert.Contains("Zero Oil", Assert.Single(app.FindAll(".list-item-card")).TextContent), StockPages.Wait);
        StockPages.ClickButton(app, "Services");
        app.WaitForAssertion(() => Assert.Contains("Repair Visit", Assert.Single(app.FindAll(".list-item-card")).TextContent), StockPages.Wait);
        StockPages.ClickButton(app, "All");
        // The lowercase search still finds "Cough Syrup".
        app.Find("input[placeholder='Search products...']").Input("syrup");
        app.WaitForAssertion(() => Assert.Contains("Cough Syrup", Assert.Single(app.FindAll(".list-item-card")).TextContent), StockPages.Wait);

        app.Find(".list-item-card").Click();
        // Opening the card shows its batch CS-7.
        app.WaitForAssertion(() => Assert.Contains("CS-7", app.Markup), StockPages.Wait);
        StockPages.ClickButton(app, "Stock History");
        app.WaitForAssertion(() => Assert.Contains("Opening Stock", app.Markup), StockPages.Wait);
        // Viewing batches and history leaves the stock unchanged.
        Assert.Equal(12, batched.AvailableQuantity);
    }

    [Fact]
    public async Task An_item_is_edited_in_the_form_dialog_and_deleted_after_confirmation()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var item = StockPages.AddItem(shell, "Sugar", quantity: 10);
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products");

        app.WaitForAssertion(() => app.Find("button[title='Edit']").Click(), StockPages.Wait);
        // The form opens filled with the item's current name.
        app.WaitForAssertion(() => Assert.Equal("Sugar", StockPages.Field(app, "Item Name").GetAttribute("value")), StockPages.Wait);
        StockPages.Set(app, "Item Name", "Sugar 1 kg");
        // Raising the quantity from 10 to 25 is recorded as an Adjustment at the end of the item's
        // history.
        StockPages.Set(app, "Opening Quantity", "25");
        StockPages.ClickButton(app, "Update");
        app.WaitForAssertion(() => Assert.Equal("Sugar 1 kg", item.ProductName), StockPages.Wait);
        Assert.Equal(25, item.AvailableQuantity);
        Assert.Equal("Adjustment", item.History[^1].TransactionType);

        app.WaitForAssertion(() => app.Find("button[title='Delete']").Click(), StockPages.Wait);
        // Matches the confirmation dialog's button by its exact trimmed text "Delete".
        app.WaitForAssertion(() => app.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == "Delete").Click(), StockPages.Wait);
        app.WaitForAssertion(() => Assert.Empty(shell.Service<Products>().All(StockPages.StoreId(shell))), StockPages.Wait);
    }
}
