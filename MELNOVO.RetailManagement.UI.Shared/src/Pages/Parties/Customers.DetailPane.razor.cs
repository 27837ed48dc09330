/*
 * Builds parts of the parties screen's render tree by hand through RenderTreeBuilder calls: the
 * closing-balance block of a statement, the card drawn for each party in a list, the statement
 * date filters, the empty-list message, several fixed labels and the desktop detail pane for the
 * selected party. None of these methods loads data. They read component state such as
 * _selectedParty, _partyDetailsTab, _partySummary, _agingAnalysis, _recentSales, _recentPurchases
 * and _partyStatement as it stands at render time. BuildPartyDetailPane picks what to draw from
 * _partyDetailsTab, and its tab buttons change that field. The Add helpers wrap their output in a
 * region, so their own sequence numbers start at 0 whatever number the caller passes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    public partial class Customers : BaseComponent, IDisposable
    {
        /// <summary>
        /// Renders a caption and the statement's closing balance. The balance is shown unsigned,
        /// with a colour and a label that carry its sign and what it means for the party's type.
        /// </summary>
        private void BuildClosingBalance(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder8)
        {
            __builder8.OpenComponent<MudText>(964);
            __builder8.AddComponentParameter(965, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Typo.caption));
            __builder8.AddComponentParameter(966, "Class", "mud-text-secondary");
            __builder8.AddAttribute(967, "ChildContent", (RenderFragment)(__builder9 =>
            {
                __builder9.AddContent(968, "Closing Balance");
            }
            ));
            __builder8.CloseComponent();
            // The sign sets the two values below. Zero gives the inherited colour and "Settled".
            // Positive gives red with "To Pay" for a supplier or "Outstanding Due" otherwise.
            // Negative gives green with "Advance Paid" for a supplier or "Advance Credit"
            // otherwise. Example: a customer with ClosingBalance -250 shows FormatAmount(250) in
            // #2e7d32 above "Advance Credit".
            decimal cb = _partyStatement.ClosingBalance;
            // With no selected party the null-conditional yields null, which is not Supplier, so
            // the customer wording is used.
            bool isSupplier = _selectedParty?.Type == Party.TypeEnum.Supplier;
            string cbColor = cb == 0 ? "inherit" : cb > 0 ? "#d32f2f" : "#2e7d32";
            string cbLabel = cb == 0 ? "Settled" : cb > 0 ? (isSupplier ? "To Pay" : "Outstanding Due") : (isSupplier ? "Advance Paid" : "Advance Credit");
            __builder8.OpenComponent<MudText>(969);
            __builder8.AddComponentParameter(970, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Typo.body2));
            __builder8.AddComponentParameter(971, "Class", "font-weight-medium");
            __builder8.AddComponentParameter(972, "Style", $"color:{cbColor}");
            __builder8.AddAttribute(973, "ChildContent", (RenderFragment)(__builder9 =>
            {
                // Math.Abs drops the sign because the colour and the label under the amount
                // already say which way the balance runs.
                __builder9.AddContent(974, FormatAmount(Math.Abs(cb)));
                __builder9.AddMarkupContent(975, "\r\n                                                                ");
                // The label is a nested caption with d-block, so it sits on its own line under the
                // amount, inside the same coloured text.
                __builder9.OpenComponent<MudText>(976);
                __builder9.AddComponentParameter(977, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Typo.caption));
                __builder9.AddComponentParameter(978, "Class", "mud-text-secondary d-block");
                __builder9.AddAttribute(979, "ChildContent", (RenderFragment)(__builder10 =>
                {
                    __builder10.AddContent(980, cbLabel);
                }
                ));
                __builder9.CloseComponent();
            }
            ));
            __builder8.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment for one party card in a list. The fragment closes over item, so each
        /// card renders and reacts for its own party.
        /// </summary>
        private RenderFragment PartyListItem(GetParty item) => __builder2 =>
        {
            __builder2.OpenElement(1089, "div");
            __builder2.AddAttribute(1090, "class", "list-item-card");
            // The click handler sits on the outermost div, so a tap anywhere on the card,
            // including the badge and the amount, calls OpenMobilePartyDetails with this card's
            // party.
            __builder2.AddAttribute(1091, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create((object) this, () => OpenMobilePartyDetails(item)));

            // Header: avatar + name + balance
            __builder2.OpenElement(1092, "div");
            __builder2.AddAttribute(1093, "class", "d-flex align-items-center gap-2");

            __builder2.OpenElement(1094, "div");
            __builder2.AddAttribute(1095, "class", "party-avatar");
            __builder2.AddAttribute(1096, "style", "background:" + GetAvatarColor(item.Name));
            __builder2.AddContent(1097, GetInitials(item.Name));
            __builder2.CloseElement();

            __builder2.AddMarkupContent(1098, "\r\n                            ");

            __builder2.OpenElement(1099, "div");
            __builder2.AddAttribute(1100, "class", "flex-grow-1 overflow-hidden");
            
            __builder2.OpenElement(1101, "div");
            __builder2.AddAttribute(1102, "class", "list-item-title text-truncate");
            // A blank or whitespace-only name falls back to the formatted mobile number; the
            // subtitle below then repeats that same number.
            __builder2.AddContent(1103, String.IsNullOrWhiteSpace(item.Name) ? Helpers.Helpers.FormatMobileWithCountryCode(item.CountryCode, item.Mobile) : item.Name);
            __builder2.CloseElement();

            __builder2.AddMarkupContent(1104, "\r\n                                ");

            __builder2.OpenElement(1105, "div");
            __builder2.AddAttribute(1106, "class", "list-item-subtitle");
            __builder2.AddContent(1107, Helpers.Helpers.FormatMobileWithCountryCode(item.CountryCode, item.Mobile));
            __builder2.CloseElement(); // list-item-subtitle
            __builder2.CloseElement(); // flex-grow-1

            __builder2.AddMarkupContent(1108, "\r\n                            ");

            __builder2.OpenElement(1109, "div");
            __builder2.AddAttribute(1110, "class", "text-end flex-shrink-0");
            __builder2.OpenElement(1111, "div");
            __builder2.AddAttribute(1112, "class", "list-item-amount");
            // The amount is printed unsigned, so GetBalanceColor(item) is what shows the balance's
            // direction on the card.
            __builder2.AddAttribute(1113, "style", "color:" + GetBalanceColor(item));
            __builder2.AddContent(1114, FormatAmount(Math.Abs(item.Balance)));
            __builder2.CloseElement(); // list-item-amount
            __builder2.AddMarkupContent(1115, "\r\n                                ");
            __builder2.OpenElement(1116, "span");
            // Customer gets the status-badge-partial style; every other type, Supplier included,
            // gets status-badge-paid.
            __builder2.AddAttribute(1117, "class", "status-badge " +
                (item.Type == Party.TypeEnum.Customer ? "status-badge-partial" : "status-badge-paid"));
            // AddContent with an enum value writes its text form, so the badge reads the member
            // name, such as Customer or Supplier.
            __builder2.AddContent(1118, item.Type);
            __builder2.CloseElement(); // status-badge
            __builder2.CloseElement(); // text-end
            __builder2.CloseElement(); // d-flex
            __builder2.CloseElement(); // list-item-card
        };

        /// <summary>
        /// These wrappers read _selectedParty when invoked, not when the pane was drawn, so a click
        /// acts on whichever party is selected at that moment. EditSelectedParty and
        /// DeleteSelectedParty are handed to AddPaneIconButton as Func&lt;Task&gt;.
        /// </summary>
        private Task EditSelectedParty() => OpenEditDialog(_selectedParty);
        private void ViewSelectedPartySales() => NavigateToSales(_selectedParty.Id);
        private Task DeleteSelectedParty() => DeleteCustomer(_selectedParty.Id, _selectedParty.Name);
        /// <summary>
        /// The three tab setters pass fixed strings to SetMobileDetailsTab; they are the same key
        /// names the desktop pane compares against _partyDetailsTab.
        /// </summary>
        private void ShowProfileTab() => SetMobileDetailsTab("profile");
        private void ShowSalesTab() => SetMobileDetailsTab("sales");
        private void ShowStatementTab() => SetMobileDetailsTab("statement");

        /// <summary>
        /// Renders the statement's date-range pickers and the button that requests the statement.
        /// </summary>
        private void BuildStatementFilters(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.OpenComponent<MudGrid>(1481);
            __builder2.AddComponentParameter(1482, "Spacing", 2);
            __builder2.AddAttribute(1483, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<MudItem>(1484);
                __builder3.AddComponentParameter(1485, "xs", 12);
                // Out of MudGrid's 12 columns, xs 12 stacks each picker at full width on the
                // narrowest screens, and sm 6 puts the two side by side from the small breakpoint
                // up.
                __builder3.AddComponentParameter(1486, "sm", 6);
                __builder3.AddAttribute(1487, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.OpenComponent<MudDatePicker>(1488);
                    __builder4.AddComponentParameter(1489, "Label", "From Date");
                    __builder4.AddComponentParameter(1490, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Variant.Outlined));
                    // Two-way binding: the picker shows _statementFromDate and writes any picked
                    // value, null included, straight back to that field; the To Date picker does
                    // the same with _statementToDate.
                    __builder4.AddComponentParameter(1491, "Date", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_statementFromDate));
                    __builder4.AddComponentParameter(1492, "DateChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.DateTime?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _statementFromDate = __value, _statementFromDate)));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(1493, "\r\n                                    ");
                __builder3.OpenComponent<MudItem>(1494);
                __builder3.AddComponentParameter(1495, "xs", 12);
                __builder3.AddComponentParameter(1496, "sm", 6);
                __builder3.AddAttribute(1497, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.OpenComponent<MudDatePicker>(1498);
                    __builder4.AddComponentParameter(1499, "Label", "To Date");
                    __builder4.AddComponentParameter(1500, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Variant.Outlined));
                    __builder4.AddComponentParameter(1501, "Date", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_statementToDate));
                    __builder4.AddComponentParameter(1502, "DateChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.DateTime?>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _statementToDate = __value, _statementToDate)));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(1503, "\r\n                                    ");
                __builder3.OpenComponent<MudItem>(1504);
                // This item has only xs 12, so the button takes its own full-width row under the
                // pickers at every screen size.
                __builder3.AddComponentParameter(1505, "xs", 12);
                __builder3.AddAttribute(1506, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    __builder4.OpenComponent<MudButton>(1507);
                    __builder4.AddComponentParameter(1508, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Variant.Filled));
                    __builder4.AddComponentParameter(1509, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Color.Secondary));
                    __builder4.AddComponentParameter(1510, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Size.Small));
                    // Choosing dates only stores them in the fields; LoadStatement runs only when
                    // this button is clicked.
                    __builder4.AddComponentParameter(1511, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadStatement));
                    __builder4.AddAttribute(1512, "ChildContent", (RenderFragment)(__builder5 =>
                    {
                        __builder5.AddContent(1513, "Generate Statement");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
        }

        /// <summary>
        /// Renders the message shown when the party list has nothing to show, followed by an Add
        /// Party button.
        /// </summary>
        private void BuildEmptyState(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.OpenComponent<MudIcon>(1597);
            __builder2.AddComponentParameter(1598, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Icons.Material.Filled.People));
            __builder2.AddComponentParameter(1599, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Size.Medium));
            __builder2.AddComponentParameter(1600, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Color.Default));
            __builder2.AddComponentParameter(1601, "Class", "mb-2");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(1602, "\r\n                ");
            __builder2.OpenComponent<MudText>(1603);
            __builder2.AddComponentParameter(1604, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Typo.body1));
            __builder2.AddComponentParameter(1605, "Class", "mb-1 font-weight-medium");
            __builder2.AddAttribute(1606, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddContent(1607, "No Parties Found");
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(1608, "\r\n                ");
            __builder2.OpenComponent<MudText>(1609);
            __builder2.AddComponentParameter(1610, "Typo", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Typo.caption));
            __builder2.AddComponentParameter(1611, "Class", "mud-text-secondary mb-2");
            __builder2.AddAttribute(1612, "ChildContent", (RenderFragment)(__builder3 =>
            {
                // The check is IsNullOrEmpty, not IsNullOrWhiteSpace. A search term of a single
                // space still counts as a search and shows the adjust-your-search hint; only a
                // null or zero-length term shows the get-started text.
                if (!string.IsNullOrEmpty(_searchTerm))
                {
                    __builder3.AddMarkupContent(1613, "<span>Try adjusting your search criteria.</span>");
                }
                else
                {
                    __builder3.AddMarkupContent(1614, "<span>Get started by adding your first party.</span>");
                }
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(1615, "\r\n                ");
            // Clicking calls OpenAddPartyDialog, and the PartyFeature.Add permission name is
            // handed to SecureButton along with it.
            __builder2.OpenComponent<SecureButton>(1616);
            __builder2.AddComponentParameter(1617, "Permission", "PartyFeature.Add");
            __builder2.AddComponentParameter(1618, "ButtonClass", "btn btn-primary btn-sm");
            __builder2.AddComponentParameter(1619, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenAddPartyDialog));
            __builder2.AddAttribute(1620, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.AddMarkupContent(1621, "\r\n                    Add Party\r\n                ");
            }
            ));
            __builder2.CloseComponent();
        }

        /// <summary>
        /// The label builders from here on are static because they read no component state. Each
        /// one is passed as a RenderFragment method group wherever its fixed text is needed.
        /// </summary>
        private static void BuildPartiesTitle(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddContent(2, "Parties");
        }

        private static void BuildBulkUploadLabel(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddMarkupContent(22, "\r\n                Bulk Upload\r\n            ");
        }

        private static void BuildNewPartyLabel(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddMarkupContent(29, "\r\n                New Party\r\n            ");
        }

        private static void BuildFabAddNewItem(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddMarkupContent(62, "<span class=\"material-symbols-outlined rm-fab-menu-item-icon rm-fab-menu-item-icon--primary\">person_add</span>\r\n                ");
            __builder2.AddMarkupContent(63, "<span>Add New</span>");
        }

        private static void BuildFabBulkUploadItem(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            __builder2.AddMarkupContent(70, "<span class=\"material-symbols-outlined rm-fab-menu-item-icon rm-fab-menu-item-icon--warning\">upload_file</span>\r\n                ");
            __builder2.AddMarkupContent(71, "<span>Bulk Upload</span>");
        }

        /// <summary>
        /// Caption above the Summary cards in the profile tab of the detail pane.
        /// </summary>
        private static void BuildSummaryTabLabel(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4)
        {
            __builder4.AddContent(501, "Summary");
        }

        /// <summary>
        /// Shown in the aging tab while _agingAnalysis is still null.
        /// </summary>
        private static void BuildAgingLoadingText(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4)
        {
            __builder4.AddContent(716, "Loading aging analysis...");
        }

        /// <summary>
        /// Header cells for the supplier bills table, which AddRecentTable builds from
        /// _recentPurchases with PurchaseRowTemplate.
        /// </summary>
        private static void BuildRecentBillsHeader(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4)
        {
            __builder4.OpenComponent<MudTh>(723);
            __builder4.AddComponentParameter(724, "Style", "padding: 8px;");
            __builder4.AddAttribute(725, "ChildContent", (RenderFragment)(__builder5 =>
            {
                __builder5.AddContent(726, "Bill No");
            }
            ));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(727, "\r\n                                                ");
            __builder4.OpenComponent<MudTh>(728);
            __builder4.AddComponentParameter(729, "Style", "padding: 8px;");
            __builder4.AddAttribute(730, "ChildContent", (RenderFragment)(__builder5 =>
            {
                __builder5.AddContent(731, "Date");
            }
            ));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(732, "\r\n                                                ");
            __builder4.OpenComponent<MudTh>(733);
            __builder4.AddComponentParameter(734, "Style", "padding: 8px;");
            __builder4.AddAttribute(735, "ChildContent", (RenderFragment)(__builder5 =>
            {
                __builder5.AddContent(736, "Amount");
            }
            ));
            __builder4.CloseComponent();
            __builder4.AddMarkupContent(737, "\r\n                                                ");
            __builder4.OpenComponent<MudTh>(738);
            __builder4.AddComponentParameter(739, "Style", "padding: 8px;");
            __builder4.AddAttribute(740, "ChildContent", (RenderFragment)(__builder5 =>
            {
                __builder5.AddContent(741, "Status");
            }
            ));
            __builder4.CloseComponent();
        }

        /// <summary>
        /// Shown in the sales tab for a supplier whose _recentPurchases is null or empty.
        /// </summary>
        private static void BuildNoRecentBillsText(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4)
        {
            __builder4.AddContent(784, "No recent bills found for this supplier.");
        }

        /// <summary>
        /// The desktop detail pane: the selected party's header (avatar, name, type, Edit and
        /// Delete) and tab strip as Customers.razor lays them out, then the open tab drawn by the
        /// pieces that hold it: profile (RenderPartyProfileDetails and the Summary cards of
        /// Customers.SummaryCards.razor), aging (BuildAgingAnalysisItems), sales or bills (the recent tables)
        /// and statement (BuildStatementSection). Without a selection, a prompt to pick a party.
        /// </summary>
        private void BuildPartyDetailPane(RenderTreeBuilder builder)
        {
            // Without a selection the pane is only a fixed prompt. Returning here keeps every
            // later line, each of which dereferences _selectedParty, from running.
            if (_selectedParty == null)
            {
                builder.AddMarkupContent(260, "<div class=\"surface pa-4 text-center\"><span class=\"material-symbols-outlined mb-2 text-secondary\" style=\"font-size:2rem\">people</span>\r\n"
                    + "<p class=\"fw-medium mb-1\">Select a party to view details</p>\r\n"
                    + "<p class=\"text-muted small\">Click on a party from the list to see its details, aging analysis, and recent sales.</p></div>");
                return;
            }

            // isSupplier decides the third tab's label, the wording of the outstanding summary
            // card, and whether the sales tab shows purchases or sales.
            var isSupplier = _selectedParty.Type == Party.TypeEnum.Supplier;
            builder.OpenElement(261, "div");
            builder.AddAttribute(262, "class", "surface pa-2 split-detail-pane");

            // Header row: avatar, name and type badge on the left, Edit and Delete on the right,
            // pushed apart by justify-content-between.
            builder.OpenElement(263, "div");
            builder.AddAttribute(264, "class", "d-flex justify-content-between align-items-start mb-2 gap-2");
            builder.OpenElement(265, "div");
            builder.AddAttribute(266, "class", "d-flex align-items-center gap-2");
            builder.OpenElement(267, "div");
            builder.AddAttribute(268, "class", "party-avatar");
            builder.AddAttribute(269, "style", "background:" + GetAvatarColor(_selectedParty.Name));
            builder.AddContent(270, GetInitials(_selectedParty.Name));
            builder.CloseElement();
            builder.OpenElement(271, "div");
            builder.OpenElement(272, "h6");
            builder.AddAttribute(273, "class", "mb-1 fw-semibold");
            // Same fallback as the list card: a blank name shows the formatted mobile number
            // instead.
            builder.AddContent(274, string.IsNullOrWhiteSpace(_selectedParty.Name)
                ? Helpers.Helpers.FormatMobileWithCountryCode(_selectedParty.CountryCode, _selectedParty.Mobile)
                : _selectedParty.Name);
            builder.CloseElement();
            builder.OpenElement(275, "span");
            builder.AddAttribute(276, "class", "status-badge " + (_selectedParty.Type == Party.TypeEnum.Customer ? "status-badge-partial" : "status-badge-paid"));
            builder.AddContent(277, _selectedParty.Type);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(278, "div");
            builder.AddAttribute(279, "class", "d-flex gap-1");
            // Each button gets its own region, at 280 or 281, so both can number their insides
            // from 0 without clashing. The handlers are the wrappers that read _selectedParty at
            // click time.
            AddPaneIconButton(builder, 280, "PartyFeature.Edit", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>",
                Color.Info, "Edit", EditSelectedParty);
            AddPaneIconButton(builder, 281, "PartyFeature.Delete", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>",
                Color.Error, "Delete", DeleteSelectedParty);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(282, "ul");
            builder.AddAttribute(283, "class", "nav sales-detail-tabs");
            // The first item of each pair is the key stored in _partyDetailsTab and the second is
            // the visible text. The third key stays "sales" even when a supplier sees it labelled
            // Bills.
            foreach (var (tab, label) in new[] { ("profile", "Profile"), ("aging", "Aging"), ("sales", isSupplier ? "Bills" : "Sales"), ("statement", "Statement") })
            {
                // The loop reuses sequence numbers 284 to 290 on every pass, which Blazor allows;
                // the four buttons are matched by position between renders.
                builder.OpenElement(284, "li");
                builder.AddAttribute(285, "class", "nav-item");
                builder.OpenElement(286, "button");
                builder.AddAttribute(287, "type", "button");
                // Only the button whose key equals _partyDetailsTab gets the active class. A value
                // that is none of the four keys leaves all four plain.
                builder.AddAttribute(288, "class", "nav-link " + (_partyDetailsTab == tab ? "active" : ""));
                // Each lambda captures its own pass's loop variable, so the Aging button sets
                // "aging", and so on; the next render then draws that tab's content.
                builder.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _partyDetailsTab = tab));
                builder.AddContent(290, label);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The branches are checked in the order profile, aging, sales, and anything else falls
            // through to the statement. An unknown key therefore still draws the statement
            // section.
            if (_partyDetailsTab == "profile")
            {
                builder.OpenComponent<MudGrid>(336);
                builder.AddComponentParameter(497, "Spacing", 2);
                builder.AddComponentParameter(498, "Class", "mt-2");
                builder.AddAttribute(499, "ChildContent", (RenderFragment)RenderPartyProfileDetails);
                builder.CloseComponent();
                // The summary cards wait for _partySummary; while it is null, the profile tab
                // shows the profile grid alone.
                if (_partySummary != null)
                {
                    // Outstanding sets the third card. Above zero it reads "To Pay" for a supplier
                    // or "Total Due" otherwise, in red. At zero or below it reads "Advance Paid"
                    // or "Adv. Credit", green when negative and the inherited colour at exactly
                    // zero. Example: a supplier with 1500 outstanding shows "To Pay" and
                    // FormatAmount(1500) in #d32f2f, while a customer at -300 shows "Adv. Credit"
                    // and FormatAmount(300) in #2e7d32.
                    var outstanding = _partySummary.TotalOutstanding;
                    builder.OpenComponent<MudText>(500);
                    builder.AddComponentParameter(502, "Typo", Typo.body2);
                    builder.AddComponentParameter(503, "Class", "mt-4 mb-2 font-weight-medium");
                    builder.AddAttribute(504, "ChildContent", (RenderFragment)BuildSummaryTabLabel);
                    builder.CloseComponent();
                    builder.OpenComponent<MudGrid>(505);
                    builder.AddComponentParameter(506, "Spacing", 2);
                    builder.AddAttribute(507, "ChildContent", (RenderFragment)(grid =>
                    {
                        // Each card's last argument is the payment filter NavigateToSales receives
                        // on click: none for Total Sales and Total Invoices, FullyPaid for Paid,
                        // and PartiallyPaid for the outstanding card.
                        AddSummaryCard(grid, 508, "Total Sales", FormatAmount(_partySummary.TotalSales), "color: #1976d2;", null);
                        AddSummaryCard(grid, 509, "Paid", FormatAmount(_partySummary.TotalPaid), "color: #2e7d32;", PaymentStatus.FullyPaid);
                        AddSummaryCard(grid, 510, outstanding <= 0 ? (isSupplier ? "Advance Paid" : "Adv. Credit") : (isSupplier ? "To Pay" : "Total Due"),
                            FormatAmount(Math.Abs(outstanding)),
                            "color:" + (outstanding > 0 ? "#d32f2f" : outstanding < 0 ? "#2e7d32" : "inherit"), PaymentStatus.PartiallyPaid);
                        AddSummaryCard(grid, 511, "Total Invoices", _partySummary.TotalInvoices.ToString(), null, null);
                    }));
                    builder.CloseComponent();
                }
            }
            else if (_partyDetailsTab == "aging")
            {
                // A null _agingAnalysis is treated as still loading, so the tab shows the loading
                // text rather than an empty grid.
                if (_agingAnalysis != null)
                {
                    builder.OpenComponent<MudGrid>(712);
                    builder.AddComponentParameter(713, "Spacing", 2);
                    builder.AddComponentParameter(714, "Class", "mt-2");
                    builder.AddAttribute(715, "ChildContent", (RenderFragment)BuildAgingAnalysisItems);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudText>(717);
                    builder.AddComponentParameter(718, "Typo", Typo.body2);
                    builder.AddComponentParameter(719, "Class", "mud-text-secondary mt-2");
                    builder.AddAttribute(720, "ChildContent", (RenderFragment)BuildAgingLoadingText);
                    builder.CloseComponent();
                }
            }
            else if (_partyDetailsTab == "sales")
            {
                // Order matters here. A supplier always lands in one of the first two branches, so
                // _recentSales is only consulted for non-suppliers. Null and empty lists both give
                // a no-data message, and the customer's message is an inline fragment whose 791 is
                // numbered inside that MudText's content.
                if (isSupplier && _recentPurchases != null && _recentPurchases.Any())
                    AddRecentTable(builder, 721, _recentPurchases, BuildRecentBillsHeader, PurchaseRowTemplate);
                else if (isSupplier)
                    AddPaneText(builder, 781, BuildNoRecentBillsText);
                else if (_recentSales != null && _recentSales.Any())
                    AddRecentTable(builder, 785, _recentSales, BuildRecentSalesHeader, SalesRowTemplate);
                else
                    AddPaneText(builder, 790, text => text.AddContent(791, "No recent sales found for this customer."));
            }
            else
            {
                // The statement content is BuildStatementSection inside a spaced MudStack.
                builder.OpenComponent<MudStack>(848);
                builder.AddComponentParameter(849, "Spacing", 2);
                builder.AddComponentParameter(850, "Class", "mt-2");
                builder.AddAttribute(851, "ChildContent", (RenderFragment)BuildStatementSection);
                builder.CloseComponent();
            }

            // Closes the split-detail-pane container opened right after the selection check, so
            // every tab's content sits inside it.
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one permission-aware icon button in its own region, so its parameters number from
        /// 0 regardless of the sequence passed in.
        /// </summary>
        private void AddPaneIconButton(RenderTreeBuilder builder, int sequence, string permission, string icon, Color color, string title, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SecureIconButton>(0);
            builder.AddComponentParameter(1, "Permission", permission);
            // The icon argument is SVG path markup, the string form MudBlazor icons take.
            builder.AddComponentParameter(2, "Icon", icon);
            builder.AddComponentParameter(3, "Size", Size.Small);
            builder.AddComponentParameter(4, "Color", color);
            // onClick is a Func<Task>, so the callback awaits the returned task, such as the edit
            // dialog or the delete call.
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddComponentParameter(6, "Title", title);
            builder.AddComponentParameter(7, "Style", "padding:4px;");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>One Summary card of Customers.SummaryCards.razor: a caption and a figure that open the party's sales.</summary>
        private void AddSummaryCard(RenderTreeBuilder builder, int sequence, string caption, string value, string? valueStyle, PaymentStatus? paymentStatus)
        {
            // Its own numbering from 0 in a region, as AddStatementAmountItem does.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "sm", 6);
            builder.AddComponentParameter(3, "md", 3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Elevation", 0);
                item.AddComponentParameter(2, "Class", "pa-2 bg-light shadow-sm");
                item.AddComponentParameter(3, "Style", "cursor: pointer;");
                // The click reads _selectedParty when it fires and passes this card's
                // paymentStatus, which may be null, to NavigateToSales.
                item.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToSales(_selectedParty.Id, paymentStatus)));
                item.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudStack>(0);
                    paper.AddComponentParameter(1, "Spacing", 1);
                    paper.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
                    {
                        // Both texts share one fragment, so the second continues at 5 instead of
                        // restarting at 0; sequence numbers must stay distinct within a fragment.
                        stack.OpenComponent<MudText>(0);
                        stack.AddComponentParameter(1, "Typo", Typo.caption);
                        stack.AddComponentParameter(2, "Class", "mud-text-secondary");
                        stack.AddComponentParameter(3, "Style", "font-size: 0.75rem;");
                        stack.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, caption)));
                        stack.CloseComponent();
                        stack.OpenComponent<MudText>(5);
                        stack.AddComponentParameter(6, "Typo", Typo.body1);
                        stack.AddComponentParameter(7, "Class", "font-weight-medium");
                        // valueStyle carries the card's colour; Total Invoices passes null for it.
                        stack.AddComponentParameter(8, "Style", valueStyle);
                        stack.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
                        stack.CloseComponent();
                    }));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Puts a MudTable of the given items, with the header fragment and row template, in its
        /// own region. It is static because it uses no instance state, and its callers pass only
        /// non-null, non-empty lists.
        /// </summary>
        private static void AddRecentTable<T>(RenderTreeBuilder builder, int sequence, List<T> items, RenderFragment header, RenderFragment<T> row)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTable<T>>(0);
            builder.AddComponentParameter(1, "Items", items);
            builder.AddComponentParameter(2, "Hover", true);
            builder.AddComponentParameter(3, "Class", "mt-2");
            builder.AddAttribute(4, "HeaderContent", header);
            builder.AddAttribute(5, "RowTemplate", row);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps any text fragment in the pane's secondary body2 style inside a region, so one
        /// helper serves each no-data message.
        /// </summary>
        private static void AddPaneText(RenderTreeBuilder builder, int sequence, RenderFragment text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "Class", "mud-text-secondary mt-2");
            builder.AddAttribute(3, "ChildContent", text);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>The recent sales table's header cells, in the order of SalesRowTemplate's cells.</summary>
        private static void BuildRecentSalesHeader(RenderTreeBuilder builder)
        {
            // Each pass reuses sequence numbers 0 to 2 inside the same header fragment, and the
            // cell lambda captures that pass's caption, giving four cells in the listed order.
            foreach (var caption in new[] { "Invoice No", "Date", "Amount", "Status" })
            {
                builder.OpenComponent<MudTh>(0);
                builder.AddComponentParameter(1, "Style", "padding: 8px;");
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, caption)));
                builder.CloseComponent();
            }
        }
    }
}
