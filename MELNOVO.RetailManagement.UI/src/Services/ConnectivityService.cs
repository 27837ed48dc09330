using Microsoft.Extensions.Logging;
using MELNOVO.RetailManagement.UI.Shared.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MELNOVO.RetailManagement.UI.Services
{
    /// <summary>
    /// Exposes a debounced online flag. Going online applies at once, while going offline applies
    /// only after the signal persists for OfflineDebounce.
    /// </summary>
    public class ConnectivityService : IConnectivityService, IDisposable
    {
        private readonly ILogger<ConnectivityService> _logger;
        /// <summary>
        /// Guards _isOnline and _pendingOfflineCts; ConnectivityChanged is raised outside it.
        /// </summary>
        private readonly object _gate = new();
        private bool _isOnline;
        private CancellationTokenSource? _pendingOfflineCts;

        // How long a disconnected signal must persist before we surface it.
        // This eliminates false offline flips during brief network transitions
        // without hiding genuine sustained outages.
        private static readonly TimeSpan OfflineDebounce = TimeSpan.FromSeconds(2);

        public bool IsOnline
        {
            get { lock (_gate) return _isOnline; }
        }

        // Point-in-time check, not debounced.
        public bool IsCurrentlyDisconnected => !IsConnected();

        public event EventHandler<bool>? ConnectivityChanged;

        public ConnectivityService(ILogger<ConnectivityService> logger)
        {
            _logger = logger;
            // The initial value is not debounced and raises no event.
            _isOnline = IsConnected();
            Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        /// <summary>
        /// Strict point-in-time connectivity check. True only when internet
        /// access (full or constrained) is reported right now.
        /// </summary>
        private static bool IsConnected()
        {
            var access = Microsoft.Maui.Networking.Connectivity.NetworkAccess;
            return access == Microsoft.Maui.Networking.NetworkAccess.Internet ||
                   access == Microsoft.Maui.Networking.NetworkAccess.ConstrainedInternet;
        }

        private void OnConnectivityChanged(object? sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
        {
            // Do not trust e.NetworkAccess; re-query the source of truth instead.
            HandleConnectivitySignal(IsConnected(), "OS callback");
        }

        /// <summary>
        /// Re-queries the same <see cref="IsConnected"/> truth the OS callback
        /// uses, so a change the OS never reported still reaches listeners.
        /// </summary>
        public void RecheckConnectivity() =>
            HandleConnectivitySignal(IsConnected(), "resume re-check");

        private void HandleConnectivitySignal(bool isOnline, string source)
        {
            CancellationTokenSource? pending = null;
            var applyOnline = false;

            lock (_gate)
            {
                // Any new signal supersedes a pending offline countdown.
                _pendingOfflineCts?.Cancel();
                _pendingOfflineCts = null;

                if (isOnline)
                {
                    applyOnline = true;
                }
                else
                {
                    // Only the newest offline signal owns a live token, so at most one countdown
                    // can apply.
                    _pendingOfflineCts = pending = new CancellationTokenSource();
                }
            }

            if (applyOnline)
                ApplyConnectivity(true, source);
            else if (pending != null)
                _ = DebounceOfflineAsync(pending, source);
        }

        private async Task DebounceOfflineAsync(CancellationTokenSource cts, string source)
        {
            try
            {
                await Task.Delay(OfflineDebounce, cts.Token);
            }
            catch (TaskCanceledException)
            {
                // Task.Delay reports cancellation as TaskCanceledException.
                return; // Superseded by a newer signal.
            }

            try
            {
                // Covers a cancel that lands just after the delay completes.
                if (cts.Token.IsCancellationRequested)
                    return;

                // Still disconnected after the window -> surface it.
                if (IsConnected())
                {
                    _logger.LogWarning("Connectivity: transient offline signal ({Source}) recovered within debounce window, not surfacing to UI", source);
                    return;
                }

                ApplyConnectivity(false, source + " (debounced)");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Connectivity: failed to apply debounced offline signal ({Source})", source);
            }
        }

        private void ApplyConnectivity(bool isOnline, string source)
        {
            lock (_gate)
            {
                // Repeated states return early, so listeners see only real transitions.
                if (_isOnline == isOnline) return;
                _isOnline = isOnline;
            }

            _logger.LogWarning("Connectivity changed to {Status} ({Source})", isOnline ? "Online" : "Offline", source);
            // Handlers run on whichever thread delivered the signal, which may be a timer thread
            // after a debounce.
            ConnectivityChanged?.Invoke(this, isOnline);
        }

        /// <summary>
        /// Manual calls bypass the debounce and leave any pending offline countdown running.
        /// </summary>
        public void NotifyOnline() => ApplyConnectivity(true, "manual");
        public void NotifyOffline() => ApplyConnectivity(false, "manual");

        public void Dispose()
        {
            Microsoft.Maui.Networking.Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            lock (_gate) { _pendingOfflineCts?.Cancel(); _pendingOfflineCts = null; }
        }
    }
}
