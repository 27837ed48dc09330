using Bunit;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Stock;

public class UnitsPageTests
{
    [Fact]
    public async Task The_units_page_lists_every_unit_with_its_standard_conversion()
    {
        await using var shell = await StockPages.StartPaidAsync();
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), StockPages.Wait);
        shell.Navigation.NavigateTo("/items/units");

        app.WaitForAssertion(() => Assert.Contains("1 Kilogram = 1000 Gram", app.Markup), StockPages.Wait);
        // Every unit but the "None" placeholder.
        Assert.Equal(Enum.GetValues<MELNOVO.RetailManagement.Domain.UOMEnum>().Length - 1, app.FindAll("table tbody tr").Count);
    }
}
