namespace MELNOVO.AI.Assistant.Blazor.Components;

/// <summary>
/// Controls how <see cref="AssistantWindow"/> renders.
/// </summary>
public enum AssistantDisplayMode
{
    /// <summary>Default: opens an overlay popup anchored to <see cref="AssistantWindow.AnchorTop"/>/<see cref="AssistantWindow.AnchorRight"/>.</summary>
    Popover,

    /// <summary>Embeds the chat surface inline so the host page can layout around it.</summary>
    Inline,
}
