using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.UI.Shared.Common;
using AssistantComponents = MELNOVO.AI.Assistant.Blazor.Components;

namespace MELNOVO.RetailManagement.UI.Shared.Components.Assistant;

/// <summary>
/// Drop-in AI assistant shared by both the Web and MAUI hosts. Renders
/// <see cref="AssistantComponents.AssistantLauncher"/> from the
/// MELNOVO.AI.Assistant.Blazor package with the QTLBook panel skin and
/// Indian-retail suggestion chips.
/// Place one instance next to the page's other floating overlays.
/// </summary>
public partial class AssistantHost : BaseComponent
{
    /// <summary>Visual mode. Defaults to the themed QTLBook panel.</summary>
    [Parameter]
    public AssistantComponents.AssistantDisplayMode Mode { get; set; }

    /// <summary>Overrides the mic auto-detection. Defaults to <c>true</c> —
    /// the launcher only shows the VOICE toggle where a speech recognizer is
    /// detected, so this never surfaces a control that would throw.</summary>
    [Parameter]
    public bool EnableVoice { get; set; } = true;

    /// <summary>
    /// When <c>true</c> (default), a voice prompt is sent to the assistant the
    /// moment speech recognition returns a final transcript (no extra SEND
    /// click). Set <c>false</c> to have the prompt fill the input instead and
    /// require Send / Enter.
    /// </summary>
    [Parameter]
    public bool AutoSendOnVoice { get; set; } = true;

    /// <summary>
    /// Chip prompts sized for Indian retail & jewellery use. Hindi-first while
    /// the widget locale is hi-IN (it pins the deterministic Hindi router);
    /// switch to English phrasing if the user flips the panel language.
    /// </summary>
    private readonly List<AssistantComponents.AssistantSuggestion> _suggestions =
    [
        new("💰 Kitna baaki hai", "kitna baaki hai?"),
        new("📊 Aaj ki sale", "aaj ki total sale kitni hai?"),
        new("🧾 Invoice banao", "naya invoice banao")
    ];
}
