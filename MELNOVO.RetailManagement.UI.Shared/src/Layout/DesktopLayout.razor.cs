/*
 * Builds the desktop application shell by hand with RenderTreeBuilder: a collapsible sidebar
 * holding NavMenu, a top bar with search trigger, quick links, a welcome badge and profile menu,
 * and a main area that wraps the routed BodyContent in an ErrorBoundary. The few private fields
 * (sidebar state, search state, welcome text, boundary reference) are the only state; click
 * handlers flip them and the next render reads them. The welcome text is computed once during
 * initialization and again on every authentication change, optionally replacing the user's name
 * with a store name fetched over the API. Dispose must run to drop the authentication-event
 * subscription taken in OnInitializedAsync.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.Subscription;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Layout
{
    /// <summary>
    /// Layout component that emits its whole markup from BuildRenderTree, which is split across
    /// BuildTopbar and BuildMainContent; it implements IDisposable so the renderer calls Dispose
    /// when the layout is torn down.
    /// </summary>
    public class DesktopLayout : BaseComponent, IDisposable
    {
        [Parameter]
        public RenderFragment? BodyContent { get; set; }

        /// <summary>
        /// Attribute name with no value, written onto every element and into every raw markup
        /// string, so that all emitted elements carry the same marker that the scoped stylesheet
        /// rules select on; an element missing it would lose those styles.
        /// </summary>
        private const string CssScope = "b-f3zd69am8w";

        private bool _isSearchOpen;
        private bool _isSidebarCollapsed;
        /// <summary>
        /// Shown both as the visible welcome text and as the tooltip of the welcome block; reset to
        /// this default whenever the user is not authenticated.
        /// </summary>
        private string? _welcomeTitle = "Welcome";
        private string _welcomeAvatarLetter = "U";
        /// <summary>
        /// Set by the reference capture in BuildMainContent, so it stays null until the first
        /// render completes.
        /// </summary>
        private ErrorBoundary? _errorBoundary;

        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IAppInfo AppInfoService { get; set; } = null!;
        [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

        /// <summary>
        /// Calls a global page script function by name; if the page does not define
        /// appShell.openAssistant the interop call throws a JSException.
        /// </summary>
        private async Task OpenAssistant()
        {
            await JsRuntime.InvokeVoidAsync("appShell.openAssistant");
        }

        private void OpenSearchOverlay()
        {
            _isSearchOpen = true;
        }

        /// <summary>
        /// Clears the boundary's caught error so it renders ChildContent again instead of
        /// ErrorContent; the null-conditional covers a click arriving before the reference capture
        /// has run.
        /// </summary>
        private void RecoverPage()
        {
            _errorBoundary?.Recover();
            StateHasChanged();
        }

        private void ToggleSidebar()
        {
            _isSidebarCollapsed = !_isSidebarCollapsed;
            StateHasChanged();
        }

        /// <summary>
        /// Does not call StateHasChanged itself, because both callers are EventCallbacks created
        /// with this component as receiver, which re-render it once the handler completes.
        /// </summary>
        private Task CloseSearchAsync()
        {
            _isSearchOpen = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The welcome text is loaded before subscribing, so the first render already shows it and
        /// a change event cannot interleave with the initial load.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await RefreshWelcomeAsync();
            AuthStateProvider.AuthenticationStateChanged += OnAuthenticationStateChanged;
        }

        /// <summary>
        /// The provider may raise this event outside the renderer's synchronization context, so the
        /// refresh and StateHasChanged are marshalled through InvokeAsync; the passed task is
        /// ignored because RefreshWelcomeAsync asks the provider again.
        /// </summary>
        private async void OnAuthenticationStateChanged(Task<AuthenticationState> _)
        {
            await InvokeAsync(async () =>
            {
                await RefreshWelcomeAsync();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Derives the avatar letter and the welcome title from the current principal. Anonymous
        /// users get the defaults and no API call. For an authenticated user the display part is
        /// the store name when one can be fetched, otherwise the given name claim, otherwise the
        /// identity name. Example: name "operator", no given name and no store claim gives avatar
        /// "O" and title "Welcome, operator".
        /// </summary>
        private async Task RefreshWelcomeAsync()
        {
            var state = await AuthStateProvider.GetAuthenticationStateAsync();
            var user = state.User;
            if (user.Identity?.IsAuthenticated != true)
            {
                _welcomeTitle = "Welcome";
                _welcomeAvatarLetter = "U";
                return;
            }

            // When the trimmed identity name is null or empty, the avatar letter is left
            // unchanged, so it keeps whatever value an earlier refresh or the field initializer
            // set.
            var userNameClaim = user.Identity?.Name?.Trim();
            if (!string.IsNullOrEmpty(userNameClaim))
                _welcomeAvatarLetter = char.ToUpperInvariant(userNameClaim[0]).ToString();

            var given = user.FindFirst(ClaimTypes.GivenName)?.Value?.Trim();
            // Name choice: a non-empty given name wins; otherwise an identity name containing '@'
            // keeps only the text before the first '@', and any other identity name is used as is.
            // Only a null identity name becomes "User", since ?? does not replace an empty string,
            // so an empty name yields "Welcome, ".
            var nameFallback = string.IsNullOrEmpty(given)
                ? (userNameClaim is not null && userNameClaim.Contains('@', StringComparison.Ordinal)
                    ? userNameClaim.Split('@')[0]
                    : userNameClaim) ?? "User"
                : given;

            string? storeName = null;
            // The store lookup runs only when the StoreId claim exists and parses as a Guid; a
            // missing or malformed claim goes straight to the name fallback.
            if (Guid.TryParse(user.FindFirst("StoreId")?.Value, out var storeId))
            {
                try
                {
                    // A failed response, a null Data or a blank StoreName leaves storeName null,
                    // and any thrown exception is swallowed by the catch below, so in each of
                    // these cases the title falls back to the person's name.
                    var storeResp = await ApiService.GetAsync<ResponseModel<GetStore>>($"api/store/ViewStoreDetail/{storeId}");
                    if (storeResp?.IsSuccess == true)
                    {
                        var sn = storeResp.Data?.StoreName;
                        if (!string.IsNullOrWhiteSpace(sn))
                            storeName = sn.Trim();
                    }
                }
                catch
                {
                    // Offline or API unavailable - use claim-based fallback.
                }
            }

            // The store name, when found, takes precedence over the person's name in the title;
            // the avatar letter still comes from the identity name.
            var display = !string.IsNullOrEmpty(storeName) ? storeName : nameFallback;
            _welcomeTitle = "Welcome, " + display;
        }

        /// <summary>
        /// Removes the handler added in OnInitializedAsync; without it the provider would keep
        /// calling into this component after it is disposed.
        /// </summary>
        public void Dispose()
        {
            AuthStateProvider.AuthenticationStateChanged -= OnAuthenticationStateChanged;
        }

        /// <summary>
        /// Sequence numbers are hard-coded constants tied to each source position so the diffing
        /// algorithm can match frames between renders. They are unique across this method and both
        /// helpers, and the ones inside conditional blocks must stay distinct from their
        /// neighbours; reusing a number elsewhere would confuse the diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "app-content-desktop d-flex");
            builder.AddAttribute(2, CssScope);

            builder.OpenElement(3, "aside");
            // The "collapsed" class and the Collapsed parameter come from the same field, so the
            // sidebar width and NavMenu's own layout always switch together.
            builder.AddAttribute(4, "class", "desktop-sidebar border-end bg-white " + (_isSidebarCollapsed ? "collapsed" : string.Empty));
            builder.AddAttribute(5, CssScope);
            builder.OpenComponent<NavMenu>(6);
            builder.AddComponentParameter(7, "Collapsed", _isSidebarCollapsed);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(9, "section");
            builder.AddAttribute(10, "class", "desktop-main-wrapper flex-grow-1 d-flex flex-column");
            builder.AddAttribute(11, CssScope);

            BuildTopbar(builder);

            // Placed between the top bar and the main area, inside the main wrapper section.
            builder.OpenComponent<MandatoryUpdateOverlay>(110);
            builder.CloseComponent();

            BuildMainContent(builder);

            builder.CloseElement();

            // The backdrop exists only while search is open; clicking it closes the search through
            // the same handler the overlay's OnClose uses.
            if (_isSearchOpen)
            {
                builder.OpenElement(147, "div");
                builder.AddAttribute(148, "class", "desktop-search-backdrop");
                builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSearchAsync));
                builder.AddAttribute(150, CssScope);
                builder.CloseElement();
            }

            // The overlay is always rendered and only its Visible parameter changes, so its
            // component instance persists across open and close instead of being recreated each
            // time.
            builder.OpenComponent<GlobalSearchOverlay>(151);
            builder.AddComponentParameter(152, "Visible", _isSearchOpen);
            builder.AddComponentParameter(153, "OnClose", EventCallback.Factory.Create(this, CloseSearchAsync));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Emits the top bar: sidebar toggle and optional brand, the search trigger, then the
        /// action group. Static parts are raw markup strings, which the diff treats as one unit and
        /// replaces only when the string changes.
        /// </summary>
        private void BuildTopbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(12, "header");
            builder.AddAttribute(13, "class", "desktop-topbar border-bottom bg-white");
            builder.AddAttribute(14, CssScope);
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "container-fluid px-2 py-1 g-0");
            builder.AddAttribute(17, CssScope);
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "desktop-topbar-inner d-flex align-items-center w-100 gap-2");
            builder.AddAttribute(20, CssScope);

            // Sidebar toggle and brand
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "d-flex align-items-center gap-2 flex-shrink-0");
            builder.AddAttribute(23, CssScope);
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "btn btn-link p-2 d-flex align-items-center justify-content-center sidebar-toggle border-0 text-decoration-none");
            builder.AddAttribute(27, "title", "Toggle Sidebar");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSidebar));
            builder.AddAttribute(29, "style", "width: 40px; height: 40px;");
            builder.AddAttribute(30, CssScope);
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "material-symbols-outlined");
            builder.AddAttribute(33, CssScope);
            // The icon name reflects the state the click will leave: "menu_open" while collapsed,
            // "menu" while expanded.
            builder.AddContent(34, _isSidebarCollapsed ? "menu_open" : "menu");
            builder.CloseElement();
            builder.CloseElement();

            // The logo and version line appear in the top bar only while the sidebar is collapsed.
            if (_isSidebarCollapsed)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "d-flex flex-column align-items-start");
                builder.AddAttribute(37, CssScope);
                builder.AddMarkupContent(38, "<img src=\"_content/MELNOVO.RetailManagement.UI.Shared/valleria-logo.png\" alt=\"ValleRia\" class=\"desktop-topbar-brand d-none d-sm-inline\" style=\"height:36px;width:140px;object-fit:contain;\" " + CssScope + ">");
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "text-muted d-none d-sm-inline");
                builder.AddAttribute(41, "style", "font-size:0.65rem;line-height:1;margin-top:1px;");
                builder.AddAttribute(42, CssScope);
                builder.AddContent(43, "by Northwind Labs v");
                builder.AddContent(44, AppInfoService.VersionString);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Search trigger
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "desktop-topbar-search d-flex justify-content-center align-items-center flex-grow-1");
            builder.AddAttribute(48, CssScope);
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "desktop-search-trigger input-group border rounded-pill overflow-hidden w-100");
            builder.AddAttribute(51, "role", "button");
            builder.AddAttribute(52, "tabindex", "0");
            builder.AddAttribute(53, "aria-label", "Open search");
            // Both click and mousedown open the overlay; setting the flag twice is harmless
            // because it only ever becomes true here.
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSearchOverlay));
            builder.AddAttribute(55, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSearchOverlay));
            builder.AddAttribute(56, CssScope);
            builder.AddMarkupContent(57,
                "<span class=\"input-group-text bg-transparent border-0\" " + CssScope + "><span class=\"material-symbols-outlined\" " + CssScope + ">search</span></span>"
                + "<input class=\"form-control border-0 bg-transparent\" type=\"text\" placeholder=\"Search invoice/customer...\" readonly aria-readonly=\"true\" " + CssScope + ">");
            builder.CloseElement();
            builder.CloseElement();

            // Actions
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "desktop-topbar-actions d-flex align-items-center justify-content-end gap-2 ms-md-auto flex-shrink-0");
            builder.AddAttribute(61, CssScope);
            // Quick actions are plain links, so navigation happens through the router's link
            // handling rather than a C# handler; they are hidden below the md breakpoint by the
            // d-none d-md-inline-flex classes.
            builder.AddMarkupContent(62,
                "<a href=\"/sales/new?type=1\" class=\"btn btn-sm btn-primary desktop-quick-action d-none d-md-inline-flex align-items-center gap-1\" " + CssScope + ">"
                + "<span class=\"material-symbols-outlined\" style=\"font-size: 18px;\" " + CssScope + ">add</span> "
                + "<span " + CssScope + ">New Sale</span></a>");
            builder.AddMarkupContent(63,
                "<a href=\"/purchases/new?type=1\" class=\"btn btn-sm btn-secondary desktop-quick-action d-none d-md-inline-flex align-items-center gap-1\" " + CssScope + ">"
                + "<span class=\"material-symbols-outlined\" style=\"font-size: 18px;\" " + CssScope + ">shopping_cart</span> "
                + "<span " + CssScope + ">New Purchase</span></a>");

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "desktop-topbar-welcome d-flex align-items-start gap-2");
            // The same welcome string is used as tooltip and visible text, so both update together
            // when RefreshWelcomeAsync changes it.
            builder.AddAttribute(66, "title", _welcomeTitle);
            builder.AddAttribute(67, CssScope);
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "desktop-topbar-avatar-sm rounded-circle bg-danger text-white d-inline-flex align-items-center justify-content-center flex-shrink-0 fw-semibold user-select-none");
            builder.AddAttribute(70, CssScope);
            builder.AddContent(71, _welcomeAvatarLetter);
            builder.CloseElement();
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "desktop-topbar-welcome-text text-body-secondary small");
            builder.AddAttribute(75, CssScope);
            builder.AddContent(76, _welcomeTitle);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "type", "button");
            builder.AddAttribute(80, "class", "btn btn-link p-2 d-flex align-items-center justify-content-center border rounded-circle text-decoration-none flex-shrink-0");
            builder.AddAttribute(81, "title", "Ask ValleRia AI");
            builder.AddAttribute(82, "aria-label", "Ask ValleRia AI");
            builder.AddAttribute(83, "style", "width: 40px; height: 40px;");
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAssistant));
            builder.AddAttribute(85, CssScope);
            builder.AddMarkupContent(86, "<span class=\"material-symbols-outlined\" " + CssScope + ">smart_toy</span>");
            builder.CloseElement();

            builder.AddMarkupContent(88,
                "<a href=\"/help\" class=\"btn btn-link p-2 d-flex align-items-center justify-content-center border rounded-circle text-decoration-none flex-shrink-0\" title=\"Help &amp; Support\" style=\"width: 40px; height: 40px;\" " + CssScope + ">"
                + "<span class=\"material-symbols-outlined\" " + CssScope + ">help_outline</span></a>");

            // Profile dropdown
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "dropdown flex-shrink-0");
            builder.AddAttribute(91, CssScope);
            // The dropdown is opened by Bootstrap's data-bs-toggle script, not by Blazor; the
            // button id must match the aria-labelledby value on the menu list below.
            builder.AddMarkupContent(92,
                "<button class=\"btn btn-link p-2 d-flex align-items-center justify-content-center border rounded-circle text-decoration-none\" type=\"button\" id=\"profileDropdown\" data-bs-toggle=\"dropdown\" aria-expanded=\"false\" style=\"width: 40px; height: 40px;\" " + CssScope + ">"
                + "<span class=\"material-symbols-outlined\" " + CssScope + ">person</span></button>");
            builder.OpenElement(93, "ul");
            builder.AddAttribute(94, "class", "dropdown-menu dropdown-menu-end");
            builder.AddAttribute(95, "aria-labelledby", "profileDropdown");
            builder.AddAttribute(96, CssScope);
            builder.AddMarkupContent(97, "<li " + CssScope + "><a class=\"dropdown-item\" href=\"/profile\" " + CssScope + "><span class=\"material-symbols-outlined\" style=\"font-size: 18px; margin-right: 8px;\" " + CssScope + ">person</span>Profile</a></li>");
            builder.AddMarkupContent(98, "<li " + CssScope + "><hr class=\"dropdown-divider\" " + CssScope + "></li>");
            builder.AddMarkupContent(99, "<li " + CssScope + "><a class=\"dropdown-item\" href=\"/logout\" " + CssScope + "><span class=\"material-symbols-outlined\" style=\"font-size: 18px; margin-right: 8px;\" " + CssScope + ">logout</span>Logout</a></li>");
            builder.AddMarkupContent(100, "<li " + CssScope + "><hr class=\"dropdown-divider\" " + CssScope + "></li>");
            builder.OpenElement(101, "li");
            builder.AddAttribute(102, CssScope);
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "dropdown-item-text text-muted");
            builder.AddAttribute(105, "style", "font-size: 0.75rem;");
            builder.AddAttribute(106, CssScope);
            builder.AddContent(107, "ValleRia v");
            // Version text is read from AppInfoService on every render, the same source as the
            // brand line shown when the sidebar is collapsed.
            builder.AddContent(108, AppInfoService.VersionString);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the actions group; the three closes after it end the inner flex row, the
            // container div and the header opened at the start of this method.
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits the scrolling main area: the update and subscription banners sit above an
        /// ErrorBoundary around BodyContent, so a failure in page content replaces only the page
        /// region while the shell stays usable.
        /// </summary>
        private void BuildMainContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(112, "main");
            builder.AddAttribute(113, "class", "flex-grow-1 overflow-auto p-2");
            builder.AddAttribute(114, CssScope);

            builder.OpenComponent<AppUpdateBanner>(115);
            builder.CloseComponent();

            builder.OpenComponent<SubscriptionExpiredBanner>(117);
            builder.CloseComponent();

            builder.OpenComponent<ErrorBoundary>(119);
            // ChildContent renders the layout's BodyContent parameter; when it is null nothing is
            // added.
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(content => content.AddContent(121, BodyContent)));
            // ErrorContent shows the caught exception's Message with a Retry button wired to
            // RecoverPage and a Home link; the Retry handler is created with this layout as
            // receiver, so the layout re-renders after recovery.
            builder.AddAttribute(122, "ErrorContent", (RenderFragment<Exception>)(ex => error =>
            {
                error.OpenElement(123, "div");
                error.AddAttribute(124, "class", "d-flex flex-column align-items-center justify-content-center gap-3 py-5 text-center");
                error.AddAttribute(125, CssScope);
                error.AddMarkupContent(126, "<span class=\"material-symbols-outlined text-danger\" style=\"font-size:48px\" " + CssScope + ">error</span>");
                error.OpenElement(127, "div");
                error.AddAttribute(128, CssScope);
                error.AddMarkupContent(129, "<h5 class=\"mb-1\" " + CssScope + ">Something went wrong</h5>");
                error.OpenElement(130, "p");
                error.AddAttribute(131, "class", "text-muted mb-0");
                error.AddAttribute(132, "style", "font-size:0.85rem");
                error.AddAttribute(133, CssScope);
                error.AddContent(134, ex.Message);
                error.CloseElement();
                error.CloseElement();
                error.OpenElement(136, "div");
                error.AddAttribute(137, "class", "d-flex gap-2");
                error.AddAttribute(138, CssScope);
                error.OpenElement(139, "button");
                error.AddAttribute(140, "class", "btn btn-primary btn-sm");
                error.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecoverPage));
                error.AddAttribute(142, CssScope);
                error.AddContent(143, "Retry");
                error.CloseElement();
                error.AddMarkupContent(145, "<a class=\"btn btn-outline-secondary btn-sm\" href=\"/\" " + CssScope + ">Home</a>");
                error.CloseElement();
                error.CloseElement();
            }));
            // Captures the boundary instance after rendering so RecoverPage can call Recover on
            // it; the capture runs on each render and overwrites the field with the current
            // instance.
            builder.AddComponentReferenceCapture(146, value => _errorBoundary = (ErrorBoundary)value);
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
