/*
 * Defines the data exchanged with an assistant service: ask and confirm requests, replies that may
 * carry a proposed tool action, and streaming events. A reply requires confirmation exactly when
 * it carries a proposed action. A confirm request has the same tool name and arguments JSON fields
 * as that action. Streaming yields kind-tagged events built by factory methods, and one shared set
 * of JSON options serializes all of these types.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace MELNOVO.AI.Assistant.Contracts;

public sealed class AssistantAskRequest
{
    public string ConversationId { get; set; } = "";
    public string Message { get; set; } = "";
}

public sealed class AssistantConfirmRequest
{
    public string ConversationId { get; set; } = "";
    public string ToolName { get; set; } = "";
    /// <summary>
    /// Arguments travel as raw JSON text in a string and are never parsed here.
    /// </summary>
    public string ArgumentsJson { get; set; } = "";
}

public sealed class ProposedActionDto
{
    public string ToolName { get; set; } = "";
    public string Description { get; set; } = "";
    public string ArgumentsJson { get; set; } = "";
    public string? Preview { get; set; }
    public IReadOnlyList<string>? Warnings { get; set; }
}

public sealed class AssistantReplyDto
{
    public string? Text { get; set; }
    public string? Provider { get; set; }
    public ProposedActionDto? ProposedAction { get; set; }
    /// <summary>
    /// Derived from ProposedAction and has no setter, so System.Text.Json writes it but cannot set
    /// it when reading.
    /// </summary>
    public bool RequiresConfirmation => ProposedAction is not null;
}

public enum AssistantStreamEventKind
{
    Delta,
    Proposal,
    Done,
}

/// <summary>
/// Each factory fills only its kind's fields and leaves the rest null: Delta sets Delta, Proposal
/// sets ProposedAction and Provider, and Done sets Text and Provider.
/// </summary>
public sealed class AssistantStreamEventDto
{
    public AssistantStreamEventKind Kind { get; set; }
    public string? Delta { get; set; }
    public string? Text { get; set; }
    public string? Provider { get; set; }
    public ProposedActionDto? ProposedAction { get; set; }

    public static AssistantStreamEventDto FromDelta(string delta)
        => new() { Kind = AssistantStreamEventKind.Delta, Delta = delta };

    public static AssistantStreamEventDto FromProposal(ProposedActionDto action, string provider)
        => new() { Kind = AssistantStreamEventKind.Proposal, ProposedAction = action, Provider = provider };

    public static AssistantStreamEventDto FromDone(string text, string provider)
        => new() { Kind = AssistantStreamEventKind.Done, Text = text, Provider = provider };
}

public interface IAssistantClient
{
    Task<AssistantReplyDto> AskAsync(AssistantAskRequest request, CancellationToken cancellationToken = default);
    Task<AssistantReplyDto?> ConfirmAsync(AssistantConfirmRequest request, CancellationToken cancellationToken = default);
    IAsyncEnumerable<AssistantStreamEventDto> AskStreamingAsync(AssistantAskRequest request, CancellationToken cancellationToken = default);
}

public static class AssistantJson
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading, and the converter
    /// writes enum values as camelCase strings, so Done becomes "done".
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase),
        },
    };
}
