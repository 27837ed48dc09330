using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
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
        shell.Navigation.NavigateTo("/products/new");

        app.WaitForAssertion(() => app.Find("button[type=submit]").Click(), StockPages.Wait);
        app.WaitForAssertion(() => Assert.Contains("Item name is required", app.Markup));

        StockPages.Set(app, "Item Name", "Toor Dal");
        StockPages.Set(app, "Opening Quantity", "40");
        app.Find("button[type=submit]").Click();

        app.WaitForAssertion(() => Assert.EndsWith("/products", shell.Navigation.Uri), StockPages.Wait);
        var item = Assert.Single(shell.Service<Products>().All(StockPages.StoreId(shell)));
        Assert.Equal("Toor Dal", item.ProductName);
        Assert.Equal(40, item.AvailableQuantity);
        Assert.Equal("Opening Stock", Assert.Single(item.History).TransactionType);
    }
}
