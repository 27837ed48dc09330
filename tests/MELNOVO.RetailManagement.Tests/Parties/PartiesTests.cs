using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Parties;

/// <summary>The parties pages as 006 joins them, with the stand-in in-process and marked paid.</summary>
public class PartiesTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    private static async Task<(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId)> OpenAsync(string url)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();
        shell.Navigation.NavigateTo(url);
        return (shell, app, shell.Service<ApiStandIn.Stores>().All[0].Id);
    }

    private static IElement Button(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("button").First(b => b.TextContent.Trim() == text);

    private static void Click(IRenderedComponent<Routes> app, string text) =>
        app.WaitForAssertion(() => Button(app, text).Click(), Wait);

    private static GetParty AddParty(ShellHarness shell, Guid storeId, string name, Party.TypeEnum type = Party.TypeEnum.Customer) =>
        shell.Service<ApiStandIn.Parties>().Add(storeId, new CreateParty { Name = name, Type = type, CountryCode = "+91", Mobile = "9876543210" });

    [Fact]
    public async Task Adds_a_customer_from_the_list_and_a_supplier_from_parties_new_and_refuses_a_missing_name()
    {
        var (shell, app, storeId) = await OpenAsync("/customers");
        await using var _ = shell;

        Click(app, "New Party");
        app.WaitForAssertion(() => app.Find("form").Submit(), Wait);
        app.WaitForAssertion(() => Assert.Contains("Name is required", app.Markup), Wait);

        app.Find("input[placeholder='Enter Name']").Change("Asha Traders");
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.Contains("Asha Traders", app.Find(".split-detail-pane").TextContent), Wait);

        shell.Navigation.NavigateTo("/parties/new");
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter Name']").Change("Ravi Supplies"), Wait);
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.EndsWith("/customers", shell.Navigation.Uri), Wait);

        var parties = shell.Service<ApiStandIn.Parties>().All(storeId);
        Assert.Equal([("Asha Traders", Party.TypeEnum.Customer), ("Ravi Supplies", Party.TypeEnum.Supplier)],
            parties.Select(p => (p.Name!, p.Type)));
    }
}
