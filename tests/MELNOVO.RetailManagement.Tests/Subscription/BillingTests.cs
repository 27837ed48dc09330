/*
 * Exercises the subscription screens for a store left unpaid: choosing a plan, returning from
 * checkout, the plan tabs, billing history, the staff add-on offer and return-page polling.
 * OpenAsync, Click, Change, Send and Wait come from PageSteps through the static using. Checkouts
 * are started and completed directly through the Purchases and Billing services, so a checkout
 * begun from the page is expected to come back unconfirmed.
 */
using ApiStandIn;
using ApiStandIn.Endpoints;
using Bunit;
using static MELNOVO.RetailManagement.Tests.Admin.PageSteps;

namespace MELNOVO.RetailManagement.Tests.Subscription;

/// <summary>The store stays unpaid; only job 4's own call completes a checkout.</summary>
public class BillingTests
{
    [Fact]
    public async Task Unpaid_a_chosen_plan_returns_unconfirmed_and_checking_again_stays_so()
    {
        // Opening the upgrade route is expected to land on the renew-or-upgrade page, as the Uri
        // check confirms.
        var (shell, app) = await OpenAsync("/subscription/upgrade", paid: false);
        await using var _ = shell;

        app.WaitForAssertion(() => Assert.Contains("Standard Yearly", app.Markup), Wait);
        Assert.Equal("http://localhost/purchase/renew-or-upgrade", shell.Navigation.Uri);
        // Picks the yearly standard card that has a button; Single throws if none or more than one
        // match.
        await Click(app, () => app.FindAll(".card").Single(c => c.TextContent.Contains("Standard Yearly") && c.QuerySelector("button") is not null)
            .QuerySelector("button")!);
        app.WaitForAssertion(() => Assert.Contains("Payment Not Confirmed", app.Markup), Wait);
        // Exactly one purchase exists after the click, and the return page carries its reference
        // in the query string.
        var checkout = Assert.Single(shell.Service<ApiStandIn.Endpoints.Purchases>().All);
        Assert.Equal($"http://localhost/purchase/return?reference={checkout.Reference}", shell.Navigation.Uri);

        // Asking again gives the same unconfirmed result, and billing stays unpaid.
        await Click(app, () => app.FindAll("button").First(b => b.TextContent.Contains("Check Again")));
        app.WaitForAssertion(() => Assert.Contains("Payment Not Confirmed", app.Markup), Wait);
        Assert.False(shell.Service<Billing>().IsPaid);
    }

    [Fact]
    public async Task Plans_are_grouped_by_cycle_with_three_years_apart_and_yearly_first()
    {
        var (shell, app) = await OpenAsync("/purchase/renew-or-upgrade", paid: false);
        await using var _ = shell;

        // The tabs are listed Monthly, Yearly, 3 Years, yet the Yearly plan is the one shown
        // first.
        app.WaitForAssertion(() => Assert.Equal(["Monthly", "Yearly", "3 Years"], app.FindAll(".detail-tabs .nav-link").Select(t => t.TextContent)), Wait);
        // Joins the headings of all visible cards with commas, so each check also proves that only
        // one plan card is shown on that tab.
        string Shown() => string.Join(",", app.FindAll(".card-body > .fw-semibold").Select(h => h.TextContent));
        app.WaitForAssertion(() => Assert.Equal("Standard Yearly", Shown()), Wait);
        await Click(app, () => app.FindAll(".detail-tabs .nav-link").Single(t => t.TextContent == "3 Years"));
        app.WaitForAssertion(() => Assert.Equal("Standard 3 Years", Shown()), Wait);
        await Click(app, () => app.FindAll(".detail-tabs .nav-link").Single(t => t.TextContent == "Monthly"));
        app.WaitForAssertion(() => Assert.Equal("Standard Monthly", Shown()), Wait);
    }

    [Fact]
    public async Task Billing_history_shows_the_unpaid_store_and_its_checkouts_with_no_invoice_to_download()
    {
        var (shell, app) = await OpenAsync("/", paid: false);
        await using var _ = shell;
        var owner = shell.Service<Users>().FindByEmail("owner@shop.test")!;
        var plan = shell.Service<PriceList>().Plans[1];
        // Plans[1] is expected to be Standard Yearly. Its checkout is started directly and never
        // completed, so history lists it as unpaid.
        shell.Service<ApiStandIn.Endpoints.Purchases>().Start("plan", plan.Id, 1, owner.Id);

        shell.Navigation.NavigateTo("/profile/billing");
        app.WaitForAssertion(() => Assert.Contains("Unpaid", app.Find("tbody").TextContent), Wait);
        Assert.Contains("Standard Yearly", app.Find("tbody").TextContent);
        Assert.Contains("expired", app.Find(".badge.bg-danger").TextContent);
        Assert.Contains("No active plan", app.Markup);
        // No buttons in the table body means no invoice is offered for download.
        Assert.Empty(app.FindAll("tbody button"));
    }

    [Fact]
    public async Task The_staff_limit_raises_the_add_on_offer_whose_checkout_stays_unpaid()
    {
        var (shell, app) = await OpenAsync("/", paid: false);
        await using var _ = shell;
        var users = shell.Service<Users>();
        var owner = users.FindByEmail("owner@shop.test")!;
        var monthly = shell.Service<PriceList>().Plans[0];
        // A completed monthly checkout gives the store a plan. Three cashier accounts are then
        // added, and the test expects one more to exceed the staff limit.
        shell.Service<Billing>().MarkCompleted(shell.Service<ApiStandIn.Endpoints.Purchases>().Start("plan", monthly.Id, 1, owner.Id));
        for (var i = 0; i < 3; i++) users.Add($"staff{i}@shop.test", "Staff@123", $"Staff {i}", null, ["Cashier"], []);
        shell.Service<Roles>().Add("Cashier", ["SalesFeature.View"]);

        shell.Navigation.NavigateTo("/admin/users");
        await Click(app, () => app.Find("button.rm-fab"));
        await Change(app, () => app.Find("input[id='role-create-Cashier']"), true);
        await Change(app, () => app.FindAll(".mud-dialog input.form-control")[0], "One More");
        await Change(app, () => app.Find(".mud-dialog input[type=email]"), "more@shop.test");
        await Change(app, () => app.Find(".mud-dialog input[type=password]"), "More@123");
        await Change(app, () => app.Find(".mud-dialog select.form-select"), owner.StoreId.ToString());
        // The dialog is filled with name, email, password, store and the Cashier role, then
        // submitted.
        await Send(app, () => app.Find(".mud-dialog form"), e => e.Submit());

        // Instead of creating the user, the page raises the add-on offer, and no account exists
        // for the new email.
        app.WaitForAssertion(() => Assert.Contains("Extra staff account", app.Find(".flb-modal").TextContent), Wait);
        Assert.Null(users.FindByEmail("more@shop.test"));
        await Click(app, () => app.Find(".flb-addon-row button"));
        app.WaitForAssertion(() => Assert.Contains("Payment Not Confirmed", app.Markup), Wait);
        var addon = shell.Service<ApiStandIn.Endpoints.Purchases>().All.Single(p => p.Kind == "addon");
        // A null Completed shows that the add-on checkout started from the page remains unpaid.
        Assert.Null(addon.Completed);
    }

    [Fact]
    public async Task A_checkout_completed_by_the_test_s_own_call_ends_successful_with_a_fresh_token_and_no_expiry()
    {
        var (shell, app) = await OpenAsync("/", paid: false);
        await using var _ = shell;
        // The unpaid store shows the expired notice before the checkout is completed.
        app.WaitForAssertion(() => Assert.Contains("Subscription Expired", app.Markup), Wait);
        var owner = shell.Service<Users>().FindByEmail("owner@shop.test")!;
        var checkout = shell.Service<ApiStandIn.Endpoints.Purchases>().Start("plan", shell.Service<PriceList>().Plans[1].Id, 1, owner.Id);
        shell.Service<Billing>().MarkCompleted(checkout);
        var token = shell.Storage.Token;
        await Task.Delay(1100); // a token issued in the same second would be the same

        // Returning with the completed reference is expected to show success, store a new token
        // and clear the expired notice.
        shell.Navigation.NavigateTo($"/purchase/return?reference={checkout.Reference}");
        app.WaitForAssertion(() => Assert.Contains("Payment Successful!", app.Markup), Wait);
        Assert.NotEqual(token, shell.Storage.Token);
        app.WaitForAssertion(() => Assert.DoesNotContain("Subscription Expired", app.Markup), Wait);
    }
    [Fact]
    public async Task A_status_that_is_neither_completed_nor_failed_polls_to_its_limit_and_ends_still_processing()
    {
        // The stand-in answers "failed" for an unpaid checkout; a reference it never started gets no
        // status at all, which the page keeps polling: 36 checks 5 s apart, about three minutes.
        var (shell, app) = await OpenAsync("/purchase/return?reference=SP-000000000000");
        await using var _ = shell;

        app.WaitForAssertion(() => Assert.Contains("Confirming your payment", app.Markup), Wait);
        // The four-minute wait covers the roughly three minutes of polling.
        app.WaitForAssertion(() => Assert.Contains("Still Processing", app.Markup), TimeSpan.FromMinutes(4));
        Assert.DoesNotContain("Payment Not Confirmed", app.Markup);
        // Check Again restarts confirmation from the beginning.
        await Click(app, () => app.FindAll("button").First(b => b.TextContent.Contains("Check Again")));
        app.WaitForAssertion(() => Assert.Contains("Confirming your payment", app.Markup), Wait);
    }
}
