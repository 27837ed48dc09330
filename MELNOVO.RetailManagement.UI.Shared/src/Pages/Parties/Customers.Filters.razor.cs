/*
 * Holds the list and detail-panel state for the party page and builds its split layout by hand
 * with RenderTreeBuilder. The left column shows clickable party cards, a "Showing x - y of z"
 * caption and a pager. The right column is handed to BuildPartyDetailPane. Rendering reads
 * _parties (Items, Page, PageSize, TotalCount, TotalPages) and _selectedParty, so _parties must be
 * non-null before the first render. User actions are routed out: card clicks to SelectParty, page
 * changes to OnPageChanged, and the quick-action shortcuts to FilterByOutstanding and
 * SwitchPartyTab.
 */
using AutoMapper;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using static MELNOVO.RetailManagement.Domain.Party;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    /// <summary>
    /// Unified Party management page — split panel list + detail view.
    /// Route: /customers
    /// </summary>
    public partial class Customers : BaseComponent, IDisposable
    {
        // ── List-level state ───────────────────────────────────────────────────
        private string _searchTerm = string.Empty;
        /// <summary>
        /// Pages are one-based, which matches the range caption's (Page - 1) * PageSize + 1
        /// arithmetic.
        /// </summary>
        private int _currentPage = 1;

        // ── Client-side data ────────────────────────────────────────────────────
        private List<GetParty> _customersCache = new();
        /// <summary>
        /// Both caches start as empty lists rather than null, so code that enumerates them before
        /// any load simply sees no parties.
        /// </summary>
        private List<GetParty> _suppliersCache = new();

        // ── Party chooser tab: "all" | "customers" | "suppliers" ──────────────
        private string _partyTypeTab = "all";

        // ── Detail panel state ─────────────────────────────────────────────────
        private string _partyDetailsTab = "profile"; // profile/sales/purchases/payments/statements
        /// <summary>
        /// The recent sales and purchases lists also start empty, so a detail tab rendered before
        /// loading shows nothing instead of failing.
        /// </summary>
        private List<GetSales> _recentSales = new();
        private List<GetPurchase> _recentPurchases = new();

        /// <summary>
        /// The default statement range is the month ending on BusinessClock.Today; for example, a
        /// today of the 15th gives a range starting on the 15th of the previous month.
        /// DateTime.AddMonths clamps to month end, so March 31 yields the last day of February.
        /// Both ends are nullable so a date picker can clear them.
        /// </summary>
        private DateTime? _statementFromDate = Domain.BusinessClock.Today.AddMonths(-1);
        private DateTime? _statementToDate = Domain.BusinessClock.Today;
        private string _outstandingFilter = "";
        private string _mobileDetailsTab = "profile";

        private int _activeTabIndex = 2;

        // ── Mobile quick-actions toggle icon ───────────────────────────────────

        private void RenderQuickActionsToggleIcon(RenderTreeBuilder builder)
        {
            // The Material Symbols font turns the text "close" or "add" into an icon glyph, so the
            // icon follows _showMobileQuickActions on each render. Sequence numbers are fixed
            // literals so Blazor can diff the span in place.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "material-symbols-outlined");
            builder.AddAttribute(2, "style", "font-size: 22px;");
            builder.AddContent(3, _showMobileQuickActions ? "close" : "add");
            builder.CloseElement();
        }

        // ── Quick actions ──────────────────────────────────────────────────────

        private Task FilterToReceive() => FilterByOutstanding(true);

        /// <summary>
        /// The boolean picks the outstanding direction: true for amounts to receive
        /// (FilterToReceive), false for amounts to pay (FilterToPay).
        /// </summary>
        private Task FilterToPay() => FilterByOutstanding(false);

        /// <summary>
        /// The tab shortcuts pass the same literal keys used as _partyTypeTab values, so the keys
        /// must stay in sync with that field.
        /// </summary>
        private Task ShowAllParties() => SwitchPartyTab("all");

        private Task ShowCustomerParties() => SwitchPartyTab("customers");

        private Task ShowSupplierParties() => SwitchPartyTab("suppliers");

        // ── Split panels: paginated party cards on the left, details on the right ──

        private void RenderSplitPanes(RenderTreeBuilder builder)
        {
            // The left column spans all 12 grid units on xs and 4 on md; the right column takes 8
            // on md. The two add up to 12, so they sit side by side from md up and stack below it.
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 4);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudPaper>(4);
                itemBuilder.AddComponentParameter(5, "Elevation", 0);
                itemBuilder.AddComponentParameter(6, "Class", "pa-2 split-list-pane");
                itemBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    // Party cards
                    paperBuilder.OpenComponent<MudStack>(8);
                    paperBuilder.AddComponentParameter(9, "Spacing", 1);
                    paperBuilder.AddComponentParameter(10, "Class", "record-card-list");
                    paperBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(listBuilder =>
                    {
                        // A null Items is replaced by an empty list, so an unloaded page renders
                        // no cards; _parties itself is still dereferenced and must not be null.
                        foreach (var party in _parties.Items ?? new List<GetParty>())
                        {
                            // With no selection, the null-conditional comparison yields false, so
                            // no card is highlighted.
                            var isActive = _selectedParty?.Id == party.Id;

                            // Sequence numbers 12 to 42 repeat on every loop pass, which is the
                            // normal Blazor pattern for loops; the diff then matches cards by
                            // position in the list.
                            listBuilder.OpenComponent<MudPaper>(12);
                            listBuilder.AddComponentParameter(13, "Elevation", 0);
                            // An inactive card gets a trailing space in its class string, which
                            // the browser ignores.
                            listBuilder.AddComponentParameter(14, "Class", "list-item-card " + (isActive ? "sales-list-item-active" : string.Empty));
                            listBuilder.AddComponentParameter(15, "Style", "cursor:pointer; border-left: 4px solid var(--color-primary) !important;");
                            // foreach gives each pass a fresh party variable, so every card's
                            // click handler selects its own party rather than the last one.
                            listBuilder.AddComponentParameter(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectParty(party)));
                            listBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(cardBuilder =>
                            {
                                cardBuilder.OpenElement(18, "div");
                                cardBuilder.AddAttribute(19, "class", "d-flex align-items-center gap-2");

                                // Avatar
                                cardBuilder.OpenElement(20, "div");
                                cardBuilder.AddAttribute(21, "class", "party-avatar");
                                // Colour and initials both come from party.Name, so the same name
                                // always gets the same avatar.
                                cardBuilder.AddAttribute(22, "style", "background:" + GetAvatarColor(party.Name));
                                cardBuilder.AddContent(23, GetInitials(party.Name));
                                cardBuilder.CloseElement();

                                // Name (falls back to mobile) + mobile
                                cardBuilder.OpenElement(24, "div");
                                cardBuilder.AddAttribute(25, "class", "flex-grow-1 overflow-hidden");
                                cardBuilder.OpenElement(26, "div");
                                cardBuilder.AddAttribute(27, "class", "fw-medium text-truncate");
                                cardBuilder.AddAttribute(28, "style", "font-size:0.875rem");
                                // A blank or whitespace name falls back to the formatted mobile
                                // number, so that number then appears on both lines of the card.
                                cardBuilder.AddContent(29, string.IsNullOrWhiteSpace(party.Name)
                                    ? Helpers.Helpers.FormatMobileWithCountryCode(party.CountryCode, party.Mobile)
                                    : party.Name);
                                cardBuilder.CloseElement();
                                cardBuilder.OpenElement(30, "div");
                                cardBuilder.AddAttribute(31, "class", "text-muted");
                                cardBuilder.AddAttribute(32, "style", "font-size:0.75rem");
                                cardBuilder.AddContent(33, Helpers.Helpers.FormatMobileWithCountryCode(party.CountryCode, party.Mobile));
                                cardBuilder.CloseElement();
                                cardBuilder.CloseElement();

                                // Balance + type badge
                                cardBuilder.OpenElement(34, "div");
                                cardBuilder.AddAttribute(35, "class", "text-end flex-shrink-0");
                                cardBuilder.OpenElement(36, "div");
                                cardBuilder.AddAttribute(37, "class", "fw-medium");
                                cardBuilder.AddAttribute(38, "style", "font-size:0.8rem;color:" + GetBalanceColor(party));
                                // Only the magnitude is printed and the direction is left to
                                // GetBalanceColor; a balance of -250 and one of 250 both read
                                // "250".
                                cardBuilder.AddContent(39, FormatAmount(Math.Abs(party.Balance)));
                                cardBuilder.CloseElement();
                                cardBuilder.OpenElement(40, "span");
                                // Only TypeEnum.Customer gets the partial badge style; every other
                                // type gets the paid style. The badge text is the enum value
                                // itself.
                                cardBuilder.AddAttribute(41, "class", "status-badge " + (party.Type == TypeEnum.Customer ? "status-badge-partial" : "status-badge-paid"));
                                cardBuilder.AddContent(42, party.Type);
                                cardBuilder.CloseElement();
                                cardBuilder.CloseElement();

                                cardBuilder.CloseElement();
                            }));
                            listBuilder.CloseComponent();
                        }
                    }));
                    paperBuilder.CloseComponent();

                    // Range text + pagination
                    paperBuilder.OpenComponent<MudStack>(43);
                    paperBuilder.AddComponentParameter(44, "Row", true);
                    paperBuilder.AddComponentParameter(45, "Justify", (Justify?)Justify.SpaceBetween);
                    paperBuilder.AddComponentParameter(46, "AlignItems", (AlignItems?)AlignItems.Center);
                    paperBuilder.AddComponentParameter(47, "Class", "mt-2");
                    paperBuilder.AddComponentParameter(48, "Spacing", 2);
                    paperBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(pagerBuilder =>
                    {
                        pagerBuilder.OpenComponent<MudText>(50);
                        pagerBuilder.AddComponentParameter(51, "Typo", Typo.caption);
                        pagerBuilder.AddComponentParameter(52, "Class", "mud-text-secondary");
                        pagerBuilder.AddComponentParameter(53, "Style", "font-size: 0.75rem;");
                        pagerBuilder.AddAttribute(54, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            textBuilder.AddMarkupContent(55, "Showing ");
                            // With Page 3, PageSize 10 and TotalCount 23, the start is (3 - 1) *
                            // 10 + 1 = 21 and the end is min(30, 23) = 23, giving "Showing 21 - 23
                            // of 23". With TotalCount 0 on page 1, it reads "1 - 0 of 0".
                            textBuilder.AddContent(56, ((_parties.Page - 1) * _parties.PageSize) + 1);
                            textBuilder.AddMarkupContent(57, " - ");
                            textBuilder.AddContent(58, (_parties.Page * _parties.PageSize) > _parties.TotalCount
                                ? _parties.TotalCount
                                : _parties.Page * _parties.PageSize);
                            textBuilder.AddMarkupContent(59, " of ");
                            textBuilder.AddContent(60, _parties.TotalCount);
                        }));
                        pagerBuilder.CloseComponent();

                        pagerBuilder.OpenComponent<MudPagination>(61);
                        // The pager reads its page count and current page from _parties on each
                        // render. A click goes through SelectedChanged to OnPageChanged, and the
                        // new page shows only after _parties is updated and the component
                        // re-renders. BoundaryCount 1 keeps the first and last page buttons
                        // visible.
                        pagerBuilder.AddComponentParameter(62, "Count", _parties.TotalPages);
                        pagerBuilder.AddComponentParameter(63, "Selected", _parties.Page);
                        pagerBuilder.AddComponentParameter(64, "BoundaryCount", 1);
                        pagerBuilder.AddComponentParameter(65, "Size", Size.Small);
                        pagerBuilder.AddComponentParameter(66, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                        pagerBuilder.CloseComponent();
                    }));
                    paperBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // Right detail panel
            builder.OpenComponent<MudItem>(67);
            builder.AddComponentParameter(68, "xs", 12);
            builder.AddComponentParameter(69, "md", 8);
            // The method group is cast to RenderFragment, so BuildPartyDetailPane runs with the
            // MudItem's child builder each time the column renders.
            builder.AddAttribute(70, "ChildContent", (RenderFragment)BuildPartyDetailPane);
            builder.CloseComponent();
        }
    }
}
