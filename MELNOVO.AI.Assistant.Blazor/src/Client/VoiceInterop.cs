/*
 * Calls the voice functions of a JavaScript module through JS interop. Each public method first
 * gets the module from ModuleAsync, which imports it on first use and caches it in _module, then
 * invokes one named export. Every interop failure is swallowed, so voice features fail silently;
 * IsRecognitionSupportedAsync reports such failures as false. DisposeAsync releases the module
 * only if it was loaded.
 */
using Microsoft.JSInterop;

namespace MELNOVO.AI.Assistant.Blazor.Client;

/// <summary>
/// Thin C# wrapper over the <c>vallarelAssistant.js</c> module's voice functions.
/// The module is loaded lazily via JS interop on first use.
/// </summary>
public sealed class VoiceInterop : IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private IJSObjectReference? _module;

    public VoiceInterop(IJSRuntime js) => _js = js;

    private async Task<IJSObjectReference> ModuleAsync()
    {
        // The import runs only while _module is null; later calls reuse the cached reference.
        return _module ??= await _js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/MELNOVO.AI.Assistant.Blazor/vallarelAssistant.js" ).AsTask();
    }

    public async Task<bool> IsRecognitionSupportedAsync()
    {
        try
        {
            var module = await ModuleAsync();
            return await module.InvokeAsync<bool>("isRecognitionSupported");
        }
        catch
        {
            // A failed module load counts as unsupported, just like a false result from the
            // script.
            return false;
        }
    }

    public async Task StartRecognitionAsync<T>(DotNetObjectReference<T> handler, string locale) where T : class
    {
        try
        {
            var module = await ModuleAsync();
            // The handler reference lets the script call back into the given .NET object.
            await module.InvokeVoidAsync("startRecognition", handler, locale);
        }
        catch
        {
        }
    }

    public async Task StopRecognitionAsync()
    {
        try
        {
            var module = await ModuleAsync();
            await module.InvokeVoidAsync("stopRecognition");
        }
        catch
        {
        }
    }

    public async Task SpeakAsync<T>(DotNetObjectReference<T> handler, string text, string locale) where T : class
    {
        // Empty or whitespace text returns early without loading the module.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        try
        {
            var module = await ModuleAsync();
            // The arguments go as text, locale, handler, an order unlike startRecognition's.
            await module.InvokeVoidAsync("speak", text, locale, handler);
        }
        catch
        {
        }
    }

    public async Task CancelSpeechAsync()
    {
        try
        {
            var module = await ModuleAsync();
            await module.InvokeVoidAsync("cancelSpeech");
        }
        catch
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing is released if no method ever loaded the module.
        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch
            {
            }
        }
    }
}
