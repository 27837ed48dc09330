/*
 * Sends assistant requests as JSON over the injected HttpClient to an ask, a streaming-ask and a
 * confirm endpoint, and returns the parsed replies. The constructor works out all three paths from
 * the base endpoint unless they are given. AskAsync and ConfirmAsync each post once and read a
 * whole reply. AskStreamingAsync reads server-sent "data:" lines and yields each parsed event as
 * it arrives. Every request and response uses the shared AssistantJson.Options.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using MELNOVO.AI.Assistant.Contracts;

namespace MELNOVO.AI.Assistant.Blazor.Client;

/// <summary>
/// IAssistantClient implementation wired to the conventional ASP.NET Core endpoint:
/// <code>POST /assistant/ask</code>, <code>POST /assistant/ask/stream</code>, and
/// <code>POST /assistant/confirm</code>.
/// </summary>
public sealed class HttpAssistantClient : IAssistantClient
{
    private readonly HttpClient _http;
    private readonly string _endpoint;
    private readonly string _streamEndpoint;
    private readonly string _confirmEndpoint;

    public HttpAssistantClient(
        HttpClient http,
        string endpoint = "assistant/ask",
        string? streamEndpoint = null,
        string? confirmEndpoint = null)
    {
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _endpoint = endpoint;
        // With the default "assistant/ask", the stream path becomes "assistant/ask/stream".
        _streamEndpoint = streamEndpoint ?? endpoint + "/stream";
        // A trailing "/ask" is swapped rather than appended to, so "assistant/ask" gives
        // "assistant/confirm" while "api/chat" gives "api/chat/confirm"; the suffix check is
        // ordinal and case-sensitive.
        _confirmEndpoint = confirmEndpoint
            ?? (endpoint.EndsWith("/ask", StringComparison.Ordinal)
                ? endpoint[..^"/ask".Length] + "/confirm"
                : endpoint + "/confirm");
    }

    public async Task<AssistantReplyDto> AskAsync(AssistantAskRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        using var response = await _http.PostAsJsonAsync(_endpoint, request, AssistantJson.Options, cancellationToken)
            .ConfigureAwait(false);
        // A non-success status throws here, before the body is read.
        response.EnsureSuccessStatusCode();

        // A body that deserializes to null, such as the JSON literal null, becomes a reply with
        // empty text, so callers never receive null.
        return await response.Content.ReadFromJsonAsync<AssistantReplyDto>(AssistantJson.Options, cancellationToken)
            .ConfigureAwait(false) ?? new AssistantReplyDto { Text = "" };
    }

    public async IAsyncEnumerable<AssistantStreamEventDto> AskStreamingAsync(
        AssistantAskRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        using var httpReq = new HttpRequestMessage(HttpMethod.Post, _streamEndpoint) { Content = JsonContent.Create(request, options: AssistantJson.Options) };
        // ResponseHeadersRead makes the call return once the headers arrive, so events can be
        // yielded while the body is still streaming instead of after it has been fully buffered.
        using var response = await _http.SendAsync(httpReq, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var reader = new StreamReader(stream);

        while (true)
        {
            // A null line means the response stream has ended, which ends the enumeration.
            var line = await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false);
            if (line is null)
            {
                break;
            }

            // Blank event separators and any line not starting with "data:", such as "event:"
            // lines, are ignored.
            if (string.IsNullOrEmpty(line) || !line.StartsWith("data:", StringComparison.Ordinal))
            {
                continue;
            }

            // Drops the five-character "data:" prefix and leading spaces, so "data: {...}" becomes
            // "{...}".
            var json = line[5..].TrimStart();
            if (json.Length == 0)
            {
                continue;
            }

            AssistantStreamEventDto? dto = null;
            // Any deserialization failure skips only that line; the stream keeps being read.
            try
            {
                dto = JsonSerializer.Deserialize<AssistantStreamEventDto>(json, AssistantJson.Options);
            }
            catch
            {
                continue;
            }

            // A payload of JSON null deserializes to null and is not yielded.
            if (dto is not null)
            {
                yield return dto;
            }
        }
    }

    public async Task<AssistantReplyDto> ConfirmAsync(AssistantConfirmRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        using var response = await _http.PostAsJsonAsync(_confirmEndpoint, request, AssistantJson.Options, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<AssistantReplyDto>(AssistantJson.Options, cancellationToken)
            .ConfigureAwait(false) ?? new AssistantReplyDto { Text = "" };
    }
}
