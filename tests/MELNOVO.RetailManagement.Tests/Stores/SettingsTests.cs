/*
 * Drives the settings page through the full app shell under bUnit and checks what the ApiStandIn
 * services record. OpenAsync builds the common starting point for the tests: it marks billing paid
 * and flags the first store's setup as seen before signing in, so the first-run setup form is not
 * in the way. It then renders the routes, navigates, and waits for a marker text. Tab, SelectWith
 * and Row locate elements by visible text or option values rather than ids. Each test owns the
 * returned harness and disposes of it with await using.
 */
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Stores;

public class SettingsTests
{
    /// <summary>A paid shop whose setup is already done, signed in, at <paramref name="path"/>.</summary>
    internal static async Task<(ShellHarness Shell, IRenderedComponent<Routes> App, Store Store)> OpenAsync(string path, string waitFor)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        // The store object is live, so setting SetupSeen here is what the shell sees at sign-in,
        // and the tests later read its Settings directly from the same object.
        store.SetupSeen = true;
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();
        shell.Navigation.NavigateTo(path);
        // Waits up to 20 seconds for waitFor to appear in the markup before handing back the
        // harness, the rendered app and the store.
        app.WaitForAssertion(() => Assert.Contains(waitFor, app.Markup), TimeSpan.FromSeconds(20));
        return (shell, app, store);
    }

    /// <summary>
    /// Matches the trimmed button text exactly and throws from First while the button is not
    /// rendered yet, which lets a surrounding WaitForAssertion retry it.
    /// </summary>
    private static void Tab(IRenderedComponent<Routes> app, string name) =>
        app.FindAll("button").First(b => b.TextContent.Trim() == name).Click();

    /// <summary>
    /// Finds a select by one of its option values, not by its current value. SelectWith(app, "Up")
    /// therefore still finds the rounding select after it has been set to "Down", which the reload
    /// check relies on.
    /// </summary>
    private static AngleSharp.Dom.IElement SelectWith(IRenderedComponent<Routes> app, string option) =>
        app.FindAll("select").First(s => s.QuerySelectorAll("option").Any(o => o.GetAttribute("value") == option));

    /// <summary>
    /// Takes the first table row whose text contains the given text as a substring.
    /// </summary>
    private static AngleSharp.Dom.IElement Row(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("tr").First(r => r.TextContent.Contains(text));

    [Fact]
    public async Task Save_all_settings_keeps_the_changed_values_after_a_reload()
    {
        var (shell, app, store) = await OpenAsync("/settings", "Save All Settings");
        await using var _ = shell;

        // Each interaction is wrapped in WaitForAssertion, so a lookup that throws before the
        // async render lands is retried for up to 20 seconds.
        app.WaitForAssertion(() => SelectWith(app, "USD").Change("USD"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("#batchExpiry").Change(true), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Tab(app, "Transaction"), TimeSpan.FromSeconds(20));
        // "Up" and "10" are option values used only to locate the two round-off selects, which are
        // then set to "Down" and "5".
        app.WaitForAssertion(() => SelectWith(app, "Up").Change("Down"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => SelectWith(app, "10").Change("5"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("#liteSale").Change("LiteSale"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Tab(app, "Notifications"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("textarea").Input("Hello {{CustomerName}}, bill {{InvoiceNumber}}"), TimeSpan.FromSeconds(20));
        // A single submit is expected to save the values from the General, Transaction and
        // Notifications tabs together.
        app.WaitForAssertion(() => app.Find("form.settings-edit-form").Submit(), TimeSpan.FromSeconds(20));

        // Waits on Currency first because the save completes asynchronously; once it is present,
        // the rest of the dictionary is read at once.
        app.WaitForAssertion(() => Assert.Equal("USD", store.Settings.GetValueOrDefault("Currency")), TimeSpan.FromSeconds(20));
        // Converts a copy of the saved key/value settings back into the typed model, so the check
        // compares typed fields instead of raw keys.
        var saved = StoreSettingsConverter.ToModel(new(store.Settings));
        Assert.Equal((true, "Down", "5", "LiteSale", "Hello {{CustomerName}}, bill {{InvoiceNumber}}"),
            (saved.EnableBatchExpiryTracking, saved.RoundOffNearest, saved.RoundOffTo, saved.BillingType, saved.WhatsAppInvoiceTemplate));

        // Navigating away and back makes the page load the settings again instead of reusing the
        // form already shown.
        shell.Navigation.NavigateTo("/help");
        shell.Navigation.NavigateTo("/settings");
        app.WaitForAssertion(() => Assert.Equal("USD", SelectWith(app, "USD").GetAttribute("value")), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Tab(app, "Transaction"), TimeSpan.FromSeconds(20));
        Assert.Equal("Down", SelectWith(app, "Up").GetAttribute("value"));
        app.WaitForAssertion(() => Tab(app, "Notifications"), TimeSpan.FromSeconds(20));
        // The textarea value may be held either as its content or as a value attribute, so both
        // are joined before the check.
        Assert.Contains("Hello {{CustomerName}}, bill {{InvoiceNumber}}", app.Find("textarea").TextContent + app.Find("textarea").GetAttribute("value"));
    }

    [Fact]
    public async Task Online_payment_collection_without_a_key_is_refused_before_any_call()
    {
        var (shell, app, store) = await OpenAsync("/settings", "Save All Settings");
        await using var _ = shell;

        app.WaitForAssertion(() => Tab(app, "Transaction"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("#collectOnline").Change(true), TimeSpan.FromSeconds(20));
        // Turning on online collection reveals the gateway fields. The form is then submitted with
        // no key entered.
        app.WaitForAssertion(() => Assert.Contains("Webhook Secret", app.Markup), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("form.settings-edit-form").Submit(), TimeSpan.FromSeconds(20));

        app.WaitForAssertion(() => Assert.Contains("Payment Gateway Key ID is required", app.Markup), TimeSpan.FromSeconds(20));
        // Empty settings show that the page refused the save and nothing was written.
        Assert.Empty(store.Settings);
    }

    [Fact]
    public async Task Saved_sequence_details_stand_and_the_preview_follows()
    {
        var (shell, app, store) = await OpenAsync("/settings", "Save All Settings");
        await using var _ = shell;
        app.WaitForAssertion(() => Tab(app, "Transaction"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Contains("SaleInvoice", app.Markup), TimeSpan.FromSeconds(20));

        // In the SaleInvoice row, the first input is taken as the prefix and the second as the
        // starting number.
        app.WaitForAssertion(() => Row(app, "SaleInvoice").QuerySelectorAll("input")[0].Change("INV"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Row(app, "SaleInvoice").QuerySelectorAll("input")[1].Change("42"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent.Contains("Save Sequence Details")).Click(), TimeSpan.FromSeconds(20));

        // Prefix "INV" with number 42 is expected to preview as INV-00042, the number padded to
        // five digits. The check is made against the Sequences service and then against the row on
        // the page.
        app.WaitForAssertion(() => Assert.Equal("INV-00042", shell.Service<Sequences>().Preview(store.Id, SequenceType.SaleInvoice)), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Contains("INV-00042", Row(app, "SaleInvoice").TextContent), TimeSpan.FromSeconds(20));
    }
}
