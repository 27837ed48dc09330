/*
 * UI tests for the category page and the product form's category dialog, with a paid store from
 * StockPages. They render Routes, wait for the layout, open a page and act through the markup.
 * Results are checked in the Categories service of the in-process API, which holds what the UI
 * saved.
 */
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Stock;

public class CategoryTests
{
    [Fact]
    public async Task Categories_are_added_edited_searched_and_deleted()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var categories = shell.Service<Categories>();
        var storeId = StockPages.StoreId(shell);
        // Snacks exists before the first render, so the list shows it when it first loads.
        categories.Add(storeId, "Snacks", null);
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/categories");
        app.WaitForAssertion(() => Assert.Contains("Snacks", app.Markup), StockPages.Wait);

        // The floating button opens the add dialog with an empty name field.
        app.Find("button.rm-fab").Click();
        StockPages.SetInput(app, "input[placeholder='Enter Category Name']", "Beverages");
        // The condition is that the Categories service holds Beverages for this store.
        StockPages.ClickUntil(app, ".mud-dialog button[type=submit]", () => Assert.NotNull(categories.FindByName(storeId, "Beverages")));

        app.WaitForAssertion(() => app.FindAll("tr").First(r => r.TextContent.Contains("Beverages"))
            .QuerySelector("button[title='Edit']")!.Click(), StockPages.Wait);
        StockPages.SetInput(app, "input[placeholder='Enter Category Name']", "Cold Drinks");
        // Editing renames Beverages, so the store still holds two categories, Cold Drinks and
        // Snacks, in that order.
        StockPages.ClickUntil(app, ".mud-dialog button[type=submit]",
            () => Assert.Equal(["Cold Drinks", "Snacks"], categories.All(storeId).Select(c => c.Name)));

        app.WaitForAssertion(() => Assert.Contains("Cold Drinks", app.Markup), StockPages.Wait);
        // The lowercase "snack" still matches Snacks. The key-down that follows sets off the
        // search.
        StockPages.SetInput(app, "input[placeholder='Search Categories...']", "snack");
        app.Find("input[placeholder='Search Categories...']").KeyDown("k");
        app.WaitForAssertion(() =>
        {
            Assert.DoesNotContain("Cold Drinks", app.Markup);
            Assert.Contains("Snacks", app.Markup);
        }, StockPages.Wait);

        app.WaitForAssertion(() => app.FindAll("tr").First(r => r.TextContent.Contains("Snacks"))
            .QuerySelector("button[title='Delete']")!.Click(), StockPages.Wait);
        // The dialog's Delete button confirms; the row's button only opens the dialog.
        app.WaitForAssertion(() => app.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == "Delete").Click(), StockPages.Wait);
        app.WaitForAssertion(() => Assert.Equal(["Cold Drinks"], categories.All(storeId).Select(c => c.Name)), StockPages.Wait);
    }

    [Fact]
    public async Task A_category_added_from_the_product_form_is_chosen_for_the_item()
    {
        await using var shell = await StockPages.StartPaidAsync();
        // A category that the list puts after the new one.
        shell.Service<Categories>().Add(StockPages.StoreId(shell), "Snacks", null);
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products/new");

        app.WaitForAssertion(() => app.Find("button[title='Add category']").Click(), StockPages.Wait);
        StockPages.SetInput(app, "input[placeholder='Enter Category Name']", "Pulses");
        // Clicked once, without retry, so the check below waits only on the dialog's save.
        app.Find(".mud-dialog button[type=submit]").Click();

        var storeId = StockPages.StoreId(shell);
        // The select's value is the new category's id, so the item is set to the category just
        // added.
        app.WaitForAssertion(() => Assert.Equal(
            shell.Service<Categories>().FindByName(storeId, "Pulses")!.Id.ToString(),
            app.Find("select[name='_model.CategoryId']").GetAttribute("value")), StockPages.Wait);
    }
}
