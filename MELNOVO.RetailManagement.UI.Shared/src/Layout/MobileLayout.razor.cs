/*
 * Renders the mobile app shell: a header of action buttons, the routed page body inside an error
 * boundary, a bottom navigation bar, a "More" bottom sheet built from a static menu table, and a
 * global search overlay. Two flags, one for the More sheet and one for search, are the shared
 * state. Click handlers flip them, and Blazor re-renders after each event callback. OnInitialized
 * subscribes to navigation changes and to the nav service's More request, and either source can
 * also change the flags. Dispose must remove both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.Subscription;
using MELNOVO.RetailManagement.UI.Shared.Services;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

/// <summary>
/// Mobile layout with minimal header and bottom navigation bar.
/// </summary>
public class MobileLayout : BaseComponent, IDisposable
{
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private MobileNavService MobileNavService { get; set; } = null!;
    [Inject] private IAppInfo AppInfoService { get; set; } = null!;
    /// <summary>
    /// Rendered as the ErrorBoundary's child content, so an exception thrown while rendering the
    /// page is caught there and the header and bottom bar stay on screen.
    /// </summary>
    [Parameter] public RenderFragment? BodyContent { get; set; }

    /// <summary>
    /// Decides whether RenderMoreMenu adds the sheet to the tree and whether the More button looks
    /// active. Every handler that sets it true also clears the search flag, so the two overlays are
    /// not open together.
    /// </summary>
    private bool _isMoreMenuOpen = false;
    /// <summary>
    /// Passed to GlobalSearchOverlay as its Visible parameter. The overlay component is always
    /// rendered, and only this value changes.
    /// </summary>
    private bool _isSearchOpen = false;
    /// <summary>
    /// Set by the component reference capture in BuildRenderTree, so it stays null until the first
    /// render completes. That is why RecoverPage uses a null-conditional call.
    /// </summary>
    private ErrorBoundary? _errorBoundary;

    /// <summary>
    /// Shared by every instance because it is static. Groups and items render in list order.
    /// Several entries lead to the same page and differ only in the type query value, for example
    /// "/sales/new?type=1" and "/sales/new?type=2".
    /// </summary>
    private static readonly List<MoreMenuGroup> MoreMenuGroups = new()
    {
        new MoreMenuGroup("Parties",
        [
            new MoreMenuItem("Party Details", "/customers", "groups", "sheet-icon-warning"),
            new MoreMenuItem("Add Party", "/parties/new", "person_add", "sheet-icon-primary")
        ]),
        new MoreMenuGroup("Items",
        [
            new MoreMenuItem("Items/Services List", "/products", "inventory_2", "sheet-icon-danger"),
            new MoreMenuItem("Add Item", "/products/new", "add_box", "sheet-icon-success"),
            new MoreMenuItem("Manage Categories", "/categories", "category", "sheet-icon-muted"),
            new MoreMenuItem("Manage Units", "/items/units", "scale", "sheet-icon-muted"),
            new MoreMenuItem("Barcodes", "/products/bulk-barcodes", "qr_code", "sheet-icon-muted")
        ]),
        new MoreMenuGroup("Sales",
        [
            new MoreMenuItem("Sale Invoices", "/sales", "receipt_long", "sheet-icon-info"),
            new MoreMenuItem("New Tax Invoice", "/sales/new?type=1", "post_add", "sheet-icon-primary"),
            new MoreMenuItem("Proforma Invoices", "/proforma-invoices", "list_alt", "sheet-icon-muted"),
            new MoreMenuItem("New Proforma Invoice", "/sales/new?type=0", "description", "sheet-icon-muted"),
            new MoreMenuItem("New Credit Note / Return", "/sales/new?type=2", "assignment_return", "sheet-icon-muted"),
            new MoreMenuItem("Payment In", "/sales/payment-in", "payments", "sheet-icon-muted")
        ]),
        new MoreMenuGroup("Purchases",
        [
            new MoreMenuItem("Purchase Bills", "/purchases", "shopping_cart", "sheet-icon-success"),
            new MoreMenuItem("New Purchase Invoice", "/purchases/new?type=1", "note_add", "sheet-icon-warning"),
            new MoreMenuItem("Purchase Orders", "/purchase-orders", "list_alt", "sheet-icon-muted"),
            new MoreMenuItem("New Purchase Order", "/purchases/new?type=0", "description", "sheet-icon-muted"),
            new MoreMenuItem("Purchase Returns", "/purchase-returns", "list_alt", "sheet-icon-muted"),
            new MoreMenuItem("New Purchase Return", "/purchases/new?type=2", "assignment_return", "sheet-icon-muted"),
            new MoreMenuItem("Payment Out", "/purchases/payment-out", "payment", "sheet-icon-muted")
        ]),
        new MoreMenuGroup("Expenses & Marketing",
        [
            new MoreMenuItem("Expenses", "/expenses", "payments", "sheet-icon-danger"),
            new MoreMenuItem("Marketing", "/marketing", "campaign", "sheet-icon-info")
        ]),
        new MoreMenuGroup("Accounting",
        [
            new MoreMenuItem("Chart of Accounts", "/accounts", "account_balance_wallet", "sheet-icon-muted"),
            new MoreMenuItem("Journal Entries", "/journal-entries", "receipt_long", "sheet-icon-muted"),
            new MoreMenuItem("Trial Balance", "/accounting/trial-balance", "balance", "sheet-icon-muted"),
            new MoreMenuItem("Profit & Loss", "/accounting/profit-loss", "insights", "sheet-icon-muted"),
            new MoreMenuItem("Balance Sheet", "/accounting/balance-sheet", "assessment", "sheet-icon-muted")
        ]),
        new MoreMenuGroup("Reports",
        [
            new MoreMenuItem("Sales Report", "/reports/Sale", "point_of_sale", "sheet-icon-info"),
            new MoreMenuItem("Purchase Report", "/reports/Purchase", "shopping_cart", "sheet-icon-info"),
            new MoreMenuItem("All Transactions", "/reports/AllTransactions", "list", "sheet-icon-info"),
            new MoreMenuItem("Day Book", "/reports/DayBook", "book", "sheet-icon-info"),
            new MoreMenuItem("Party Statement", "/reports/PartyStatement", "description", "sheet-icon-info"),
            new MoreMenuItem("All Parties", "/reports/AllParties", "groups", "sheet-icon-info"),
            new MoreMenuItem("GST Report", "/reports/GSTReport", "receipt_long", "sheet-icon-info")
        ]),
        new MoreMenuGroup("Settings & Admin",
        [
            new MoreMenuItem("Manage Stores", "/stores", "store", "sheet-icon-muted"),
            new MoreMenuItem("Manage Users", "/admin/users", "manage_accounts", "sheet-icon-primary"),
            new MoreMenuItem("Staff", "/coming-soon/staff", "badge", "sheet-icon-primary"),
            new MoreMenuItem("Manage Roles", "/admin/roles", "admin_panel_settings", "sheet-icon-primary"),
            new MoreMenuItem("Settings", "/settings", "settings", "sheet-icon-muted"),
            new MoreMenuItem("Profile", "/profile", "person", "sheet-icon-primary"),
            new MoreMenuItem("Billing History", "/profile/billing", "receipt", "sheet-icon-info"),
            new MoreMenuItem("Manage Subscription", "/subscription/upgrade", "workspace_premium", "sheet-icon-info"),
            new MoreMenuItem("Help", "/help", "help", "sheet-icon-primary"),
            new MoreMenuItem("Logout", "/logout", "logout", "sheet-icon-danger")
        ])
    };

    /// <summary>
    /// Both subscriptions outlive a single render and must be undone in Dispose in the same
    /// pairing.
    /// </summary>
    protected override void OnInitialized()
    {
        NavigationManager.LocationChanged += OnLocationChanged;
        MobileNavService.MoreMenuRequested += HandleMoreMenuRequestedAsync;
    }

    /// <summary>
    /// Navigation closes whatever overlay is open. The early return skips a needless re-render when
    /// nothing is open, including when a handler has already cleared the flags before navigating.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Close open sheets / search overlay when navigating to a new page
        if (!_isMoreMenuOpen && !_isSearchOpen) return;

        _isMoreMenuOpen = false;
        _isSearchOpen = false;
        // This event is not a UI event callback, so the render is scheduled through InvokeAsync on
        // the renderer's context. The returned task is not awaited, so the handler returns before
        // the render runs.
        InvokeAsync(StateHasChanged);
    }

    // Opens the More bottom sheet when requested by the navigation service
    private async Task HandleMoreMenuRequestedAsync()
    {
        // The service may raise the event outside the renderer's context, so the work is
        // marshalled with InvokeAsync. The open check keeps a repeated request from toggling an
        // already open sheet shut. ToggleMoreMenu also closes search. An explicit StateHasChanged
        // is needed because no event callback will trigger one.
        await InvokeAsync(async () =>
        {
            if (!_isMoreMenuOpen)
                await ToggleMoreMenu();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Without unsubscribing, the injected services would keep a reference to this disposed layout
    /// and keep calling into it on every navigation or More request.
    /// </summary>
    public void Dispose()
    {
        NavigationManager.LocationChanged -= OnLocationChanged;
        MobileNavService.MoreMenuRequested -= HandleMoreMenuRequestedAsync;
    }

    private void RefreshPage()
    {
        NavigationManager.Refresh();
    }

    private string GetNavClass(string routePrefix)
    {
        var relativeUri = NavigationManager.Uri.Replace(NavigationManager.BaseUri, "/");
        var isActive = routePrefix == "/"
            ? relativeUri == "/"
            : relativeUri.StartsWith(routePrefix, StringComparison.OrdinalIgnoreCase);

        return isActive ? "bottom-nav-item active" : "bottom-nav-item";
    }

    /// <summary>
    /// The More button is highlighted by the sheet's open state, not by the current route.
    /// </summary>
    private string GetMoreNavClass() => _isMoreMenuOpen ? "bottom-nav-item active" : "bottom-nav-item";

    /// <summary>
    /// Returns a completed task so it fits EventCallback's Func&lt;Task&gt; overload. Search is
    /// cleared before toggling so opening the sheet never leaves the search overlay visible.
    /// </summary>
    private Task ToggleMoreMenu()
    {
        _isSearchOpen = false;
        _isMoreMenuOpen = !_isMoreMenuOpen;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clears the More sheet first for the same reason ToggleMoreMenu clears search.
    /// </summary>
    private Task OpenSearchOverlay()
    {
        _isMoreMenuOpen = false;
        _isSearchOpen = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Flags are cleared before NavigateTo, so OnLocationChanged finds nothing open and returns
    /// early. The event callback's automatic render then removes the sheet.
    /// </summary>
    private Task OpenProfilePage()
    {
        CloseOverlays();
        NavigationManager.NavigateTo("/profile");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Calls the JavaScript function registered as "appShell.openAssistant" by name. That script
    /// must already be loaded, or the call throws a JSException. The overlays are closed first so
    /// the assistant is not drawn under an open sheet.
    /// </summary>
    private async Task OpenAssistant()
    {
        CloseOverlays();
        // Open the AI Assistant through the app shell script
        await JsRuntime.InvokeVoidAsync("appShell.openAssistant");
    }

    /// <summary>
    /// Does not request a render. Callers rely on the render that Blazor runs after an event
    /// callback finishes.
    /// </summary>
    private void CloseOverlays()
    {
        _isMoreMenuOpen = false;
        _isSearchOpen = false;
    }

    /// <summary>
    /// Task-returning wrapper so the same close action can be bound to the backdrop, the sheet's
    /// close button and each sheet link. On a link, the click closes the sheet while the href
    /// performs the navigation.
    /// </summary>
    private Task CloseOverlaysAsync()
    {
        CloseOverlays();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Bound as the overlay's OnClose. It leaves the More sheet untouched and requests a render, so
    /// the overlay receives Visible = false on the next pass.
    /// </summary>
    private Task CloseSearchAsync()
    {
        _isSearchOpen = false;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Recover resets the boundary so it tries ChildContent again on the next render, which
    /// StateHasChanged then triggers. If the page throws again, the error content comes back.
    /// </summary>
    private void RecoverPage()
    {
        _errorBoundary?.Recover();
        StateHasChanged();
    }

    /// <summary>
    /// Sequence numbers are fixed constants tied to their position in the source, which lets the
    /// diff match frames across renders. Conditional blocks keep their own numbers. Under
    /// WebAssembly, OperatingSystem.IsBrowser is true, so the refresh button block (13 to 18) is
    /// skipped while the following numbers stay the same.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-content-mobile d-flex flex-column");

        // Header with logo and action buttons
        builder.OpenElement(2, "header");
        builder.AddAttribute(3, "class", "page-header bg-white border-bottom");
        builder.AddMarkupContent(4, "<img src=\"_content/MELNOVO.RetailManagement.UI.Shared/valleria-logo.png\" alt=\"ValleRia\" class=\"page-title mb-0\" style=\"height:48px;object-fit:contain;\">");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex align-items-center gap-1");

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "mobile-header-btn");
        builder.AddAttribute(10, "aria-label", "Search");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSearchOverlay));
        builder.AddMarkupContent(12, "<span class=\"material-symbols-outlined\">search</span>");
        builder.CloseElement();

        if (!OperatingSystem.IsBrowser())
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "mobile-header-btn");
            builder.AddAttribute(16, "aria-label", "Refresh page");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshPage));
            builder.AddMarkupContent(18, "<span class=\"material-symbols-outlined\">refresh</span>");
            builder.CloseElement();
        }

        builder.AddMarkupContent(19, "<a href=\"/help\" class=\"mobile-header-btn\" aria-label=\"Help and support\"><span class=\"material-symbols-outlined\">help_outline</span></a>");

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "class", "mobile-header-btn mobile-profile-btn");
        builder.AddAttribute(23, "aria-label", "Go to profile");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProfilePage));
        // Passing false explicitly keeps the browser's default click behaviour.
        builder.AddEventPreventDefaultAttribute(25, "onclick", false);
        builder.AddMarkupContent(26, "<span class=\"material-symbols-outlined\">person</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Placed outside main and before it, with no parameters, so it is not clipped by the
        // scrolling content area.
        builder.OpenComponent<MandatoryUpdateOverlay>(27);
        builder.CloseComponent();

        // Main content wrapped in an error boundary
        builder.OpenElement(28, "main");
        builder.AddAttribute(29, "class", "flex-grow-1 px-2 py-2 overflow-auto mobile-main-content");
        builder.OpenComponent<AppUpdateBanner>(30);
        builder.CloseComponent();
        builder.OpenComponent<SubscriptionExpiredBanner>(31);
        builder.CloseComponent();
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "style", "position: relative;");
        builder.OpenComponent<ErrorBoundary>(34);
        // BodyContent is wrapped in a fragment so the boundary owns its rendering and can swap it
        // for ErrorContent when an exception is caught.
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddContent(0, BodyContent)));
        builder.AddAttribute(36, "ErrorContent", (RenderFragment<Exception>)(ex => content => RenderErrorContent(content, ex)));
        // Stores the boundary instance after it renders so RecoverPage can call Recover on it.
        builder.AddComponentReferenceCapture(37, value => _errorBoundary = (ErrorBoundary)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Bottom navigation
        builder.OpenElement(38, "nav");
        builder.AddAttribute(39, "class", "bottom-nav mobile-only");
        builder.AddAttribute(40, "aria-label", "Mobile bottom navigation");
        AddBottomNavLink(builder, 41, "/", "dashboard", "Dashboard");
        AddBottomNavLink(builder, 42, "/sales", "receipt_long", "Sales");
        AddBottomNavLink(builder, 43, "/products", "inventory_2", "Products");

        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "type", "button");
        builder.AddAttribute(46, "class", "bottom-nav-item");
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAssistant));
        builder.AddMarkupContent(48, "<span class=\"material-symbols-outlined bottom-nav-icon\">smart_toy</span>");
        builder.AddMarkupContent(49, "<span class=\"bottom-nav-label\">Assistant</span>");
        builder.CloseElement();

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "type", "button");
        // Recomputed on every render, so the active style follows the sheet flag.
        builder.AddAttribute(52, "class", GetMoreNavClass());
        builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMoreMenu));
        builder.AddMarkupContent(54, "<span class=\"material-symbols-outlined bottom-nav-icon\">expand_less</span>");
        builder.AddMarkupContent(55, "<span class=\"bottom-nav-label\">More</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The sheet exists in the tree only while open. When closed, its backdrop and links are
        // removed entirely rather than hidden.
        if (_isMoreMenuOpen)
        {
            RenderMoreMenu(builder, 56);
        }

        // Always rendered, unlike the More sheet. Visibility is controlled only through the
        // Visible parameter.
        builder.OpenComponent<GlobalSearchOverlay>(57);
        builder.AddComponentParameter(58, "Visible", _isSearchOpen);
        builder.AddComponentParameter(59, "OnClose", EventCallback.Factory.Create(this, CloseSearchAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the boundary's fallback UI. The exception message goes through AddContent, so Blazor
    /// treats it as text, not markup. Retry calls RecoverPage, and Home is a plain link to the
    /// root.
    /// </summary>
    private void RenderErrorContent(RenderTreeBuilder builder, Exception ex)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column align-items-center justify-content-center gap-3 py-4 text-center");
        builder.AddMarkupContent(2, "<span class=\"material-symbols-outlined text-danger\" style=\"font-size:40px\">error</span>");

        builder.OpenElement(3, "div");
        builder.AddMarkupContent(4, "<h6 class=\"mb-1\">Something went wrong</h6>");
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "text-muted mb-0");
        builder.AddAttribute(7, "style", "font-size:0.8rem");
        builder.AddContent(8, ex.Message);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex gap-2");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "btn btn-primary btn-sm");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecoverPage));
        builder.AddContent(14, "Retry");
        builder.CloseElement();
        builder.AddMarkupContent(15, "<a class=\"btn btn-outline-secondary btn-sm\" href=\"/\">Home</a>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// OpenRegion gives the inner elements their own sequence scope, so each call can reuse 0 to 4
    /// while the caller supplies a distinct outer number (41, 42, 43). The icon and label are
    /// inserted as raw markup, so callers pass fixed strings.
    /// </summary>
    private void AddBottomNavLink(RenderTreeBuilder builder, int sequence, string route, string icon, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", GetNavClass(route));
        builder.AddAttribute(2, "href", route);
        builder.AddMarkupContent(3, $"<span class=\"material-symbols-outlined bottom-nav-icon\">{icon}</span>");
        builder.AddMarkupContent(4, $"<span class=\"bottom-nav-label\">{label}</span>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wrapped in a region so the fixed inner numbers do not collide with the layout's own numbers.
    /// Inside the loops, the same numbers (17 to 34) repeat for each group and item without keys,
    /// so the diff matches entries by position. This works because the static table never changes
    /// order.
    /// </summary>
    private void RenderMoreMenu(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mobile-overlay-backdrop");
        // Tapping the dimmed backdrop behind the sheet closes it, the same as the close button.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseOverlaysAsync));
        builder.CloseElement();

        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "mobile-bottom-sheet");
        builder.AddAttribute(5, "aria-label", "More menu");

        builder.OpenElement(6, "header");
        builder.AddAttribute(7, "class", "mobile-sheet-header");
        builder.AddMarkupContent(8, "<h5 class=\"mb-0\">More Options</h5>");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "type", "button");
        builder.AddAttribute(11, "class", "mobile-header-btn");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseOverlaysAsync));
        builder.AddAttribute(13, "aria-label", "Close");
        builder.AddMarkupContent(14, "<span class=\"material-symbols-outlined\">close</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "mobile-sheet-groups");
        foreach (var group in MoreMenuGroups)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "mobile-sheet-group");
            builder.OpenElement(19, "h6");
            builder.AddAttribute(20, "class", "mobile-sheet-group-title");
            builder.AddContent(21, group.Title);
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "mobile-sheet-grid");
            foreach (var item in group.Items)
            {
                builder.OpenElement(24, "a");
                builder.AddAttribute(25, "href", item.Route);
                builder.AddAttribute(26, "class", "mobile-sheet-link");
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseOverlaysAsync));
                builder.OpenElement(28, "span");
                // IconClass from the table is appended to the base class to colour each icon tile.
                builder.AddAttribute(29, "class", "mobile-sheet-icon " + item.IconClass);
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "material-symbols-outlined");
                builder.AddContent(32, item.Icon);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(33, "span");
                builder.AddContent(34, item.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "text-center text-muted py-3");
        builder.AddAttribute(37, "style", "font-size: 0.75rem; border-top: 1px solid #f0f0f0;");
        // The footer joins this prefix with the version string reported by the injected app info
        // service.
        builder.AddContent(38, "ValleRia v");
        builder.AddContent(39, AppInfoService.VersionString);
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// Items is rendered in list order under the group's Title heading.
    /// </summary>
    private sealed record MoreMenuGroup(string Title, List<MoreMenuItem> Items);
    /// <summary>
    /// Icon is a Material Symbols ligature name rendered as text content. IconClass is appended to
    /// the tile's CSS classes.
    /// </summary>
    private sealed record MoreMenuItem(string Label, string Route, string Icon, string IconClass);
}
