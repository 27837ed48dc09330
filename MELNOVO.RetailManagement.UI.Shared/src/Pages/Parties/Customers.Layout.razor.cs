/*
 * Renders the party list page: a header with actions, an optional mobile quick-action menu, two
 * summary cards, a search box with party-type tabs, then the list itself or an empty state. The
 * page reads only component fields here, such as _parties, _selectedParty, _partySummary,
 * _agingAnalysis, _recentSales, _recentPurchases and _partyStatement. Click handlers and pagers
 * change those fields and the next render shows the change. When data is present, the same page is
 * drawn twice: a desktop split view (list on the left, BuildPartyDetailPane on the right) and a
 * mobile virtualized list with a full-screen detail overlay. CSS classes desktop-only and
 * mobile-only decide which of the two is visible. Every event is wired with
 * EventCallback.Factory.Create(this, ...), so this component is the receiver of each click, input
 * and page change.
 */
#pragma warning disable 1591

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    using global::Microsoft.AspNetCore;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Authorization;
    using global::Microsoft.AspNetCore.Components.Forms;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::Microsoft.AspNetCore.Components.Routing;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.AspNetCore.Components.Web.Virtualization;
    using global::Microsoft.JSInterop;
    using global::MudBlazor;
    using global::MELNOVO.RetailManagement.Domain;
    using global::MELNOVO.RetailManagement.Domain.DTOs;
    using global::MELNOVO.RetailManagement.UI.Shared;
    using global::MELNOVO.RetailManagement.UI.Shared.Common;
    using global::MELNOVO.RetailManagement.UI.Shared.Helpers;
    using global::MELNOVO.RetailManagement.UI.Shared.Pages.Parties;
    using global::MELNOVO.RetailManagement.UI.Shared.Pages.Sales;
    using global::MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
    using global::MELNOVO.RetailManagement.UI.Shared.Services;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel.DataAnnotations;
    using global::System.Globalization;
    using global::System.Linq;
    using global::System.Net.Http;
    using global::System.Net.Http.Json;
    using global::System.Threading;
    using global::System.Threading.Tasks;

    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "PartyFeature.View")]
    public partial class Customers : BaseComponent, IDisposable
    {
        /// <summary>
        /// Emits the whole page on every render. The PageTitle and the style block sit outside the
        /// root div opened at sequence 5, and everything else sits inside it until the final
        /// CloseElement. Each Open must be matched by a Close in the same branch. If a close is
        /// moved into or out of an if-block, the frames of every later sibling get the wrong
        /// parent.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle takes its text through ChildContent. The lambda writes to its own builder,
            // so its sequence number 2 only needs to be unique inside that fragment.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Parties")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            // Inline style that gives .dashboard-stat-col a flex of none with !important. This
            // keeps the summary-card columns from stretching inside the scrollable stat row below.
            builder.AddMarkupContent(4, "<style>\r\n    .dashboard-stat-col {\r\n            flex: none !important;\r\n    }\r\n</style>\r\n\r\n");

            // Root container for the page body. Its matching CloseElement is the last statement of
            // this method.
            builder.OpenElement(5, "div");

            // Header with actions
            builder.OpenElement(6, "div");
            // Header row. flex-wrap lets the action buttons drop below the heading on narrow
            // widths, and the heading is written as one static markup block.
            builder.AddAttribute(7, "class", "d-flex justify-content-between align-items-center mb-2 gap-2 flex-wrap");
            builder.AddMarkupContent(8, "<h6 class=\"mb-0 font-weight-medium\">Parties</h6>\r\n        ");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "d-flex flex-wrap gap-2 align-items-center customers-action-wrap");

            // A plain button with no permission check, unlike the SecureButtons after it. It
            // carries the desktop-only class, so on small screens the same action is reached
            // through the quick-action menu.
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "btn btn-success btn-sm desktop-only");
            // The click runs OpenWhatsAppMarketingHub. The callback's receiver is this component,
            // so the event is dispatched through the page and not through any child.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenWhatsAppMarketingHub));
            builder.AddMarkupContent(15, "\r\n                Marketing\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n            ");

            // Bulk Upload uses SecureButton. The page passes it the permission name
            // PartyFeature.Add, the CSS class and the click handler OpenBulkImportDialog as
            // component parameters.
            builder.OpenComponent<SecureButton>(17);
            builder.AddComponentParameter(18, "Permission", "PartyFeature.Add");
            builder.AddComponentParameter(19, "ButtonClass", "btn btn-outline-primary btn-sm desktop-only");
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBulkImportDialog));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(contentBuilder =>
                contentBuilder.AddMarkupContent(22, "\r\n                Bulk Upload\r\n            ")));
            builder.CloseComponent();
            builder.AddMarkupContent(23, "\r\n            ");

            // New Party button, also given the PartyFeature.Add permission name. Its click opens
            // OpenAddPartyDialog, the same handler the empty-state Add Party button uses further
            // down.
            builder.OpenComponent<SecureButton>(24);
            builder.AddComponentParameter(25, "Permission", "PartyFeature.Add");
            builder.AddComponentParameter(26, "ButtonClass", "btn btn-primary btn-sm desktop-only");
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddPartyDialog));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(contentBuilder =>
                contentBuilder.AddMarkupContent(29, "\r\n                New Party\r\n            ")));
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\r\n            ");

            // Floating action button (rm-fab). Its click only toggles _showMobileQuickActions and
            // does not open a dialog. The dialogs are reached from the menu it reveals.
            builder.OpenComponent<SecureButton>(31);
            builder.AddComponentParameter(32, "Permission", "PartyFeature.Add");
            builder.AddComponentParameter(33, "ButtonClass", "btn btn-primary btn-sm rm-fab rm-fab--primary");
            builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileQuickActions));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(36, "span");
                contentBuilder.AddAttribute(37, "class", "material-symbols-outlined");
                contentBuilder.AddAttribute(38, "style", "font-size: 22px;");
                // The icon ligature follows the toggle: "close" while the menu is open and "add"
                // while it is shut. This needs no extra state because the fragment is rebuilt on
                // each render.
                contentBuilder.AddContent(39, _showMobileQuickActions ? "close" : "add");
                contentBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            // Mobile quick actions menu
            if (_showMobileQuickActions)
            {
                // Backdrop drawn only while the menu is open. It is a real button with an
                // aria-label, so a tap anywhere outside the menu, or keyboard activation, runs
                // CloseMobileQuickActions.
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "type", "button");
                builder.AddAttribute(42, "class", "rm-fab-backdrop");
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileQuickActions));
                builder.AddAttribute(44, "aria-label", "Close actions");
                builder.CloseElement();
                builder.AddMarkupContent(45, "\r\n        ");

                // The menu container has role="menu" and an aria-label, and holds three items.
                // Marketing is a plain button, while Add New and Bulk Upload are SecureButtons
                // given the PartyFeature.Add permission name.
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "rm-fab-menu rm-fab-menu--up");
                builder.AddAttribute(48, "role", "menu");
                builder.AddAttribute(49, "aria-label", "Party quick actions");

                // The quick-menu items call their own *FromQuickMenu handlers instead of the
                // desktop handlers (OpenWhatsAppMarketingHub and the rest). The menu-specific
                // handler is where closing the menu and starting the action are paired.
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "type", "button");
                builder.AddAttribute(52, "class", "rm-fab-menu-item");
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenWhatsAppMarketingFromQuickMenu));
                builder.AddMarkupContent(54, "<span class=\"material-symbols-outlined rm-fab-menu-item-icon rm-fab-menu-item-icon--success\">campaign</span>\r\n                ");
                builder.AddMarkupContent(55, "<span>Marketing</span>");
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n            ");

                // Add New from the menu goes through OpenAddFromQuickMenu. The icon and label are
                // static markup inside the SecureButton's ChildContent.
                builder.OpenComponent<SecureButton>(57);
                builder.AddComponentParameter(58, "Permission", "PartyFeature.Add");
                builder.AddComponentParameter(59, "ButtonClass", "rm-fab-menu-item");
                builder.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddFromQuickMenu));
                builder.AddAttribute(61, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddMarkupContent(62, "<span class=\"material-symbols-outlined rm-fab-menu-item-icon rm-fab-menu-item-icon--primary\">person_add</span>\r\n                ");
                    contentBuilder.AddMarkupContent(63, "<span>Add New</span>");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(64, "\r\n            ");

                // Bulk Upload from the menu goes through OpenBulkImportFromQuickMenu, with the
                // same PartyFeature.Add permission name as the desktop Bulk Upload button.
                builder.OpenComponent<SecureButton>(65);
                builder.AddComponentParameter(66, "Permission", "PartyFeature.Add");
                builder.AddComponentParameter(67, "ButtonClass", "rm-fab-menu-item");
                builder.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBulkImportFromQuickMenu));
                builder.AddAttribute(69, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddMarkupContent(70, "<span class=\"material-symbols-outlined rm-fab-menu-item-icon rm-fab-menu-item-icon--warning\">upload_file</span>\r\n                ");
                    contentBuilder.AddMarkupContent(71, "<span>Bulk Upload</span>");
                }));
                builder.CloseComponent();

                builder.CloseElement();
            }

            // Summary cards
            builder.OpenElement(72, "div");
            // Two summary cards side by side (col-6 at every width). The container class
            // dashboard-stat-scroll pairs with the dashboard-stat-col rule in the inline style
            // above.
            builder.AddAttribute(73, "class", "row g-2 mb-2 dashboard-stat-scroll sales-list-summary");

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "col-6 col-sm-6 dashboard-stat-col");
            builder.OpenElement(76, "div");
            // The card itself acts as the button: it has role="button", tabindex 0 and an onclick.
            // A lambda is needed because FilterByOutstanding takes a bool argument.
            builder.AddAttribute(77, "class", "card stat-card dashboard-stat-card h-100 sales-list-stat-card");
            builder.AddAttribute(78, "role", "button");
            builder.AddAttribute(79, "tabindex", "0");
            // The To Collect card calls FilterByOutstanding(true), and the To Pay card below calls
            // FilterByOutstanding(false). The bool is the only thing that tells the two filters
            // apart.
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FilterByOutstanding(true)));
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "d-flex justify-content-between align-items-start");
            builder.OpenElement(83, "div");
            builder.AddMarkupContent(84, "<p class=\"stat-card-label mb-1\">To Collect</p>\r\n                        ");
            builder.OpenElement(85, "h5");
            builder.AddAttribute(86, "class", "stat-card-value stat-card-value-fit mb-1");
            builder.AddAttribute(87, "style", "font-size: 1.4em;");
            // The h5 shows the compact form of _toCollectAmount, and its title attribute holds the
            // full FormatAmount form. Hovering therefore reveals the exact figure when the compact
            // text is shortened.
            builder.AddAttribute(88, "title", FormatAmount(_toCollectAmount));
            builder.AddContent(89, FormatCompactAmount(_toCollectAmount));
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n                        ");
            builder.AddMarkupContent(91, "<small class=\"text-muted mb-0\">Customer receivables</small>");
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n                    ");
            builder.AddMarkupContent(93, "<span class=\"dashboard-stat-icon dashboard-stat-icon-primary\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">payments</span></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n        ");

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "col-6 col-sm-6 dashboard-stat-col");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "card stat-card dashboard-stat-card h-100 sales-list-stat-card");
            builder.AddAttribute(99, "role", "button");
            builder.AddAttribute(100, "tabindex", "0");
            // To Pay mirrors To Collect. It uses _toPayAmount for both the compact text and the
            // full-value tooltip, the "Supplier payables" caption and the warning icon style.
            builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FilterByOutstanding(false)));
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "d-flex justify-content-between align-items-start");
            builder.OpenElement(104, "div");
            builder.AddMarkupContent(105, "<p class=\"stat-card-label mb-1\">To Pay</p>\r\n                        ");
            builder.OpenElement(106, "h5");
            builder.AddAttribute(107, "class", "stat-card-value stat-card-value-fit mb-1");
            builder.AddAttribute(108, "style", "font-size: 1.4em;");
            builder.AddAttribute(109, "title", FormatAmount(_toPayAmount));
            builder.AddContent(110, FormatCompactAmount(_toPayAmount));
            builder.CloseElement();
            builder.AddMarkupContent(111, "\r\n                        ");
            builder.AddMarkupContent(112, "<small class=\"text-muted mb-0\">Supplier payables</small>");
            builder.CloseElement();
            builder.AddMarkupContent(113, "\r\n                    ");
            builder.AddMarkupContent(114, "<span class=\"dashboard-stat-icon dashboard-stat-icon-warning\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">receipt_long</span></span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(115, "\r\n\r\n    ");

            // Filter toolbar
            builder.OpenElement(116, "div");
            // Filter toolbar in a Bootstrap row. The search column takes 5 of 12 columns at md and
            // 4 at lg, and the tab column fills the rest.
            builder.AddAttribute(117, "class", "sales-list-filter-toolbar mb-2");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "row g-2 align-items-center");

            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "col-12 col-md-5 col-lg-4");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "d-flex gap-1 align-items-stretch");
            builder.OpenElement(124, "input");
            // The input's value is set from _searchTerm, and oninput fires OnSearchInputChanged
            // with a ChangeEventArgs on every keystroke. The field is not bound two-way by this
            // markup, so the box only reflects _searchTerm when the handler updates it.
            builder.AddAttribute(125, "value", _searchTerm);
            builder.AddAttribute(126, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInputChanged));
            // The placeholder comes from GetSearchPlaceholder() on each render, so it can change
            // with other state, such as the selected tab, without any extra wiring here.
            builder.AddAttribute(127, "placeholder", GetSearchPlaceholder());
            builder.AddAttribute(128, "class", "form-control form-control-sm flex-grow-1 min-w-0");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(129, "\r\n            ");

            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "col-12 col-md min-w-0");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "d-flex flex-column flex-md-row align-items-start align-items-md-center justify-content-md-end gap-1 gap-md-2 h-100");
            // GetOutstandingFilterSummary() is called twice: once for the blank test and again for
            // the text. The small label is only emitted when the result has non-whitespace
            // content.
            if (!string.IsNullOrWhiteSpace(GetOutstandingFilterSummary()))
            {
                builder.OpenElement(134, "small");
                builder.AddAttribute(135, "class", "text-muted lh-sm");
                builder.AddContent(136, GetOutstandingFilterSummary());
                builder.CloseElement();
            }
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "status-filter-scroll sales-list-payment-chips sales-list-payment-chips--row w-100");
            builder.OpenElement(139, "ul");
            builder.AddAttribute(140, "class", "nav filter-tabs d-flex mb-0 align-items-center flex-md-nowrap flex-wrap");

            builder.OpenElement(141, "li");
            builder.AddAttribute(142, "class", "nav-item");
            builder.OpenElement(143, "button");
            builder.AddAttribute(144, "type", "button");
            // Tab buttons are marked active by exact string match on _partyTypeTab. The values
            // "all", "customers" and "suppliers" are the only ones these buttons set through
            // SwitchPartyTab. Any other value leaves all three tabs unhighlighted.
            builder.AddAttribute(145, "class", "nav-link " + (_partyTypeTab == "all" ? "active" : ""));
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchPartyTab("all")));
            builder.AddContent(147, "All");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(148, "\r\n                        ");

            builder.OpenElement(149, "li");
            builder.AddAttribute(150, "class", "nav-item");
            builder.OpenElement(151, "button");
            builder.AddAttribute(152, "type", "button");
            builder.AddAttribute(153, "class", "nav-link " + (_partyTypeTab == "customers" ? "active" : ""));
            builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchPartyTab("customers")));
            builder.AddContent(155, "Customers");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(156, "\r\n                        ");

            builder.OpenElement(157, "li");
            builder.AddAttribute(158, "class", "nav-item");
            builder.OpenElement(159, "button");
            builder.AddAttribute(160, "type", "button");
            builder.AddAttribute(161, "class", "nav-link " + (_partyTypeTab == "suppliers" ? "active" : ""));
            builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchPartyTab("suppliers")));
            builder.AddContent(163, "Suppliers");
            builder.CloseElement();
            builder.CloseElement();

            // The clear-all icon button is appended as a fourth list item only while
            // HasActivePartyFilters() returns true. Its click runs ClearPartyFilters.
            if (HasActivePartyFilters())
            {
                builder.OpenElement(164, "li");
                builder.AddAttribute(165, "class", "nav-item ms-1 d-flex align-items-center flex-shrink-0");
                builder.OpenElement(166, "button");
                builder.AddAttribute(167, "type", "button");
                builder.AddAttribute(168, "class", "btn btn-link p-1 sales-list-clear-all");
                builder.AddAttribute(169, "title", "Clear all filters");
                builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPartyFilters));
                builder.AddMarkupContent(171, "<span class=\"material-symbols-outlined\" style=\"font-size: 20px; line-height: 1;\">close</span>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // These six closes unwind, in order, the ul, the status-filter div, the inner flex
            // div, the filter column, the row and the toolbar opened above.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // While IsBusy is set, an indeterminate progress bar is the only thing drawn below the
            // toolbar, because the list block checks !IsBusy.
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(172);
                builder.AddComponentParameter(173, "Color", Color.Primary);
                builder.AddComponentParameter(174, "Indeterminate", true);
                builder.AddComponentParameter(175, "Class", "my-2");
                builder.CloseComponent();
            }

            // The list area needs both !IsBusy and a loaded _parties. While _parties is still null
            // and nothing is loading, neither a list nor the empty state is drawn.
            if (!IsBusy && _parties is not null)
            {
                // A non-null, non-empty Items collection selects the list layouts. A null or empty
                // one falls to the "No Parties Found" panel at the end.
                if (_parties.Items != null && _parties.Items.Any())
                {
                    // Desktop split view
                    builder.OpenElement(176, "div");
                    // The desktop-only wrapper holds a MudGrid split 4/8 at md and stacked (xs 12)
                    // below it. The list pane is drawn inline, and the detail pane comes from
                    // BuildPartyDetailPane.
                    builder.AddAttribute(177, "class", "desktop-only");
                    builder.OpenComponent<MudGrid>(178);
                    builder.AddComponentParameter(179, "Spacing", 2);
                    builder.AddComponentParameter(180, "Class", "mt-2");
                    builder.AddAttribute(181, "ChildContent", (RenderFragment)(gridBuilder =>
                    {
                        gridBuilder.OpenComponent<MudItem>(182);
                        gridBuilder.AddComponentParameter(183, "xs", 12);
                        gridBuilder.AddComponentParameter(184, "md", 4);
                        gridBuilder.AddAttribute(185, "ChildContent", (RenderFragment)(listColumnBuilder =>
                        {
                            listColumnBuilder.OpenComponent<MudPaper>(186);
                            listColumnBuilder.AddComponentParameter(187, "Elevation", 0);
                            listColumnBuilder.AddComponentParameter(188, "Class", "pa-2 split-list-pane");
                            listColumnBuilder.AddAttribute(189, "ChildContent", (RenderFragment)(paneBuilder =>
                            {
                                paneBuilder.OpenComponent<MudStack>(190);
                                paneBuilder.AddComponentParameter(191, "Spacing", 1);
                                paneBuilder.AddComponentParameter(192, "Class", "record-card-list");
                                paneBuilder.AddAttribute(193, "ChildContent", (RenderFragment)(listBuilder =>
                                {
                                    // One MudPaper card per party. The null fallback yields an
                                    // empty loop if Items is null, although the enclosing Any()
                                    // check already rules that out.
                                    foreach (var party in _parties.Items ?? new List<GetParty>())
                                    {
                                        // Highlighting compares Ids rather than references. The
                                        // card stays marked after a reload that creates new
                                        // GetParty objects, as long as _selectedParty keeps the
                                        // same Id.
                                        bool isSelected = _selectedParty?.Id == party.Id;
                                        listBuilder.OpenComponent<MudPaper>(194);
                                        listBuilder.AddComponentParameter(195, "Elevation", 0);
                                        listBuilder.AddComponentParameter(196, "Class", "list-item-card " + (isSelected ? "sales-list-item-active" : string.Empty));
                                        // Every card gets the same primary-colored left border and
                                        // pointer cursor. Only the sales-list-item-active class
                                        // differs between the selected card and the rest.
                                        listBuilder.AddComponentParameter(197, "Style", "cursor:pointer; border-left: 4px solid var(--color-primary) !important;");
                                        // The lambda captures the loop variable party. Since C# 5
                                        // each foreach iteration has its own variable, so each
                                        // card's click passes its own party to SelectParty, not
                                        // the last one in the list.
                                        listBuilder.AddComponentParameter(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectParty(party)));
                                        listBuilder.AddAttribute(199, "ChildContent", (RenderFragment)(cardBuilder =>
                                        {
                                            cardBuilder.OpenElement(200, "div");
                                            cardBuilder.AddAttribute(201, "class", "d-flex align-items-center gap-2");

                                            cardBuilder.OpenElement(202, "div");
                                            cardBuilder.AddAttribute(203, "class", "party-avatar");
                                            // The avatar background comes from
                                            // GetAvatarColor(party.Name) and the text from
                                            // GetInitials(party.Name). Both get the raw name,
                                            // which may be blank.
                                            cardBuilder.AddAttribute(204, "style", "background:" + GetAvatarColor(party.Name));
                                            cardBuilder.AddContent(205, GetInitials(party.Name));
                                            cardBuilder.CloseElement();
                                            cardBuilder.AddMarkupContent(206, "\r\n                                        ");

                                            cardBuilder.OpenElement(207, "div");
                                            cardBuilder.AddAttribute(208, "class", "flex-grow-1 overflow-hidden");
                                            cardBuilder.OpenElement(209, "div");
                                            cardBuilder.AddAttribute(210, "class", "fw-medium text-truncate");
                                            cardBuilder.AddAttribute(211, "style", "font-size:0.875rem");
                                            // A blank or whitespace name falls back to the
                                            // formatted mobile number for the title line. In that
                                            // case the second line below repeats the same number.
                                            cardBuilder.AddContent(212, string.IsNullOrWhiteSpace(party.Name)
                                                ? Helpers.FormatMobileWithCountryCode(party.CountryCode, party.Mobile)
                                                : party.Name);
                                            cardBuilder.CloseElement();
                                            cardBuilder.AddMarkupContent(213, "\r\n                                            ");
                                            cardBuilder.OpenElement(214, "div");
                                            cardBuilder.AddAttribute(215, "class", "text-muted");
                                            cardBuilder.AddAttribute(216, "style", "font-size:0.75rem");
                                            cardBuilder.AddContent(217, Helpers.FormatMobileWithCountryCode(party.CountryCode, party.Mobile));
                                            cardBuilder.CloseElement();
                                            cardBuilder.CloseElement();
                                            cardBuilder.AddMarkupContent(218, "\r\n                                        ");

                                            cardBuilder.OpenElement(219, "div");
                                            cardBuilder.AddAttribute(220, "class", "text-end flex-shrink-0");
                                            cardBuilder.OpenElement(221, "div");
                                            cardBuilder.AddAttribute(222, "class", "fw-medium");
                                            // The amount is shown as an absolute value. The only
                                            // visual sign of direction is the color that
                                            // GetBalanceColor(party) returns.
                                            cardBuilder.AddAttribute(223, "style", "font-size:0.8rem;color:" + GetBalanceColor(party));
                                            cardBuilder.AddContent(224, FormatAmount(Math.Abs(party.Balance)));
                                            cardBuilder.CloseElement();
                                            cardBuilder.AddMarkupContent(225, "\r\n                                            ");
                                            cardBuilder.OpenElement(226, "span");
                                            // A Customer gets the status-badge-partial style and
                                            // any other type gets status-badge-paid. The badge
                                            // text is the enum value itself.
                                            cardBuilder.AddAttribute(227, "class", "status-badge " + (party.Type == Party.TypeEnum.Customer ? "status-badge-partial" : "status-badge-paid"));
                                            cardBuilder.AddContent(228, party.Type);
                                            cardBuilder.CloseElement();
                                            cardBuilder.CloseElement();

                                            cardBuilder.CloseElement();
                                        }));
                                        listBuilder.CloseComponent();
                                    }
                                }));
                                paneBuilder.CloseComponent();
                                paneBuilder.AddMarkupContent(229, "\r\n\r\n                        ");

                                paneBuilder.OpenComponent<MudStack>(230);
                                paneBuilder.AddComponentParameter(231, "Row", true);
                                paneBuilder.AddComponentParameter(232, "Justify", Justify.SpaceBetween);
                                paneBuilder.AddComponentParameter(233, "AlignItems", AlignItems.Center);
                                paneBuilder.AddComponentParameter(234, "Class", "mt-2");
                                paneBuilder.AddComponentParameter(235, "Spacing", 2);
                                paneBuilder.AddAttribute(236, "ChildContent", (RenderFragment)(pagerBuilder =>
                                {
                                    pagerBuilder.OpenComponent<MudText>(237);
                                    pagerBuilder.AddComponentParameter(238, "Typo", Typo.caption);
                                    pagerBuilder.AddComponentParameter(239, "Class", "mud-text-secondary");
                                    pagerBuilder.AddComponentParameter(240, "Style", "font-size: 0.75rem;");
                                    pagerBuilder.AddAttribute(241, "ChildContent", (RenderFragment)(textBuilder =>
                                    {
                                        // Clamps the last shown row to TotalCount. For example,
                                        // with Page 3, PageSize 20 and TotalCount 45, 3×20=60 is
                                        // greater than 45, so lastShown is 45.
                                        int lastShown = _parties.Page * _parties.PageSize > _parties.TotalCount
                                            ? _parties.TotalCount
                                            : _parties.Page * _parties.PageSize;
                                        textBuilder.AddMarkupContent(242, "\r\n                                Showing ");
                                        // The first shown row is (Page-1)*PageSize+1, which treats
                                        // Page as 1-based. With Page 3 and PageSize 20 that is 41,
                                        // so the caption reads "Showing 41 - 45 of 45".
                                        textBuilder.AddContent(243, (_parties.Page - 1) * _parties.PageSize + 1);
                                        textBuilder.AddMarkupContent(244, " -\r\n                                ");
                                        textBuilder.AddContent(245, lastShown);
                                        textBuilder.AddMarkupContent(246, "\r\n                                of ");
                                        textBuilder.AddContent(247, _parties.TotalCount);
                                    }));
                                    pagerBuilder.CloseComponent();
                                    pagerBuilder.AddMarkupContent(248, "\r\n                            ");

                                    pagerBuilder.OpenComponent<MudPagination>(249);
                                    // MudPagination gets Count = TotalPages and Selected = the
                                    // current Page. Picking a page raises SelectedChanged with the
                                    // new page number, which goes to OnPageChanged. The desktop
                                    // pager is drawn even when there is only one page.
                                    pagerBuilder.AddComponentParameter(250, "Count", _parties.TotalPages);
                                    pagerBuilder.AddComponentParameter(251, "Selected", _parties.Page);
                                    pagerBuilder.AddComponentParameter(252, "BoundaryCount", 1);
                                    pagerBuilder.AddComponentParameter(253, "Size", Size.Small);
                                    pagerBuilder.AddComponentParameter(254, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                                    pagerBuilder.CloseComponent();
                                }));
                                paneBuilder.CloseComponent();
                            }));
                            listColumnBuilder.CloseComponent();
                        }));
                        gridBuilder.CloseComponent();
                        gridBuilder.AddMarkupContent(255, "\r\n\r\n                ");

                        gridBuilder.OpenComponent<MudItem>(256);
                        gridBuilder.AddComponentParameter(257, "xs", 12);
                        gridBuilder.AddComponentParameter(258, "md", 8);
                        // The right-hand 8/12 column is BuildPartyDetailPane, passed as a
                        // method-group RenderFragment, so its frames come from that method's own
                        // builder calls.
                        gridBuilder.AddAttribute(259, "ChildContent", (RenderFragment)BuildPartyDetailPane);
                        gridBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Mobile list
                    builder.OpenElement(1084, "div");
                    builder.AddAttribute(1085, "class", "mobile-only");
                    builder.OpenComponent<Virtualize<GetParty>>(1086);
                    // Virtualize needs an ICollection so it can count items, hence the cast. Only
                    // the rows near the viewport are rendered, which matters on long pages on
                    // phones.
                    builder.AddComponentParameter(1087, "Items", (ICollection<GetParty>)(_parties.Items ?? new List<GetParty>()));
                    // Each item is drawn by PartyListItem. Any frames it emits use that
                    // method's own sequence numbers.
                    builder.AddComponentParameter(1088, "ChildContent", (RenderFragment<GetParty>)PartyListItem);
                    builder.CloseComponent();

                    // Unlike the desktop pager, the mobile range caption and pager appear only
                    // when TotalPages is greater than 1. A single page on mobile shows no pager at
                    // all.
                    if (_parties.TotalPages > 1)
                    {
                        builder.OpenElement(1119, "div");
                        builder.AddAttribute(1120, "class", "d-flex justify-content-between align-items-center mt-2 px-1");
                        builder.OpenElement(1121, "small");
                        builder.AddAttribute(1122, "class", "text-muted");
                        builder.AddContent(1123, (_parties.Page - 1) * _parties.PageSize + 1);
                        builder.AddMarkupContent(1124, "–");
                        // Math.Min gives the same clamp as lastShown in the desktop pager. For
                        // example, with Page 2, PageSize 25 and TotalCount 30, the caption reads
                        // "26–30 of 30".
                        builder.AddContent(1125, Math.Min(_parties.Page * _parties.PageSize, _parties.TotalCount));
                        builder.AddContent(1126, " of ");
                        builder.AddContent(1127, _parties.TotalCount);
                        builder.CloseElement();
                        builder.AddMarkupContent(1128, "\r\n                        ");
                        builder.OpenComponent<MudPagination>(1129);
                        builder.AddComponentParameter(1130, "Count", _parties.TotalPages);
                        builder.AddComponentParameter(1131, "Selected", _parties.Page);
                        builder.AddComponentParameter(1132, "BoundaryCount", 1);
                        builder.AddComponentParameter(1133, "Size", Size.Small);
                        builder.AddComponentParameter(1134, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // Mobile party detail overlay
                    if (_isMobilePartyDetailOpen && _selectedParty is not null)
                    {
                        // The overlay title uses the name, or the formatted mobile number when the
                        // name is blank. This is the same fallback the desktop list cards use.
                        string displayName = string.IsNullOrWhiteSpace(_selectedParty.Name)
                            ? Helpers.FormatMobileWithCountryCode(_selectedParty.CountryCode, _selectedParty.Mobile)
                            : _selectedParty.Name;

                        builder.OpenElement(1135, "div");
                        builder.AddAttribute(1136, "class", "mobile-search-overlay rm-mobile-detail-overlay");
                        builder.OpenElement(1137, "div");
                        builder.AddAttribute(1138, "class", "mobile-detail-header");
                        builder.OpenElement(1139, "div");
                        builder.AddAttribute(1140, "class", "mobile-detail-header-top align-items-start");

                        builder.OpenElement(1141, "button");
                        builder.AddAttribute(1142, "type", "button");
                        builder.AddAttribute(1143, "class", "mobile-detail-back-btn mt-1");
                        // The back arrow runs CloseMobilePartyDetails. The overlay is drawn only
                        // while both _isMobilePartyDetailOpen and _selectedParty are set.
                        builder.AddAttribute(1144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobilePartyDetails));
                        builder.AddMarkupContent(1145, "<span class=\"material-symbols-outlined\" style=\"font-size:22px\">arrow_back</span>");
                        builder.CloseElement();
                        builder.AddMarkupContent(1146, "\r\n                            ");

                        builder.OpenElement(1147, "div");
                        builder.AddAttribute(1148, "class", "d-flex align-items-start gap-2 flex-grow-1 min-w-0");
                        builder.OpenElement(1149, "div");
                        builder.AddAttribute(1150, "class", "party-avatar flex-shrink-0 mt-1");
                        builder.AddAttribute(1151, "style", "background:" + GetAvatarColor(_selectedParty.Name));
                        builder.AddContent(1152, GetInitials(_selectedParty.Name));
                        builder.CloseElement();
                        builder.AddMarkupContent(1153, "\r\n                                ");
                        builder.OpenElement(1154, "div");
                        builder.AddAttribute(1155, "class", "flex-grow-1 min-w-0");
                        builder.OpenElement(1156, "div");
                        builder.AddAttribute(1157, "class", "mobile-detail-invoice-no sales-mobile-party-name-wrap");
                        builder.AddContent(1158, displayName);
                        builder.CloseElement();
                        builder.AddMarkupContent(1159, "\r\n                                    ");
                        builder.OpenElement(1160, "span");
                        builder.AddAttribute(1161, "class", "status-badge " + (_selectedParty.Type == Party.TypeEnum.Customer ? "status-badge-partial" : "status-badge-paid"));
                        builder.AddContent(1162, _selectedParty.Type);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1163, "\r\n                            ");

                        builder.OpenElement(1164, "div");
                        builder.AddAttribute(1165, "class", "d-flex gap-1 flex-shrink-0 align-items-start sales-mobile-header-actions");
                        builder.OpenComponent<SecureButton>(1166);
                        builder.AddComponentParameter(1167, "Permission", "PartyFeature.Edit");
                        builder.AddComponentParameter(1168, "ButtonClass", "sales-mobile-action-btn text-secondary");
                        // The lambda reads the _selectedParty field when the button is clicked,
                        // not when this frame was built. If the field changes between render and
                        // click, the party current at click time is edited.
                        builder.AddComponentParameter(1169, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialog(_selectedParty)));
                        builder.AddComponentParameter(1170, "Title", "Edit");
                        builder.AddAttribute(1171, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            contentBuilder.AddMarkupContent(1172, "<span class=\"material-symbols-outlined\">edit</span>\r\n                                    ");
                            contentBuilder.AddMarkupContent(1173, "<span class=\"sales-mobile-action-label\">Edit</span>");
                        }));
                        builder.CloseComponent();
                        builder.AddMarkupContent(1174, "\r\n                                ");

                        // Supplier parties label their document list "Bills". Customers, and any
                        // other type, get "Sales", both on this button and on its title.
                        string documentsLabel = _selectedParty.Type == Party.TypeEnum.Supplier ? "Bills" : "Sales";
                        builder.OpenElement(1175, "button");
                        builder.AddAttribute(1176, "type", "button");
                        builder.AddAttribute(1177, "class", "sales-mobile-action-btn text-success");
                        // Opens the party's documents by calling NavigateToSales with the selected
                        // Id and null as the second argument.
                        builder.AddAttribute(1178, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToSales(_selectedParty.Id, null)));
                        builder.AddAttribute(1179, "title", documentsLabel);
                        builder.AddMarkupContent(1180, "<span class=\"material-symbols-outlined\">receipt_long</span>\r\n                                    ");
                        builder.OpenElement(1181, "span");
                        builder.AddAttribute(1182, "class", "sales-mobile-action-label");
                        builder.AddContent(1183, documentsLabel);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1184, "\r\n                                ");

                        builder.OpenComponent<SecureButton>(1185);
                        builder.AddComponentParameter(1186, "Permission", "PartyFeature.Delete");
                        builder.AddComponentParameter(1187, "ButtonClass", "sales-mobile-action-btn text-danger");
                        // The delete click passes both the Id and the Name to DeleteCustomer, read
                        // from _selectedParty at click time. The button is given the
                        // PartyFeature.Delete permission name.
                        builder.AddComponentParameter(1188, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCustomer(_selectedParty.Id, _selectedParty.Name)));
                        builder.AddComponentParameter(1189, "Title", "Delete");
                        builder.AddAttribute(1190, "ChildContent", (RenderFragment)(contentBuilder =>
                        {
                            contentBuilder.AddMarkupContent(1191, "<span class=\"material-symbols-outlined\">delete</span>\r\n                                    ");
                            contentBuilder.AddMarkupContent(1192, "<span class=\"sales-mobile-action-label\">Delete</span>");
                        }));
                        builder.CloseComponent();
                        builder.CloseElement();
                        builder.CloseElement();

                        // Mini stats
                        bool isSupplier = _selectedParty.Type == Party.TypeEnum.Supplier;
                        // balance is signed. The sign convention differs by party type, as the
                        // flags below show.
                        decimal balance = _selectedParty.Balance;
                        // A zero balance always counts as favourable. Otherwise a supplier is
                        // favourable when the balance is below zero and a customer when it is
                        // above zero. For example, a customer at -500 is unfavourable, while a
                        // supplier at -500 is favourable.
                        bool isFavourable = balance == 0m || (isSupplier ? balance < 0m : balance > 0m);
                        // Picks the label by sign and type. Zero gives "Balance". A supplier gets
                        // "To Pay" when positive and "Adv. Paid" when negative. A customer gets
                        // "Due" when negative and "Adv. Credit" when positive. For example, a
                        // customer at -500 is labelled "Due".
                        string balanceLabel = balance == 0m
                            ? "Balance"
                            : isSupplier
                                ? (balance > 0m ? "To Pay" : "Adv. Paid")
                                : (balance < 0m ? "Due" : "Adv. Credit");
                        // Zero balances are drawn in near-black (#111827), favourable ones in
                        // green (#2e7d32) and the rest in red (#c62828). For example, the customer
                        // at -500 is shown as 500.00 in red under "Due".
                        string balanceColor = balance == 0m ? "#111827" : isFavourable ? "#2e7d32" : "#c62828";

                        builder.OpenElement(1193, "div");
                        builder.AddAttribute(1194, "class", "row g-1 mx-0 mb-2 sales-detail-mini-stats");

                        builder.OpenElement(1195, "div");
                        builder.AddAttribute(1196, "class", "col-4");
                        builder.OpenElement(1197, "div");
                        builder.AddAttribute(1198, "class", "card stat-card dashboard-stat-card sales-mini-stat h-100");
                        builder.OpenElement(1199, "div");
                        builder.AddAttribute(1200, "class", "d-flex justify-content-between align-items-start");
                        builder.OpenElement(1201, "div");
                        builder.AddAttribute(1202, "class", "min-w-0");
                        builder.OpenElement(1203, "p");
                        builder.AddAttribute(1204, "class", "stat-card-label mb-0 text-truncate");
                        // The first mini-stat is titled "Purchases" for suppliers and "Sales" for
                        // everyone else, but it always shows _partySummary.TotalSales.
                        builder.AddContent(1205, isSupplier ? "Purchases" : "Sales");
                        builder.CloseElement();
                        builder.AddMarkupContent(1206, "\r\n                                            ");
                        builder.OpenElement(1207, "p");
                        builder.AddAttribute(1208, "class", "stat-card-value mb-0 text-truncate");
                        builder.AddAttribute(1209, "style", "font-size:0.85rem");
                        // Before _partySummary is loaded, or if it is null, the Sales/Purchases
                        // and Paid stats show a formatted zero instead of throwing.
                        builder.AddContent(1210, FormatAmount(_partySummary?.TotalSales ?? 0m));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1211, "\r\n                                        ");
                        builder.AddMarkupContent(1212, "<span class=\"dashboard-stat-icon dashboard-stat-icon-primary sales-mini-stat-icon\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">receipt_long</span></span>");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1213, "\r\n                            ");

                        builder.OpenElement(1214, "div");
                        builder.AddAttribute(1215, "class", "col-4");
                        builder.OpenElement(1216, "div");
                        builder.AddAttribute(1217, "class", "card stat-card dashboard-stat-card sales-mini-stat h-100");
                        builder.OpenElement(1218, "div");
                        builder.AddAttribute(1219, "class", "d-flex justify-content-between align-items-start");
                        builder.OpenElement(1220, "div");
                        builder.AddAttribute(1221, "class", "min-w-0");
                        builder.AddMarkupContent(1222, "<p class=\"stat-card-label mb-0 text-truncate\">Paid</p>\r\n                                            ");
                        builder.OpenElement(1223, "p");
                        builder.AddAttribute(1224, "class", "stat-card-value mb-0 text-truncate");
                        builder.AddAttribute(1225, "style", "font-size:0.85rem;color:#2e7d32");
                        builder.AddContent(1226, FormatAmount(_partySummary?.TotalPaid ?? 0m));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1227, "\r\n                                        ");
                        builder.AddMarkupContent(1228, "<span class=\"dashboard-stat-icon dashboard-stat-icon-success sales-mini-stat-icon\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">check_circle</span></span>");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1229, "\r\n                            ");

                        builder.OpenElement(1230, "div");
                        builder.AddAttribute(1231, "class", "col-4");
                        builder.OpenElement(1232, "div");
                        builder.AddAttribute(1233, "class", "card stat-card dashboard-stat-card sales-mini-stat h-100");
                        builder.OpenElement(1234, "div");
                        builder.AddAttribute(1235, "class", "d-flex justify-content-between align-items-start");
                        builder.OpenElement(1236, "div");
                        builder.AddAttribute(1237, "class", "min-w-0");
                        builder.OpenElement(1238, "p");
                        builder.AddAttribute(1239, "class", "stat-card-label mb-0 text-truncate");
                        // The third mini-stat uses balanceLabel. Its value is the absolute
                        // balance, so the label and the color carry the direction.
                        builder.AddContent(1240, balanceLabel);
                        builder.CloseElement();
                        builder.AddMarkupContent(1241, "\r\n                                            ");
                        builder.OpenElement(1242, "p");
                        builder.AddAttribute(1243, "class", "stat-card-value mb-0 text-truncate");
                        builder.AddAttribute(1244, "style", "font-size:0.85rem;color:" + balanceColor);
                        builder.AddContent(1245, FormatAmount(Math.Abs(balance)));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1246, "\r\n                                        ");
                        builder.OpenElement(1247, "span");
                        // The wallet icon tint follows isFavourable: the success style for zero or
                        // favourable balances and the warning style otherwise.
                        builder.AddAttribute(1248, "class", "dashboard-stat-icon " + (isFavourable ? "dashboard-stat-icon-success" : "dashboard-stat-icon-warning") + " sales-mini-stat-icon");
                        builder.AddAttribute(1249, "aria-hidden", "true");
                        builder.AddMarkupContent(1250, "<span class=\"material-symbols-outlined\">account_balance_wallet</span>");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.AddMarkupContent(1251, "\r\n\r\n                        ");

                        // Detail tabs
                        builder.OpenElement(1252, "ul");
                        // The detail tabs sit inside the header block, so they stay above the
                        // content area for every tab.
                        builder.AddAttribute(1253, "class", "nav sales-detail-tabs");

                        builder.OpenElement(1254, "li");
                        builder.AddAttribute(1255, "class", "nav-item");
                        builder.OpenElement(1256, "button");
                        builder.AddAttribute(1257, "type", "button");
                        // Each tab compares _mobileDetailsTab to a fixed string.
                        // SetMobileDetailsTab sets it to "profile", "sales" or "statement".
                        builder.AddAttribute(1258, "class", "nav-link " + (_mobileDetailsTab == "profile" ? "active" : ""));
                        builder.AddAttribute(1259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMobileDetailsTab("profile")));
                        builder.AddContent(1260, "Profile");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1261, "\r\n                            ");

                        builder.OpenElement(1262, "li");
                        builder.AddAttribute(1263, "class", "nav-item");
                        builder.OpenElement(1264, "button");
                        builder.AddAttribute(1265, "type", "button");
                        builder.AddAttribute(1266, "class", "nav-link " + (_mobileDetailsTab == "sales" ? "active" : ""));
                        builder.AddAttribute(1267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMobileDetailsTab("sales")));
                        // The middle tab's caption follows the party type: "Bills" for suppliers
                        // and "Sales" for others, the same split documentsLabel uses.
                        builder.AddContent(1268, _selectedParty?.Type == Party.TypeEnum.Supplier ? "Bills" : "Sales");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1269, "\r\n                            ");

                        builder.OpenElement(1270, "li");
                        builder.AddAttribute(1271, "class", "nav-item");
                        builder.OpenElement(1272, "button");
                        builder.AddAttribute(1273, "type", "button");
                        builder.AddAttribute(1274, "class", "nav-link " + (_mobileDetailsTab == "statement" ? "active" : ""));
                        builder.AddAttribute(1275, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMobileDetailsTab("statement")));
                        builder.AddContent(1276, "Statement");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(1277, "\r\n\r\n                    ");

                        // Tab content
                        builder.OpenElement(1278, "div");
                        // pb-5 leaves room at the bottom of the scrolling content area.
                        builder.AddAttribute(1279, "class", "rm-mobile-detail-content px-2 pb-5 mt-1");
                        // The tab content branches on the _mobileDetailsTab value. "profile" and
                        // "sales" have their own branches. Every other value, including
                        // "statement", falls to the statement branch.
                        if (_mobileDetailsTab == "profile")
                        {
                            // The credit card is drawn only for a positive CreditLimit. This check
                            // also keeps the percentage below from dividing by zero.
                            if (_selectedParty.CreditLimit > 0m)
                            {
                                // Used credit is the limit minus what is still available, floored
                                // at zero. For example, a limit of 10000 with 2500 available gives
                                // 7500 used. If available is above the limit, used is 0.
                                decimal usedCredit = Math.Max(0m, _selectedParty.CreditLimit - _selectedParty.AvailableCreditLimit);
                                // Capped at 100 and rounded with decimal's default banker's
                                // rounding. For example, 7500/10000 gives 75, while 72.5 would
                                // round to 72. Overdrawn accounts show 100, not more.
                                int usedPercent = (int)Math.Round(Math.Min(100m, usedCredit / _selectedParty.CreditLimit * 100m));
                                // Bar color bands: 90% or more is red, 70–89% is orange (#e65100)
                                // and anything lower is green. So 75% is orange.
                                string usageColor = usedPercent >= 90 ? "#c62828" : usedPercent >= 70 ? "#e65100" : "#1D9E75";

                                builder.OpenElement(1280, "div");
                                builder.AddAttribute(1281, "class", "card mb-1 sales-mobile-section-card");
                                builder.OpenElement(1282, "div");
                                builder.AddAttribute(1283, "class", "card-body p-3");
                                builder.AddMarkupContent(1284, "<div class=\"sales-mobile-card-heading\"><span class=\"material-symbols-outlined\">speed</span>\r\n                                            <span>Credit Limit</span></div>\r\n                                        ");
                                builder.OpenElement(1285, "div");
                                builder.AddAttribute(1286, "class", "d-flex align-items-baseline justify-content-between mt-2");
                                builder.OpenElement(1287, "span");
                                builder.AddAttribute(1288, "class", "credit-hero-amount");
                                builder.AddContent(1289, FormatAmount(usedCredit));
                                builder.CloseElement();
                                builder.AddMarkupContent(1290, "\r\n                                            ");
                                builder.OpenElement(1291, "span");
                                builder.AddAttribute(1292, "class", "text-muted");
                                builder.AddAttribute(1293, "style", "font-size:0.8rem");
                                builder.AddContent(1294, "of ");
                                builder.AddContent(1295, FormatAmount(_selectedParty.CreditLimit));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1296, "\r\n                                        ");
                                builder.OpenElement(1297, "div");
                                builder.AddAttribute(1298, "class", "credit-hero-bar");
                                builder.OpenElement(1299, "div");
                                builder.AddAttribute(1300, "class", "credit-hero-bar-fill");
                                // The fill width is the integer percent in CSS. usedPercent cannot
                                // go above 100, so the fill never overflows its track.
                                builder.AddAttribute(1301, "style", "width:" + usedPercent.ToString() + "%;background:" + usageColor);
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1302, "\r\n                                        ");
                                builder.OpenElement(1303, "div");
                                builder.AddAttribute(1304, "class", "text-muted");
                                builder.AddAttribute(1305, "style", "font-size:0.75rem");
                                // The caption pairs the rounded percent with the raw
                                // AvailableCreditLimit, for example "75% used · 2,500.00
                                // available".
                                builder.AddContent(1306, usedPercent);
                                builder.AddMarkupContent(1307, "% used · ");
                                builder.AddContent(1308, FormatAmount(_selectedParty.AvailableCreditLimit));
                                builder.AddContent(1309, " available");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }

                            builder.OpenElement(1310, "div");
                            builder.AddAttribute(1311, "class", "card mb-1 sales-mobile-section-card");
                            builder.OpenElement(1312, "div");
                            builder.AddAttribute(1313, "class", "card-body p-3");
                            builder.AddMarkupContent(1314, "<div class=\"sales-mobile-card-heading\"><span class=\"material-symbols-outlined\">badge</span>\r\n                                        <span>Details</span></div>\r\n                                    ");
                            builder.OpenElement(1315, "div");
                            builder.AddAttribute(1316, "class", "mt-2");

                            builder.OpenElement(1317, "div");
                            builder.AddAttribute(1318, "class", "detail-row");
                            builder.AddMarkupContent(1319, "<span class=\"detail-row-label\">Phone</span>\r\n                                            ");
                            builder.OpenElement(1320, "span");
                            builder.AddAttribute(1321, "class", "detail-row-value detail-row-value--mono");
                            // The phone is always shown, formatted with the country code. The text
                            // fields below show "-" when they are null or empty.
                            builder.AddContent(1322, Helpers.FormatMobileWithCountryCode(_selectedParty.CountryCode, _selectedParty.Mobile));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1323, "\r\n                                        ");

                            builder.OpenElement(1324, "div");
                            builder.AddAttribute(1325, "class", "detail-row");
                            builder.AddMarkupContent(1326, "<span class=\"detail-row-label\">Email</span>\r\n                                            ");
                            builder.OpenElement(1327, "span");
                            builder.AddAttribute(1328, "class", "detail-row-value");
                            // Email, GSTIN, PAN and Address each use string.IsNullOrEmpty, so a
                            // value made only of spaces is shown as is rather than as "-".
                            builder.AddContent(1329, string.IsNullOrEmpty(_selectedParty.Email) ? "-" : _selectedParty.Email);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1330, "\r\n                                        ");

                            builder.OpenElement(1331, "div");
                            builder.AddAttribute(1332, "class", "detail-row");
                            builder.AddMarkupContent(1333, "<span class=\"detail-row-label\">GSTIN</span>\r\n                                            ");
                            builder.OpenElement(1334, "span");
                            builder.AddAttribute(1335, "class", "detail-row-value detail-row-value--mono");
                            builder.AddContent(1336, string.IsNullOrEmpty(_selectedParty.GSTIN) ? "-" : _selectedParty.GSTIN);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1337, "\r\n                                        ");

                            builder.OpenElement(1338, "div");
                            builder.AddAttribute(1339, "class", "detail-row");
                            builder.AddMarkupContent(1340, "<span class=\"detail-row-label\">PAN</span>\r\n                                            ");
                            builder.OpenElement(1341, "span");
                            builder.AddAttribute(1342, "class", "detail-row-value detail-row-value--mono");
                            builder.AddContent(1343, string.IsNullOrEmpty(_selectedParty.PAN) ? "-" : _selectedParty.PAN);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1344, "\r\n                                        ");

                            builder.OpenElement(1345, "div");
                            builder.AddAttribute(1346, "class", "detail-row");
                            builder.AddMarkupContent(1347, "<span class=\"detail-row-label\">Address</span>\r\n                                            ");
                            builder.OpenElement(1348, "span");
                            builder.AddAttribute(1349, "class", "detail-row-value");
                            builder.AddContent(1350, string.IsNullOrEmpty(_selectedParty.Address) ? "-" : _selectedParty.Address);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(1351, "\r\n                                        ");

                            builder.OpenElement(1352, "div");
                            builder.AddAttribute(1353, "class", "detail-row");
                            builder.AddMarkupContent(1354, "<span class=\"detail-row-label\">Type</span>\r\n                                            ");
                            builder.OpenElement(1355, "span");
                            builder.AddAttribute(1356, "class", "detail-row-value");
                            builder.OpenElement(1357, "span");
                            // The Type row uses the same badge styling rule as the list cards:
                            // partial for Customer and paid for anything else.
                            builder.AddAttribute(1358, "class", "status-badge " + (_selectedParty.Type == Party.TypeEnum.Customer ? "status-badge-partial" : "status-badge-paid"));
                            builder.AddContent(1359, _selectedParty.Type);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();

                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();

                            // The aging card appears only once _agingAnalysis has been loaded.
                            // Before that the profile tab ends after the Details card.
                            if (_agingAnalysis is not null)
                            {
                                builder.OpenElement(1360, "div");
                                builder.AddAttribute(1361, "class", "card mb-1 sales-mobile-section-card");
                                builder.OpenElement(1362, "div");
                                builder.AddAttribute(1363, "class", "card-body p-3");
                                builder.AddMarkupContent(1364, "<div class=\"sales-mobile-card-heading\"><span class=\"material-symbols-outlined\">hourglass_top</span>\r\n                                            <span>Aging</span></div>\r\n                                        ");
                                builder.OpenElement(1365, "div");
                                builder.AddAttribute(1366, "class", "mt-2");

                                builder.OpenElement(1367, "div");
                                builder.AddAttribute(1368, "class", "detail-row detail-row--aging");
                                builder.AddMarkupContent(1369, "<span class=\"detail-row-label\"><span class=\"sales-mobile-aging-dot\" style=\"background:#2e7d32\"></span>0–30 Days</span>\r\n                                                ");
                                builder.OpenElement(1370, "span");
                                builder.AddAttribute(1371, "class", "detail-row-value");
                                // The four buckets are printed in fixed order from Current0To30 to
                                // Overdue90Plus. Their dot and text colors are fixed per bucket,
                                // not based on the amounts.
                                builder.AddContent(1372, FormatAmount(_agingAnalysis.Current0To30));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1373, "\r\n                                            ");

                                builder.OpenElement(1374, "div");
                                builder.AddAttribute(1375, "class", "detail-row detail-row--aging");
                                builder.AddMarkupContent(1376, "<span class=\"detail-row-label\"><span class=\"sales-mobile-aging-dot\" style=\"background:#f59e0b\"></span>31–60 Days</span>\r\n                                                ");
                                builder.OpenElement(1377, "span");
                                builder.AddAttribute(1378, "class", "detail-row-value");
                                builder.AddAttribute(1379, "style", "color:#e65100");
                                builder.AddContent(1380, FormatAmount(_agingAnalysis.Overdue31To60));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1381, "\r\n                                            ");

                                builder.OpenElement(1382, "div");
                                builder.AddAttribute(1383, "class", "detail-row detail-row--aging");
                                builder.AddMarkupContent(1384, "<span class=\"detail-row-label\"><span class=\"sales-mobile-aging-dot\" style=\"background:#f97316\"></span>61–90 Days</span>\r\n                                                ");
                                builder.OpenElement(1385, "span");
                                builder.AddAttribute(1386, "class", "detail-row-value");
                                builder.AddAttribute(1387, "style", "color:#e65100");
                                builder.AddContent(1388, FormatAmount(_agingAnalysis.Overdue61To90));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1389, "\r\n                                            ");

                                builder.OpenElement(1390, "div");
                                builder.AddAttribute(1391, "class", "detail-row detail-row--aging");
                                builder.AddMarkupContent(1392, "<span class=\"detail-row-label\"><span class=\"sales-mobile-aging-dot\" style=\"background:#c62828\"></span>90+ Days</span>\r\n                                                ");
                                builder.OpenElement(1393, "span");
                                builder.AddAttribute(1394, "class", "detail-row-value");
                                builder.AddAttribute(1395, "style", "color:#c62828");
                                builder.AddContent(1396, FormatAmount(_agingAnalysis.Overdue90Plus));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1397, "\r\n                                            ");

                                builder.OpenElement(1398, "div");
                                builder.AddAttribute(1399, "class", "detail-row");
                                builder.AddMarkupContent(1400, "<span class=\"detail-row-label\">Outstanding</span>\r\n                                                ");
                                builder.OpenElement(1401, "span");
                                builder.AddAttribute(1402, "class", "detail-row-value");
                                // TotalOutstanding is red when above zero and green when it is
                                // zero or below.
                                builder.AddAttribute(1403, "style", "color:" + (_agingAnalysis.TotalOutstanding > 0m ? "#c62828" : "#2e7d32"));
                                builder.AddContent(1404, FormatAmount(_agingAnalysis.TotalOutstanding));
                                builder.CloseElement();
                                builder.CloseElement();

                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                        }
                        else if (_mobileDetailsTab == "sales")
                        {
                            // showBills picks between the purchases and sales collections. It is
                            // true only for the Supplier type.
                            bool showBills = _selectedParty?.Type == Party.TypeEnum.Supplier;
                            // Only the collection matching the party type is checked. A customer
                            // with purchases but no sales still sees the empty message.
                            bool hasRecentItems = showBills
                                ? _recentPurchases != null && _recentPurchases.Any()
                                : _recentSales != null && _recentSales.Any();

                            if (hasRecentItems)
                            {
                                builder.OpenElement(1405, "div");
                                builder.AddAttribute(1406, "class", "card mb-1 sales-mobile-section-card");
                                builder.OpenElement(1407, "div");
                                builder.AddAttribute(1408, "class", "card-body p-3");
                                builder.OpenElement(1409, "div");
                                builder.AddAttribute(1410, "class", "sales-mobile-card-heading");
                                builder.OpenElement(1411, "span");
                                builder.AddAttribute(1412, "class", "material-symbols-outlined");
                                builder.AddContent(1413, showBills ? "shopping_cart" : "receipt_long");
                                builder.CloseElement();
                                builder.AddMarkupContent(1414, "\r\n                                            ");
                                builder.OpenElement(1415, "span");
                                builder.AddContent(1416, showBills ? "Recent Bills" : "Recent Sales");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1417, "\r\n                                        ");
                                builder.OpenElement(1418, "div");
                                builder.AddAttribute(1419, "class", "sales-mobile-item-list mt-2");
                                if (showBills)
                                {
                                    // Looping over _recentPurchases without a null check works
                                    // because hasRecentItems already required it to be non-null
                                    // and non-empty.
                                    foreach (var purchase in _recentPurchases)
                                    {
                                        builder.OpenElement(1420, "div");
                                        builder.AddAttribute(1421, "class", "sales-mobile-item-row");
                                        builder.OpenElement(1422, "div");
                                        builder.AddAttribute(1423, "class", "flex-grow-1 min-w-0");
                                        builder.OpenElement(1424, "div");
                                        builder.AddAttribute(1425, "class", "sales-mobile-item-name text-truncate");
                                        builder.AddContent(1426, purchase.InvoiceNo);
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1427, "\r\n                                                            ");
                                        builder.OpenElement(1428, "div");
                                        builder.AddAttribute(1429, "class", "sales-mobile-item-meta");
                                        builder.OpenElement(1430, "span");
                                        // Dates are formatted with "dd MMM yyyy". The month
                                        // abbreviation follows the current culture, because no
                                        // culture is passed.
                                        builder.AddContent(1431, purchase.InvoiceDate.ToString("dd MMM yyyy"));
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1432, "\r\n                                                        ");
                                        builder.OpenElement(1433, "div");
                                        builder.AddAttribute(1434, "class", "text-end flex-shrink-0");
                                        builder.OpenElement(1435, "div");
                                        builder.AddAttribute(1436, "class", "sales-mobile-item-amount");
                                        builder.AddContent(1437, FormatAmount(purchase.GrandTotal));
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1438, "\r\n                                                            ");
                                        builder.OpenElement(1439, "span");
                                        // The badge class and text come directly from
                                        // StatusBadgeClass and StatusLabel on each record. This
                                        // page adds no status logic of its own.
                                        builder.AddAttribute(1440, "class", "status-badge " + purchase.StatusBadgeClass);
                                        builder.AddContent(1441, purchase.StatusLabel);
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                    }
                                }
                                else
                                {
                                    foreach (var sale in _recentSales)
                                    {
                                        // An unset InvoiceDate (default DateTime) falls back to
                                        // CreatedDate. If that is also null, the date shows as
                                        // "-".
                                        DateTime? saleDate = sale.InvoiceDate != default(DateTime) ? sale.InvoiceDate : sale.CreatedDate;

                                        builder.OpenElement(1442, "div");
                                        builder.AddAttribute(1443, "class", "sales-mobile-item-row");
                                        builder.OpenElement(1444, "div");
                                        builder.AddAttribute(1445, "class", "flex-grow-1 min-w-0");
                                        builder.OpenElement(1446, "div");
                                        builder.AddAttribute(1447, "class", "sales-mobile-item-name text-truncate");
                                        builder.AddContent(1448, sale.InvoiceNo);
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1449, "\r\n                                                            ");
                                        builder.OpenElement(1450, "div");
                                        builder.AddAttribute(1451, "class", "sales-mobile-item-meta");
                                        builder.OpenElement(1452, "span");
                                        builder.AddContent(1453, saleDate?.ToString("dd MMM yyyy") ?? "-");
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1454, "\r\n                                                        ");
                                        builder.OpenElement(1455, "div");
                                        builder.AddAttribute(1456, "class", "text-end flex-shrink-0");
                                        builder.OpenElement(1457, "div");
                                        builder.AddAttribute(1458, "class", "sales-mobile-item-amount");
                                        builder.AddContent(1459, FormatAmount(sale.GrandTotal));
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1460, "\r\n                                                            ");
                                        builder.OpenElement(1461, "span");
                                        builder.AddAttribute(1462, "class", "status-badge " + sale.StatusBadgeClass);
                                        builder.AddContent(1463, sale.StatusLabel);
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                    }
                                }
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            else
                            {
                                // Empty-state card for the sales tab. The icon and text follow
                                // showBills, so suppliers are told about bills and customers about
                                // sales.
                                builder.OpenElement(1464, "div");
                                builder.AddAttribute(1465, "class", "card mb-1 sales-mobile-section-card");
                                builder.OpenElement(1466, "div");
                                builder.AddAttribute(1467, "class", "card-body p-3 text-center text-muted");
                                builder.OpenElement(1468, "span");
                                builder.AddAttribute(1469, "class", "material-symbols-outlined d-block mb-1");
                                builder.AddAttribute(1470, "style", "font-size:32px;opacity:.5");
                                builder.AddContent(1471, showBills ? "shopping_cart" : "receipt_long");
                                builder.CloseElement();
                                builder.AddMarkupContent(1472, "\r\n                                        ");
                                builder.OpenElement(1473, "p");
                                builder.AddAttribute(1474, "class", "mb-0");
                                builder.AddAttribute(1475, "style", "font-size:0.85rem");
                                builder.AddContent(1476, showBills ? "No recent bills found for this supplier." : "No recent sales found for this customer.");
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                        }
                        else
                        {
                            // Statement tab: two date pickers and a Generate Statement button,
                            // followed by the statement summary once it exists.
                            builder.OpenComponent<MudStack>(1477);
                            builder.AddComponentParameter(1478, "Spacing", 2);
                            builder.AddComponentParameter(1479, "Class", "mt-1");
                            builder.AddAttribute(1480, "ChildContent", (RenderFragment)(stackBuilder =>
                            {
                                stackBuilder.OpenComponent<MudGrid>(1481);
                                stackBuilder.AddComponentParameter(1482, "Spacing", 2);
                                stackBuilder.AddAttribute(1483, "ChildContent", (RenderFragment)(filterGridBuilder =>
                                {
                                    filterGridBuilder.OpenComponent<MudItem>(1484);
                                    filterGridBuilder.AddComponentParameter(1485, "xs", 12);
                                    filterGridBuilder.AddComponentParameter(1486, "sm", 6);
                                    filterGridBuilder.AddAttribute(1487, "ChildContent", (RenderFragment)(fromBuilder =>
                                    {
                                        fromBuilder.OpenComponent<MudDatePicker>(1488);
                                        fromBuilder.AddComponentParameter(1489, "Label", "From Date");
                                        fromBuilder.AddComponentParameter(1490, "Variant", Variant.Outlined);
                                        // The pickers show the current _statementFromDate and
                                        // _statementToDate. Both are DateTime?, so either may be
                                        // left empty.
                                        fromBuilder.AddComponentParameter(1491, "Date", _statementFromDate);
                                        // Picking a date only stores it in the field. Nothing is
                                        // fetched until Generate Statement runs LoadStatement.
                                        fromBuilder.AddComponentParameter(1492, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _statementFromDate = value));
                                        fromBuilder.CloseComponent();
                                    }));
                                    filterGridBuilder.CloseComponent();
                                    filterGridBuilder.AddMarkupContent(1493, "\r\n                                    ");

                                    filterGridBuilder.OpenComponent<MudItem>(1494);
                                    filterGridBuilder.AddComponentParameter(1495, "xs", 12);
                                    filterGridBuilder.AddComponentParameter(1496, "sm", 6);
                                    filterGridBuilder.AddAttribute(1497, "ChildContent", (RenderFragment)(toBuilder =>
                                    {
                                        toBuilder.OpenComponent<MudDatePicker>(1498);
                                        toBuilder.AddComponentParameter(1499, "Label", "To Date");
                                        toBuilder.AddComponentParameter(1500, "Variant", Variant.Outlined);
                                        toBuilder.AddComponentParameter(1501, "Date", _statementToDate);
                                        toBuilder.AddComponentParameter(1502, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _statementToDate = value));
                                        toBuilder.CloseComponent();
                                    }));
                                    filterGridBuilder.CloseComponent();
                                    filterGridBuilder.AddMarkupContent(1503, "\r\n                                    ");

                                    filterGridBuilder.OpenComponent<MudItem>(1504);
                                    filterGridBuilder.AddComponentParameter(1505, "xs", 12);
                                    filterGridBuilder.AddAttribute(1506, "ChildContent", (RenderFragment)(buttonItemBuilder =>
                                    {
                                        buttonItemBuilder.OpenComponent<MudButton>(1507);
                                        buttonItemBuilder.AddComponentParameter(1508, "Variant", Variant.Filled);
                                        buttonItemBuilder.AddComponentParameter(1509, "Color", Color.Secondary);
                                        buttonItemBuilder.AddComponentParameter(1510, "Size", Size.Small);
                                        // LoadStatement is the only trigger for the statement. It
                                        // reads the two date fields as they are at click time.
                                        buttonItemBuilder.AddComponentParameter(1511, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadStatement));
                                        buttonItemBuilder.AddAttribute(1512, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(1513, "Generate Statement")));
                                        buttonItemBuilder.CloseComponent();
                                    }));
                                    filterGridBuilder.CloseComponent();
                                }));
                                stackBuilder.CloseComponent();
                            }));
                            builder.CloseComponent();

                            // The summary and the transactions appear only after _partyStatement
                            // has been set. Until then the tab shows just the filters.
                            if (_partyStatement is not null)
                            {
                                builder.OpenElement(1514, "div");
                                builder.AddAttribute(1515, "class", "card mt-2 mb-1 sales-mobile-section-card");
                                builder.OpenElement(1516, "div");
                                builder.AddAttribute(1517, "class", "card-body p-3");
                                builder.AddMarkupContent(1518, "<div class=\"sales-mobile-card-heading\"><span class=\"material-symbols-outlined\">account_balance</span>\r\n                                            <span>Statement Summary</span></div>\r\n                                        ");
                                builder.OpenElement(1519, "div");
                                builder.AddAttribute(1520, "class", "mt-2");

                                builder.OpenElement(1521, "div");
                                builder.AddAttribute(1522, "class", "detail-row");
                                builder.AddMarkupContent(1523, "<span class=\"detail-row-label\">Opening Balance</span>");
                                builder.OpenElement(1524, "span");
                                builder.AddAttribute(1525, "class", "detail-row-value");
                                // The opening balance is printed as an absolute value with no
                                // color or label, unlike the closing balance.
                                builder.AddContent(1526, FormatAmount(Math.Abs(_partyStatement.OpeningBalance)));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1527, "\r\n                                            ");

                                builder.OpenElement(1528, "div");
                                builder.AddAttribute(1529, "class", "detail-row");
                                builder.AddMarkupContent(1530, "<span class=\"detail-row-label\">Closing Balance</span>");
                                builder.OpenElement(1531, "span");
                                builder.AddAttribute(1532, "class", "detail-row-value");
                                // The closing balance shows its absolute value plus a suffix from
                                // GetStmtClosingLabel, in a color from GetStmtBalanceColor. Both
                                // helpers get the signed value, so they carry the direction.
                                builder.AddAttribute(1533, "style", "color:" + GetStmtBalanceColor(_partyStatement.ClosingBalance));
                                builder.AddContent(1534, FormatAmount(Math.Abs(_partyStatement.ClosingBalance)));
                                builder.AddContent(1535, GetStmtClosingLabel(_partyStatement.ClosingBalance));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1536, "\r\n                                            ");

                                builder.OpenElement(1537, "div");
                                builder.AddAttribute(1538, "class", "detail-row");
                                builder.AddMarkupContent(1539, "<span class=\"detail-row-label\">Total Debits</span>");
                                builder.OpenElement(1540, "span");
                                builder.AddAttribute(1541, "class", "detail-row-value");
                                builder.AddAttribute(1542, "style", "color:#c62828");
                                // Total Debits are always red and Total Credits always green,
                                // whatever their sign.
                                builder.AddContent(1543, FormatAmount(_partyStatement.TotalDebits));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.AddMarkupContent(1544, "\r\n                                            ");

                                builder.OpenElement(1545, "div");
                                builder.AddAttribute(1546, "class", "detail-row");
                                builder.AddMarkupContent(1547, "<span class=\"detail-row-label\">Total Credits</span>");
                                builder.OpenElement(1548, "span");
                                builder.AddAttribute(1549, "class", "detail-row-value");
                                builder.AddAttribute(1550, "style", "color:#2e7d32");
                                builder.AddContent(1551, FormatAmount(_partyStatement.TotalCredits));
                                builder.CloseElement();
                                builder.CloseElement();

                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();

                                // The transactions table is emitted only when the statement has at
                                // least one transaction. Otherwise the summary card is the last
                                // thing in the tab.
                                if (_partyStatement.Transactions != null && _partyStatement.Transactions.Any())
                                {
                                    builder.OpenElement(1552, "div");
                                    builder.AddAttribute(1553, "class", "card mt-2");
                                    builder.AddMarkupContent(1554, "<div class=\"card-header bg-light\"><h6 class=\"mb-0 font-weight-medium\">Transactions</h6></div>\r\n                                        ");
                                    builder.OpenElement(1555, "div");
                                    builder.AddAttribute(1556, "class", "card-body pa-0");
                                    builder.OpenElement(1557, "div");
                                    builder.AddAttribute(1558, "class", "table-responsive");
                                    builder.OpenElement(1559, "table");
                                    builder.AddAttribute(1560, "class", "table table-sm table-hover mb-0");
                                    // The header row is one static markup block. The min-widths
                                    // keep the date and amount columns from collapsing inside
                                    // table-responsive on narrow screens.
                                    builder.AddMarkupContent(1561, "<thead class=\"table-light\"><tr><th style=\"min-width:68px;\">Date</th>\r\n                                                            <th>Reference / Type</th>\r\n                                                            <th class=\"text-end\" style=\"min-width:60px;\">Debit</th>\r\n                                                            <th class=\"text-end\" style=\"min-width:60px;\">Credit</th>\r\n                                                            <th class=\"text-end\" style=\"min-width:70px;\">Balance</th></tr></thead>\r\n                                                    ");
                                    builder.OpenElement(1562, "tbody");
                                    // One row per transaction, in the order the collection yields
                                    // them. The loop reuses the same sequence numbers each time,
                                    // as Blazor expects inside loops.
                                    foreach (var transaction in _partyStatement.Transactions)
                                    {
                                        builder.OpenElement(1563, "tr");

                                        builder.OpenElement(1564, "td");
                                        builder.AddAttribute(1565, "style", "font-size:0.8rem;");
                                        // Date is nullable. A missing date shows "-", and present
                                        // dates use the short "dd MMM" form with no year.
                                        builder.AddContent(1566, transaction.Date?.ToString("dd MMM") ?? "-");
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1567, "\r\n                                                                ");

                                        builder.OpenElement(1568, "td");
                                        builder.AddAttribute(1569, "style", "font-size:0.8rem;");
                                        builder.OpenElement(1570, "div");
                                        builder.AddAttribute(1571, "class", "fw-medium");
                                        // A null reference shows "-". The description line below
                                        // is added only when the description is non-empty.
                                        builder.AddContent(1572, transaction.Reference ?? "-");
                                        builder.CloseElement();
                                        if (!string.IsNullOrEmpty(transaction.Description))
                                        {
                                            builder.OpenElement(1573, "div");
                                            builder.AddAttribute(1574, "class", "text-muted");
                                            builder.AddAttribute(1575, "style", "font-size:0.72rem;line-height:1.2;");
                                            builder.AddContent(1576, transaction.Description);
                                            builder.CloseElement();
                                        }
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1577, "\r\n                                                                ");

                                        builder.OpenElement(1578, "td");
                                        builder.AddAttribute(1579, "class", "text-end text-danger");
                                        builder.AddAttribute(1580, "style", "font-size:0.8rem;");
                                        // A debit of zero or less shows "-" instead of an amount.
                                        // Credits in the next column follow the same rule.
                                        builder.AddContent(1581, transaction.Debit > 0m ? FormatAmount(transaction.Debit) : "-");
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1582, "\r\n                                                                ");

                                        builder.OpenElement(1583, "td");
                                        builder.AddAttribute(1584, "class", "text-end text-success");
                                        builder.AddAttribute(1585, "style", "font-size:0.8rem;");
                                        builder.AddContent(1586, transaction.Credit > 0m ? FormatAmount(transaction.Credit) : "-");
                                        builder.CloseElement();
                                        builder.AddMarkupContent(1587, "\r\n                                                                ");

                                        builder.OpenElement(1588, "td");
                                        builder.AddAttribute(1589, "class", "text-end fw-medium");
                                        // The running balance cell shows the absolute value with a
                                        // suffix from GetStmtTxnLabel and a color from
                                        // GetStmtBalanceColor. For example, a negative balance and
                                        // a positive one of the same size print the same number
                                        // with different suffix and color.
                                        builder.AddAttribute(1590, "style", "font-size:0.8rem;color:" + GetStmtBalanceColor(transaction.Balance) + ";");
                                        builder.AddContent(1591, FormatAmount(Math.Abs(transaction.Balance)));
                                        builder.AddContent(1592, GetStmtTxnLabel(transaction.Balance));
                                        builder.CloseElement();

                                        builder.CloseElement();
                                    }
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.CloseElement();
                                }
                            }
                        }
                        // Closes the tab-content div. The next close ends the overlay container
                        // opened for the mobile detail view.
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                }
                else
                {
                    // Empty state
                    builder.OpenComponent<MudPaper>(1593);
                    // Empty-state panel, shown when _parties is loaded but has no items.
                    builder.AddComponentParameter(1594, "Class", "pa-4 text-center mt-2");
                    builder.AddComponentParameter(1595, "Elevation", 0);
                    builder.AddAttribute(1596, "ChildContent", (RenderFragment)(emptyBuilder =>
                    {
                        emptyBuilder.OpenComponent<MudIcon>(1597);
                        // The icon is given as inline SVG path markup, which MudIcon renders
                        // directly instead of looking up a named icon.
                        emptyBuilder.AddComponentParameter(1598, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>");
                        emptyBuilder.AddComponentParameter(1599, "Size", Size.Medium);
                        emptyBuilder.AddComponentParameter(1600, "Color", Color.Default);
                        emptyBuilder.AddComponentParameter(1601, "Class", "mb-2");
                        emptyBuilder.CloseComponent();
                        emptyBuilder.AddMarkupContent(1602, "\r\n                ");

                        emptyBuilder.OpenComponent<MudText>(1603);
                        emptyBuilder.AddComponentParameter(1604, "Typo", Typo.body1);
                        emptyBuilder.AddComponentParameter(1605, "Class", "mb-1 font-weight-medium");
                        emptyBuilder.AddAttribute(1606, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(1607, "No Parties Found")));
                        emptyBuilder.CloseComponent();
                        emptyBuilder.AddMarkupContent(1608, "\r\n                ");

                        emptyBuilder.OpenComponent<MudText>(1609);
                        emptyBuilder.AddComponentParameter(1610, "Typo", Typo.caption);
                        emptyBuilder.AddComponentParameter(1611, "Class", "mud-text-secondary mb-2");
                        emptyBuilder.AddAttribute(1612, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            // The hint looks only at _searchTerm. A non-empty search suggests
                            // adjusting it. Otherwise the panel invites adding a first party, even
                            // if a type tab or an outstanding filter is what emptied the list.
                            if (!string.IsNullOrEmpty(_searchTerm))
                            {
                                textBuilder.AddMarkupContent(1613, "<span>Try adjusting your search criteria.</span>");
                            }
                            else
                            {
                                textBuilder.AddMarkupContent(1614, "<span>Get started by adding your first party.</span>");
                            }
                        }));
                        emptyBuilder.CloseComponent();
                        emptyBuilder.AddMarkupContent(1615, "\r\n                ");

                        // The Add Party button reuses OpenAddPartyDialog and the PartyFeature.Add
                        // permission name, the same as the header's New Party button.
                        emptyBuilder.OpenComponent<SecureButton>(1616);
                        emptyBuilder.AddComponentParameter(1617, "Permission", "PartyFeature.Add");
                        emptyBuilder.AddComponentParameter(1618, "ButtonClass", "btn btn-primary btn-sm");
                        emptyBuilder.AddComponentParameter(1619, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddPartyDialog));
                        emptyBuilder.AddAttribute(1620, "ChildContent", (RenderFragment)(labelBuilder =>
                            labelBuilder.AddMarkupContent(1621, "\r\n                    Add Party\r\n                ")));
                        emptyBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }

            // Closes the root div opened at the top of the method, after the list, overlay or
            // empty-state branches.
            builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
