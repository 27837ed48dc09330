/*
 * Renders the whole app through ShellHarness to check the shell's layout and sign-in flows. The
 * window width picks the desktop sidebar or the mobile layout, and an unpaid store shows the
 * expired banner and a renew prompt. Signed-out routes either redirect to login or render, logout
 * clears the stored token, and a user created without a password must set one. Each check waits up
 * to 20 seconds because the start-up checks render asynchronously.
 */
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Shell;

public class AppShellTests
{
    [Fact]
    public async Task Signed_in_shell_shows_the_expired_banner_and_a_renew_prompt_that_closes()
    {
        // At 1280 wide the shell uses the desktop layout; no store is marked paid, so the expired
        // prompt appears.
        await using var shell = await ShellHarness.StartAsync(viewportWidth: 1280);
        await shell.SignInAsync();

        var app = shell.Ctx.Render<Routes>();

        app.WaitForAssertion(() => Assert.Contains("Renew or Upgrade Plan", app.Markup), TimeSpan.FromSeconds(20));
        Assert.Contains("Subscription Expired", app.Markup);
        Assert.NotEmpty(app.FindAll("aside.desktop-sidebar"));

        // Maybe Later closes the prompt, and the banner text is checked only before it closes.
        app.FindAll("button").First(b => b.TextContent.Contains("Maybe Later")).Click();
        app.WaitForAssertion(() => Assert.DoesNotContain("Renew or Upgrade Plan", app.Markup), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task A_narrow_window_gets_the_mobile_layout()
    {
        // At 800 wide the shell renders the mobile layout without the desktop sidebar.
        await using var shell = await ShellHarness.StartAsync(viewportWidth: 800);
        await shell.SignInAsync();

        var app = shell.Ctx.Render<Routes>();

        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".app-content-mobile")), TimeSpan.FromSeconds(20));
        Assert.Empty(app.FindAll("aside.desktop-sidebar"));
    }

    [Fact]
    public async Task Sign_out_forgets_the_token_and_a_signed_out_page_asks_for_sign_in_then_returns()
    {
        // This separate harness never signs in, and it covers the pages a signed-out user reaches.
        await using (var signedOut = await ShellHarness.StartAsync())
        {
            var pages = signedOut.Ctx.Render<Routes>();
            signedOut.Navigation.NavigateTo("/help");
            // A protected page redirects to login and carries the page as returnUrl.
            pages.WaitForAssertion(() => Assert.Equal("http://localhost/login?returnUrl=help", signedOut.Navigation.Uri), TimeSpan.FromSeconds(20));
            // The access-denied and too-many-requests pages render without sign-in.
            signedOut.Navigation.NavigateTo("/accessdenied");
            pages.WaitForAssertion(() => Assert.Contains("Access Denied", pages.Markup), TimeSpan.FromSeconds(20));
            signedOut.Navigation.NavigateTo("/toomanyrequests");
            pages.WaitForAssertion(() => Assert.Contains("Too Many Requests", pages.Markup), TimeSpan.FromSeconds(20));
        }

        await using var shell = await ShellHarness.StartAsync();
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();

        shell.Navigation.NavigateTo("/logout");
        // Logout leaves the stored token empty and then lands on the login page.
        app.WaitForAssertion(() => Assert.Equal(string.Empty, shell.Storage.Token), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.StartsWith("http://localhost/login", shell.Navigation.Uri), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task A_user_without_a_password_is_asked_to_set_one_and_is_not_asked_again()
    {
        await using var shell = await ShellHarness.StartAsync();
        // A null password makes an account that must set a password after signing in by OTP.
        shell.Service<Users>().Add("staff@shop.test", null, "New Staff");
        var auth = shell.Ctx.Services.GetRequiredService<IAppAuthenticationService>();
        // The code is issued directly from the OTP store, so sign-in needs no message delivery.
        var code = shell.Service<Otps>().Issue("staff@shop.test");
        Assert.True((await auth.LoginWithOtpAsync(new() { Email = "staff@shop.test", Otp = code })).Success);

        var app = shell.Ctx.Render<Routes>();
        // The ampersand appears as &amp; because Markup is HTML-encoded.
        app.WaitForAssertion(() => Assert.Contains("Set Password &amp; Continue", app.Markup), TimeSpan.FromSeconds(20));

        // The shell is still re-rendering its other start-up checks, so each step finds anew.
        app.WaitForAssertion(() => app.Find("input[placeholder='Minimum 8 characters']").Input("Staff@1234"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("input[placeholder='Re-enter your password']").Input("Staff@1234"), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => app.Find("button[type=submit]").Click(), TimeSpan.FromSeconds(20));
        // The stored user must report a password before the prompt is expected to be gone.
        app.WaitForAssertion(() => Assert.True(shell.Service<Users>().FindByEmail("staff@shop.test")!.HasPassword), TimeSpan.FromSeconds(20));
        app.WaitForAssertion(() => Assert.DoesNotContain("Set Your Password", app.Markup), TimeSpan.FromSeconds(20));
        // Signing in with the new password shows that it was saved against the account.
        await shell.SignInAsync("staff@shop.test", "Staff@1234");
    }
}
