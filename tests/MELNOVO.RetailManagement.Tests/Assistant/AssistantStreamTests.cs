/*
 * Checks how the chat component handles a server-sent event stream. It renders the component in a
 * bUnit context whose assistant client sends its requests through an HttpClient built on a
 * hand-written message handler. RenderChat registers the UI services and the client. Send types
 * into the textarea and clicks send, and each test then waits on the rendered markup. One handler
 * returns a fixed event-stream body and records the request path; the other returns one delta and
 * then throws on the next read, as a dropped connection would.
 */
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
    /// <summary>
    /// Answers every request with status 200 and the whole body as text/event-stream. RequestPath
    /// keeps the path of the last request, so a test can check which endpoint the client called.
    /// </summary>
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

    /// <summary>Answers one delta, then the connection drops.</summary>
    private sealed class DroppedStreamHandler : HttpMessageHandler
    {
        /// <summary>
        /// Reads normally until its bytes run out, then throws IOException instead of returning 0,
        /// so the reader meets a broken connection rather than a clean end of stream.
        /// </summary>
        private sealed class DropsAtEnd(byte[] bytes) : MemoryStream(bytes)
        {
            public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
                Position < Length ? base.ReadAsync(buffer, cancellationToken) : throw new IOException("Connection lost.");
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(new DropsAtEnd(Encoding.UTF8.GetBytes("data: {\"kind\":\"delta\",\"delta\":\"Half an answer\"}\n\n"))),
            });
    }

    private static IRenderedComponent<AssistantChat> RenderChat(BunitContext ctx, HttpMessageHandler handler)
    {
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddQtlAssistantUiCore();
        ctx.Services.AddSingleton<IAssistantClient>(
            new HttpAssistantClient(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1/") }));
        // Voice is switched off, so these tests exercise only text.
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
        // The middle event is not JSON. The assertion on "Hello" shows that it is skipped and that
        // the deltas "Hel" and "lo" are joined.
        var handler = new StreamHandler(
            "data: {\"kind\":\"delta\",\"delta\":\"Hel\"}\n\n" +
            "data: not json\n\n" +
            "data: {\"kind\":\"delta\",\"delta\":\"lo\"}\n\n");
        var chat = RenderChat(ctx, handler);

        Send(chat, "hi");

        chat.WaitForAssertion(() => Assert.Contains("Hello", chat.Markup), TimeSpan.FromSeconds(20));
        Assert.Equal("/assistant/ask/stream", handler.RequestPath);

        // This uses a fresh context. Its done event carries the final text, which replaces the
        // streamed "draft" rather than being appended to it.
        await using var ctx2 = new BunitContext();
        var final = RenderChat(ctx2, new StreamHandler(
            "data: {\"kind\":\"delta\",\"delta\":\"draft\"}\n\n" +
            "data: {\"kind\":\"done\",\"text\":\"Final answer\",\"provider\":\"stand-in\"}\n\n"));
        Send(final, "hi");
        final.WaitForAssertion(() => Assert.Contains("Final answer", final.Markup), TimeSpan.FromSeconds(20));
        Assert.DoesNotContain("draft", final.Markup);
    }

    [Fact]
    public async Task A_dropped_stream_keeps_the_streamed_part_shows_the_error_and_frees_the_composer()
    {
        await using var ctx = new BunitContext();
        var chat = RenderChat(ctx, new DroppedStreamHandler());

        Send(chat, "hi");

        chat.WaitForAssertion(() => Assert.Contains("Couldn't reach the assistant", chat.Markup), TimeSpan.FromSeconds(20));
        Assert.Contains("Half an answer", chat.Markup);
        // After the failure the textarea must no longer be disabled, so another message can be
        // sent.
        Assert.False(chat.Find("textarea").HasAttribute("disabled"));
    }
}
