using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MELNOVO.AI.Assistant.Blazor.Client;
using MELNOVO.AI.Assistant.Contracts;

namespace MELNOVO.AI.Assistant.Blazor.Components;

/// <summary>
/// The assistant conversation area.
///
/// <para>For each turn it streams the reply from
/// <see cref="IAssistantClient.AskStreamingAsync"/> and shows the text as it arrives. When the
/// model wants the app to do something it surfaces a <see cref="ProposedActionDto"/> as a
/// <see cref="ConfirmationCard"/>; nothing runs until the user approves it.</para>
///
/// <para><c>Locale</c> sets how the assistant <i>speaks</i>. Voice is on by default
/// (<see cref="EnableVoice"/>); <see cref="Suggestions"/> are optional.</para>
/// </summary>
public partial class AssistantChat : ComponentBase, IAsyncDisposable
{
    // Shared pipeline for rendering assistant replies.
    private static readonly MarkdownPipeline _markdown = new MarkdownPipelineBuilder()
        .DisableHtml()                 // strip raw HTML — model output is untrusted
        .UseSoftlineBreakAsHardlineBreak() // a single newline renders as a <br>, not a space
        .Build();

    /// <summary>
    /// The cast inserts the HTML unescaped, so the pipeline's DisableHtml is what keeps raw HTML in
    /// a reply from reaching the page. A null text renders as nothing.
    /// </summary>
    private static MarkupString RenderMarkdown(string? text) =>
        (MarkupString)Markdig.Markdown.ToHtml(text ?? "", _markdown);

    /// <summary>
    /// Converts markdown to plain speakable text for the voice. Removes <c>**</c>, <c>`</c> and
    /// friends, and simplifies links to their label — so the assistant reads the answer rather
    /// than saying "asterisk asterisk". Only ever used for speech; the chat still renders the
    /// original markdown.
    /// </summary>
    private static string ToSpeech(string? text) =>
        (Markdig.Markdown.ToPlainText(text ?? "", _markdown) ?? "").Trim();

    /// <summary>
    /// Display order is list order. The streaming assistant bubble is a live entry that is mutated
    /// in place rather than replaced.
    /// </summary>
    private readonly List<ChatMessageView> _messages = new();
    /// <summary>
    /// This records the last host id adopted. A re-render that passes the same id then cannot
    /// overwrite an id minted by NewChat.
    /// </summary>
    private string? _lastParamId;
    private string _conversationId = "";
    private string _input = "";
    private bool _sending;
    private bool _listening;
    private bool _speakReplies;
    private bool _recognitionSupported;
    /// <summary>
    /// Hides the suggestion chips for the rest of the conversation. Only NewChat resets it.
    /// </summary>
    private bool _hasUserSent;
    private string? _error;
    /// <summary>
    /// Only one action is held at a time. A later ProposedAction event replaces an unanswered one.
    /// </summary>
    private ProposedActionDto? _pendingAction;
    private ElementReference _messagesEl;
    /// <summary>
    /// Created on first render. The `!` uses in SpeakAsync and StartRecognitionAsync rely on that
    /// having happened.
    /// </summary>
    private DotNetObjectReference<AssistantChat>? _selfRef;
    private IJSObjectReference? _module;

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private VoiceInterop Voice { get; set; } = default!;
    [Inject] private IAssistantClient Assistant { get; set; } = default!;

    /// <summary>
    /// BCP-47 culture for how the assistant <b>speaks</b> — voice selection and browser
    /// formatting. Examples: "en-US" (default), "en-IN", "en-GB", "hi-IN".
    ///
    /// This does NOT decide what language the assistant answers in. The model replies in
    /// whatever language the <i>user</i> writes in — even if this chat is English-only.
    /// To stop the assistant answering in other languages, you need server-side instructions,
    /// not this setting.
    /// </summary>
    [Parameter] public string Locale { get; set; } = "en-US";

    /// <summary>BCP-47 culture for speech recognition — what YOU speak INTO the mic. "en-IN" (default), "en-US", "hi-IN", …</summary>
    [Parameter] public string RecognitionLocale { get; set; } = "en-IN";

    /// <summary>stable id so history persists across page loads; auto-generated if not set.</summary>
    [Parameter] public string? ConversationId { get; set; }

    /// <summary>optional first assistant message shown when the chat opens.</summary>
    [Parameter] public string? WelcomeMessage { get; set; }

    /// <summary>Placeholder text for the message box (use it to tell users what they can ask).</summary>
    [Parameter] public string Placeholder { get; set; } = "Type a message…";

    /// <summary>
    /// Voice input and voice replies. Default <b>on</b> — the mic button only appears where the
    /// browser supports speech recognition, so an unsupported browser degrades to text silently.
    /// The check is async, so the mic settles a beat after first paint.
    /// </summary>
    [Parameter] public bool EnableVoice { get; set; } = true;

    /// <summary>
    /// Send as soon as a spoken phrase is recognised. True = hands-free ("Alexa mode");
    /// false = the phrase just fills the box, for when you want to edit it first.
    /// </summary>
    [Parameter] public bool AutoSendOnVoice { get; set; } = true;

    /// <summary>Shows the toolbar with the "New chat" button. Default on.</summary>
    [Parameter] public bool ShowToolbar { get; set; } = true;

    /// <summary>
    /// Tappable starter prompts above the composer. Absent = no chips. Small and ready to go:
    /// <c>&lt;AssistantChat Suggestions="@suggestions" /&gt;</c>. They disappear after the first
    /// message, so they hint at a good question rather than repeating through the conversation.
    /// </summary>
    [Parameter] public IReadOnlyList<AssistantSuggestion>? Suggestions { get; set; }

    /// <summary>
    /// Runs an action after the user approves it. If unset, the approved action is sent back to
    /// the assistant through <see cref="IAssistantClient.ConfirmAsync"/> instead.
    /// </summary>
    [Parameter] public EventCallback<ProposedActionDto> OnConfirmAction { get; set; }

    /// <summary>
    /// This runs once, so a WelcomeMessage changed later only shows after NewChat.
    /// </summary>
    protected override void OnInitialized()
    {
        SeedWelcome();
    }

    /// <summary>
    /// A blank host id is ignored. A host id seen before is not re-adopted. Otherwise the current
    /// id is kept, or one is minted when there is none yet.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Adopt a new id from the host; otherwise make sure we have one of our own.
        if (!string.IsNullOrWhiteSpace(ConversationId) && ConversationId != _lastParamId)
        {
            _conversationId = ConversationId;
            _lastParamId = ConversationId;
            return;
        }

        // This runs on every parameter update but mints only once, because the id is non-empty
        // afterwards.
        if (string.IsNullOrWhiteSpace(_conversationId))
            _conversationId = Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Seeds the opener: the developer-supplied <c>WelcomeMessage</c>, when there is one.
    /// </summary>
    private void SeedWelcome()
    {
        // A whitespace-only welcome is skipped, so no empty bubble appears.
        if (!string.IsNullOrWhiteSpace(WelcomeMessage))
        {
            _messages.Add(new ChatMessageView { Author = ChatAuthor.Assistant, Text = WelcomeMessage! });
        }
    }

    /// <summary>Starts a fresh conversation: clears the thread, mints a new id, re-seeds.</summary>
    public void NewChat()
    {
        _messages.Clear();
        _pendingAction = null;
        _error = null;
        _hasUserSent = false;
        _input = "";
        // Later requests carry this fresh id. The host's ConversationId is not re-applied unless
        // the host changes it.
        _conversationId = Guid.NewGuid().ToString("N");
        SeedWelcome();
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created before the import, so voice callbacks still work if the module fails to
            // load.
            _selfRef = DotNetObjectReference.Create(this);
            try
            {
                // On failure _module stays null and ScrollToEndAsync becomes a no-op.
                _module = await JS.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/MELNOVO.AI.Assistant.Blazor/vallarelAssistant.js");
            }
            catch
            {
                // worst case we lose auto-scroll — never break the chat
            }

            // Asked once, asynchronously. Re-render only when the answer changes what we show.
            if (EnableVoice)
            {
                // The mic is hidden while this is false, so only a true answer needs a re-render.
                _recognitionSupported = await Voice.IsRecognitionSupportedAsync();
                if (_recognitionSupported) StateHasChanged();
            }
        }

        // Runs after every render, so each render pins the list to the bottom.
        await ScrollToEndAsync();
    }

    /// <summary>
    /// A null or all-space box becomes "", which SendCoreAsync rejects.
    /// </summary>
    private Task SendAsync() => SendCoreAsync(_input?.Trim() ?? "");

    private async Task SendCoreAsync(string text)
    {
        // The _sending guard drops a voice auto-send or second send that arrives while a reply is
        // still streaming.
        if (string.IsNullOrWhiteSpace(text) || _sending) return;

        _error = null;
        _input = "";
        _hasUserSent = true;
        _messages.Add(new ChatMessageView { Author = ChatAuthor.User, Text = text });

        var assistant = new ChatMessageView { Author = ChatAuthor.Assistant, Text = "", IsTyping = true };
        _messages.Add(assistant);
        _sending = true;
        // Rendering before the first await shows the user's message and the typing dots at once.
        StateHasChanged();

        try
        {
            try
            {
                var request = new AssistantAskRequest
                {
                    ConversationId = _conversationId,
                    Message = text
                };

                await foreach (var ev in Assistant.AskStreamingAsync(request))
                {
                    switch (ev.Kind)
                    {
                        case AssistantStreamEventKind.Delta:
                            assistant.IsTyping = false;
                            if (!_messages.Contains(assistant)) _messages.Add(assistant);
                            assistant.Text += ev.Delta;
                            // The stream may resume off the renderer's context, so the re-render
                            // is dispatched through InvokeAsync.
                            await InvokeAsync(StateHasChanged);
                            await ScrollToEndAsync(); // follow the reply only while it's being written
                            break;

                        case AssistantStreamEventKind.Proposal:
                            // An action that arrives before any text drops the empty placeholder.
                            // Text already streamed stays visible above the card.
                            if (string.IsNullOrEmpty(assistant.Text)) _messages.Remove(assistant);
                            _pendingAction = ev.ProposedAction;
                            await InvokeAsync(StateHasChanged);
                            break;

                        case AssistantStreamEventKind.Done:
                            assistant.IsTyping = false;
                            // Non-empty final text replaces the concatenated deltas. If it is
                            // empty, the streamed text stands.
                            if (!string.IsNullOrEmpty(ev.Text)) assistant.Text = ev.Text!;
                            assistant.Provider = ev.Provider;
                            if (!string.IsNullOrEmpty(assistant.Text) && !_messages.Contains(assistant)) _messages.Add(assistant);
                            // A turn that produced no text, for example one that only proposed an
                            // action, leaves no empty bubble.
                            if (string.IsNullOrEmpty(assistant.Text)) _messages.Remove(assistant);
                            await InvokeAsync(StateHasChanged);

                            if (_speakReplies && !string.IsNullOrWhiteSpace(assistant.Text))
                                // Speak the PLAIN text — the model answers in Markdown and the
                                // synthesiser reads "**Total:**" as "asterisk asterisk". The chat
                                // still renders the markdown; only the spoken version is stripped.
                                await Voice.SpeakAsync(_selfRef!, ToSpeech(assistant.Text), Locale);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // A partly streamed reply is kept on failure. Only an empty placeholder is
                // removed.
                if (string.IsNullOrEmpty(assistant.Text)) _messages.Remove(assistant);
                _error = "Couldn't reach the assistant. Please try again.";
            }
        }
        finally
        {
            // Always reset — even if something above threw — so the composer never gets stuck.
            _sending = false;
            await InvokeAsync(StateHasChanged);
            await ScrollToEndAsync();
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Shift+Enter falls through to the textarea and inserts a newline. The oninput binding
        // means _input already holds the typed text here.
        if (e.Key == "Enter" && !e.ShiftKey)
            await SendAsync();
    }

    /// <summary>
    /// Starts or stops voice input. Browser recognition only runs over https (or localhost) —
    /// on plain http the button fails gracefully and voice is reported unsupported.
    /// </summary>
    private async Task ToggleMicAsync()
    {
        if (_listening)
        {
            await Voice.StopRecognitionAsync();
            _listening = false;
        }
        else
        {
            // Read-aloud is stopped before listening starts.
            await Voice.CancelSpeechAsync(); // don't talk over ourselves
            _listening = true;
            _error = null;
            await Voice.StartRecognitionAsync(_selfRef!, RecognitionLocale);
        }
    }

    /// <summary>
    /// The user pressed <b>Confirm</b> on a proposed action. Run it and surface the result.
    ///
    /// If the host wired <c>OnConfirmAction</c> it runs that — the host owns execution and the
    /// component never learns how. Otherwise it delegates to <see cref="IAssistantClient.ConfirmAsync"/>.
    /// </summary>
    private async Task ApproveActionAsync()
    {
        // Taking and clearing the action before any await means a second Confirm click finds null
        // and returns, so the action runs at most once.
        var action = _pendingAction;
        _pendingAction = null;
        if (action is null) return;

        // Host owns execution.
        if (OnConfirmAction.HasDelegate)
        {
            // Exceptions from the host's handler are not caught here.
            await OnConfirmAction.InvokeAsync(action);
        }
        else
        {
            // The assistant's confirm loop: IAssistantClient.ConfirmAsync runs the tool and
            // hands its result back to the model, which says what happened in words.
            try
            {
                var reply = await Assistant.ConfirmAsync(new AssistantConfirmRequest
                {
                    ConversationId = _conversationId,
                    ToolName = action.ToolName,
                    ArgumentsJson = action.ArgumentsJson
                });

                // An empty or blank confirm reply adds no message.
                if (!string.IsNullOrWhiteSpace(reply.Text))
                    AddAssistantMessage(reply.Text);
            }
            catch
            {
                AddAssistantMessage("Sorry, I couldn't complete that action. Please try again.");
            }
        }

        StateHasChanged();
    }

    /// <summary>The user cancelled — say so and stop, never retry.</summary>
    private void CancelAction()
    {
        _pendingAction = null;
        // This reply is only added locally. Nothing is sent to the assistant.
        _messages.Add(new ChatMessageView { Author = ChatAuthor.Assistant, Text = "Okay, cancelled. Kuch aur?" });
    }

    public void AddAssistantMessage(string text, string? provider = null)
    {
        // This calls StateHasChanged directly, so a caller off the renderer's context must
        // dispatch through InvokeAsync first.
        _messages.Add(new ChatMessageView { Author = ChatAuthor.Assistant, Text = text, Provider = provider });
        StateHasChanged();
    }

    // ---- Voice (JS → .NET callbacks) -------------------------------------

    /// <summary>Called from <c>vallarelAssistant.js</c> once the browser has heard a full phrase.</summary>
    [JSInvokable]
    public async Task OnSpeechRecognized(string text)
    {
        _listening = false;

        // This goes through SendCoreAsync, so a blank phrase, or one heard while a reply streams,
        // is dropped.
        if (AutoSendOnVoice)
            await InvokeAsync(() => SendCoreAsync(text));   // hands-free: it IS the message
        else
        {
            _input = text;                                  // let the user edit before sending
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>Live transcript while still speaking — shown in the box, never auto-sent.</summary>
    [JSInvokable]
    public Task OnSpeechPartial(string text)
    {
        // Each partial result overwrites whatever is in the box, including typed text.
        _input = text;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Recognition stopped on its own (silence timeout, network drop).</summary>
    [JSInvokable]
    public Task OnSpeechEnded()
    {
        _listening = false;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// "aborted" maps to null, so it clears any error already shown.
    /// </summary>
    [JSInvokable]
    public Task OnSpeechError(string message)
    {
        _listening = false;
        _error = FriendlyMicError(message);
        return InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public Task OnSpeakError(string message)
    {
        var friendly = FriendlySpeakError(message);
        // A null code leaves any existing error message untouched.
        if (friendly is null) return Task.CompletedTask; // cancellation we caused ourselves
        _error = friendly;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Browser error codes are terse SpeechRecognition vocabulary — people aren't paid to guess.</summary>
    private static string? FriendlyMicError(string code) => code switch
    {
        "not-allowed" or "permission-denied" => "Microphone access was denied. Please allow microphone access for this app, then try again.",
        "no-speech" => "Didn't catch that — no speech detected. Try again.",
        "audio-capture" => "No microphone was found. Check that one is connected and try again.",
        "network" => "Speech recognition needs an internet connection.",
        "aborted" => null, // we cancelled it ourselves
        _ => "Couldn't start voice input (" + code + "). Please try again."
    };

    private static string? FriendlySpeakError(string code) => code switch
    {
        "canceled" or "interrupted" => null,
        "language-unavailable" or "voice-unavailable" =>
            "Your device doesn't have a voice installed for this reply's language.",
        "not-allowed" => "This app isn't allowed to play audio right now.",
        _ => "Couldn't read that reply aloud."
    };

    /// <summary>
    /// No-op until the JS module has loaded.
    /// </summary>
    private async Task ScrollToEndAsync()
    {
        if (_module is null) return;
        try { await _module.InvokeVoidAsync("scrollToEnd", _messagesEl); }
        catch { /* element may not be rendered yet */ }
    }

    /// <summary>
    /// Each step has its own try, so one failure cannot skip the remaining cleanup.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Release the mic and stop speech when the component goes away — otherwise a Voice
        // button pressed then unmounted keeps the microphone indicator lit.
        try { await Voice.StopRecognitionAsync(); } catch { }
        try { await Voice.CancelSpeechAsync(); } catch { }

        if (_module is not null)
        {
            // Disposal can throw once the JS side is gone, and that must not abort the rest.
            try { await _module.DisposeAsync(); } catch { }
        }

        _selfRef?.Dispose();
    }
}
