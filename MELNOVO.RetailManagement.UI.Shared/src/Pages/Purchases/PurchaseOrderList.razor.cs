/*
 * Shows a paged, searchable list of purchase orders and links to the create, edit and view pages.
 * On first load it loads store settings and then the first page from the purchase list API,
 * keeping only entries whose type is purchase order. Search, clear and page changes update the
 * shared page and search fields before calling LoadData again, so the next request uses the new
 * values. The render tree draws a table on medium and larger screens and a card list on smaller
 * ones from the same list, plus a pager when the kept count exceeds the page size.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using System.Collections.Generic;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases
{
    /// <summary>
    /// Access needs the "PurchaseFeature.View" policy, and the page answers the "/purchase-orders"
    /// route; the create button below checks a separate "PurchaseFeature.Add" permission.
    /// </summary>
    [Authorize(Policy = "PurchaseFeature.View")]
    [Route("/purchase-orders")]
    public class PurchaseOrderList : BaseComponent
    {
        /// <summary>
        /// Sends the GET requests for the list and is also passed to the base class to load store
        /// settings.
        /// </summary>
        [Inject] private IAPIService ApiService { get; set; } = null!;
        /// <summary>
        /// Used for every move to the create, edit and view pages.
        /// </summary>
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// Holds the rows shared by the desktop table, the mobile cards and the pager caption; it
        /// starts empty, so the first render shows the empty states until data arrives.
        /// </summary>
        private List<GetPurchase> _purchaseOrders = new();
        private string? _searchTerm;
        /// <summary>
        /// One-based page number sent as the page query value; search and clear reset it to 1, and
        /// the pager sets it directly.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Sent as the size query value and also used as the threshold that decides whether the
        /// pager is drawn.
        /// </summary>
        private int _pageSize = 20;
        /// <summary>
        /// Set from the number of kept purchase-order rows on the current page, not from a server
        /// total.
        /// </summary>
        private int _totalCount = 0;
        /// <summary>
        /// Taken straight from the server's TotalPages and passed to the pager as its page count.
        /// </summary>
        private int _totalPages = 0;

        protected override async Task OnInitializedAsync()
        {
            // Store settings load before the list, so they are in place before the rows are first
            // filled in.
            await LoadStoreSettingsAsync(ApiService);
            await LoadData();
        }

        private async Task LoadData()
        {
            // The whole request runs inside RunBusy from the base class; IsBusy is what the render
            // tree reads to show the progress bar and hold back the mobile empty message.
            await RunBusy(async () =>
            {
                try
                {
                    // Example: page 2 with a search of "a&b" builds
                    // "api/purchase/ViewPurchaseList?page=2&size=20&searchTerm=a%26b", because
                    // EscapeDataString turns the ampersand into %26 so it cannot split the query.
                    var endpoint = $"api/purchase/ViewPurchaseList?page={_currentPage}&size={_pageSize}";
                    // A null, empty or whitespace-only term adds no searchTerm parameter at all.
                    if (!string.IsNullOrWhiteSpace(_searchTerm))
                        endpoint += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

                    var result = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<PagedResult<List<GetPurchase>>>>(endpoint);
                    
                    // When the call fails or returns no data, the list and both counts keep their
                    // previous values, so the page keeps showing the last good result.
                    if (result?.IsSuccess == true && result.Data != null)
                    {
                        // The response may hold other purchase types; only entries typed as
                        // purchase orders are kept, so a page can show fewer rows than the
                        // requested size.
                        _purchaseOrders = result.Data.Items.Where(p => p.PurchaseType == PurchaseTypeEnum.PurchaseOrder).ToList();
                        // Example: if 15 of the 20 returned entries are purchase orders, this is
                        // 15, and the pager below stays hidden because 15 is not greater than 20.
                        _totalCount = _purchaseOrders.Count;
                        _totalPages = result.Data.TotalPages;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown while building the request or reading the response ends
                    // here and is shown with its message; the list is left as it was.
                    ShowError("Error loading purchase orders: " + ex.Message, 2500);
                }
            });
        }

        /// <summary>
        /// Wired to OnKeyUp on the search field; the term itself is already current because the
        /// field's ValueChanged writes it on each input.
        /// </summary>
        private async Task OnSearch(KeyboardEventArgs e)
        {
            // Only Enter starts a search; other keys just update the term without a request.
            if (e.Key == "Enter")
            {
                // A new search goes back to the first page, so a high page number from an earlier
                // search is not sent with the new term.
                _currentPage = 1;
                await LoadData();
            }
        }

        private async Task OnPageChanged(int page)
        {
            // The pager gives the new one-based page, which is stored before the reload so the
            // request asks for it.
            _currentPage = page;
            await LoadData();
        }

        private async Task ClearFilters()
        {
            // Clearing both the term and the page makes the next request the same as the first
            // load.
            _searchTerm = null;
            _currentPage = 1;
            await LoadData();
        }

        private void NavigateToCreate()
        {
            // The create page gets the purchase-order enum's integer value in its Type query
            // parameter.
            Navigation.NavigateTo($"/purchases/new?Type={(int)PurchaseTypeEnum.PurchaseOrder}");
        }

        /// <summary>
        /// Used by both the table's edit icon and the card's overflow menu.
        /// </summary>
        private void EditOrder(Guid id)
        {
            Navigation.NavigateTo($"/purchases/{id}/edit");
        }

        /// <summary>
        /// Used by the table's view icon, the card's view action and a tap on the card itself.
        /// </summary>
        private void ViewOrder(Guid id)
        {
            Navigation.NavigateTo($"/purchases/{id}");
        }

        private Color GetStatusColor(StatusEnum status)
        {
            return status switch
            {
                StatusEnum.Confirmed => Color.Success,
                StatusEnum.Draft => Color.Warning,
                StatusEnum.Cancelled => Color.Error,
                _ => Color.Default
            };
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab text, apart from the heading drawn in the card.
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Purchase Orders")));
            builder.CloseComponent();

            // Outer card wrapper that holds every later block; it is closed by the last line of
            // this method.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card p-3");

            // Header with title and create button
            builder.OpenComponent<MudStack>(6);
            builder.AddComponentParameter(7, "Row", true);
            builder.AddComponentParameter(8, "Justify", Justify.SpaceBetween);
            builder.AddComponentParameter(9, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(10, "Class", "mb-3");
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(header =>
            {
                header.AddMarkupContent(12, "<h6 class=\"mb-0\">Purchase Orders</h6>");
                // SecureButton gets the "PurchaseFeature.Add" permission, and clicking it goes to
                // the create page.
                header.OpenComponent<SecureButton>(13);
                header.AddComponentParameter(14, "Permission", "PurchaseFeature.Add");
                header.AddComponentParameter(15, "ButtonClass", "btn btn-primary btn-sm");
                header.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToCreate));
                header.AddComponentParameter(17, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(18, "\r\n            New Purchase Order\r\n        ")));
                header.CloseComponent();
            }));
            builder.CloseComponent();

            // Search and filters
            builder.OpenComponent<MudStack>(20);
            builder.AddComponentParameter(21, "Row", true);
            builder.AddComponentParameter(22, "Spacing", 2);
            builder.AddComponentParameter(23, "Class", "mb-3");
            builder.AddComponentParameter(24, "Wrap", Wrap.Wrap);
            builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(filters =>
            {
                // The search box passes its value and ValueChanged together as a two-way binding
                // to _searchTerm.
                filters.OpenComponent<MudTextField<string>>(26);
                filters.AddComponentParameter(27, "Placeholder", "Search order, supplier...");
                filters.AddComponentParameter(28, "Variant", Variant.Outlined);
                filters.AddComponentParameter(29, "Adornment", Adornment.Start);
                filters.AddComponentParameter(30, "AdornmentIcon", Icons.Material.Filled.Search);
                filters.AddComponentParameter(31, "Margin", Margin.None);
                // With Immediate set, MudBlazor pushes the value on each input instead of on blur,
                // so Enter sees the full term.
                filters.AddComponentParameter(32, "Immediate", true);
                filters.AddComponentParameter(33, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearch));
                filters.AddComponentParameter(34, "Style", "max-width: 300px;");
                filters.AddComponentParameter(35, "Value", _searchTerm);
                filters.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _searchTerm = value; }));
                filters.CloseComponent();

                filters.OpenElement(38, "button");
                filters.AddAttribute(39, "type", "button");
                filters.AddAttribute(40, "class", "btn btn-outline-secondary btn-sm");
                // Clear Filters is a plain HTML button whose click handler resets the term and
                // page and reloads.
                filters.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
                filters.AddContent(42, "Clear Filters");
                filters.CloseElement();
            }));
            builder.CloseComponent();

            // The progress bar is drawn only while IsBusy is true, on top of the list that is
            // already shown.
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(43);
                builder.AddComponentParameter(44, "Indeterminate", true);
                builder.AddComponentParameter(45, "Color", Color.Primary);
                builder.AddComponentParameter(46, "Class", "mb-2");
                builder.CloseComponent();
            }

            // Desktop table
            builder.OpenElement(47, "div");
            // Bootstrap display classes hide this table below the medium breakpoint; the mobile
            // list further down uses the opposite classes, so one of the two is visible at a time
            // though both are always rendered.
            builder.AddAttribute(48, "class", "d-none d-md-block");
            builder.OpenComponent<MudTable<GetPurchase>>(49);
            // The table's Items is the same filtered list the cards use; MudTable draws its
            // NoRecordsContent when the list is empty.
            builder.AddComponentParameter(50, "Items", _purchaseOrders);
            builder.AddComponentParameter(51, "Hover", true);
            builder.AddComponentParameter(52, "Dense", true);
            builder.AddComponentParameter(53, "Striped", false);
            builder.AddComponentParameter(54, "Elevation", 0);
            builder.AddComponentParameter(55, "HeaderContent", (RenderFragment)(head =>
            {
                head.OpenComponent<MudTh>(56);
                head.AddComponentParameter(57, "Style", "font-size: 0.75rem;");
                head.AddComponentParameter(58, "ChildContent", (RenderFragment)(cell => cell.AddContent(59, "ORDER NO")));
                head.CloseComponent();

                head.OpenComponent<MudTh>(61);
                head.AddComponentParameter(62, "Style", "font-size: 0.75rem;");
                head.AddComponentParameter(63, "ChildContent", (RenderFragment)(cell => cell.AddContent(64, "DATE")));
                head.CloseComponent();

                head.OpenComponent<MudTh>(66);
                head.AddComponentParameter(67, "Style", "font-size: 0.75rem;");
                head.AddComponentParameter(68, "ChildContent", (RenderFragment)(cell => cell.AddContent(69, "SUPPLIER")));
                head.CloseComponent();

                head.OpenComponent<MudTh>(71);
                head.AddComponentParameter(72, "Style", "font-size: 0.75rem;");
                head.AddComponentParameter(73, "ChildContent", (RenderFragment)(cell => cell.AddContent(74, "AMOUNT")));
                head.CloseComponent();

                head.OpenComponent<MudTh>(76);
                head.AddComponentParameter(77, "Style", "font-size: 0.75rem;");
                head.AddComponentParameter(78, "ChildContent", (RenderFragment)(cell => cell.AddContent(79, "STATUS")));
                head.CloseComponent();

                head.OpenComponent<MudTh>(81);
                head.AddComponentParameter(82, "Style", "font-size: 0.75rem;");
                head.AddComponentParameter(83, "ChildContent", (RenderFragment)(cell => cell.AddContent(84, "ACTIONS")));
                head.CloseComponent();
            }));
            // RowTemplate is called once per item, with context being the GetPurchase for that
            // row; each cell lambda captures that context.
            builder.AddComponentParameter(85, "RowTemplate", (RenderFragment<GetPurchase>)(context => row =>
            {
                row.OpenComponent<MudTd>(86);
                row.AddComponentParameter(87, "DataLabel", "Order No");
                row.AddComponentParameter(88, "Style", "font-size: 0.875rem;");
                row.AddComponentParameter(89, "ChildContent", (RenderFragment)(cell => cell.AddContent(90, context.InvoiceNo)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(92);
                row.AddComponentParameter(93, "DataLabel", "Date");
                row.AddComponentParameter(94, "Style", "font-size: 0.875rem;");
                // InvoiceDate is read through the BasePurchaseDto type and written as two-digit
                // day and month with a four-digit year.
                row.AddComponentParameter(95, "ChildContent", (RenderFragment)(cell => cell.AddContent(96, ((BasePurchaseDto)context).InvoiceDate.ToString("dd/MM/yyyy"))));
                row.CloseComponent();

                row.OpenComponent<MudTd>(98);
                row.AddComponentParameter(99, "DataLabel", "Supplier");
                row.AddComponentParameter(100, "Style", "font-size: 0.875rem;");
                // A missing Party leaves the supplier cell blank rather than throwing.
                row.AddComponentParameter(101, "ChildContent", (RenderFragment)(cell => cell.AddContent(102, context.Party?.Name)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(104);
                row.AddComponentParameter(105, "DataLabel", "Amount");
                row.AddComponentParameter(106, "Style", "font-size: 0.875rem;");
                // FormatAmount from the base class turns GrandTotal into the shown amount text,
                // the same as on the mobile cards.
                row.AddComponentParameter(107, "ChildContent", (RenderFragment)(cell => cell.AddContent(108, FormatAmount(context.GrandTotal))));
                row.CloseComponent();

                row.OpenComponent<MudTd>(110);
                row.AddComponentParameter(111, "DataLabel", "Status");
                row.AddComponentParameter(112, "Style", "font-size: 0.875rem;");
                row.AddComponentParameter(113, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenElement(114, "span");
                    cell.AddAttribute(115, "class", "mobile-filter-chip");
                    // The status cell shows the enum member's name as plain text in a span.
                    cell.AddContent(116, context.Status.ToString());
                    cell.CloseElement();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(118);
                row.AddComponentParameter(119, "DataLabel", "Actions");
                row.AddComponentParameter(120, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(121);
                    cell.AddComponentParameter(122, "Icon", Icons.Material.Filled.Edit);
                    cell.AddComponentParameter(123, "Size", Size.Small);
                    // Each icon button's lambda holds this row's Id, so the edit and view clicks
                    // act on the row they appear in.
                    cell.AddComponentParameter(124, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditOrder(context.Id)));
                    cell.AddAttribute(125, "aria-label", "Edit");
                    cell.CloseComponent();

                    cell.OpenComponent<MudIconButton>(127);
                    cell.AddComponentParameter(128, "Icon", Icons.Material.Filled.Visibility);
                    cell.AddComponentParameter(129, "Size", Size.Small);
                    cell.AddComponentParameter(130, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewOrder(context.Id)));
                    cell.AddAttribute(131, "aria-label", "View");
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.AddComponentParameter(132, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(133);
                empty.AddComponentParameter(134, "Typo", Typo.body2);
                empty.AddComponentParameter(135, "Class", "pa-4");
                empty.AddComponentParameter(136, "ChildContent", (RenderFragment)(text => text.AddContent(137, "No purchase orders found")));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Mobile cards
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "d-md-none record-card-list");
            // With no rows and no load in progress, only the empty message is shown; while busy
            // with no rows, nothing is drawn here apart from the progress bar above.
            if (!IsBusy && (_purchaseOrders?.Count ?? 0) == 0)
            {
                builder.AddMarkupContent(141, "<div class=\"text-muted text-center py-4 small\">No purchase orders found</div>");
            }
            else if (_purchaseOrders != null)
            {
                // Sequence numbers repeat on every pass through this loop, which Blazor allows;
                // the renderer matches the cards by their position in the list.
                foreach (var row in _purchaseOrders)
                {
                    builder.OpenComponent<RmListRow>(142);
                    builder.AddComponentParameter(143, "Title", row.InvoiceNo);
                    builder.AddComponentParameter(144, "Subtitle", row.Party?.Name);
                    // Mobile cards show the date with an abbreviated month name in the current
                    // culture instead of the table's numeric day/month/year.
                    builder.AddComponentParameter(145, "Meta", ((BasePurchaseDto)row).InvoiceDate.ToString("dd MMM yyyy"));
                    builder.AddComponentParameter(146, "Amount", FormatAmount(row.GrandTotal));
                    builder.AddComponentParameter(147, "Chip", row.Status.ToString());
                    // The chip class and accent colour are the same for every card whatever the
                    // status; only the chip text changes.
                    builder.AddComponentParameter(148, "ChipClass", "status-badge-partial");
                    builder.AddComponentParameter(149, "Accent", "#1976d2");
                    // Each foreach pass has its own row variable, so every card's callbacks
                    // capture that card's purchase and not the last one.
                    builder.AddComponentParameter(150, "OnClick", EventCallback.Factory.Create(this, () => ViewOrder(row.Id)));
                    builder.AddComponentParameter(151, "ActionsTitle", "Order actions");
                    // The Actions fragment holds the edit and view buttons that RmListRow shows
                    // under the "Order actions" title.
                    builder.AddComponentParameter(152, "Actions", (RenderFragment)(actions =>
                    {
                        actions.OpenElement(153, "button");
                        actions.AddAttribute(154, "type", "button");
                        actions.AddAttribute(155, "class", "rm-overflow-menu-action");
                        actions.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditOrder(row.Id)));
                        actions.AddMarkupContent(157, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--info\"><span class=\"material-symbols-outlined\">edit</span></span>\r\n                            ");
                        actions.AddMarkupContent(158, "<span>Edit</span>");
                        actions.CloseElement();

                        actions.OpenElement(160, "button");
                        actions.AddAttribute(161, "type", "button");
                        actions.AddAttribute(162, "class", "rm-overflow-menu-action");
                        actions.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewOrder(row.Id)));
                        actions.AddMarkupContent(164, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--info\"><span class=\"material-symbols-outlined\">visibility</span></span>\r\n                            ");
                        actions.AddMarkupContent(165, "<span>View</span>");
                        actions.CloseElement();
                    }));
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            // The pager and caption show only when the kept count on the current page is above the
            // page size.
            if (_totalCount > _pageSize)
            {
                builder.OpenComponent<MudStack>(166);
                builder.AddComponentParameter(167, "Row", true);
                builder.AddComponentParameter(168, "Justify", Justify.SpaceBetween);
                builder.AddComponentParameter(169, "AlignItems", AlignItems.Center);
                builder.AddComponentParameter(170, "Class", "mt-3");
                builder.AddComponentParameter(171, "ChildContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudText>(172);
                    pager.AddComponentParameter(173, "Typo", Typo.caption);
                    pager.AddComponentParameter(174, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(175, "Showing ");
                        // The caption's two numbers both come from the filtered list, so they are
                        // equal whenever the caption is shown.
                        text.AddContent(176, _purchaseOrders.Count);
                        text.AddContent(177, " of ");
                        text.AddContent(178, _totalCount);
                    }));
                    pager.CloseComponent();

                    pager.OpenComponent<MudPagination>(180);
                    // The page count comes from the server total and the selected page from
                    // _currentPage; choosing a page calls OnPageChanged, which stores it and
                    // reloads.
                    pager.AddComponentParameter(181, "Count", _totalPages);
                    pager.AddComponentParameter(182, "Selected", _currentPage);
                    pager.AddComponentParameter(183, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                    pager.AddComponentParameter(184, "Color", Color.Primary);
                    pager.AddComponentParameter(185, "Size", Size.Small);
                    pager.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
