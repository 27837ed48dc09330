/*
 * Drives the help page's contact form and the assistant chat through the whole shell, using a
 * ShellHarness that signs in against an in-process API. SignedInAsync starts the harness, marks
 * billing paid unless told not to, and signs in. RenderShell renders the routes and waits for the
 * floating assistant button, after which OpenPanel and Ask drive the chat panel. The shell keeps
 * re-rendering while it loads, so most lookups and clicks are wrapped in WaitForAssertion with a
 * 20-second limit. Each expected reply echoes the question, and an unpaid store is turned away
 * before it gets one.
 */
using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Pages.Help;
using MELNOVO.RetailManagement.Tests.Shell;
using Microsoft.AspNetCore.Components;

namespace MELNOVO.RetailManagement.Tests.Assistant;

/// <summary>The help page's contact form and the assistant, through the shell as the web host joins them.</summary>
public class HelpAndAssistantTests
{
    /// <summary>
    /// The mic test sets up this module so that it can answer isRecognitionSupported and record
    /// speak calls.
    /// </summary>
    private const string Module = "./_content/MELNOVO.AI.Assistant.Blazor/vallarelAssistant.js";

    /// <summary>
    /// Matches a button that contains the text or whose title equals it exactly, so buttons that
    /// show only an icon can be found by their title. First throws if no button matches.
    /// </summary>
    private static IElement Button<T>(IRenderedComponent<T> view, string text) where T : IComponent =>
        view.FindAll("button").First(b => b.TextContent.Contains(text) || b.GetAttribute("title") == text);

    /// <summary>The shell is still busy with its start-up reads, so each step waits for its render.</summary>
    private static void OpenPanel(IRenderedComponent<Routes> app)
    {
        app.Find(".qtl-fab").Click();
        app.WaitForElement(".qtl-panel .vallarel-composer__input", TimeSpan.FromSeconds(20));
    }

    private static void Ask<T>(IRenderedComponent<T> view, string question) where T : IComponent
    {
        // A render can land between a find and its event, as after the speak toggle; each step is retried.
        view.WaitForAssertion(() => view.Find(".vallarel-composer__input").Input(question), TimeSpan.FromSeconds(20));
        view.WaitForAssertion(() => view.Find(".vallarel-btn--send").Click(), TimeSpan.FromSeconds(20));
    }

    private static async Task<ShellHarness> SignedInAsync(bool paid = true)
    {
        var shell = await ShellHarness.StartAsync();
        // Billing is marked paid before sign-in, so the session starts for a paid store.
        if (paid) shell.Service<Billing>().MarkPaid();
        await shell.SignInAsync();
        return shell;
    }

    private static IRenderedComponent<Routes> RenderShell(ShellHarness shell)
    {
        var app = shell.Ctx.Render<Routes>();
        app.WaitForElement(".qtl-fab", TimeSpan.FromSeconds(20));
        return app;
    }

    [Fact]
    public async Task Help_sends_the_contact_form_while_unpaid_refuses_a_missing_email_and_send_another_clears_it()
    {
        // The store is never marked paid, yet the form still sends. The first submit has no email,
        // so validation stops it and nothing is stored.
        await using var shell = await ShellHarness.StartAsync();
        await shell.SignInAsync();
        var help = shell.Ctx.Render<Help>();

        help.Find("input[placeholder='Enter your name']").Change("Asha");
        help.Find("textarea").Change("The printer does not print.");
        help.Find("form").Submit();
        Assert.Contains("Email is required", help.Markup);
        Assert.Empty(shell.Service<HelpMessages>().All);

        help.Find("input[type=email]").Change("asha@shop.test");
        help.Find("form").Submit();
        help.WaitForAssertion(() => Assert.Contains("Message sent!", help.Markup), TimeSpan.FromSeconds(20));
        var sent = Assert.Single(shell.Service<HelpMessages>().All);
        Assert.Equal(("Asha", "asha@shop.test", "The printer does not print."), (sent.Name, sent.Email, sent.Message));

        Button(help, "Send another message").Click();
        // A missing value attribute counts as empty, so the check holds whether the reset input
        // writes an empty value or drops the attribute.
        Assert.Equal("", help.Find("input[placeholder='Enter your name']").GetAttribute("value") ?? "");
        Assert.Equal("", help.Find("textarea").TextContent);
    }

    [Fact]
    public async Task Floating_assistant_streams_a_reply_new_chat_clears_and_a_chip_sends_at_once()
    {
        await using var shell = await SignedInAsync();
        var app = RenderShell(shell);

        Button(app, "Ask ValleRia AI").Click();
        // This button only calls the appShell.openAssistant JS function. The panel itself is
        // opened through the floating button below.
        app.WaitForAssertion(() => shell.Ctx.JSInterop.VerifyInvoke("appShell.openAssistant"), TimeSpan.FromSeconds(20));

        OpenPanel(app);
        Ask(app, "how are sales today");
        // The reply echoes the question with its word count: "how are sales today" has 4 words.
        app.WaitForAssertion(() => Assert.Contains("You asked: \"how are sales today\" (4 words)", app.Find(".qtl-panel").TextContent), TimeSpan.FromSeconds(20));

        Button(app, "New chat").Click();
        app.WaitForAssertion(() => Assert.DoesNotContain("You asked", app.Find(".qtl-panel").TextContent), TimeSpan.FromSeconds(20));

        // Clicking a suggestion chip sends its text at once, with no click on send.
        app.Find(".vallarel-chip").Click();
        app.WaitForAssertion(() => Assert.Contains("You asked: \"kitna baaki hai?\"", app.Find(".qtl-panel").TextContent), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task The_assistant_page_holds_the_same_chat_filling_the_page()
    {
        await using var shell = await SignedInAsync();
        var app = RenderShell(shell);

        shell.Navigation.NavigateTo("/assistant");
        app.WaitForElement(".assistant-page .qtl-inline", TimeSpan.FromSeconds(20));
        // The page holds the chat inline (.qtl-inline) rather than in the floating panel. Ask is
        // given the page component, so its lookups stay inside the page.
        var page = app.FindComponents<UI.Shared.Pages.Assistant.AssistantPage>().Single();
        Ask(page, "stock of rice");

        page.WaitForAssertion(() => Assert.Contains("You asked: \"stock of rice\"", page.Find(".qtl-inline").TextContent), TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task A_proposal_is_approved_with_the_confirm_answer_or_cancelled_with_a_local_reply()
    {
        await using var shell = await SignedInAsync();
        var app = RenderShell(shell);
        OpenPanel(app);

        // A request that would change data is not run at once. A confirm card shows the action and
        // the question, and approving it produces the tool's answer and removes the card.
        Ask(app, "create invoice for Ravi 500");
        app.WaitForAssertion(() => Assert.Contains("Create an invoice", app.Find(".qtl-confirm").TextContent), TimeSpan.FromSeconds(20));
        Assert.Contains("create invoice for Ravi 500", app.Find(".qtl-confirm").TextContent);
        app.Find(".qtl-confirm__btn--approve").Click();
        app.WaitForAssertion(() => Assert.Contains("\"create_invoice\" would run now", app.Find(".qtl-panel").TextContent), TimeSpan.FromSeconds(20));
        Assert.Empty(app.FindAll(".qtl-confirm"));

        Ask(app, "add a party named Ravi");
        app.WaitForAssertion(() => Assert.Contains("Create a party", app.Find(".qtl-confirm").TextContent), TimeSpan.FromSeconds(20));
        // Cancelling produces a fixed local reply and also removes the card.
        app.Find(".qtl-confirm__btn--cancel").Click();
        app.WaitForAssertion(() => Assert.Contains("Okay, cancelled. Kuch aur?", app.Find(".qtl-panel").TextContent), TimeSpan.FromSeconds(20));
        Assert.Empty(app.FindAll(".qtl-confirm"));
    }

    [Fact]
    public async Task The_mic_shows_only_with_speech_recognition_and_replies_are_spoken_when_asked()
    {
        await using var shell = await SignedInAsync();
        var module = shell.Ctx.JSInterop.SetupModule(Module);
        // The setup object is kept so that its result can be switched to true later. The mic
        // button shows only when recognition is reported as supported.
        var recognition = module.Setup<bool>("isRecognitionSupported").SetResult(false);
        var app = RenderShell(shell);
        OpenPanel(app);
        Assert.Empty(app.FindAll(".vallarel-btn--mic"));

        recognition.SetResult(true);
        // Closing and reopening the panel renders the composer again, and that render reads the
        // new true result.
        Button(app, "Close").Click();
        app.WaitForElement(".qtl-fab", TimeSpan.FromSeconds(20));
        OpenPanel(app);
        app.WaitForElement(".vallarel-btn--mic", TimeSpan.FromSeconds(20));

        app.Find(".vallarel-speak-toggle input").Change(true);
        Ask(app, "total sale");
        app.WaitForAssertion(() => Assert.Contains(module.Invocations, i => i.Identifier == "speak"), TimeSpan.FromSeconds(20));
        var speak = module.Invocations.First(i => i.Identifier == "speak");
        // The speak call gets the reply text as its first argument and the language tag hi-IN as
        // its second.
        Assert.StartsWith("You asked: \"total sale\"", (string)speak.Arguments[0]!);
        Assert.Equal("hi-IN", speak.Arguments[1]);
    }

    [Fact]
    public async Task While_unpaid_the_assistant_meets_the_gate_and_the_chat_says_it_could_not_reach_it()
    {
        // With billing unpaid, the request is refused. The chat shows its error, and neither an
        // echoed reply nor a confirm card appears.
        await using var shell = await SignedInAsync(paid: false);
        var app = RenderShell(shell);
        OpenPanel(app);

        Ask(app, "create invoice for Ravi");

        app.WaitForAssertion(() => Assert.Contains("Couldn't reach the assistant", app.Find(".qtl-panel").TextContent), TimeSpan.FromSeconds(20));
        Assert.DoesNotContain("You asked", app.Find(".qtl-panel").TextContent);
        Assert.Empty(app.FindAll(".qtl-confirm"));
    }
}
