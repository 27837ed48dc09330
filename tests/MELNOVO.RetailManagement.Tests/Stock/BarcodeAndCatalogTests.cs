/*
 * Exercises three stock flows through the full Routes shell: barcode generation for items without
 * a code, the catalog import on the products page, and the catalog step of the first-run setup
 * dialog. Items are put straight into the API's Products store with StockPages.AddItem. Results
 * are checked both in the markup and on the returned Product objects, which the API updates in
 * place.
 */
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Stock;

public class BarcodeAndCatalogTests
{
    [Fact]
    public async Task Items_without_a_code_get_new_codes_whose_labels_are_previewed_and_printed()
    {
        await using var shell = await StockPages.StartPaidAsync();
        // Keeps the returned objects so the generated codes can be read from them afterwards.
        var soap = StockPages.AddItem(shell, "Bath Soap");
        var paste = StockPages.AddItem(shell, "Toothpaste");
        // Already has a code, so the bulk page must leave it out of its list.
        StockPages.AddItem(shell, "Coded Oil", barcode: "8901234567890");
        var app = shell.Ctx.Render<Routes>();
        // Waits for the desktop sidebar so the shell has chosen its layout before the page is
        // opened.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products/bulk-barcodes");

        app.WaitForAssertion(() => Assert.Contains("Toothpaste", app.Markup), StockPages.Wait);
        Assert.DoesNotContain("Coded Oil", app.Markup);
        StockPages.ClickButton(app, "Select All");
        StockPages.ClickButton(app, "Generate Barcodes");

        // One preview per selected item, which makes two because the coded item was never listed.
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll(".mud-dialog [id^='barcode-preview-']").Count), StockPages.Wait);
        // Generated codes are thirteen digits long and differ between items.
        Assert.Matches("^[0-9]{13}$", soap.Barcode);
        Assert.NotEqual(soap.Barcode, paste.Barcode);
        // Each preview's element id ends with its item's new code.
        Assert.NotNull(app.Find($"#barcode-preview-{soap.Barcode}"));

        app.FindAll(".mud-dialog button").First(b => b.TextContent.Contains("Print")).Click();
        // Loose JS interop records the print call without a browser, so the test checks that
        // invocation.
        app.WaitForAssertion(() => Assert.Contains(shell.Ctx.JSInterop.Invocations,
            i => i.Identifier == "invoicePdfInterop.printBarcodeLabels"), StockPages.Wait);
    }

    [Fact]
    public async Task Two_catalog_items_are_exported_to_excel_and_added_to_the_store()
    {
        await using var shell = await StockPages.StartPaidAsync();
        StockPages.AddItem(shell, "Toor Dal 1 kg");
        var app = shell.Ctx.Render<Routes>();
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products");

        app.WaitForAssertion(() => Assert.Contains("Toor Dal 1 kg", app.Markup), StockPages.Wait);
        StockPages.ClickButton(app, "Import from catalog");
        app.WaitForAssertion(() => Assert.Contains("Bath Soap 100 g", app.Markup), StockPages.Wait);
        // An item already in the store is marked as added in the catalog list.
        Assert.Contains(app.FindAll(".rm-catalog-row--added"), r => r.TextContent.Contains("Toor Dal 1 kg"));
        // Each checkbox is ticked inside a retry because the catalog rows may not have rendered
        // yet.
        foreach (var name in new[] { "Bath Soap 100 g", "Basmati Rice 1 kg" })
            app.WaitForAssertion(() => app.FindAll(".rm-catalog-row").First(r => r.TextContent.Contains(name))
                .QuerySelector("input")!.Change(true), StockPages.Wait);

        StockPages.ClickButton(app, "Download Excel");
        // The Excel file is delivered through the downloadBytesAsFile interop call.
        app.WaitForAssertion(() => Assert.Contains(shell.Ctx.JSInterop.Invocations, i => i.Identifier == "downloadBytesAsFile"), StockPages.Wait);
        // The button text counts the ticked rows.
        StockPages.ClickButton(app, "Add 2 items");

        var storeId = StockPages.StoreId(shell);
        var products = shell.Service<Products>();
        // Three items: the existing one plus the two added.
        app.WaitForAssertion(() => Assert.Equal(3, products.All(storeId).Count), StockPages.Wait);
        var rice = products.FindByName(storeId, "Basmati Rice 1 kg")!;
        // The catalog entry brings its units, conversion factor and category with it.
        Assert.Equal(("Packet", "Bag", 25m, "Rice & Grains"), (rice.UOM, rice.SecondaryUOM, rice.SecondaryConversionFactor, rice.Category?.Name));
    }

    [Fact]
    public async Task The_setup_dialog_of_a_shop_without_items_offers_the_catalog_and_adds_two_items()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        (store.SetupSeen, store.Address, store.StateCode, store.IsGSTRegistered, store.GSTIN, store.PAN) = (false, "", "22", true, "22AAAAA0000A1Z5", "ABCDE1234F");
        var app = shell.Ctx.Render<Routes>();

        // Typing the address is retried until the dialog has opened.
        app.WaitForAssertion(() => app.Find(".mud-dialog textarea").Input("4 Station Road"), StockPages.Wait);
        app.WaitForAssertion(() =>
        {
            // Next is clicked only while the opening-money step is absent, so a retry never moves
            // past that step.
            if (!app.Markup.Contains("Opening money")) app.Find("[data-testid=setup-next]").Click();
            Assert.Contains("Opening money", app.Markup);
        }, StockPages.Wait);
        app.Find("[data-testid=setup-next]").Click();
        app.WaitForAssertion(() => Assert.Contains("Add your items", app.Markup), StockPages.Wait);
        foreach (var name in new[] { "Bath Soap 100 g", "Toor Dal 1 kg" })
            app.WaitForAssertion(() => app.FindAll(".rm-catalog-row").First(r => r.TextContent.Contains(name))
                .QuerySelector("input")!.Change(true), StockPages.Wait);
        StockPages.ClickButton(app, "Add 2 items");

        // Exactly the two ticked catalog items are in the store, in this order.
        app.WaitForAssertion(() => Assert.Equal(["Bath Soap 100 g", "Toor Dal 1 kg"],
            shell.Service<Products>().All(store.Id).Select(p => p.ProductName)), StockPages.Wait);
    }
}
