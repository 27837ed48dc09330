/*
 * Walks the first-run store setup that opens after the first sign-in of a paid shop whose setup is
 * not yet marked seen. FirstSignInAsync signs in, renders the routes and waits for the address
 * field of the first step. Next advances through the steps. The tests then check the saved store,
 * its opening balances and the setup status endpoint, and, for skipped or refused steps, that
 * nothing was saved.
 */
using ApiStandIn;
using Bunit;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Stores;

public class StoreSetupTests
{
    /// <summary>
    /// Unlike SettingsTests.OpenAsync, this leaves SetupSeen unset, which is what makes the setup
    /// form appear.
    /// </summary>
    private static async Task<(ShellHarness Shell, IRenderedComponent<Routes> App)> FirstSignInAsync()
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();
        app.WaitForAssertion(() => Assert.NotNull(app.Find("#setup-address")), TimeSpan.FromSeconds(20));
        return (shell, app);
    }

    /// <summary>
    /// Submits whichever form contains a setup field, so the same helper advances every step.
    /// </summary>
    private static void Next(IRenderedComponent<Routes> app) =>
        app.WaitForAssertion(() => app.Find("form:has(.rm-setup-field)").Submit(), TimeSpan.FromSeconds(20));

    [Fact]
    public async Task First_sign_in_opens_setup_and_saving_the_shop_and_money_ends_it()
    {
        var (shell, app) = await FirstSignInAsync();
        await using var _ = shell;

        app.WaitForAssertion(() => app.Find("#setup-address").Input("4 Station Road, Pune"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent.Trim() == "Yes").Click(), TimeSpan.FromSeconds(20));
        // After answering Yes to GST registration, a truncated GSTIN is typed; advancing must be
        // refused with the GSTIN message.
        app.WaitForAssertion(() => app.Find("#setup-gstin").Input("27AAPFU09"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Next(app), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Contains("This does not look like a GSTIN", app.Markup), TimeSpan.FromSeconds(20));

        // The full GSTIN is typed in lower case. The saved store expects it upper-cased, with
        // state code 27 taken from its first two characters and the PAN from characters three to
        // twelve; the confirmation shows the matching state.
        app.WaitForAssertion(() => app.Find("#setup-gstin").Input("27aapfu0939f1zv"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Contains("Maharashtra", app.Find("[data-testid=setup-gstin-ok]").TextContent), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Next(app), TimeSpan.FromSeconds(20));

        // The cash value carries a currency sign and a thousands separator, yet it is saved as
        // 25000. A value with two decimal points is refused as non-numeric until it is replaced
        // with 1,500.50, which is saved as 1500.50.
        app.WaitForAssertion(() => app.Find("#setup-cash").Input("₹ 25,000"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("#setup-bankmoney").Input("12.5.0"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Next(app), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Contains("Please type numbers only", app.Markup), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("#setup-bankmoney").Input("1,500.50"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Next(app), TimeSpan.FromSeconds(20));
        // A shop with no items yet is offered the catalog last ("Add your items"); saved as it is.
        app.WaitForAssertion(() => app.Find("form:has([data-testid=setup-next])").Submit(), TimeSpan.FromSeconds(20));

        var store = shell.Service<ApiStandIn.Stores>().All[0];
        app.WaitForAssertion(() => Assert.True(store.SetupSeen), TimeSpan.FromSeconds(20));
        // Address, upper-cased GSTIN, derived state code, PAN and registration flag are checked as
        // one tuple, so a mismatch shows every field.
        Assert.Equal(("4 Station Road, Pune", "27AAPFU0939F1ZV", "27", "AAPFU0939F", true),
            (store.Address, store.GSTIN, store.StateCode, store.PAN, store.IsGSTRegistered));
        var money = shell.Service<OpeningBalances>().Find(store.Id)!;
        Assert.Equal((25000m, 1500.50m), (money.Cash, money.Bank));
        // The cash field disappearing shows that setup has closed.
        app.WaitForAssertion(() => Assert.Empty(app.FindAll("#setup-cash")), TimeSpan.FromSeconds(20));

        // What AppShell reads at the next sign-in.
        var status = await shell.Ctx.Services.GetRequiredService<IAPIService>()
            .GetAsync<ResponseModel<StoreSetupStatus>>("api/store/SetupStatus");
        // NeedsSetup is false once SetupSeen is set, and HasOpeningBalance is true because the
        // money step saved a record.
        Assert.False(status!.Data!.NeedsSetup);
        Assert.True(status.Data.HasOpeningBalance);
    }

    [Fact]
    public async Task Skip_for_now_ends_setup_without_saving_anything()
    {
        var (shell, app) = await FirstSignInAsync();
        await using var _ = shell;

        // Skipping still marks setup as seen, but it leaves the address as an empty string and
        // creates no opening balance.
        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent.Contains("Skip for now")).Click(), TimeSpan.FromSeconds(20));

        var store = shell.Service<ApiStandIn.Stores>().All[0];
        app.WaitForAssertion(() => Assert.True(store.SetupSeen), TimeSpan.FromSeconds(20));
        Assert.Equal("", store.Address);
        Assert.Null(shell.Service<OpeningBalances>().Find(store.Id));
        app.WaitForAssertion(() => Assert.Empty(app.FindAll("#setup-address")), TimeSpan.FromSeconds(20));
    }

    /// <summary>
    /// Runs twice: -5 must be refused as below zero and 1000000001 as too large.
    /// </summary>
    [Theory]
    [InlineData("-5", "cannot be below zero")]
    [InlineData("1000000001", "looks too big")]
    public async Task The_money_step_refuses_amounts_out_of_range(string typed, string message)
    {
        var (shell, app) = await FirstSignInAsync();
        await using var _ = shell;
        app.WaitForAssertion(() => app.Find("#setup-address").Input("4 Station Road, Pune"), TimeSpan.FromSeconds(20));
        // Answering No to GST registration is followed by choosing state 27 from a select, which
        // lets the first step pass without a GSTIN.
        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent.Trim() == "No").Click(), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("#setup-state").Change("27"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Next(app), TimeSpan.FromSeconds(20));

        app.WaitForAssertion(() => app.Find("#setup-cash").Input(typed), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Next(app), TimeSpan.FromSeconds(20));

        app.WaitForAssertion(() => Assert.Contains(message, app.Markup), TimeSpan.FromSeconds(20));
        // SetupSeen stays false because the refused money step never finished setup.
        Assert.False(shell.Service<ApiStandIn.Stores>().All[0].SetupSeen);
    }
}
