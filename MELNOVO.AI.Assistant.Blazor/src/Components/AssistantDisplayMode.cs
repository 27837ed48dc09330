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

    /// <summary>Fills a whole page: always open like <see cref="Inline"/>, sized by the host page.</summary>
    FullPage,
}
