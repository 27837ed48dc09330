/*
 * Renders the whole Routes component against the in-process API through ShellHarness and follows
 * navigation that the shell triggers itself: after a failed API call, and from the mobile bottom
 * bar's More menu. Each test signs in first. It reads an href from the markup and hands it to
 * NavigationManager instead of clicking, then waits up to twenty seconds for the page to render.
 */
using ApiStandIn;
using Bunit;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Shell;

/// <summary>The routes that the shell's code sends the user to: each ends on a page.</summary>
public class ShellRoutesTests
{
    [Fact]
    public async Task A_server_error_ends_on_the_error_page_whose_link_returns_to_the_dashboard()
    {
        // The failing route is mapped in the callback because StartAsync starts the API straight
        // after invoking it.
        await using var shell = await ShellHarness.StartAsync(routes: api =>
            api.MapGet("api/test/Fails", () => Results.StatusCode(StatusCodes.Status500InternalServerError)));
        shell.Service<Billing>().MarkPaid();
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();

        // As a page makes the call: on the renderer's thread.
        var api = shell.Ctx.Services.GetRequiredService<IAPIService>();
        var result = await app.InvokeAsync(() => api.GetAsync<ResponseModel<object>>("api/test/Fails"));

        Assert.False(result!.IsSuccess);
        // On a 500 the API service moves to /error on its own while still returning a failed
        // result to its caller.
        Assert.Equal("http://localhost/error", shell.Navigation.Uri);
        app.WaitForAssertion(() => Assert.Contains("Something went wrong", app.Markup), TimeSpan.FromSeconds(20));
        // Single requires exactly one link with that text, and the dashboard's "Today Sales" text
        // proves the href led there.
        shell.Navigation.NavigateTo(app.FindAll("a").Single(a => a.TextContent == "Back to Dashboard").GetAttribute("href")!);
        app.WaitForAssertion(() => Assert.Contains("Today Sales", app.Markup), TimeSpan.FromSeconds(20));
    }

    private static async Task<(ShellHarness Shell, IRenderedComponent<Routes> App)> OpenMobileMoreMenuAsync()
    {
        // A 400-pixel width, returned by the mocked appShell.getViewportWidth call, makes the
        // shell pick its mobile layout with the bottom bar.
        var shell = await ShellHarness.StartAsync(viewportWidth: 400);
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();
        // Retried until the bottom bar has rendered; Single fails if no nav item, or more than
        // one, contains "More".
        app.WaitForAssertion(() => app.FindAll("button.bottom-nav-item").Single(b => b.TextContent.Contains("More")).Click(),
            TimeSpan.FromSeconds(20));
        // The caller owns the shell and disposes it with await using.
        return (shell, app);
    }

    /// <summary>
    /// Reads the href of the one sheet link whose text contains the label.
    /// </summary>
    private static string MoreMenuLink(IRenderedComponent<Routes> app, string label) =>
        app.FindAll("a.mobile-sheet-link").Single(a => a.TextContent.Contains(label)).GetAttribute("href")!;

    [Fact]
    public async Task Logout_in_the_mobile_menu_signs_out_and_shows_the_sign_in_page()
    {
        var (shell, app) = await OpenMobileMoreMenuAsync();
        await using var _ = shell;

        shell.Navigation.NavigateTo(MoreMenuLink(app, "Logout"));

        // Logout empties the token in MemoryStorage, and the test then waits for /login and its
        // sign-in form.
        app.WaitForAssertion(() => Assert.Equal(string.Empty, shell.Storage.Token), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Equal("http://localhost/login", shell.Navigation.Uri), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.Contains("Sign In", app.Markup), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task Staff_in_the_mobile_menu_shows_the_coming_soon_page()
    {
        var (shell, app) = await OpenMobileMoreMenuAsync();
        await using var _ = shell;

        shell.Navigation.NavigateTo(MoreMenuLink(app, "Staff"));

        app.WaitForAssertion(() => Assert.Contains("Staff is coming soon", app.Markup), TimeSpan.FromSeconds(20));
        // The coming-soon alert links back to the root page.
        Assert.Contains("href=\"/\"", app.Find(".alert").OuterHtml);
    }
}
