/*
 * Uploads a filled copy of the products page's own Excel template and checks what happens to an
 * item name that already exists, first with Replace and then with Skip. The template bytes are
 * taken from the recorded downloadBytesAsFile call. Rows are written under its header with
 * ClosedXML, and the same file is uploaded twice. Results are read from the API's Products store.
 */
using ApiStandIn;
using Bunit;
using ClosedXML.Excel;
using MELNOVO.RetailManagement.UI.Shared;
using Microsoft.AspNetCore.Components.Forms;

namespace MELNOVO.RetailManagement.Tests.Stock;

public class BulkImportTests
{
    [Fact]
    public async Task Items_are_imported_from_the_filled_template_and_a_duplicate_name_is_replaced_or_skipped_as_chosen()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var sugar = StockPages.AddItem(shell, "Sugar", quantity: 5);
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/products");
        app.WaitForAssertion(() => Assert.Contains("Sugar", app.Markup), StockPages.Wait);

        StockPages.ClickButton(app, "Bulk Upload");
        StockPages.ClickButton(app, "Download Template");
        byte[]? template = null;
        // Retried until the download has been recorded; its first argument holds the file's bytes.
        app.WaitForAssertion(() => template = (byte[])shell.Ctx.JSInterop.Invocations
            .Single(i => i.Identifier == "downloadBytesAsFile").Arguments[0]!, StockPages.Wait);
        // Sugar fills only its name and eleventh column, Jaggery fills a full row, and the last
        // row has no name, which the import reports.
        var sheet = Filled(template!,
            ["Sugar", "", "", "", "", "", "", "", "", "", "30"],
            ["Jaggery", "Product", "", "1701", "Sweeteners", "Kilogram", "50", "60", "65", "5", "10"],
            ["", "", "", "", "", "Kilogram"]);

        // With Replace, the existing Sugar takes the sheet's 30 in place of 5, the nameless row is
        // reported, and Jaggery is still added.
        StockPages.SetInput(app, ".mud-dialog select", "Replace");
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(sheet, "products.xlsx"));
        StockPages.ClickButton(app, "Upload File");

        var storeId = StockPages.StoreId(shell);
        var products = shell.Service<Products>();
        app.WaitForAssertion(() => Assert.Contains("Item Name is required.", app.Markup), StockPages.Wait);
        Assert.Equal(30, sugar.AvailableQuantity);
        var jaggery = products.FindByName(storeId, "Jaggery")!;
        Assert.Equal(("Kilogram", 60m, 10m, "Sweeteners"), (jaggery.UOM, jaggery.PricePerUnit, jaggery.AvailableQuantity, jaggery.Category?.Name));

        // With Skip, the second upload reports Sugar as existing and the store still holds two
        // items.
        StockPages.SetInput(app, ".mud-dialog select", "Skip");
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(sheet, "products.xlsx"));
        StockPages.ClickButton(app, "Upload File");
        app.WaitForAssertion(() => Assert.Contains("An item named Sugar already exists", app.Markup), StockPages.Wait);
        Assert.Equal(2, products.All(storeId).Count);
        Assert.Equal(30, sugar.AvailableQuantity);
    }

    /// <summary>The template with the rows written under its header row.</summary>
    private static byte[] Filled(byte[] template, params string[][] rows)
    {
        // Opens the template from its bytes; the first worksheet holds the header row.
        using var workbook = new XLWorkbook(new MemoryStream(template));
        var sheet = workbook.Worksheets.First();
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                sheet.Cell(r + 2, c + 1).Value = rows[r][c];
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }
}
