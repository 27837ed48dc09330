/*
 * Checks for a newer app release once per launch, downloads its installer in the background, and
 * launches it silently on request. InitializeAsync first reuses a previously downloaded installer
 * recorded in MAUI Preferences. Otherwise it fetches a release manifest, classifies it with
 * DetermineUpdateType and hands the download to DownloadInBackgroundAsync, which records the file
 * in Preferences and raises OnUpdateReady. _currentUpdate and _isUpdateReady are shared between
 * the startup path and the background download, and InstallUpdateAsync reads whichever file path
 * was stored. Dismiss and IsDismissed keep a separate 24-hour suppression timestamp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Services;

public sealed class AppUpdateService : IAppUpdateService
{
    // ── Manifest ──────────────────────────────────────────────────────────────

    private sealed class AppReleaseManifest
    {
        /// <summary>
        /// Version fields are kept as strings so a malformed value still deserializes;
        /// InitializeAsync rejects it later through Version.TryParse instead of failing the whole
        /// manifest read.
        /// </summary>
        public string Version { get; set; } = string.Empty;
        public string? Type { get; set; }
        public string MinimumSupportedVersion { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
        public string? ReleaseNotes { get; set; }
        public string PublishedOn { get; set; } = string.Empty;
        public string? SystemRequirements { get; set; }
    }

    // ── Preferences keys ──────────────────────────────────────────────────────

    private const string PrefKeyVersion = "AppUpdate_CachedVersion";
    /// <summary>
    /// These four cache keys are written together only after a download completes and removed
    /// together by ClearCache; the dismissal key below is independent and survives ClearCache.
    /// </summary>
    private const string PrefKeyPath = "AppUpdate_CachedPath";
    private const string PrefKeyMinVersion = "AppUpdate_CachedMinVersion";
    private const string PrefKeyManifestType = "AppUpdate_CachedManifestType";
    private const string PrefKeyDismissedUntil = "AppUpdate_DismissedUntil";

    // ── Fields ────────────────────────────────────────────────────────────────

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<AppUpdateService> _logger;
    private readonly string _apiBaseUrl;
    /// <summary>
    /// Written by InitializeAsync on the startup path and replaced by DownloadInBackgroundAsync on
    /// a pool thread; volatile so readers of CurrentUpdate and IsUpdateReady see the latest value.
    /// </summary>
    private volatile AppUpdateInfo? _currentUpdate;
    private volatile bool _isUpdateReady;
    /// <summary>
    /// Stays 0 until the first InitializeAsync call swaps it to 1 with Interlocked, so concurrent
    /// or repeated calls return at once.
    /// </summary>
    private int _initialized;

    /// <summary>
    /// Web defaults match JSON property names case-insensitively, so camelCase manifest fields bind
    /// to these PascalCase properties.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    // ── Constructor ───────────────────────────────────────────────────────────

    public AppUpdateService(IHttpClientFactory httpClientFactory, ILogger<AppUpdateService> logger, IConfiguration configuration)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        // Trailing slashes are trimmed because the manifest path is appended with its own leading
        // slash; a configured base ending in '/' would otherwise produce a doubled slash before
        // 'api'.
        _apiBaseUrl = (configuration["ApiBaseUrl"] ?? "https://api.valleria.example").TrimEnd('/');
    }

    // ── IAppUpdateService ─────────────────────────────────────────────────────

    public AppUpdateInfo? CurrentUpdate => _currentUpdate;
    public bool IsUpdateReady => _isUpdateReady;

    public bool IsDismissed
    {
        get
        {
            // 0 is the default when Dismiss has never been called, meaning not dismissed.
            var ticks = Microsoft.Maui.Storage.Preferences.Get(PrefKeyDismissedUntil, 0L);
            if (ticks == 0) return false;
            // The stored value comes from DateTime.ToBinary; a value FromBinary cannot decode
            // throws and is treated as not dismissed. Once the stored UTC time passes, the result
            // turns false without anything clearing the key.
            try { return DateTime.UtcNow < DateTime.FromBinary(ticks); }
            catch { return false; }
        }
    }

    /// <summary>
    /// Called once at app startup. Checks cache first, then fetches the manifest
    /// and starts a background download if a newer version is available.
    /// </summary>
    public async Task InitializeAsync()
    {
        // Only the caller that changes 0 to 1 proceeds; the flag is never reset, so a failed check
        // or download is not retried in the same process.
        if (Interlocked.CompareExchange(ref _initialized, 1, 0) != 0) return;

        var platform = GetPlatform();
        if (platform is null) return;

        // ── Check local cache first (no network needed) ───────────────────────
        var cachedVersion = Microsoft.Maui.Storage.Preferences.Get(PrefKeyVersion, null);
        var cachedPath = Microsoft.Maui.Storage.Preferences.Get(PrefKeyPath, null);
        var cachedMinVersion = Microsoft.Maui.Storage.Preferences.Get(PrefKeyMinVersion, null);
        var cachedType = Microsoft.Maui.Storage.Preferences.Get(PrefKeyManifestType, null);

        // All three must hold for the cached installer to be reused; a missing file with leftover
        // Preferences falls through to ClearCache and a fresh manifest check.
        if (!string.IsNullOrEmpty(cachedVersion) &&
            !string.IsNullOrEmpty(cachedPath) &&
            File.Exists(cachedPath))
        {
            if (Version.TryParse(AppInfo.VersionString, out var installed) &&
                Version.TryParse(cachedVersion, out var latest))
            {
                // When no minimum was cached, the installed version is used as the minimum, so the
                // installed < minimum rule in DetermineUpdateType cannot fire.
                var mv = Version.TryParse(cachedMinVersion, out var min) ? min : installed;
                var cachedUpdateType = DetermineUpdateType(installed, latest, mv, cachedType);

                // None here means the cached build is no longer newer than the installed one, e.g.
                // after the app was updated to it, so the cache is cleared below and the network
                // check runs.
                if (cachedUpdateType != UpdateType.None)
                {
                    _currentUpdate = new AppUpdateInfo
                    {
                        Version = cachedVersion,
                        Type = cachedUpdateType,
                        DownloadUrl = string.Empty,
                        LocalFilePath = cachedPath,
                        IsDownloaded = true
                    };
                    _isUpdateReady = true;
                    // Subscribers run on the thread executing InitializeAsync; anything
                    // subscribing afterwards has to read IsUpdateReady instead.
                    RaiseOnUpdateReady();
                    return; // Already have the file — no network needed
                }
            }

            // Cached file is stale or from a previous version — clear it
            ClearCache();
        }

        // ── Fetch manifest ────────────────────────────────────────────────────
        try
        {
            // GetFromJsonAsync throws on a non-success status or malformed JSON; both land in the
            // catch below and leave _currentUpdate null.
            var manifest = await _httpClientFactory.CreateClient("Downloads").GetFromJsonAsync<AppReleaseManifest>(
                $"{_apiBaseUrl}/api/appversion/latestrelease/{platform}", JsonOptions);

            if (manifest is null) return;

            // Any unparseable version ends the check with no update shown and nothing logged.
            if (!Version.TryParse(AppInfo.VersionString, out var installedVersion)) return;
            if (!Version.TryParse(manifest.Version, out var latestVersion)) return;

            // Same fallback as the cached path: a missing or malformed minimum can never make the
            // update mandatory by itself.
            var minimumVersion = Version.TryParse(manifest.MinimumSupportedVersion, out var min)
                ? min
                : installedVersion;

            var updateType = DetermineUpdateType(installedVersion, latestVersion, minimumVersion, manifest.Type);

            if (updateType == UpdateType.None) return;

            // LocalFilePath stays unset until the download finishes, so InstallUpdateAsync throws
            // FileNotFoundException if called before then.
            _currentUpdate = new AppUpdateInfo
            {
                Version = manifest.Version,
                Type = updateType,
                ReleaseNotes = manifest.ReleaseNotes,
                DownloadUrl = manifest.DownloadUrl,
                IsDownloaded = false
            };

            // Fire the download in the background — UI is already shown
            var m = manifest;
            // Fire-and-forget: InitializeAsync returns without waiting for the download, and
            // failures inside the download's try block are logged there rather than surfacing
            // here.
            _ = Task.Run(() => DownloadInBackgroundAsync(
                m.DownloadUrl, m.Version,
                m.MinimumSupportedVersion, m.Type ?? string.Empty));
        }
        catch (Exception ex)
        {
            // Update check failed — continue normally, never block launch
            _logger.LogWarning(ex, "App update check failed — continuing without update");
        }
    }

    // ── Background download ───────────────────────────────────────────────────

    private async Task DownloadInBackgroundAsync(
        string downloadUrl,
        string version,
        string minVersion,
        string manifestType)
    {
        var cacheDir = Path.Combine(FileSystem.CacheDirectory, "updates");
        var fileName = GetPlatform() == "android" ? "update.apk" : "update.exe";
        // FileMode.Create below overwrites this fixed name, so each download replaces the previous
        // installer.
        var filePath = Path.Combine(FileSystem.CacheDirectory, "updates", fileName);

        try
        {
            Directory.CreateDirectory(cacheDir); // ensure dir exists
            // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk
            // instead of being buffered whole in memory.
            using var response = await _httpClientFactory
                .CreateClient("Downloads")
                .GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);

            response.EnsureSuccessStatusCode();

            await using var fileStream = new FileStream(
                filePath, FileMode.Create, FileAccess.Write, FileShare.None,
                bufferSize: 65536, useAsync: true);

            // The Preferences below are written only after the copy finishes, so an interrupted
            // download is never recorded as a cached installer.
            await response.Content.CopyToAsync(fileStream);

            // Persist to Preferences so the next launch skips the check
            Microsoft.Maui.Storage.Preferences.Set(PrefKeyVersion, version);
            Microsoft.Maui.Storage.Preferences.Set(PrefKeyPath, filePath);
            Microsoft.Maui.Storage.Preferences.Set(PrefKeyMinVersion, minVersion);
            Microsoft.Maui.Storage.Preferences.Set(PrefKeyManifestType, manifestType);

            // The with expression produces a new instance, so code still holding the earlier
            // AppUpdateInfo keeps an unchanged object.
            if (_currentUpdate is { } cu)
                _currentUpdate = cu with { LocalFilePath = filePath, IsDownloaded = true };
            _isUpdateReady = true;
            RaiseOnUpdateReady();

            _logger.LogInformation("Update v{Version} downloaded to {Path}", version, filePath);
        }
        catch (Exception ex)
        {
            // Any failure, including a non-success status from EnsureSuccessStatusCode, deletes
            // the possibly partial file and leaves IsUpdateReady false.
            _logger.LogError(ex, "Background download of update v{Version} failed", version);
            // Clean up partial file
            try { File.Delete(filePath); } catch { }
        }
    }

    // ── Public install ────────────────────────────────────────────────────────

    /// <summary>
    /// Dismiss the banner for 24 hours without installing the update.
    /// </summary>
    public void Dismiss()
    {
        // Stored as DateTime.ToBinary of a UTC time, which IsDismissed decodes with FromBinary;
        // calling again moves the end of the window to 24 hours from now.
        Microsoft.Maui.Storage.Preferences.Set(PrefKeyDismissedUntil, DateTime.UtcNow.AddHours(24).ToBinary());
    }

    public async Task InstallUpdateAsync()
    {
        var filePath = _currentUpdate?.LocalFilePath;

        // LocalFilePath is set only once a download finishes or a cached installer was found; the
        // file is rechecked because it can disappear after being recorded.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            _logger.LogWarning("Install requested but cached update file not found: {Path}", filePath);
            throw new FileNotFoundException("Update file not found. Please restart the app to re-download.", filePath);
        }

        // Windows only: the updater ships as an .exe installer.
        await Task.Run(() => InstallWindows(filePath));
    }

    private void InstallWindows(string filePath)
    {
        _logger.LogWarning(
            "Windows update: launching installer {Path} (silent; " +
            "installer [Run] relaunches)", filePath);

        // Silent install; the installer closes the running app and
        // relaunches the new build itself.
        var psi = new ProcessStartInfo(filePath)
        {
            Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /FORCECLOSEAPPLICATIONS",
            UseShellExecute = true
        };

        // Start returning null means no process was started; this exception, like any thrown by
        // Start, propagates to the InstallUpdateAsync caller.
        if (Process.Start(psi) == null)
            throw new InvalidOperationException("OS could not launch the installer.");

        _logger.LogWarning(
            "Installer launched; exiting app so it can update; installer will relaunch it.");

        // Quit through the app dispatcher; Environment.Exit is the fallback
        // when Quit() throws or no dispatcher is available.
        try
        {
            var app = Microsoft.Maui.Controls.Application.Current;
            var dispatcher = app?.Dispatcher;

            if (dispatcher != null)
            {
                dispatcher.Dispatch(() =>
                {
                    // Runs later on the dispatcher thread, outside the surrounding try, so it
                    // needs its own catch to fall back to a hard exit.
                    try { app!.Quit(); }
                    catch (Exception qEx)
                    {
                        _logger.LogError(qEx, "App.Quit failed; hard-exiting");
                        Environment.Exit(0);
                    }
                });
            }
            else
            {
                Environment.Exit(0);
            }
        }
        catch (Exception qEx)
        {
            _logger.LogError(qEx, "Failed to dispatch app quit; hard-exiting");
            Environment.Exit(0);
        }
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    private static UpdateType DetermineUpdateType(
        Version installed, Version latest, Version minimum, string? manifestType)
    {
        // Rules are checked in order and the first match wins. Example: installed 1.4.0, latest
        // 1.5.0, minimum 1.2.0 and type null pass the first four checks and return Optional at the
        // minor comparison; latest 2.0.0 returns Mandatory at the major check.
        if (latest <= installed) return UpdateType.None;
        if (installed < minimum) return UpdateType.Mandatory;
        if (latest.Major > installed.Major) return UpdateType.Mandatory;
        if (manifestType?.Equals("mandatory", StringComparison.OrdinalIgnoreCase) == true)
            return UpdateType.Mandatory;
        // Only a minor bump makes an optional update; a patch-only release such as 1.4.0 to 1.4.3
        // returns None unless the manifest marks it mandatory or the installed version is below
        // the minimum.
        if (latest.Minor > installed.Minor) return UpdateType.Optional;
        return UpdateType.None;
    }

    /// <summary>
    /// Fires <see cref="OnUpdateReady"/> so already-loaded pages refresh.
    /// </summary>
    private void RaiseOnUpdateReady()
    {
        // Handlers run on the calling thread: the startup thread when a cached installer is
        // reused, or a thread-pool thread after a download, so UI work in them must be marshalled
        // to the main thread.
        OnUpdateReady?.Invoke();
    }

    public event Action? OnUpdateReady;

    /// <summary>
    /// The value becomes the last segment of the manifest URL and selects update.exe as the
    /// download file name.
    /// </summary>
    private static string? GetPlatform() => "windows";

    /// <summary>Remove all cached update Preferences so the next check starts fresh.</summary>
    private static void ClearCache()
    {
        Microsoft.Maui.Storage.Preferences.Remove(PrefKeyVersion);
        Microsoft.Maui.Storage.Preferences.Remove(PrefKeyPath);
        Microsoft.Maui.Storage.Preferences.Remove(PrefKeyMinVersion);
        Microsoft.Maui.Storage.Preferences.Remove(PrefKeyManifestType);
    }
}
