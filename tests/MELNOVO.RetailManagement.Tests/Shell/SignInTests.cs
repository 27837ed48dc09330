/*
 * Drives the Login page on its own, outside Routes, against the in-process API. It covers password
 * sign-in on the second tab and code sign-in on the first. Success is judged by a token landing in
 * MemoryStorage and NavigationManager moving to the root. Failure is judged by the message the
 * page shows while storage stays empty. The code test captures the one-time code from what the API
 * writes to the console.
 */
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Bunit;
using MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

namespace MELNOVO.RetailManagement.Tests.Shell;

public class SignInTests
{
    /// <summary>
    /// Returns the first button containing the text; when not is given, buttons that also contain
    /// that word are passed over.
    /// </summary>
    private static IElement Button(IRenderedComponent<Login> login, string text, string? not = null) =>
        login.FindAll("button").First(b => b.TextContent.Contains(text) && (not is null || !b.TextContent.Contains(not)));

    [Fact]
    public async Task Password_sign_in_keeps_the_token_and_goes_home_and_a_wrong_or_empty_password_is_refused()
    {
        await using var shell = await ShellHarness.StartAsync();
        var login = shell.Ctx.Render<Login>();
        // The second tab holds the password form.
        login.FindAll(".lp-tab")[1].Click();

        login.Find("input[autocomplete=username]").Input("owner@shop.test");
        // Submitting with no password is refused with the same message as a wrong password.
        Button(login, "Sign In", not: "Verify").Click();
        login.WaitForAssertion(() => Assert.Contains("Invalid email or password", login.Markup), TimeSpan.FromSeconds(20));

        login.Find("input[autocomplete=current-password]").Input("Wrong@123");
        Button(login, "Sign In", not: "Verify").Click();
        login.WaitForAssertion(() => Assert.Contains("Invalid email or password", login.Markup), TimeSpan.FromSeconds(20));
        // Neither refusal kept a token.
        Assert.Equal(string.Empty, shell.Storage.Token);

        login.Find("input[autocomplete=current-password]").Input("Owner@123");
        Button(login, "Sign In", not: "Verify").Click();
        login.WaitForAssertion(() => Assert.NotEqual(string.Empty, shell.Storage.Token), TimeSpan.FromSeconds(20));
        Assert.Equal("http://localhost/", shell.Navigation.Uri);
    }

    [Fact]
    public async Task Code_sign_in_takes_the_code_written_to_the_stand_in_console_once()
    {
        await using var shell = await ShellHarness.StartAsync();
        // Console.Out is redirected so the printed code can be read, and restored in finally
        // because the writer is shared by the whole process.
        var console = new StringWriter();
        var original = Console.Out;
        Console.SetOut(console);
        try
        {
            var login = shell.Ctx.Render<Login>();
            Button(login, "Send Code").Click();
            // An empty email is refused on the page itself, so no code is sent or printed.
            Assert.Contains("Please enter a valid email address.", login.Markup);
            Assert.DoesNotContain("OTP for", console.ToString());

            login.Find("input[autocomplete=email]").Input("owner@shop.test");
            Button(login, "Send Code").Click();
            login.WaitForAssertion(() => Assert.Matches(@"OTP for owner@shop.test: \d{6}", console.ToString()), TimeSpan.FromSeconds(20));
            // Group 1 holds only the six digits.
            var code = Regex.Match(console.ToString(), @"OTP for owner@shop.test: (\d{6})").Groups[1].Value;

            // Enters a six-digit value that cannot equal the real code.
            login.WaitForElement("input.lp-otp-input", TimeSpan.FromSeconds(20)).Input(code == "000000" ? "111111" : "000000");
            Button(login, "Verify").Click();
            login.WaitForAssertion(() => Assert.Contains("The code is wrong", login.Markup), TimeSpan.FromSeconds(20));

            // The real code still succeeds after one wrong attempt.
            login.Find("input.lp-otp-input").Input(code);
            Button(login, "Verify").Click();
            login.WaitForAssertion(() => Assert.NotEqual(string.Empty, shell.Storage.Token), TimeSpan.FromSeconds(20));
            Assert.Equal("http://localhost/", shell.Navigation.Uri);
        }
        finally
        {
            Console.SetOut(original);
        }
    }
}
