/*
 * Works the store management page opened by SettingsTests.OpenAsync, which returns the shell, the
 * rendered app and the first store. The test adds a second store, then edits the first store's
 * address, state and GST details, and finally checks the store list on the settings page. Every
 * step runs inside WaitForAssertion, so it is retried until the page has rendered the element it
 * needs.
 */
using Bunit;

namespace MELNOVO.RetailManagement.Tests.Stores;

public class ManageStoresTests
{
    [Fact]
    public async Task Add_a_second_store_and_edit_the_first_then_settings_offers_both()
    {
        // first is the API's store object, which the later edit is checked on.
        var (shell, app, first) = await SettingsTests.OpenAsync("/stores", "Manage Stores");
        await using var _ = shell;
        app.WaitForAssertion(() => Assert.Contains("Shop", app.Find("table").TextContent), TimeSpan.FromSeconds(20));

        app.WaitForAssertion(() => app.FindAll("button").First(b => b.TextContent.Trim() == "Add Store").Click(), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter Store Name']").Change("Second Branch"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("textarea[placeholder='Enter Address']").Change("9 Hill Road, Nashik"), TimeSpan.FromSeconds(20));
        // Submits the form that holds the name field directly instead of pressing a button.
        app.WaitForAssertion(() => app.Find("form:has(input[placeholder='Enter Store Name'])").Submit(), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Contains("Second Branch", app.Find("table").TextContent), TimeSpan.FromSeconds(20));

        // Opens the first store for editing with the first button in the row that contains
        // "Owner".
        app.WaitForAssertion(() => app.FindAll("tr").First(r => r.TextContent.Contains("Owner")).QuerySelector("button")!.Click(), TimeSpan.FromSeconds(20));
        // Waits for the edit form before changing it.
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter Store Name']"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("textarea[placeholder='Enter Address']").Change("4 Station Road, Pune"), TimeSpan.FromSeconds(20));
        // Picks the state select as the one that offers option 27.
        app.WaitForAssertion(() => app.FindAll("select").First(s => s.QuerySelector("option[value='27']") is not null).Change("27"), TimeSpan.FromSeconds(20));
        // Registration is ticked before the GSTIN is entered.
        app.WaitForAssertion(() => app.Find("#gstRegistered").Change(true), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("input[placeholder='Enter GSTIN']").Change("27AAPFU0939F1ZV"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("form:has(input[placeholder='Enter Store Name'])").Submit(), TimeSpan.FromSeconds(20));

        app.WaitForAssertion(() => Assert.Contains("27AAPFU0939F1ZV", app.Find("table").TextContent), TimeSpan.FromSeconds(20));
        // The table shows the state's name rather than code 27.
        Assert.Contains("Maharashtra", app.Find("table").TextContent);
        Assert.Equal(("27AAPFU0939F1ZV", "27", "4 Station Road, Pune"), (first.GSTIN, first.StateCode, first.Address));
        // Two stores remain, so the edit did not add a third.
        Assert.Equal(2, shell.Service<ApiStandIn.Stores>().All.Count);

        shell.Navigation.NavigateTo("/settings");
        // Settings lists its placeholder followed by both stores by name.
        app.WaitForAssertion(() => Assert.Equal(
            ["-- Select Store --", "Owner's Shop", "Second Branch"],
            app.FindAll("select").First(s => s.TextContent.Contains("Select Store")).QuerySelectorAll("option").Select(o => o.TextContent)));
    }
}
