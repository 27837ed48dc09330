// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The AI assistant: its answer is made from the question it got (it repeats it); it looks nothing
// up and carries out no action. A question that asks to create an invoice, a party or an expense
// also gets a proposal of that action with the question's words as its arguments; confirming it
// answers which action would run and records nothing. Like every business endpoint it meets the
// subscription gate. JSON as in MELNOVO.AI.Assistant.Contracts (camelCase, kind "delta"/"proposal"/"done").
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiStandIn.Endpoints;

public sealed record AssistantAskRequest(string? ConversationId, string? Message);
public sealed record AssistantConfirmRequest(string? ConversationId, string? ToolName, string? ArgumentsJson);

/// <summary>ProposedActionDto.</summary>
public sealed record ProposedAction(string ToolName, string Description, string ArgumentsJson, IReadOnlyList<string> Warnings);

/// <summary>AssistantReplyDto.</summary>
public sealed record AssistantReply(string Text, string Provider, ProposedAction? ProposedAction = null)
{
    public bool RequiresConfirmation => ProposedAction is not null;
}

/// <summary>AssistantStreamEventDto; Kind is "delta", "proposal" or "done".</summary>
public sealed record AssistantStreamEvent(string Kind, string? Delta = null, string? Text = null, string? Provider = null,
    ProposedAction? ProposedAction = null);

public static class AssistantEndpoints
{
    public const string Provider = "stand-in";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public static void Map(IEndpointRouteBuilder app)
    {
        var assistant = app.MapGroup("assistant");

        assistant.MapPost("ask", (AssistantAskRequest? body) =>
            Results.Json(new AssistantReply(Answer(body?.Message), Provider, Propose(body?.Message)), Json));

        // Server-sent events: one "data: {json}" line per event, a blank line after each;
        // the answer in a few deltas, then the proposal if the question asks for one, then "done"
        // with the whole text.
        assistant.MapPost("ask/stream", async (AssistantAskRequest? body, HttpContext context, CancellationToken ct) =>
        {
            var text = Answer(body?.Message);
            context.Response.ContentType = "text/event-stream";
            context.Response.Headers.CacheControl = "no-cache";
            foreach (var delta in Chunks(text, wordsPerChunk: 4))
                await Send(context, new AssistantStreamEvent("delta", Delta: delta), ct);
            if (Propose(body?.Message) is { } proposal)
                await Send(context, new AssistantStreamEvent("proposal", Provider: Provider, ProposedAction: proposal), ct);
            await Send(context, new AssistantStreamEvent("done", Text: text, Provider: Provider), ct);
        });

        assistant.MapPost("confirm", (AssistantConfirmRequest? body) =>
            Results.Json(new AssistantReply(
                $"The action \"{body?.ToolName}\" would run now with {body?.ArgumentsJson}. Nothing was recorded: "
                + "the stand-in assistant carries out no actions.",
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

    private static readonly string[] CreateWords = ["create", "add", "new", "make", "record", "naya", "nayi", "banao"];

    private static readonly (string ToolName, string Description, string[] Names)[] Actions =
    [
        ("create_invoice", "Create an invoice", ["invoice", "invoices"]),
        ("create_party", "Create a party", ["party", "parties"]),
        ("create_expense", "Create an expense", ["expense", "expenses"]),
    ];

    /// <summary>
    /// The action that a question asks to create (a word of creating and the thing's name), with
    /// the question's words as its arguments; null when it asks for none.
    /// </summary>
    public static ProposedAction? Propose(string? message)
    {
        var words = (message ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var lower = words.Select(w => w.ToLowerInvariant().Trim('.', ',', '!', '?')).ToList();
        if (!lower.Any(CreateWords.Contains)) return null;
        foreach (var (toolName, description, names) in Actions)
        {
            if (!lower.Any(names.Contains)) continue;
            var arguments = JsonSerializer.Serialize(new { request = string.Join(' ', words) }, Json);
            return new ProposedAction(toolName, description, arguments,
                ["The stand-in assistant records nothing when you approve."]);
        }
        return null;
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
