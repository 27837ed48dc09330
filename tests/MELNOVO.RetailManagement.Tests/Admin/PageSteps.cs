using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;

namespace MELNOVO.RetailManagement.Tests.Admin;

/// <summary>Steps through the program's pages, as the admin and billing tests take them.</summary>
internal static class PageSteps
{
    /// <summary>Each step waits on the stand-in; the whole suite runs side by side.</summary>
    internal static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    internal static async Task<(ShellHarness, IRenderedComponent<Routes>)> OpenAsync(string page, bool paid = true)
    {
        var shell = await ShellHarness.StartAsync();
        if (paid) shell.Service<Billing>().MarkPaid();
        shell.Service<ApiStandIn.Stores>().All[0].SetupSeen = true;
        await shell.SignInAsync();
        var app = shell.Ctx.Render<Routes>();
        // The shell picks its layout first; a page opened before that would be made twice.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        shell.Navigation.NavigateTo(page);
        return (shell, app);
    }

    /// <summary>
    /// The shell keeps re-rendering as its start-up reads come in. An event sent from the test's
    /// thread can reach an element that a render has just replaced, so the element is found and
    /// the event sent on the renderer's own thread, between renders.
    /// </summary>
    internal static Task Send(IRenderedComponent<Routes> app, Func<IElement> find, Action<IElement> send)
    {
        app.WaitForAssertion(() => find(), Wait);
        return app.InvokeAsync(() => send(find()));
    }

    internal static Task Click(IRenderedComponent<Routes> app, Func<IElement> find) => Send(app, find, e => e.Click());

    internal static Task Change(IRenderedComponent<Routes> app, Func<IElement> find, object value) =>
        Send(app, find, e => e.Change(value));
}
