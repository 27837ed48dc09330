using System.Security.Claims;
using System.Text.Json;
using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using static MELNOVO.RetailManagement.Tests.Admin.PageSteps;

namespace MELNOVO.RetailManagement.Tests.Admin;

public class UserAdminTests
{
    [Fact]
    public async Task An_added_user_signs_in_with_the_role_s_permissions_and_a_used_email_or_short_password_is_refused()
    {
        var (shell, app) = await OpenAsync("/admin/users");
        await using var _ = shell;
        shell.Service<Roles>().Add("Cashier", ["SalesFeature.View"]);
        var store = shell.Service<ApiStandIn.Stores>().All[0];

        // Opens the add dialog, ticks Cashier, fills the name, email and password, picks the
        // seeded store and submits.
        async Task Fill(string email, string password)
        {
            await Click(app, () => app.Find("button.rm-fab"));
            await Change(app, () => app.Find("input[id='role-create-Cashier']"), true);
            await Change(app, () => app.FindAll(".mud-dialog input.form-control")[0], "Cash Ier");
            await Change(app, () => app.Find(".mud-dialog input[type=email]"), email);
            await Change(app, () => app.Find(".mud-dialog input[type=password]"), password);
            // The store select takes the store's id as its value.
            await Change(app, () => app.Find(".mud-dialog select.form-select"), store.Id.ToString());
            await Send(app, () => app.Find(".mud-dialog form"), e => e.Submit());
        }

        // Five characters is one short of the six the form requires, so it shows the length
        // message and saves nothing.
        await Fill("cashier@shop.test", "12345");
        app.WaitForAssertion(() => Assert.Contains("minimum length of '6'", app.Markup), Wait);
        // The dialog is still open, so only the password is corrected before submitting again.
        await Change(app, () => app.Find(".mud-dialog input[type=password]"), "Cash@123");
        await Send(app, () => app.Find(".mud-dialog form"), e => e.Submit());
        app.WaitForAssertion(() => Assert.Contains("cashier@shop.test", app.Find("table").TextContent), Wait);
        Assert.Equal(["Cashier"], shell.Service<Users>().FindByEmail("cashier@shop.test")!.Roles);

        // Users keys emails without regard to case, so the upper-case address clashes with the one
        // just saved.
        await Fill("CASHIER@shop.test", "Other@123");
        app.WaitForAssertion(() => Assert.Contains("already exists", app.Markup), Wait);

        // A typed address loads the app anew, signed in as the new user.
        await shell.SignInAsync("cashier@shop.test", "Cash@123");
        // With the old components gone, rendering Routes again starts the app afresh under the new
        // sign-in.
        await shell.Ctx.DisposeComponentsAsync();
        shell.Navigation.NavigateTo("/admin/roles");
        var cashier = shell.Ctx.Render<Routes>();
        // The cashier holds only SalesFeature.View, and the roles page is expected to deny it.
        cashier.WaitForAssertion(() => Assert.Contains("Access Denied", cashier.Markup), Wait);
    }

    [Fact]
    public async Task Users_are_searched_filtered_edited_on_their_profile_and_deleted()
    {
        var (shell, app) = await OpenAsync("/admin/roles");
        await using var _ = shell;
        var users = shell.Service<Users>();
        shell.Service<Roles>().Add("Cashier", ["SalesFeature.View"]);
        // The permissions are empty rather than null, so Ana gets only what Cashier grants instead
        // of every permission; with no store given she joins the first store.
        var ana = users.Add("ana@shop.test", "Ana@1234", "Ana Lopez", null, ["Cashier"], []);
        users.Add("raj@shop.test", "Raj@1234", "Raj Kumar", null, ["Cashier"], []);
        shell.Navigation.NavigateTo("/admin/users");
        IElement Row(string email) => app.FindAll("tbody tr").Single(r => r.TextContent.Contains(email));
        // Three rows: the seeded owner, Ana and Raj.
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll("tbody tr").Count), Wait);

        // The search is typed in upper case and applied by Enter; it must still match Ana Lopez by
        // name.
        await Send(app, () => app.Find("input[placeholder='Search users...']"), e => e.Input("LOPEZ"));
        await Send(app, () => app.Find("input[placeholder='Search users...']"), e => e.KeyDown(Key.Enter));
        // The second cell of a row holds the user's email.
        app.WaitForAssertion(() => Assert.Equal("ana@shop.test", app.Find("tbody tr td:nth-child(2)").TextContent), Wait);
        await Click(app, () => app.Find("button.sales-list-clear-all"));
        // The first select filters by role; only the owner holds TenantAdmin.
        await Change(app, () => app.FindAll("select.form-select")[0], "TenantAdmin");
        app.WaitForAssertion(() => Assert.Equal("owner@shop.test", app.Find("tbody tr td:nth-child(2)").TextContent), Wait);
        Assert.Single(app.FindAll("tbody tr"));
        await Click(app, () => app.Find("button.sales-list-clear-all"));

        // The row's first button opens that user's profile page, addressed by the user's id.
        await Click(app, () => Row("ana@shop.test").QuerySelector("button")!);
        Assert.Equal($"http://localhost/profile/{ana.Id}", shell.Navigation.Uri);
        // The first field holds the first part of the name: Ana of Ana Lopez. Changing it to Anita
        // should store Anita Lopez.
        app.WaitForAssertion(() => Assert.Equal("Ana", app.FindAll("form input.form-control")[0].GetAttribute("value")), Wait);
        await Change(app, () => app.FindAll("form input.form-control")[0], "Anita");
        await Send(app, () => app.Find("form"), e => e.Submit());
        app.WaitForAssertion(() => Assert.Equal("Anita Lopez", ana.Name), Wait);
        // Saving the profile leaves the user's roles as they were.
        Assert.Equal(["Cashier"], ana.Roles);

        shell.Navigation.NavigateTo("/admin/users");
        // The third button in Raj's row is Delete, which is then confirmed in the message box.
        await Click(app, () => Row("raj@shop.test").QuerySelectorAll("button")[2]);
        await Click(app, () => app.FindAll(".mud-message-box button").First(b => b.TextContent.Contains("Delete")));
        app.WaitForAssertion(() => Assert.Null(users.FindByEmail("raj@shop.test")), Wait);
        // The owner and Ana remain.
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll("tbody tr").Count), Wait);
    }

    [Fact]
    public async Task A_role_is_created_with_permissions_edited_viewed_and_deleted()
    {
        var (shell, app) = await OpenAsync("/admin/roles");
        await using var _ = shell;
        var roles = shell.Service<Roles>();
        // Looks only in the Sales module row and takes the chip whose text ends with the label,
        // e.g. View or Add.
        IElement Chip(string label) => app.FindAll(".role-module-row")
            .Single(m => m.QuerySelector(".role-module-label")!.TextContent == "Sales").QuerySelectorAll("button.role-permission-chip")
            .Single(c => c.TextContent.Trim().EndsWith(label));
        IElement RowButton(string role, string title) =>
            app.FindAll("tbody tr").Single(r => r.TextContent.Contains(role)).QuerySelector($"button[title={title}]")!;
        // Clicks the role modal's button whose text is exactly Save.
        Task Save() => Click(app, () => app.FindAll(".rm-modal-dialog button").First(b => b.TextContent.Trim() == "Save"));

        // The page first loads the roles and selects the first; a role is created after that.
        app.WaitForAssertion(() => Assert.True(app.FindAll("tbody tr").Count == 1 && app.FindAll(".mud-progress-linear").Count == 0), Wait);
        await Click(app, () => app.Find("button.rm-fab"));
        // A new role starts with no permission chip active.
        app.WaitForAssertion(() => Assert.DoesNotContain("--active", Chip("View").ClassName), Wait);
        await Click(app, () => Chip("View"));
        await Change(app, () => app.Find(".rm-modal-dialog input.form-control"), "Cashier");
        await Save();
        // Exactly the one permission that was picked is stored.
        app.WaitForAssertion(() => Assert.Equal(["SalesFeature.View"], roles.FindByName("Cashier")!.Permissions), Wait);

        await Click(app, () => RowButton("Cashier", "Edit"));
        app.WaitForAssertion(() => Assert.Contains("--active", Chip("View").ClassName), Wait);
        await Click(app, () => Chip("Add"));
        // Editing renames Cashier; the saved role is found under its new name, with View kept and
        // Add appended after it.
        await Change(app, () => app.Find(".rm-modal-dialog input.form-control"), "Senior Cashier");
        await Save();
        app.WaitForAssertion(() => Assert.Equal(["SalesFeature.View", "SalesFeature.Add"], roles.FindByName("Senior Cashier")!.Permissions), Wait);

        await Click(app, () => RowButton("Senior Cashier", "View"));
        // In view mode the chips are disabled but still show which permissions are active.
        app.WaitForAssertion(() => Assert.True(Chip("Add").HasAttribute("disabled")), Wait);
        Assert.Contains("role-permission-chip--active", Chip("View").ClassName);

        await Click(app, () => RowButton("Senior Cashier", "Delete"));
        await Click(app, () => app.FindAll(".mud-message-box button").First(b => b.TextContent.Contains("Delete")));
        app.WaitForAssertion(() => Assert.Null(roles.FindByName("Senior Cashier")), Wait);
    }

    [Fact]
    public async Task Own_profile_changes_name_and_photo_and_sets_a_password()
    {
        var (shell, app) = await OpenAsync("/profile");
        await using var _ = shell;
        var owner = shell.Service<Users>().FindByEmail("owner@shop.test")!;

        // The second field holds the name after its first part: Owner. Changing it to Keeper
        // should store Shop Keeper.
        app.WaitForAssertion(() => Assert.Equal("Owner", app.FindAll("form input.form-control")[1].GetAttribute("value")), Wait);
        await Change(app, () => app.FindAll("form input.form-control")[1], "Keeper");
        app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([1, 2, 3], "me.png", contentType: "image/png"));
        await Send(app, () => app.Find("form"), e => e.Submit());
        app.WaitForAssertion(() => Assert.Equal("Shop Keeper", owner.Name), Wait);
        Assert.Equal([1, 2, 3], owner.Photo!.Bytes);
        app.WaitForAssertion(() => Assert.Contains($"src=\"{owner.Photo.Path}\"", app.Markup), Wait);

        await Click(app, () => app.FindAll("button").First(b => b.TextContent == "Set Password"));
        await Send(app, () => app.Find("input[placeholder='Minimum 8 characters']"), e => e.Input("Keeper@123"));
        await Send(app, () => app.Find("input[placeholder='Re-enter your password']"), e => e.Input("Keeper@123"));
        await Click(app, () => app.Find(".mud-dialog button[type=submit]"));
        app.WaitForAssertion(() => Assert.Contains("Password updated", app.Markup), Wait);
        // Signing in with the new password is the check that it was stored.
        await shell.SignInAsync("owner@shop.test", "Keeper@123");
    }

    [Fact]
    public async Task Unpaid_the_roles_page_shows_every_module_locked()
    {
        // Opened without marking the store paid.
        var (shell, app) = await OpenAsync("/admin/roles", paid: false);
        await using var _ = shell;

        await Click(app, () => app.Find("button.rm-fab"));
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".role-module-row")), Wait);
        // Every module row must carry the upgrade text and a disabled input.
        Assert.All(app.FindAll(".role-module-row"), module =>
        {
            Assert.Contains("Upgrade plan to unlock this module", module.TextContent);
            Assert.True(module.QuerySelector("input")!.HasAttribute("disabled"));
        });
    }

    [Fact]
    public async Task The_user_dialog_offers_SuperAdmin_all_roles_TenantAdmin_all_but_SuperAdmin_and_others_none()
    {
        var (shell, app) = await OpenAsync("/admin/users");
        await using var _ = shell;
        var roles = shell.Service<Roles>();
        // SuperAdmin and Manager get the same user permissions, so only the role names differ
        // between the two signers.
        roles.Add("SuperAdmin", ["UserFeature.View", "UserFeature.Add"]);
        roles.Add("Manager", ["UserFeature.View", "UserFeature.Add"]);
        shell.Service<Users>().Add("super@shop.test", "Super@123", "Super", null, ["SuperAdmin"], []);
        shell.Service<Users>().Add("manager@shop.test", "Manager@123", "Manager", null, ["Manager"], []);

        async Task<string[]> Offered(IRenderedComponent<Routes> page)
        {
            await Click(page, () => page.Find("button.rm-fab"));
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-dialog form")), Wait);
            // A fixed pause rather than a retried wait: for the Manager the expected list is
            // empty, and a retried check would pass before any roles could arrive.
            await Task.Delay(500); // the roles come after the form, and for some signers none come
            // Sorted, so the comparison does not depend on the order in which the dialog lists the
            // roles.
            return page.FindAll(".mud-dialog .form-check-label").Select(l => l.TextContent).Order().ToArray();
        }

        // The owner, a TenantAdmin, is offered every role except SuperAdmin.
        Assert.Equal(["Manager", "TenantAdmin"], await Offered(app));
        foreach (var (email, password, expected) in new[]
        {
            ("super@shop.test", "Super@123", new[] { "Manager", "SuperAdmin", "TenantAdmin" }),
            ("manager@shop.test", "Manager@123", Array.Empty<string>()),
        })
        {
            await shell.SignInAsync(email, password);
            // Disposing the components and rendering again starts the app afresh under the newly
            // signed-in user.
            await shell.Ctx.DisposeComponentsAsync();
            var page = shell.Ctx.Render<Routes>();
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("aside.desktop-sidebar")), Wait);
            shell.Navigation.NavigateTo("/admin/users");
            Assert.Equal(expected, await Offered(page));
        }
    }

    [Fact]
    public async Task Every_permission_the_roles_page_offers_is_a_policy_that_its_claim_grants()
    {
        await using var shell = await ShellHarness.StartAsync();
        await shell.SignInAsync();
        var api = shell.Ctx.Services.GetRequiredService<IAPIService>();
        var authorization = shell.Ctx.Services.GetRequiredService<IAuthorizationService>();

        var answer = await api.GetAsync<ResponseModel<JsonElement>>("api/role/GetAvailablePermissions");
        // Collects the key of every permission in every module of the response's data.
        var keys = answer!.Data.GetProperty("modules").EnumerateArray()
            .SelectMany(m => m.GetProperty("permissions").EnumerateArray())
            .Select(p => p.GetProperty("key").GetString()!)
            .ToList();

        // Guards the loop below, which would pass without checking anything on an empty list.
        Assert.Contains("UserFeature.Delete", keys);
        foreach (var key in keys)
        {
            // A principal holding just that one Permission claim; giving the identity an
            // authentication type makes it authenticated.
            var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim("Permission", key)], "jwt"));
            // Each key is used as a policy name, and a failure names the key in its message.
            Assert.True((await authorization.AuthorizeAsync(user, key)).Succeeded, key);
        }
    }
}
