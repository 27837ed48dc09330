namespace MELNOVO.AI.Assistant.Blazor.Components;

/// <summary>
/// One tappable starter prompt shown above the chat composer.
/// <code>
/// &lt;AssistantChat Suggestions="new[]
/// {
///     new AssistantSuggestion("Outstanding invoices", "Show me all outstanding invoices"),
///     new AssistantSuggestion("Top debtors"),   // label is the fallback wording
/// }" /&gt;
/// </code>
/// </summary>
public sealed class AssistantSuggestion
{
    /// <summary>
    /// Supports object-initializer syntax. Label then defaults to "", so set it.
    /// </summary>
    public AssistantSuggestion() { }

    /// <summary>
    /// With message null, Send falls back to Label.
    /// </summary>
    public AssistantSuggestion(string label, string? message = null)
    {
        Label = label;
        Message = message;
    }

    /// <summary>Short title shown on the chip. Required — that's all a user ever sees.</summary>
    public string Label { get; init; } = "";

    /// <summary>
    /// The full prompt sent when tapped. If absent, <see cref="Label"/> is sent, so chips can
    /// stay as short as you like without losing a sensible question.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>What actually gets sent to the assistant.</summary>
    public string Send => string.IsNullOrWhiteSpace(Message) ? Label : Message!;
}
