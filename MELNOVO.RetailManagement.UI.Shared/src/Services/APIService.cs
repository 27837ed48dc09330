/*
 * Wraps the "API" named HttpClient for JSON calls whose result types are usually envelopes with
 * writable IsSuccess and Message properties. Each verb sends its request and passes the response
 * to HandleResponse. That method first reacts to subscription, plan-change and feature-limit
 * headers, then parses the body for success, 400, 404 and 409, and navigates for 401, 429, 403 and
 * 500. Last, it builds a failure envelope by reflection when T allows it. Network errors become an
 * offline result only while the connectivity service reports disconnection. The byte methods
 * bypass all of this and throw HttpRequestException on any non-success status.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    public class APIService : IAPIService
    {
        /// <summary>
        /// Case-insensitive matching lets camelCase JSON fill PascalCase properties, and enum
        /// values may arrive as names.
        /// </summary>
        private static readonly JsonSerializerOptions JsonReadOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// The first non-blank value of this header is passed to the banner service as a feature
        /// key, before the body is read.
        /// </summary>
        private static readonly string FeatureLimitHeaderName = "X-Feature-Limit-Reached";

        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationManager;
        private readonly SubscriptionStateService _subscriptionState;
        private readonly FeatureLimitBannerService _featureLimitBannerService;
        private readonly IConnectivityService _connectivityService;

        public APIService(
            IHttpClientFactory factory,
            NavigationManager navigationManager,
            SubscriptionStateService subscriptionState,
            FeatureLimitBannerService featureLimitBannerService,
            IConnectivityService connectivityService)
        {
            // Every method in this class sends through this one client.
            _httpClient = factory.CreateClient("API");
            _navigationManager = navigationManager;
            _subscriptionState = subscriptionState;
            _featureLimitBannerService = featureLimitBannerService;
            _connectivityService = connectivityService;
        }

        /// <summary>
        /// The when filters are checked before the stack unwinds. While the connectivity service
        /// reports online, network errors and timeouts (which HttpClient raises as
        /// TaskCanceledException) reach the caller unchanged. While it reports offline, they
        /// trigger a notification and an offline result.
        /// </summary>
        public async Task<T> GetAsync<T>(string url)
        {
            try
            {
                var response = await _httpClient.GetAsync(url);

                return await HandleResponse<T>(response);
            }
            catch (HttpRequestException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
            catch (TaskCanceledException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
        }

        public async Task<T> PostAsync<T>(string url, object data)
        {
            try
            {
                HttpResponseMessage response;

                // HttpContent, such as multipart form data, is sent as built; any other object is
                // serialized to a JSON body by PostAsJsonAsync.
                if (data is HttpContent content)
                    response = await _httpClient.PostAsync(url, content);
                else
                    response = await _httpClient.PostAsJsonAsync(url, data);

                return await HandleResponse<T>(response);
            }
            catch (HttpRequestException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
            catch (TaskCanceledException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
        }

        /// <summary>
        /// Same flow as GetAsync with DELETE; the response body still goes through HandleResponse.
        /// </summary>
        public async Task<T> DeleteAsync<T>(string url)
        {
            try
            {
                var response = await _httpClient.DeleteAsync(url);

                return await HandleResponse<T>(response);
            }
            catch (HttpRequestException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
            catch (TaskCanceledException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
        }

        public async Task<T> PutAsync<T>(string url, object data)
        {
            try
            {
                HttpResponseMessage response;

                // Same split as PostAsync: prebuilt HttpContent is sent as is, anything else as
                // JSON.
                if (data is HttpContent content)
                    response = await _httpClient.PutAsync(url, content);
                else
                    response = await _httpClient.PutAsJsonAsync(url, data);

                return await HandleResponse<T>(response);
            }
            catch (HttpRequestException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
            catch (TaskCanceledException) when (_connectivityService.IsCurrentlyDisconnected)
            {
                _connectivityService.NotifyOffline();
                return CreateOfflineResponse<T>();
            }
        }

        /// <summary>
        /// Has no offline handling and ignores the subscription and feature-limit headers, so
        /// transport exceptions reach the caller as they are.
        /// </summary>
        public async Task<byte[]> GetBytesAsync(string url)
        {
            // Direct fetch: this endpoint returns raw bytes (e.g. PDF), so the
            // JSON HandleResponse logic cannot be applied. Errors are surfaced
            // as HttpRequestException.
            //
            // Note: do *not* route through GetAsync<T> — that would
            // attempt JSON deserialization and break.
            var response = await _httpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsByteArrayAsync();
            }

            var errBody = await response.Content.ReadAsStringAsync();
            var detail = TryExtractHttpErrorDetail(errBody);
            // Example: a 404 with body {"title":"Not Found"} throws "HTTP 404: Not Found", while a
            // 502 with an empty body throws the fallback text built from the code and reason
            // phrase.
            var code = (int)response.StatusCode;
            throw new HttpRequestException(
                string.IsNullOrWhiteSpace(detail)
                    ? $"Request failed with HTTP {code} {response.ReasonPhrase}."
                    : $"HTTP {code}: {detail}");
        }

        /// <summary>
        /// Always serializes body as JSON and, like GetBytesAsync, skips offline and header
        /// handling.
        /// </summary>
        public async Task<byte[]> PostBytesAsync(string url, object body)
        {
            var response = await _httpClient.PostAsJsonAsync(url, body);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsByteArrayAsync();
            }

            var errBody = await response.Content.ReadAsStringAsync();
            var detail = TryExtractHttpErrorDetail(errBody);
            var code = (int)response.StatusCode;
            // Unlike GetBytesAsync, a found detail is thrown bare, without the HTTP code: a 400
            // with {"message":"Invalid range"} throws just "Invalid range".
            throw new HttpRequestException(
                string.IsNullOrWhiteSpace(detail)
                    ? $"Request failed with HTTP {code} {response.ReasonPhrase}."
                    : detail);
        }

        /// <summary>
        /// Attempts to parse a JSON error body (Domain<T>, ProblemDetails, etc.)
        /// and return a single-line human-readable summary. Returns whatever it
        /// could find on top-level <c>message</c>, <c>Message</c>, <c>title</c>,
        /// or <c>detail</c>, otherwise the trimmed raw body. Returns null if the
        /// body is empty.
        /// </summary>
        private static string? TryExtractHttpErrorDetail(string json)
        {
            // Blank or whitespace bodies give null, so callers fall back to their own HTTP-code
            // message.
            if (string.IsNullOrWhiteSpace(json)) return null;
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var root = doc.RootElement;

                // Checks run in this order and the first string-valued match wins; a property with
                // a non-string value is skipped. A root that is not an object makes TryGetProperty
                // throw, and the catch turns that into the raw-body fallback, as it does for a
                // body that is not JSON.
                if (root.TryGetProperty("message", out var m) && m.ValueKind == System.Text.Json.JsonValueKind.String)
                    return m.GetString();
                if (root.TryGetProperty("Message", out var m2) && m2.ValueKind == System.Text.Json.JsonValueKind.String)
                    return m2.GetString();
                if (root.TryGetProperty("title", out var t) && t.ValueKind == System.Text.Json.JsonValueKind.String)
                    return t.GetString();
                if (root.TryGetProperty("detail", out var d) && d.ValueKind == System.Text.Json.JsonValueKind.String)
                    return d.GetString();
            }
            catch
            {
                // fall through
            }

            // Last-resort: return the first 400 chars of the raw body so the
            // user still sees something more specific than the bare HTTP code.
            var trimmed = json.Trim();
            // Example: a 1,000-character HTML error page returns its first 400 characters plus an
            // ellipsis. JSON without any of the four keys, such as {"error":"x"}, comes back
            // verbatim.
            return trimmed.Length > 400 ? trimmed[..400] + "…" : trimmed;
        }

        /// <summary>
        /// Steps run in a fixed order. Header side effects come first and fire for every status,
        /// errors included. Then the body is read once, then parsing or navigation by status, and
        /// last a generic failure envelope.
        /// </summary>
        private async Task<T> HandleResponse<T>(HttpResponseMessage response)
        {
            if (response.Headers.TryGetValues("X-Subscription-Warning", out var warningValues))
            {
                var warning = warningValues.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(warning))
                {
                    _subscriptionState.RaiseWarning(warning);
                }
            }

            // Server flags an in-place plan upgrade by attaching this header to
            // the response — fan it out so listeners can rebuild against the
            // new permission set.
            if (response.Headers.Contains("X-Plan-Changed"))
            {
                // Fires whenever the header is present, whatever its value.
                _subscriptionState.RaisePlanChanged();
            }

            if (_featureLimitBannerService != null
                && response.Headers.TryGetValues(FeatureLimitHeaderName, out var limitFeatureValues))
            {
                var limitFeatureKey = limitFeatureValues.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(limitFeatureKey))
                {
                    // Awaited, so feature-limit handlers finish before the body is read and a
                    // result is returned.
                    await _featureLimitBannerService.TriggerFeatureLimitAsync(limitFeatureKey);
                }
            }

            // The body is read once as text and reused by every parse and detail extraction below.
            var responseString = await response.Content.ReadAsStringAsync();

            try
            {
                // Success or business failure → let the caller decode the envelope.
                // 400/404/409: try to deserialise the envelope first and only fall back
                // to opaque failure when the body doesn't match the expected shape.
                if (response.IsSuccessStatusCode ||
                    response.StatusCode == HttpStatusCode.BadRequest ||
                    response.StatusCode == HttpStatusCode.NotFound ||
                    response.StatusCode == HttpStatusCode.Conflict)
                {
                    try
                    {
                        // A JSON null body deserializes to null and falls through; an empty or
                        // malformed body throws and is caught below. For a 400 whose body has a
                        // usable errors object and whose T can carry a failure, the parsed object
                        // is dropped so the validation summary replaces it. The TryCreateFailure
                        // call here only probes T's shape.
                        var parsed = JsonSerializer.Deserialize<T>(responseString, JsonReadOptions);
                        if (parsed != null &&
                            !(response.StatusCode == HttpStatusCode.BadRequest &&
                              TryBuildValidationErrorMessage(responseString, out _) &&
                              TryCreateFailure<T>(null, out _)))
                        {
                            return parsed;
                        }
                    }
                    catch
                    {
                        // fall through to opaque failure handling below
                    }

                    // Example: {"errors":{"Name":["Required"],"Price":["Must be positive"]}} with
                    // an envelope T yields IsSuccess false and Message "Validation Error(s): Name:
                    // Required; Price: Must be positive".
                    if (response.StatusCode == HttpStatusCode.BadRequest &&
                        TryBuildValidationErrorMessage(responseString, out var validationMessage) &&
                        TryCreateFailure<T>("Validation Error(s): " + validationMessage, out var validationFailure))
                    {
                        return validationFailure;
                    }

                    // Any other 400 becomes a failure with the extracted detail or "Bad Request".
                    // 404 and 409 bodies that did not parse continue to the generic failure at the
                    // end.
                    if (response.StatusCode == HttpStatusCode.BadRequest &&
                        TryCreateFailure<T>(TryExtractHttpErrorDetail(responseString) ?? "Bad Request", out var failureResult))
                    {
                        return failureResult;
                    }
                }

                // Infrastructure-level redirects
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Navigation does not end the method: after any redirect below, the caller
                    // still receives the generic failure built at the end.
                    _navigationManager.NavigateTo("/login", forceLoad: false);
                }
                else if (response.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    _navigationManager.NavigateTo("/toomanyrequests", forceLoad: false);
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Inspect the body to disambiguate subscription-expiry 403
                    // from a normal permission/role denial — both surface as
                    // HTTP 403 but the UX should be very different.
                    var detail = TryExtractHttpErrorDetail(responseString);
                    if (!string.IsNullOrWhiteSpace(detail)
                        && detail.StartsWith("Your subscription has expired", StringComparison.OrdinalIgnoreCase))
                    {
                        // Matched case-insensitively at the start of the extracted detail, e.g.
                        // {"message":"Your subscription has expired."}. This branch raises an
                        // event and navigates nowhere.
                        _subscriptionState.RaiseExpired();
                    }
                    else
                    {
                        // forceLoad true makes this a full page reload, unlike the other
                        // redirects.
                        _navigationManager.NavigateTo("/accessdenied", true);
                    }
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    _navigationManager.NavigateTo("/error", forceLoad: false);
                }
            }
            catch
            {
                // swallow redirect errors
            }

            // Reached by every response not returned above, including a 2xx whose body failed to
            // parse: an empty 200 body gives "Request failed with HTTP 200.". A detail that is an
            // empty string is kept as the Message, since ?? replaces only null.
            if (TryCreateFailure<T>(
                TryExtractHttpErrorDetail(responseString)
                    ?? $"Request failed with HTTP {(int)response.StatusCode}.",
                out var httpFailure))
            {
                return httpFailure;
            }

            // A T without writable IsSuccess and Message gets default: null for reference types,
            // zero or false for value types.
            return default!;
        }

        /// <summary>
        /// Prefers an envelope carrying "No internet connection.". Otherwise it returns a new T
        /// from its parameterless constructor; Activator throws when T has none, and the null check
        /// throws when the created value is null.
        /// </summary>
        private static T CreateOfflineResponse<T>()
        {
            if (TryCreateFailure<T>("No internet connection.", out var offlineFailure))
            {
                return offlineFailure;
            }

            var instance = Activator.CreateInstance<T>();
            if (instance == null)
            {
                throw new InvalidOperationException($"Cannot create instance of {typeof(T).Name}");
            }

            return instance;
        }

        /// <summary>
        /// Checks T's shape by reflection. It needs public properties named exactly IsSuccess of
        /// type bool and Message of type string, both writable, plus a parameterless constructor;
        /// string or List&lt;int&gt;, for example, return false. Any exception while creating or
        /// setting is caught and reported as false, with result left at default.
        /// </summary>
        private static bool TryCreateFailure<T>(string? message, out T result)
        {
            result = default!;
            var type = typeof(T);
            var isSuccessProp = type.GetProperty("IsSuccess");
            var messageProp = type.GetProperty("Message");

            if (isSuccessProp is null || !isSuccessProp.CanWrite || isSuccessProp.PropertyType != typeof(bool))
            {
                return false;
            }

            if (messageProp is null || !messageProp.CanWrite || messageProp.PropertyType != typeof(string))
            {
                return false;
            }

            try
            {
                var instance = Activator.CreateInstance(type);
                if (instance is null)
                {
                    return false;
                }

                isSuccessProp.SetValue(instance, false);
                messageProp.SetValue(instance, message);
                result = (T)instance;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a case-sensitive "errors" object. Each string in a field's array becomes "field:
        /// text", other non-null items use their raw JSON, nulls are skipped, a plain string value
        /// counts once, and other value kinds are ignored. Example: {"errors":{"Qty":["Too
        /// low",null,5]}} gives "Qty: Too low; Qty: 5". No parts, null or unparsable json, or a
        /// missing errors object gives false.
        /// </summary>
        private static bool TryBuildValidationErrorMessage(string? json, out string message)
        {
            message = string.Empty;

            try
            {
                using var doc = JsonDocument.Parse(json ?? string.Empty);
                var root = doc.RootElement;

                if (!root.TryGetProperty("errors", out var errorsElement) || errorsElement.ValueKind != JsonValueKind.Object)
                {
                    return false;
                }

                var parts = new List<string>();

                foreach (var prop in errorsElement.EnumerateObject())
                {
                    var fieldName = prop.Name;
                    var valueKind = prop.Value.ValueKind;

                    if (valueKind == JsonValueKind.Array)
                    {
                        foreach (var item in prop.Value.EnumerateArray())
                        {
                            if (item.ValueKind == JsonValueKind.String)
                            {
                                parts.Add($"{fieldName}: {item.GetString()}");
                            }
                            else if (item.ValueKind != JsonValueKind.Null)
                            {
                                parts.Add($"{fieldName}: {item.GetRawText()}");
                            }
                        }
                    }
                    else if (valueKind == JsonValueKind.String)
                    {
                        parts.Add($"{fieldName}: {prop.Value.GetString()}");
                    }
                }

                if (parts.Count == 0)
                {
                    return false;
                }

                message = string.Join("; ", parts);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
