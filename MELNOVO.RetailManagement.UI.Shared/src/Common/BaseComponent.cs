using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Common;

/// <summary>
/// Base for pages. JS interop is gated on the first interactive render, store settings are cached
/// per component instance, and busy state shows failures in the snackbar. Subclasses override
/// DisposeAsync when they need cleanup.
/// </summary>
public abstract class BaseComponent : ComponentBase, IAsyncDisposable
{
    [CascadingParameter]
    protected Task<AuthenticationState>? AuthStateTask { get; set; }

    // Cached store settings - populated once per page load
    private Dictionary<string, string>? _cachedSettings;

    // ── JS interop safety ────────────────────────────────────────────
    //
    // During prerender there is no JS runtime, so JS calls made before the first
    // interactive render fail.
    //
    // Convention for subclasses:
    //   - Use IsJsAvailable to gate JS calls.
    //   - Override OnAfterRenderAsync, call base first, then check IsJsAvailable.

    /// <summary>
    /// True after the first interactive render. False during prerender / SSR.
    /// </summary>
    protected bool IsJsAvailable { get; private set; }

    /// <summary>
    /// JsRuntime is registered in DI, but only safe to use after the first interactive render.
    /// Use <see cref="InvokeJsSafeAsync"/> for fire-and-forget calls.
    /// </summary>
    [Inject]
    protected Microsoft.JSInterop.IJSRuntime JsRuntime { get; set; } = default!;

    /// <summary>
    /// Safe wrapper for fire-and-forget JS calls. Skips silently when JS is not yet
    /// available (e.g. during prerender) and swallows the benign exceptions that
    /// surface when navigation disposes the circuit mid-call.
    /// </summary>
    protected async Task InvokeJsSafeAsync(string identifier, params object?[]? args)
    {
        // Calls made before the first interactive render are dropped, not queued.
        if (!IsJsAvailable) return;
        try
        {
            // Only disconnect and cancellation are caught; a JSException thrown by the script
            // still reaches the caller.
            await JsRuntime.InvokeVoidAsync(identifier, args);
        }
        catch (Microsoft.JSInterop.JSDisconnectedException)
        {
            // Circuit closed (page navigated away) — safe to ignore.
        }
        catch (TaskCanceledException)
        {
            // Same as above.
        }
    }

    /// <summary>
    /// Safe wrapper for JS calls that return a value. Same skip-on-prerender
    /// and benign-exception behavior as <see cref="InvokeJsSafeAsync(string, object?[])"/>.
    /// Returns default when JS is unavailable or the circuit has gone away.
    /// </summary>
    protected async Task<T?> InvokeJsSafeAsync<T>(string identifier, params object?[]? args)
    {
        // Yields null for reference types and zero or false for value types, the same as a genuine
        // zero or false result.
        if (!IsJsAvailable) return default;
        try
        {
            return await JsRuntime.InvokeAsync<T>(identifier, args);
        }
        catch (Microsoft.JSInterop.JSDisconnectedException)
        {
            return default;
        }
        catch (TaskCanceledException)
        {
            return default;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Prerender never runs OnAfterRenderAsync, so this flag turns on only once interactive.
        // Nothing sets it back to false.
        if (firstRender)
        {
            // Mark JS as usable now. Subclass OnAfterRenderAsync overrides can safely
            // call InvokeJsSafeAsync after this point.
            IsJsAvailable = true;
        }
    }

    // ── Lifetime / disposal ──────────────────────────────────────────
    //
    // Pages that need to clean up (subscriptions etc.) should override
    // DisposeAsync and call base.DisposeAsync() last.

    public virtual ValueTask DisposeAsync() => ValueTask.CompletedTask;

    // ── Currency formatting ──────────────────────────────────────────

    /// <summary>
    /// Gets the store's configured currency code from cache.
    /// Much faster -- avoids API call on every page refresh.
    /// </summary>
    protected string CurrencyCode => GetSetting("Currency", "INR");

    /// <summary>Returns the currency symbol for the store's currency.</summary>
    protected string CurrencySymbol => CurrencyHelper.GetSymbol(CurrencyCode);

    /// <summary>
    /// Formats an amount with the store's currency.
    /// Usage: @FormatAmount(txn.TotalAmount)
    /// </summary>
    protected string FormatAmount(decimal amount)
        => CurrencyHelper.FormatAmount(amount, CurrencyCode);

    /// <summary>
    /// Formats an amount compactly for summary tiles.
    /// Usage: @FormatCompactAmount(kpi.Today)
    /// </summary>
    protected string FormatCompactAmount(decimal amount)
        => CurrencyHelper.FormatCompact(amount, CurrencyCode);

    // ── Shared settings helpers ──────────────────────────────────────

    /// <summary>
    /// Gets a single store setting value from cache. Returns defaultValue if not found.
    /// Instant - no API call.
    /// </summary>
    protected string GetSetting(string key, string defaultValue = "")
    {
        // A null cache (not loaded yet, or cleared by RefreshSettings) and a missing key both
        // return defaultValue.
        if (_cachedSettings?.TryGetValue(key, out var val) != true)
            return defaultValue;

        return val;
    }

    /// <summary>
    /// Gets a boolean store setting from cache. Handles "true"/"false" strings.
    /// </summary>
    protected bool GetBoolSetting(string key, bool defaultValue = false)
    {
        // bool.TryParse ignores case, so "True" and "true" both parse. Any other stored text falls
        // back to defaultValue.
        return bool.TryParse(GetSetting(key, defaultValue.ToString()), out var val)
            ? val : defaultValue;
    }

    /// <summary>
    /// Gets an integer store setting from cache. Returns defaultValue if not parseable.
    /// </summary>
    protected int GetIntSetting(string key, int defaultValue = 0)
    {
        // Stored "12" gives 12. Stored "12.5" or "abc" gives defaultValue.
        return int.TryParse(GetSetting(key, defaultValue.ToString()), out var val)
            ? val : defaultValue;
    }

    /// <summary>
    /// Loads store settings once from API and caches them.
    /// Call this once on page init, then use GetSetting() for cached access.
    /// </summary>
    /// <remarks>
    /// Note: On failure, the cache is initialized as empty. GetSetting() will
    /// return defaultValue for all lookups.
    /// </remarks>
    protected async Task LoadStoreSettingsAsync(IAPIService apiService)
    {
        try
        {
            // With no cascading auth state this awaits null and throws. The catch then leaves the
            // cache empty.
            var authState = await AuthStateTask!;
            var user = authState.User;

            if (user is not null && user.Identity?.IsAuthenticated == true)
            {
                // A missing or non-GUID StoreId claim skips the request. The finally then supplies
                // an empty cache.
                if (Guid.TryParse(user.FindFirst("StoreId")?.Value, out var storeId))
                {
                    var response = await apiService.GetAsync<ResponseModel<StoreSettingsResponse>>(
                        $"api/storesettings/ViewStoreSettings/{storeId}");

                    // Only a successful response that carries a settings dictionary replaces the
                    // cache. Any other result keeps what was cached before.
                    if (response?.IsSuccess == true && response.Data?.Settings is not null)
                    {
                        _cachedSettings = response.Data.Settings;
                    }
                }
            }
        }
        catch
        {
            // Silently fail - cache empty, GetSetting() returns defaults.
        }
        finally
        {
            // Ensure cache is always initialized (empty on failure - defaults will apply).
            _cachedSettings ??= new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Clear cached settings. Call after edit pages save to force reload.
    /// </summary>
    protected void RefreshSettings() => _cachedSettings = null;

    // ── Snackbar helpers ────────────────────────────────────────────

    [Inject]
    protected MudBlazor.ISnackbar Snackbar { get; set; } = default!;

    /// <summary>Shows a success snackbar.</summary>
    protected void ShowSuccess(string message, int durationMs = 1500)
        => Snackbar.Add(message, MudBlazor.Severity.Success);

    /// <summary>Shows an error snackbar.</summary>
    protected void ShowError(string message, int durationMs = 2500)
        => Snackbar.Add(message, MudBlazor.Severity.Error);

    /// <summary>Shows an info snackbar.</summary>
    protected void ShowInfo(string message, int durationMs = 1500)
        => Snackbar.Add(message, MudBlazor.Severity.Info);

    /// <summary>Shows a warning snackbar.</summary>
    protected void ShowWarning(string message, int durationMs = 1500)
        => Snackbar.Add(message, MudBlazor.Severity.Warning);

    // ── Busy state ───────────────────────────────────────────────────
    //
    // Pages that want to disable a form / spinner during a long call can bind to
    // <see cref="IsBusy"/>. Use <see cref="RunBusy"/> to set/clear it and surface failures
    // through the snackbar without writing the same try/catch in every page.

    /// <summary>True while an operation started by <see cref="RunBusy(Func{Task})"/> is in-flight.</summary>
    protected bool IsBusy { get; private set; }

    private IDisposable BeginBusy()
    {
        IsBusy = true;
        // Marshals the re-render onto the renderer's context, because RunBusy can be called off
        // it. The returned task is not awaited.
        InvokeAsync(StateHasChanged);
        return new BusyScope(this);
    }

    /// <summary>
    /// Returned by BeginBusy. Disposing it clears IsBusy, and the _disposed flag makes a repeated
    /// Dispose a no-op.
    /// </summary>
    private sealed class BusyScope : IDisposable
    {
        private readonly BaseComponent _owner;
        private bool _disposed;

        public BusyScope(BaseComponent owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _owner.IsBusy = false;
            _owner.InvokeAsync(_owner.StateHasChanged);
        }
    }

    /// <summary>
    /// Runs <paramref name="action"/>, flipping <see cref="IsBusy"/> to true while it's running.
    /// Errors are surfaced via the snackbar (using a friendlier message for network failures and
    /// timeouts than the raw exception text).
    ///
    /// Cancellation is propagated to the caller.
    /// </summary>
    protected async Task RunBusy(Func<Task> action)
    {
        // The using clears IsBusy on every exit path, including a rethrown cancellation.
        using var _ = BeginBusy();
        try
        {
            await action();
        }
        catch (OperationCanceledException oce) when (oce.InnerException is not TimeoutException)
        {
            // TaskCanceledException derives from OperationCanceledException, so it returns to the
            // caller here with no snackbar, unless it wraps a request timeout.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures are shown and not rethrown, so the caller carries on after the await
            // as if the action had finished.
            ShowError(DescribeException(ex));
        }
    }

    /// <summary>
    /// Runs a <see cref="Func{Task{T}}"/>, returns its value, surfaces errors through the snackbar.
    /// Returns <c>default</c> on failure — caller is expected to handle null since the page state
    /// is already showing a friendly error.
    /// </summary>
    protected async Task<TResult?> RunBusy<TResult>(Func<Task<TResult?>> action)
    {
        using var _ = BeginBusy();
        try
        {
            return await action();
        }
        catch (OperationCanceledException oce) when (oce.InnerException is not TimeoutException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ShowError(DescribeException(ex));
            // For a value-type TResult this is zero or false rather than null.
            return default;
        }
    }

    /// <summary>
    /// Maps common exception types to a friendlier message than the raw exception text.
    /// </summary>
    private static string DescribeException(Exception ex) => ex switch
    {
        System.Net.Http.HttpRequestException => "Could not reach the server. Check your connection and try again.",
        System.Threading.Tasks.TaskCanceledException => "The request timed out. Please try again.",
        _ => string.IsNullOrWhiteSpace(ex.Message) ? "An unexpected error occurred. Please try again." : ex.Message,
    };

    /// <summary>
    /// Reads a numeric feature limit from the user's "Feature" JWT claim
    /// (e.g. feature key "MaxStaffAccounts" -> claim value "MaxStaffAccounts:25").
    /// Returns null if the account is anonymous, the key isn't in the claim, or the limit is unlimited.
    /// </summary>
    public async Task<int?> GetFeatureLimit(string featureKey)
    {
        // Without cascading auth state no limit can be read, and the result looks the same as
        // unlimited.
        if (AuthStateTask is null) return null;
        var authState = await AuthStateTask;
        var user = authState.User;
        if (user is null || user.Identity?.IsAuthenticated != true) return null;

        // Find the matching claim (e.g. "MaxStaffAccounts:25").
        var featureClaim = user.Claims.FirstOrDefault(c =>
            c.Type == "Feature" && c.Value.StartsWith(featureKey));

        // No matching Feature claim returns null, the same result as an unlimited plan.
        if (featureClaim is null) return null;

        // Split the string at the colon and parse the number.
        var parts = featureClaim.Value.Split(':');
        // "MaxStaffAccounts:25" splits into two parts and gives 25. "MaxStaffAccounts:-1" gives
        // null. Extra colons or a non-integer after the colon also give null.
        if (parts.Length == 2 && int.TryParse(parts[1], out int limit))
        {
            // -1 means "unlimited".
            return limit == -1 ? null : limit;
        }

        return null;
    }

}
