namespace MELNOVO.AI.Assistant.Blazor.Components;

/// <summary>One message as the chat UI shows it.</summary>
public sealed class ChatMessageView
{
    public required ChatAuthor Author { get; init; }

    /// <summary>
    /// Mutable, and deliberately so: with streaming, an assistant message exists
    /// BEFORE its text does. We add the bubble the moment the turn starts, then append
    /// <see cref="MELNOVO.AI.Assistant.Contracts.AssistantStreamEventDto.Delta"/> chunks into it
    /// as they arrive.
    /// </summary>
    public string Text { get; set; } = "";

    /// <summary>
    /// Which provider produced this reply.
    /// Arrives on the final stream event, so it is null until the reply has finished.
    /// </summary>
    public string? Provider { get; set; }

    /// <summary>
    /// True from the moment the bubble exists until its first token lands. Lets the UI
    /// show a "typing" indicator in that gap instead of an empty balloon.
    /// </summary>
    public bool IsTyping { get; set; }

    /// <summary>
    /// Stamped at construction with local time. A streamed reply carries the time its placeholder
    /// was created.
    /// </summary>
    public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.Now;
}
