/*
 * Renders the assistant either embedded in the page or as a floating button that opens a chat
 * panel, and passes its own parameters on to an AssistantChat child. In Inline and FullPage modes
 * the header and chat body are always drawn; in any other mode the _open flag chooses between the
 * floating button and the panel, and _fullscreen adds a modifier class to the panel. Header
 * buttons call Open, Close, ToggleFullscreen and NewChat, and each click re-renders the component.
 * The child is reached only through the captured _chat reference, so NewChat and
 * AddAssistantMessage do nothing until the chat has been rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.AI.Assistant.Contracts;

namespace MELNOVO.AI.Assistant.Blazor.Components;

public class AssistantLauncher : ComponentBase
{
    [Parameter] public AssistantDisplayMode Mode { get; set; }
    [Parameter] public string Title { get; set; } = "Assistant";
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public string? ConversationId { get; set; }
    [Parameter] public string Locale { get; set; } = "en-US";
    [Parameter] public string RecognitionLocale { get; set; } = "en-IN";
    [Parameter] public string Placeholder { get; set; } = "Type a message…";
    [Parameter] public string? WelcomeMessage { get; set; }
    [Parameter] public bool EnableVoice { get; set; } = true;
    [Parameter] public bool AutoSendOnVoice { get; set; } = true;
    [Parameter] public IReadOnlyList<AssistantSuggestion>? Suggestions { get; set; }
    [Parameter] public bool StartOpen { get; set; }
    [Parameter] public string BrandBadge { get; set; } = "✨";
    [Parameter] public RenderFragment? Icon { get; set; }
    [Parameter] public EventCallback<ProposedActionDto?> OnConfirmAction { get; set; }

    /// <summary>
    /// Only read outside Inline and FullPage modes; the embedded layout ignores it when rendering.
    /// </summary>
    private bool _open;
    private bool _fullscreen;
    /// <summary>
    /// Set by the reference capture in ChatFragment once the chat renders and null before that;
    /// every use goes through ?. so calls made early are silently dropped.
    /// </summary>
    private AssistantChat? _chat;

    /// <summary>
    /// Shown inside the floating button when the caller supplies no Icon; it is static because it
    /// uses no instance state.
    /// </summary>
    private static readonly RenderFragment DefaultFabIcon = builder => builder.AddContent(0, "💬");

    /// <summary>
    /// Runs once, so later changes to StartOpen or Mode neither open nor close the panel. For
    /// example, StartOpen false with Mode Inline still gives true.
    /// </summary>
    protected override void OnInitialized() =>
        _open = StartOpen || Mode is AssistantDisplayMode.Inline or AssistantDisplayMode.FullPage;

    private void Open() => _open = true;
    private void Close() => _open = false;
    private void ToggleFullscreen() => _fullscreen = !_fullscreen;
    private void NewChat() => _chat?.NewChat();

    /// <summary>Append an assistant message.</summary>
    public void AddAssistantMessage(string text, string? provider = null) =>
        _chat?.AddAssistantMessage(text, provider);

    /// <summary>
    /// The two layouts use separate sequence numbers (0 to 17 and 18 to 59), so Blazor's diff never
    /// matches an element from the embedded layout against one from the floating layout. Each
    /// number must stay a fixed literal at its call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The embedded layout has no open, close or full-screen controls, only the new-chat
        // button, and the early return skips the launcher markup.
        if (Mode is AssistantDisplayMode.Inline or AssistantDisplayMode.FullPage)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "qtl-inline");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "qtl-panel__header");
            builder.AddContent(4, HeaderBrand);
            builder.AddMarkupContent(5, "\n            ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "qtl-panel__actions");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "qtl-iconbtn");
            builder.AddAttribute(11, "title", "New chat");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewChat));
            builder.AddMarkupContent(13, "＋");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n        ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "qtl-panel__body");
            builder.AddContent(17, ChatFragment);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The wrapper is always emitted, so toggling _open only swaps its children.
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "qtl-launcher");
        // While closed only the button exists and the chat child is out of the tree. Reopening
        // therefore creates a new AssistantChat instance, and the reference capture points _chat
        // at it.
        if (!_open)
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "qtl-fab");
            builder.AddAttribute(23, "title", Title);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "qtl-fab__icon");
            builder.AddContent(27, Icon ?? DefaultFabIcon);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (_open)
        {
            builder.OpenElement(28, "div");
            // When _fullscreen is false the class is "qtl-panel " with a trailing space, which
            // browsers treat the same as "qtl-panel".
            builder.AddAttribute(29, "class", "qtl-panel " + (_fullscreen ? "qtl-panel--full" : ""));
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "qtl-panel__header");
            builder.AddContent(32, HeaderBrand);
            builder.AddMarkupContent(33, "\n                    ");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "qtl-panel__actions");
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "qtl-iconbtn");
            builder.AddAttribute(39, "title", "New chat");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewChat));
            builder.AddMarkupContent(41, "＋");
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n                        ");
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "qtl-iconbtn");
            // The title and the glyph both follow _fullscreen, so the button describes the action
            // it will take next.
            builder.AddAttribute(46, "title", _fullscreen ? "Exit full screen" : "Full screen");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFullscreen));
            builder.AddContent(48, _fullscreen ? "🗗" : "⛶");
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n                        ");
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "class", "qtl-iconbtn");
            builder.AddAttribute(53, "title", "Close");
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(55, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n                ");
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "qtl-panel__body");
            builder.AddContent(59, ChatFragment);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// A new fragment is built on each access, so Title, Subtitle and BrandBadge are read when it
    /// renders, not captured once.
    /// </summary>
    private RenderFragment HeaderBrand => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qtl-panel__brand");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "qtl-panel__logo");
        builder.AddContent(4, BrandBadge);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n            ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "qtl-panel__names");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "qtl-panel__title");
        builder.AddContent(10, Title);
        builder.CloseElement();
        // A null or whitespace-only subtitle produces no element at all.
        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "qtl-panel__subtitle");
            builder.AddContent(13, Subtitle);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Passes the launcher's parameters straight through. ShowToolbar is forced to false because
    /// the launcher's own header already carries the new-chat button.
    /// </summary>
    private RenderFragment ChatFragment => builder =>
    {
        builder.OpenComponent<AssistantChat>(0);
        builder.AddComponentParameter(1, nameof(AssistantChat.ConversationId), ConversationId);
        builder.AddComponentParameter(2, nameof(AssistantChat.Locale), Locale);
        builder.AddComponentParameter(3, nameof(AssistantChat.RecognitionLocale), RecognitionLocale);
        builder.AddComponentParameter(4, nameof(AssistantChat.Placeholder), Placeholder);
        builder.AddComponentParameter(5, nameof(AssistantChat.WelcomeMessage), WelcomeMessage);
        builder.AddComponentParameter(6, nameof(AssistantChat.EnableVoice), EnableVoice);
        builder.AddComponentParameter(7, nameof(AssistantChat.AutoSendOnVoice), AutoSendOnVoice);
        builder.AddComponentParameter(8, nameof(AssistantChat.Suggestions), Suggestions);
        builder.AddComponentParameter(9, nameof(AssistantChat.ShowToolbar), false);
        builder.AddComponentParameter(10, nameof(AssistantChat.OnConfirmAction), OnConfirmAction);
        // Captures the live child instance on each render, so NewChat and AddAssistantMessage
        // reach the chat that is currently in the tree.
        builder.AddComponentReferenceCapture(11, value => _chat = (AssistantChat)value);
        builder.CloseComponent();
    };
}
