// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The AI assistant: its answer is made from the question it got (it repeats it); it looks nothing
// up and carries out no action. JSON as in 005's AssistantContracts (camelCase, kind "delta"/"done").
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiStandIn.Endpoints;

public sealed record AssistantAskRequest(string? ConversationId, string? Message);
public sealed record AssistantConfirmRequest(string? ConversationId, string? ToolName, string? ArgumentsJson);

/// <summary>AssistantReplyDto.</summary>
public sealed record AssistantReply(string Text, string Provider)
{
    public object? ProposedAction => null;
    public bool RequiresConfirmation => false;
}

/// <summary>AssistantStreamEventDto; Kind is "delta", "proposal" or "done".</summary>
public sealed record AssistantStreamEvent(string Kind, string? Delta = null, string? Text = null, string? Provider = null);

public static class AssistantEndpoints
{
    public const string Provider = "stand-in";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public static void Map(IEndpointRouteBuilder app)
    {
        var assistant = app.MapGroup("assistant").Ungated();

        assistant.MapPost("ask", (AssistantAskRequest? body) =>
            Results.Json(new AssistantReply(Answer(body?.Message), Provider), Json));

        // Server-sent events: one "data: {json}" line per event, a blank line after each;
        // the answer in a few deltas, then "done" with the whole text.
        assistant.MapPost("ask/stream", async (AssistantAskRequest? body, HttpContext context, CancellationToken ct) =>
        {
            var text = Answer(body?.Message);
            context.Response.ContentType = "text/event-stream";
            context.Response.Headers.CacheControl = "no-cache";
            foreach (var delta in Chunks(text, wordsPerChunk: 4))
                await Send(context, new AssistantStreamEvent("delta", Delta: delta), ct);
            await Send(context, new AssistantStreamEvent("done", Text: text, Provider: Provider), ct);
        });

        assistant.MapPost("confirm", (AssistantConfirmRequest? body) =>
            Results.Json(new AssistantReply(
                $"Nothing was done: the stand-in assistant carries out no actions (asked for \"{body?.ToolName}\").",
                Provider), Json));
    }

    /// <summary>The reply to a question, built from its words.</summary>
    public static string Answer(string? message)
    {
        var words = (message ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "Please type a question.";
        return $"You asked: \"{string.Join(' ', words)}\" ({words.Length} " + (words.Length == 1 ? "word" : "words")
            + "). This is the stand-in assistant on this machine: it repeats your question and looks nothing up.";
    }

    /// <summary>Splits text into pieces of a few words that join back to the same text.</summary>
    private static IEnumerable<string> Chunks(string text, int wordsPerChunk)
    {
        var words = text.Split(' ');
        for (var i = 0; i < words.Length; i += wordsPerChunk)
        {
            var piece = string.Join(' ', words.Skip(i).Take(wordsPerChunk));
            yield return i + wordsPerChunk < words.Length ? piece + " " : piece;
        }
    }

    private static async Task Send(HttpContext context, AssistantStreamEvent e, CancellationToken ct)
    {
        await context.Response.WriteAsync("data: " + JsonSerializer.Serialize(e, Json) + "\n\n", ct);
        await context.Response.Body.FlushAsync(ct);
    }
}
