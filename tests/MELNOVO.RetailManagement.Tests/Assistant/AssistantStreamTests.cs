using System.Net;
using System.Text;
using Bunit;
using MELNOVO.AI.Assistant.Blazor.Client;
using MELNOVO.AI.Assistant.Blazor.Components;
using MELNOVO.AI.Assistant.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Assistant;

public class AssistantStreamTests
{
    private sealed class StreamHandler(string body) : HttpMessageHandler
    {
        public string? RequestPath { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            RequestPath = request.RequestUri?.AbsolutePath;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(body, Encoding.UTF8, "text/event-stream"),
            });
        }
    }

    private static IRenderedComponent<AssistantChat> RenderChat(BunitContext ctx, StreamHandler handler)
    {
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddQtlAssistantUiCore();
        ctx.Services.AddSingleton<IAssistantClient>(
            new HttpAssistantClient(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1/") }));
        return ctx.Render<AssistantChat>(p => p.Add(c => c.EnableVoice, false));
    }

    private static void Send(IRenderedComponent<AssistantChat> chat, string text)
    {
        chat.Find("textarea").Input(text);
        chat.Find("button.vallarel-btn--send").Click();
    }

    [Fact]
    public async Task Streamed_deltas_build_the_reply_and_done_replaces_it_with_the_final_text()
    {
        await using var ctx = new BunitContext();
        var handler = new StreamHandler(
            "data: {\"kind\":\"delta\",\"delta\":\"Hel\"}\n\n" +
            "data: not json\n\n" +
            "data: {\"kind\":\"delta\",\"delta\":\"lo\"}\n\n");
        var chat = RenderChat(ctx, handler);

        Send(chat, "hi");

        chat.WaitForAssertion(() => Assert.Contains("Hello", chat.Markup));
        Assert.Equal("/assistant/ask/stream", handler.RequestPath);

        await using var ctx2 = new BunitContext();
        var final = RenderChat(ctx2, new StreamHandler(
            "data: {\"kind\":\"delta\",\"delta\":\"draft\"}\n\n" +
            "data: {\"kind\":\"done\",\"text\":\"Final answer\",\"provider\":\"stand-in\"}\n\n"));
        Send(final, "hi");
        final.WaitForAssertion(() => Assert.Contains("Final answer", final.Markup));
        Assert.DoesNotContain("draft", final.Markup);
    }

    [Fact]
    public async Task A_proposal_shows_the_confirmation_card()
    {
        await using var ctx = new BunitContext();
        var chat = RenderChat(ctx, new StreamHandler(
            "data: {\"kind\":\"proposal\",\"proposedAction\":{\"toolName\":\"add_party\",\"description\":\"Add customer Ravi\",\"argumentsJson\":\"{}\"}}\n\n" +
            "data: {\"kind\":\"done\",\"text\":\"\"}\n\n"));

        Send(chat, "add Ravi");

        chat.WaitForAssertion(() => Assert.Contains("Add customer Ravi", chat.Markup));
    }
}
