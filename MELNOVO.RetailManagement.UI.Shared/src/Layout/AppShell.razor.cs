/*
 * Root layout that renders the MudBlazor providers and cascades subscription state to descendants.
 * It picks a mobile or desktop layout from the viewport width it reads over JS interop. After the
 * first render it runs startup checks in order: password and expiry prompts, the update service,
 * then a store setup prompt that waits for the earlier dialogs to close. It reacts to
 * SubscriptionState events by updating cascaded fields or refreshing the token, and it detaches
 * every hook in DisposeAsync.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Components.Assistant;
using MELNOVO.RetailManagement.UI.Shared.Components.Shared;
using MELNOVO.RetailManagement.UI.Shared.Components.Subscription;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.Stores;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Layout
{
    public class AppShell : LayoutComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Forwarded unchanged to whichever layout is chosen; the inherited Body property is not
        /// rendered by this shell.
        /// </summary>
        [Parameter] public RenderFragment BodyContent { get; set; } = null!;

        /// <summary>
        /// Stays false until the first-render JS call returns, so the first render always uses the
        /// desktop layout.
        /// </summary>
        private bool _isMobile;
        private DotNetObjectReference<AppShell>? _dotNetRef;
        private bool _jsAvailable;
        private bool _jsInitialized;
        private string? _subscriptionWarning;
        /// <summary>
        /// -1 means no day count was parsed; both HandleSubscriptionWarning and DismissWarning
        /// reset it to -1.
        /// </summary>
        private int _subscriptionDaysRemaining = -1;
        private bool _subscriptionExpired;
        /// <summary>
        /// Ensures the startup check opens the renew dialog at most once per shell instance.
        /// </summary>
        private bool _renewPromptShown;
        private bool _setupChecked;
        /// <summary>
        /// Dialogs opened during startup; CheckSetupAsync waits for each to close before it can
        /// open the setup dialog.
        /// </summary>
        private readonly List<IDialogReference> _startupDialogs = new();
        private string _upgradeLandingUrl = "/pricing";

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private SubscriptionStateService SubscriptionState { get; set; } = null!;
        [Inject] private IStorageService StorageService { get; set; } = null!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
        [Inject] private Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; } = null!;
        [Inject] private IAppUpdateService AppUpdateService { get; set; } = null!;
        [Inject] private Microsoft.AspNetCore.Authorization.IAuthorizationService AuthorizationService { get; set; } = null!;

        protected override void OnInitialized()
        {
            // Trailing slashes are trimmed so "/pricing" never gets doubled; a missing or blank
            // setting falls back to the relative "/pricing".
            var landingBase = Configuration["LandingPage:BaseUrl"]?.TrimEnd('/');
            _upgradeLandingUrl = string.IsNullOrWhiteSpace(landingBase)
                ? "/pricing"
                : landingBase + "/pricing";

            // These handlers may be raised off the render thread, so each one schedules rendering
            // through InvokeAsync; all four are removed in DisposeAsync.
            SubscriptionState.OnWarning += HandleSubscriptionWarning;
            SubscriptionState.OnExpired += HandleSubscriptionExpired;
            SubscriptionState.OnExpiredCleared += HandleSubscriptionRestored;
            SubscriptionState.OnPlanChanged += HandlePlanChanged;
            // This is a static hook, so the shell assigned last is the one it calls. DisposeAsync
            // clears it if it still points at this shell.
            HybridPullRefreshBridge.RefreshFromBlazorAsync = ExecuteNativePullRefreshAsync;
        }

        /// <summary>
        /// Builds the tree by hand with fixed sequence numbers. Four cascading values are nested:
        /// warning text, days remaining, a reference to this shell, and the expired flag. Each
        /// re-render pushes the current field values down to descendants.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-shell-safe-area");
            builder.OpenComponent<MudThemeProvider>(2);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(3);
            builder.CloseComponent();
            builder.OpenComponent<MudSnackbarProvider>(4);
            builder.CloseComponent();
            builder.OpenComponent<MudPopoverProvider>(5);
            builder.CloseComponent();
            builder.OpenComponent<OfflineOverlay>(6);
            builder.CloseComponent();
            builder.OpenComponent<FeatureLimitBanner>(7);
            builder.CloseComponent();

            // Descendants find these values by their Name strings, so renaming one breaks every
            // lookup that uses the old name.
            builder.OpenComponent<CascadingValue<string?>>(8);
            builder.AddComponentParameter(9, "Name", "SubscriptionWarning");
            builder.AddComponentParameter(10, "Value", _subscriptionWarning);
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(warningBuilder =>
            {
                warningBuilder.OpenComponent<CascadingValue<int>>(12);
                warningBuilder.AddComponentParameter(13, "Name", "SubscriptionDaysRemaining");
                warningBuilder.AddComponentParameter(14, "Value", _subscriptionDaysRemaining);
                warningBuilder.AddComponentParameter(15, "ChildContent", (RenderFragment)(daysBuilder =>
                {
                    daysBuilder.OpenComponent<CascadingValue<AppShell>>(16);
                    daysBuilder.AddComponentParameter(17, "Name", "AppShellRef");
                    // Lets descendants reach the internal OpenRenewDialogAsync and DismissWarning
                    // members of this shell.
                    daysBuilder.AddComponentParameter(18, "Value", this);
                    daysBuilder.AddComponentParameter(19, "ChildContent", (RenderFragment)(shellBuilder =>
                    {
                        shellBuilder.OpenComponent<CascadingValue<bool>>(20);
                        shellBuilder.AddComponentParameter(21, "Name", "SubscriptionExpired");
                        shellBuilder.AddComponentParameter(22, "Value", _subscriptionExpired);
                        shellBuilder.AddComponentParameter(23, "ChildContent", (RenderFragment)BuildShellContent);
                        shellBuilder.CloseComponent();
                    }));
                    daysBuilder.CloseComponent();
                }));
                warningBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// The class string becomes, for example, "app-shell app-shell--mobile". AssistantHost is
        /// rendered after the layout in both branches.
        /// </summary>
        private void BuildShellContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-shell " + (_isMobile ? "app-shell--mobile" : "app-shell--desktop"));
            // Flipping _isMobile swaps the layout component type, so the previous layout and its
            // component state are discarded.
            if (_isMobile)
            {
                builder.OpenComponent<MobileLayout>(2);
                builder.AddComponentParameter(3, "BodyContent", BodyContent);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DesktopLayout>(4);
                builder.AddComponentParameter(5, "BodyContent", BodyContent);
                builder.CloseComponent();
            }
            builder.OpenComponent<AssistantHost>(6);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// JS interop is only attempted after the first render. The viewport is read first, then
        /// the password and expiry check runs, then update setup, and the setup check is started
        /// last.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }

            // Set before the try, so it is true even when interop fails; DisposeAsync also
            // requires _jsInitialized before it unregisters.
            _jsAvailable = true;
            _dotNetRef = DotNetObjectReference.Create(this);

            try
            {
                var width = await JSRuntime.InvokeAsync<int>("appShell.getViewportWidth");
                // The threshold is shared with WindowResized: a width of 959 selects mobile and
                // 960 selects desktop.
                _isMobile = width < 960;
                // Hands JS the object reference it uses to call WindowResized.
                await JSRuntime.InvokeVoidAsync("appShell.registerResizeHandler", _dotNetRef);
                _jsInitialized = true;
                StateHasChanged();
            }
            catch (JSDisconnectedException)
            {
                // JS interop not available — safe to ignore.
            }
            catch (TaskCanceledException)
            {
                // Circuit tore down before JS returned — safe to ignore.
            }

            // Awaited so its dialogs are already in _startupDialogs when CheckSetupAsync snapshots
            // the list.
            await CheckMustSetPasswordAsync();
            await InitializeAppUpdateAsync();
            // Not awaited, because waiting on open dialogs' results would otherwise hold
            // OnAfterRenderAsync until the user closes them.
            _ = CheckSetupAsync();
        }

        private async Task InitializeAppUpdateAsync()
        {
            try
            {
                // Attached before InitializeAsync so a readiness event raised during
                // initialization is not missed. If initialization throws, the handler stays
                // attached until dispose.
                AppUpdateService.OnUpdateReady += HandleUpdateReady;
                await AppUpdateService.InitializeAsync();
            }
            catch
            {
                // Update check is best-effort.
            }
        }

        private void HandleUpdateReady()
        {
            _ = InvokeAsync(StateHasChanged);
        }

        private async Task CheckMustSetPasswordAsync()
        {
            try
            {
                // A thrown exception or a null or failed result leaves both prompts unshown.
                var result = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<MeResponse>>("api/auth/Me");
                // Counts as expired only on a successful response whose Data flag is true; null
                // Data counts as not expired.
                var subscriptionExpired = result?.IsSuccess == true && result.Data?.SubscriptionExpired == true;
                if (subscriptionExpired)
                    SubscriptionState.RaiseExpired();
                if (result?.IsSuccess == true && result.Data?.MustSetPassword == true)
                {
                    // The password dialog cannot be dismissed with Escape or a backdrop click.
                    var options = new DialogOptions
                    {
                        CloseOnEscapeKey = false,
                        BackdropClick = false,
                        MaxWidth = MaxWidth.ExtraSmall,
                        FullWidth = true
                    };
                    // ShowAsync returns once the dialog is shown, not when it closes, so the renew
                    // dialog below can open right after this one.
                    _startupDialogs.Add(await DialogService.ShowAsync<SetPasswordDialog>("Set Your Password", options));
                }
                if (subscriptionExpired && !_renewPromptShown)
                {
                    _renewPromptShown = true;
                    _startupDialogs.Add(await ShowRenewDialogAsync());
                }
            }
            catch
            {
                // Auth check is best-effort.
            }
        }

        /// <summary>
        /// Parses the day count from '|'-separated parts, and the first valid "days:" part wins.
        /// For example, "Plan ending|days:5" gives 5, "DAYS:3" gives 3 because the prefix match
        /// ignores case, and "days:abc" or a null warning leaves -1.
        /// </summary>
        private void HandleSubscriptionWarning(string? warning)
        {
            _subscriptionWarning = warning;

            _subscriptionDaysRemaining = -1;
            if (!string.IsNullOrWhiteSpace(warning))
            {
                foreach (var part in warning.Split('|'))
                {
                    if (part.StartsWith("days:", StringComparison.OrdinalIgnoreCase)
                        && int.TryParse(part[5..], out var days))
                    {
                        _subscriptionDaysRemaining = days;
                        break;
                    }
                }
            }

            _ = InvokeAsync(StateHasChanged);
        }

        private void HandleSubscriptionExpired()
        {
            _subscriptionExpired = true;
            _ = InvokeAsync(StateHasChanged);
        }

        private void HandleSubscriptionRestored()
        {
            _subscriptionExpired = false;
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Awaits only the showing of the dialog, not its result, and does not set
        /// _renewPromptShown.
        /// </summary>
        internal async Task OpenRenewDialogAsync()
        {
            await ShowRenewDialogAsync();
        }

        private Task<IDialogReference> ShowRenewDialogAsync()
        {
            // Unlike the password dialog, this one can be dismissed with Escape or a backdrop
            // click.
            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Medium,
                FullWidth = true,
                CloseOnEscapeKey = true,
                BackdropClick = true
            };
            return DialogService.ShowAsync<RenewSubscriptionDialog>("Renew or Upgrade Plan", options);
        }

        // ── Store / onboarding setup check ──────────────────────────────────
        // Open the store setup dialog in onboarding mode when the owner's
        // shop hasn't been configured yet.
        private async Task CheckSetupAsync()
        {
            // The flag is set before any await, so a repeat call returns at once even while the
            // first check is still running.
            if (_setupChecked)
            {
                return;
            }

            _setupChecked = true;

            try
            {
                // Don't race a second open dialog (e.g. over the password
                // gate) — wait for earlier startup dialogs to close first.
                foreach (var prior in _startupDialogs.ToList())
                {
                    try
                    {
                        // Completes when the dialog closes. The loop walks a ToList snapshot, so
                        // dialogs added later are not awaited.
                        await prior.Result;
                    }
                    catch
                    {
                        // Dismissed/errored — proceed regardless.
                    }
                }

                // Three gates, each returning silently on failure: an authenticated user, the
                // "StoreFeature.Edit" policy, and a successful status response with NeedsSetup
                // true.
                var auth = await AuthStateProvider.GetAuthenticationStateAsync();
                if (auth.User.Identity?.IsAuthenticated != true)
                {
                    return;
                }

                var canEdit = await AuthorizationService.AuthorizeAsync(auth.User, "StoreFeature.Edit");
                if (!canEdit.Succeeded)
                {
                    return;
                }

                var setup = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<Domain.DTOs.StoreSetupStatus>>("api/store/SetupStatus");
                if (setup?.IsSuccess != true || setup.Data?.NeedsSetup != true)
                {
                    return;
                }

                // Opened through InvokeAsync so the dialog is shown on the component's dispatcher
                // after the chain of awaits above.
                await InvokeAsync(() =>
                {
                    var parameters = new DialogParameters<StoreSetupDialog>
                    {
                        { x => x.Mode, SetupMode.Onboarding }
                    };
                    return DialogService.ShowAsync<StoreSetupDialog>("Set up your shop", parameters, StoreSetupDialog.Options(SetupMode.Onboarding));
                });
            }
            catch
            {
                // Setup check is best-effort.
            }
        }

        private void HandlePlanChanged()
        {
            // Silently pull a fresh token in the background so the new
            // plan's limits apply immediately.
            _ = RefreshTokenSilentlyAsync();
        }

        /// <summary>
        /// Posts an empty body. Only a non-blank token is saved; the auth provider is then notified
        /// only if it is a CustomAuthenticationStateProvider, otherwise the token is just stored.
        /// </summary>
        private async Task RefreshTokenSilentlyAsync()
        {
            try
            {
                var response = await ApiService.PostAsync<Domain.DTOs.APIResponseDTO<string>>(
                    "api/auth/RefreshToken",
                    new { });

                if (response?.IsSuccess == true && !string.IsNullOrWhiteSpace(response.Data))
                {
                    await StorageService.SaveTokenAsync(response.Data);
                    (AuthStateProvider as CustomAuthenticationStateProvider)?.NotifyUserAuthentication(response.Data);
                }
            }
            catch
            {
                // Silent refresh is best-effort — the existing token still works.
            }
        }

        /// <summary>
        /// Either property missing from the response leaves it false.
        /// </summary>
        private sealed class MeResponse
        {
            public bool MustSetPassword { get; set; }
            public bool SubscriptionExpired { get; set; }
        }

        /// <summary>
        /// Calls StateHasChanged directly, so callers must already be on the component's
        /// dispatcher. The banner stays cleared until the next OnWarning event.
        /// </summary>
        internal void DismissWarning()
        {
            _subscriptionWarning = null;
            _subscriptionDaysRemaining = -1;
            StateHasChanged();
        }

        /// <summary>
        /// Performs a full browser reload rather than an in-app navigation.
        /// </summary>
        private Task ExecuteNativePullRefreshAsync()
        {
            return InvokeAsync(() => NavigationManager.Refresh(forceReload: true));
        }

        /// <summary>
        /// Re-renders only when the width crosses 960. For example, going from 1200 to 1000 does
        /// nothing, while going from 1000 to 800 switches to the mobile layout.
        /// </summary>
        [JSInvokable]
        public Task WindowResized(int width)
        {
            var isMobile = width < 960;

            if (_isMobile != isMobile)
            {
                _isMobile = isMobile;
                StateHasChanged();
            }

            return Task.CompletedTask;
        }

        public async ValueTask DisposeAsync()
        {
            // Clears the static hook only when its delegate targets this shell, so a newer shell's
            // hook survives this one being disposed.
            if (ReferenceEquals(HybridPullRefreshBridge.RefreshFromBlazorAsync?.Target, this))
                HybridPullRefreshBridge.RefreshFromBlazorAsync = null;
            AppUpdateService.OnUpdateReady -= HandleUpdateReady;
            SubscriptionState.OnWarning -= HandleSubscriptionWarning;
            SubscriptionState.OnExpired -= HandleSubscriptionExpired;
            SubscriptionState.OnExpiredCleared -= HandleSubscriptionRestored;
            SubscriptionState.OnPlanChanged -= HandlePlanChanged;

            // Unregisters only after a successful registration; the finally block resets the flag,
            // so a second dispose skips this step.
            if (_jsAvailable && _jsInitialized)
            {
                try
                {
                    await JSRuntime.InvokeVoidAsync("appShell.unregisterResizeHandler");
                }
                catch (JSDisconnectedException)
                {
                    // Circuit already gone — safe to ignore.
                }
                catch (TaskCanceledException)
                {
                    // Circuit torn down before JS returned — safe to ignore.
                }
                finally
                {
                    _jsInitialized = false;
                }
            }

            // Disposed after unregistering so JS holds no live reference back to this shell.
            _dotNetRef?.Dispose();
            _dotNetRef = null;
        }
    }
}
