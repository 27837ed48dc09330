/*
 * Renders a paged, searchable list of categories and lets the user add, edit or delete them
 * through dialogs. LoadCategories is the only path that fetches data: it builds a query from the
 * current page, a page size of 10 and the search term, calls the category list API and stores the
 * result in _categories, which BuildRenderTree reads on every render. Typing in the search box
 * restarts a one-shot 500 ms timer, so only the last keystroke in a burst triggers a load. Paging,
 * successful dialogs and deletes all end by calling LoadCategories again. The same items are drawn
 * twice, as a table for medium and wider screens and as stacked cards for narrow ones.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory
{
    /// <summary>
    /// Both attributes apply, so the user must be signed in and also satisfy the
    /// CategoryFeature.View policy before the route renders.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "CategoryFeature.View")]
    [Route("/categories")]
    public class Categories: BaseComponent, IDisposable
    {
        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;

        /// <summary>
        /// Stays null until the first load finishes; while it is null, nothing is drawn under the
        /// search box. A failed load replaces it with an empty page rather than leaving it null.
        /// </summary>
        private PagedResult<List<GetCategory>>? _categories;
        private string _searchTerm = string.Empty;
        /// <summary>
        /// One-based page number sent as the page query value; reset to 1 whenever the search text
        /// changes.
        /// </summary>
        private int _currentPage = 1;
        private const int PageSize = 10;
        /// <summary>
        /// Holds the pending debounce timer; each keystroke disposes the previous one before
        /// creating a new one, so at most one search is waiting.
        /// </summary>
        private Timer? _searchTimer;

        /// <summary>
        /// SVG markup passed as the Icon of the table's edit and delete buttons; the card layout
        /// uses font icons instead.
        /// </summary>
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Loads the first page with an empty search term, so the initial request carries only page
        /// and size.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadCategories();
        }

        /// <summary>
        /// Fetches one page through the base class's RunBusy wrapper, and the render shows a
        /// progress bar for as long as IsBusy is true.
        /// </summary>
        private async Task LoadCategories()
        {
            await RunBusy(async () =>
            {
                // For page 1 and the search text "a b" this becomes
                // page=1&size=10&searchTerm=a%20b; EscapeDataString keeps characters such as & or
                // = in the term from breaking the query.
                var url = $"page={_currentPage}&size={PageSize}";
                if (!string.IsNullOrEmpty(_searchTerm)) url += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetCategory>>>>($"api/category/ViewCategoryList?{url}");
                // A null response, an unsuccessful result or a missing Data payload all count as
                // failure.
                if (response?.IsSuccess == true && response.Data != null)
                {
                    _categories = response.Data;
                }
                else
                {
                    // Falls back to the server's message when there is one, and sets an empty page
                    // so the render shows the "No Categories Found" state instead of stale rows.
                    ShowError(response?.Message ?? "Failed to load categories");
                    _categories = new PagedResult<List<GetCategory>> { Items = new List<GetCategory>() };
                }
            });
        }

        /// <summary>
        /// Fires on keydown, before the oninput handler has necessarily stored the new text, which
        /// is one reason the load is delayed rather than run immediately.
        /// </summary>
        private void OnSearchChanged(KeyboardEventArgs args)
        {
            _currentPage = 1;
            _searchTimer?.Dispose();
            // Due in 500 ms with an infinite period, so it fires once; a key pressed within that
            // window disposes this timer and starts a new 500 ms wait.
            _searchTimer = new Timer(async _ =>
            {
                // The timer callback runs on a thread-pool thread, so InvokeAsync moves the load
                // onto the component's dispatcher, where state changes and re-rendering are
                // allowed.
                await InvokeAsync(async () => await LoadCategories());
            }, null, 500, Timeout.Infinite);
        }

        /// <summary>
        /// Receives the page number chosen in MudPagination and reloads that page with the current
        /// search term.
        /// </summary>
        private async Task OnPageChanged(int page)
        {
            _currentPage = page;
            await LoadCategories();
        }

        /// <summary>
        /// Opens CategoryDialog with a blank CreateCategory and IsEdit set to false; the list is
        /// reloaded only if the dialog closes without cancelling and returns data.
        /// </summary>
        private async Task OpenAddDialog()
        {
            var model = new CreateCategory();
            var parameters = new DialogParameters<CategoryDialog>
            {
                { x => x.Category, model },
                { x => x.IsEdit, false }
            };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
            var dialog = await DialogService.ShowAsync<CategoryDialog>("Add Category", parameters, options);
            var result = await dialog.Result;
            if (!result.Canceled && result.Data != null)
            {
                await LoadCategories();
            }
        }

        /// <summary>
        /// Copies Id, Name and Description into a new UpdateCategory, so edits made in the dialog
        /// do not touch the GetCategory row still displayed in the table.
        /// </summary>
        private async Task OpenEditDialog(GetCategory category)
        {
            var model = new UpdateCategory
            {
                Id = category.Id,
                Name = category.Name,
                Description = category.Description
            };
            var parameters = new DialogParameters<CategoryDialog>
            {
                { x => x.Category, model },
                { x => x.IsEdit, true }
            };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
            var dialog = await DialogService.ShowAsync<CategoryDialog>("Edit Category", parameters, options);
            var result = await dialog.Result;
            // A cancelled dialog or one that returns no data leaves the current list as it is,
            // without a request.
            if (!result.Canceled && result.Data != null)
            {
                await LoadCategories();
            }
        }

        /// <summary>
        /// Asks for confirmation in an AppDialog first; nothing is sent to the server unless the
        /// dialog closes with data and without cancelling.
        /// </summary>
        private async Task DeleteCategory(Guid id, string name)
        {
            var parameters = new DialogParameters<AppDialog>
            {
                { x => x.Message, $"Are you sure you want to delete category '{name}'? This action cannot be undone." },
                { x => x.OkText, "Delete" },
                { x => x.ShowCancel, true },
                { x => x.ShowOk, true }
            };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };
            var dialog = await DialogService.ShowAsync<AppDialog>("Confirm Delete", parameters, options);
            var result = await dialog.Result;
            if (!result.Canceled && result.Data != null)
            {
                await RunBusy(async () =>
                {
                    // The id goes into the URL path; the response payload is ignored and only
                    // IsSuccess and Message are read.
                    var response = await ApiService.DeleteAsync<ResponseModel<object>>($"api/category/DeleteCategory/{id}");
                    if (response?.IsSuccess == true)
                    {
                        ShowSuccess("Category deleted successfully");
                        // Reloads the current page so the deleted row disappears and the totals
                        // are updated.
                        await LoadCategories();
                    }
                    else
                    {
                        // On failure the list is left unchanged, so the row stays visible.
                        ShowError(response?.Message ?? "Failed to delete category");
                    }
                });
            }
        }

        /// <summary>
        /// Disposes any timer still waiting, so a pending search does not start a load for a page
        /// that is being torn down.
        /// </summary>
        public void Dispose()
        {
            _searchTimer?.Dispose();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor can match elements between
        /// renders; inside the card loop the same numbers repeat for each item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Categories")));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card p-3");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex justify-content-between align-items-center mb-2 gap-2");
            builder.AddMarkupContent(8, "<h6 class=\"mb-0 fw-medium\">Categories</h6>");
            // The header's add button; its click opens the add dialog.
            builder.OpenComponent<SecureButton>(9);
            builder.AddComponentParameter(10, "Permission", "CategoryFeature.Add");
            builder.AddComponentParameter(11, "ButtonClass", "btn btn-primary btn-sm rm-fab rm-fab--primary");
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddDialog));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex align-items-center gap-2 mb-2");
            // Search input bound to _searchTerm; keydown starts the debounced load, while oninput
            // and ValueChanged update the stored text.
            builder.OpenComponent<InputText>(16);
            builder.AddComponentParameter(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchChanged));
            // oninput keeps the search term current while typing, before the change event fires.
            builder.AddComponentParameter(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, new Action<ChangeEventArgs>(e => { _searchTerm = e.Value?.ToString() ?? string.Empty; })));
            builder.AddComponentParameter(18, "placeholder", "Search Categories...");
            builder.AddComponentParameter(19, "class", "form-control mt-1");
            builder.AddComponentParameter(20, "Value", _searchTerm);
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => { _searchTerm = value; })));
            // InputText takes this expression to identify the bound field, alongside Value and
            // ValueChanged for two-way binding.
            builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<string>>)(() => _searchTerm));
            builder.CloseComponent();
            builder.CloseElement();

            // Shown in place of the results while a load or delete is running, because the results
            // block below checks that IsBusy is false.
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(23);
                builder.AddComponentParameter(24, "Color", Color.Primary);
                builder.AddComponentParameter(25, "Indeterminate", true);
                builder.AddComponentParameter(26, "Class", "my-2");
                builder.CloseComponent();
            }

            // Results appear only when not busy and after a load has produced data; an empty Items
            // list falls through to the empty-state message.
            if (!IsBusy && _categories != null)
            {
                if (_categories.Items != null && _categories.Items.Any())
                {
                    // Desktop table: with Bootstrap classes d-none d-md-block it is hidden below
                    // the md breakpoint, and the card list below covers those widths.
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "d-none d-md-block");
                    builder.OpenComponent<MudTable<GetCategory>>(29);
                    builder.AddComponentParameter(30, "Items", _categories.Items);
                    builder.AddComponentParameter(31, "Elevation", 0);
                    builder.AddComponentParameter(32, "Hover", true);
                    builder.AddComponentParameter(33, "Striped", false);
                    builder.AddComponentParameter(34, "Class", "mt-2");
                    // Header cells start at 36, 41, 46 and 51 because AddHeaderCell uses its start
                    // number plus up to 3; the last one uses 51 to 54, so RowTemplate starts at
                    // 55.
                    builder.AddComponentParameter(35, "HeaderContent", (RenderFragment)(header =>
                    {
                        AddHeaderCell(header, 36, "Category Name");
                        AddHeaderCell(header, 41, "Description");
                        AddHeaderCell(header, 46, "Created Date");
                        AddHeaderCell(header, 51, "Actions");
                    }));
                    // The row template gets each GetCategory as context and builds four cells for
                    // name, description, created date and actions.
                    builder.AddComponentParameter(55, "RowTemplate", (RenderFragment<GetCategory>)(context => row =>
                    {
                        row.OpenComponent<MudTd>(56);
                        row.AddComponentParameter(57, "DataLabel", "Category Name");
                        row.AddComponentParameter(58, "Style", "padding: 8px;");
                        row.AddAttribute(59, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudText>(60);
                            cell.AddComponentParameter(61, "Typo", Typo.body2);
                            cell.AddComponentParameter(62, "Class", "font-weight-medium");
                            cell.AddAttribute(63, "ChildContent", (RenderFragment)(text => text.AddContent(64, context.Name)));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(66);
                        row.AddComponentParameter(67, "DataLabel", "Description");
                        row.AddComponentParameter(68, "Style", "padding: 8px;");
                        row.AddAttribute(69, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudText>(70);
                            cell.AddComponentParameter(71, "Typo", Typo.body2);
                            cell.AddComponentParameter(72, "Class", "mud-text-secondary mud-truncate");
                            cell.AddComponentParameter(73, "Style", "max-width: 280px; font-size: 0.875rem;");
                            // The full description goes into Title, so a hover shows the text that
                            // mud-truncate cuts off at 280px.
                            cell.AddComponentParameter(74, "Title", context.Description);
                            // Null and empty descriptions both show "-".
                            cell.AddAttribute(75, "ChildContent", (RenderFragment)(text => text.AddContent(76, string.IsNullOrEmpty(context.Description) ? "-" : context.Description)));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(78);
                        row.AddComponentParameter(79, "DataLabel", "Created Date");
                        row.AddComponentParameter(80, "Style", "padding: 8px;");
                        row.AddAttribute(81, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudText>(82);
                            cell.AddComponentParameter(83, "Typo", Typo.body2);
                            cell.AddComponentParameter(84, "Class", "mud-text-secondary");
                            cell.AddComponentParameter(85, "Style", "font-size: 0.875rem;");
                            // Formats as day, abbreviated month and four-digit year using the
                            // current culture; a missing date shows "-".
                            cell.AddAttribute(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, context.CreatedDate?.ToString("dd MMM yyyy") ?? "-")));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(89);
                        row.AddComponentParameter(90, "Style", "padding: 8px;");
                        row.AddAttribute(91, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<SecureIconButton>(92);
                            cell.AddComponentParameter(93, "Permission", "CategoryFeature.Edit");
                            cell.AddComponentParameter(94, "Icon", EditIcon);
                            cell.AddComponentParameter(95, "Size", Size.Small);
                            cell.AddComponentParameter(96, "Color", Color.Info);
                            // The lambda captures this row's context, so each button edits or
                            // deletes its own category.
                            cell.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialog(context)));
                            cell.AddComponentParameter(98, "Title", "Edit");
                            cell.AddComponentParameter(99, "Style", "padding: 4px;");
                            cell.CloseComponent();

                            cell.OpenComponent<SecureIconButton>(101);
                            cell.AddComponentParameter(102, "Permission", "CategoryFeature.Delete");
                            cell.AddComponentParameter(103, "Icon", DeleteIcon);
                            cell.AddComponentParameter(104, "Size", Size.Small);
                            cell.AddComponentParameter(105, "Color", Color.Error);
                            cell.AddComponentParameter(106, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCategory(context.Id, context.Name)));
                            cell.AddComponentParameter(107, "Title", "Delete");
                            cell.AddComponentParameter(108, "Style", "padding: 4px;");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Card list for narrow screens: d-md-none hides it from the md breakpoint up,
                    // where the table is shown.
                    builder.OpenElement(109, "div");
                    builder.AddAttribute(110, "class", "d-md-none mt-2");
                    // Each iteration has its own cat variable, so the edit and delete lambdas
                    // below refer to the right item.
                    foreach (var cat in _categories.Items)
                    {
                        builder.OpenElement(111, "div");
                        builder.AddAttribute(112, "class", "list-item-card");
                        builder.OpenElement(113, "div");
                        builder.AddAttribute(114, "class", "d-flex align-items-center gap-2");
                        builder.AddMarkupContent(115, "<div class=\"party-avatar flex-shrink-0\" style=\"background: var(--color-primary)\"><span class=\"material-symbols-outlined\" style=\"font-size:18px;color:#fff;line-height:1;\">category</span></div>");

                        builder.OpenElement(116, "div");
                        builder.AddAttribute(117, "class", "flex-grow-1 min-w-0");
                        builder.OpenElement(118, "div");
                        builder.AddAttribute(119, "class", "list-item-title fw-medium text-truncate");
                        builder.AddAttribute(120, "style", "font-size:0.875rem");
                        builder.AddContent(121, cat.Name);
                        builder.CloseElement();
                        // Unlike the table, the card omits the description and date lines entirely
                        // when they are empty, instead of showing "-".
                        if (!string.IsNullOrEmpty(cat.Description))
                        {
                            builder.OpenElement(122, "div");
                            builder.AddAttribute(123, "class", "text-muted text-truncate list-item-subtitle");
                            builder.AddAttribute(124, "style", "font-size:0.75rem");
                            builder.AddContent(125, cat.Description);
                            builder.CloseElement();
                        }
                        if (cat.CreatedDate.HasValue)
                        {
                            builder.OpenElement(126, "div");
                            builder.AddAttribute(127, "class", "text-muted list-item-date");
                            builder.AddAttribute(128, "style", "font-size:0.7rem");
                            builder.AddContent(129, cat.CreatedDate.Value.ToString("dd MMM yyyy"));
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.OpenElement(131, "div");
                        builder.AddAttribute(132, "class", "d-flex gap-1 flex-shrink-0");
                        builder.OpenComponent<SecureButton>(133);
                        builder.AddComponentParameter(134, "Permission", "CategoryFeature.Edit");
                        builder.AddComponentParameter(135, "ButtonClass", "btn btn-link p-1 text-info");
                        builder.AddComponentParameter(136, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDialog(cat)));
                        builder.AddComponentParameter(137, "Title", "Edit");
                        builder.AddAttribute(138, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(139, "<span class=\"material-symbols-outlined\" style=\"font-size:20px;\">edit</span>")));
                        builder.CloseComponent();
                        builder.OpenComponent<SecureButton>(141);
                        builder.AddComponentParameter(142, "Permission", "CategoryFeature.Delete");
                        builder.AddComponentParameter(143, "ButtonClass", "btn btn-link p-1 text-danger");
                        builder.AddComponentParameter(144, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCategory(cat.Id, cat.Name)));
                        builder.AddComponentParameter(145, "Title", "Delete");
                        builder.AddAttribute(146, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(147, "<span class=\"material-symbols-outlined\" style=\"font-size:20px;\">delete</span>")));
                        builder.CloseComponent();
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // The paging footer sits outside both layouts, so it is shown on every screen
                    // size.
                    builder.OpenComponent<MudStack>(148);
                    builder.AddComponentParameter(149, "Row", true);
                    builder.AddComponentParameter(150, "Justify", (Justify?)Justify.SpaceBetween);
                    builder.AddComponentParameter(151, "AlignItems", (AlignItems?)AlignItems.Center);
                    builder.AddComponentParameter(152, "Class", "mt-2");
                    builder.AddComponentParameter(153, "Spacing", 2);
                    builder.AddAttribute(154, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudText>(155);
                        stack.AddComponentParameter(156, "Typo", Typo.caption);
                        stack.AddComponentParameter(157, "Class", "mud-text-secondary");
                        stack.AddComponentParameter(158, "Style", "font-size: 0.75rem;");
                        stack.AddAttribute(159, "ChildContent", (RenderFragment)(text =>
                        {
                            // Uses the Page and PageSize returned by the server. For page 2, size
                            // 10 and 15 items the text is "Showing 11 - 15 of 15": the first item
                            // is (2-1)*10+1 = 11, and lastOnPage 20 is capped at the total 15.
                            var lastOnPage = _categories.Page * _categories.PageSize;
                            text.AddContent(160, "Showing ");
                            text.AddContent(161, (_categories.Page - 1) * _categories.PageSize + 1);
                            text.AddContent(162, " - ");
                            text.AddContent(163, lastOnPage > _categories.TotalCount ? _categories.TotalCount : lastOnPage);
                            text.AddContent(164, " of ");
                            text.AddContent(165, _categories.TotalCount);
                        }));
                        stack.CloseComponent();

                        stack.OpenComponent<MudPagination>(167);
                        // The page count and the selected page come from the response, not from
                        // _currentPage, so the control matches the data being shown.
                        stack.AddComponentParameter(168, "Count", _categories.TotalPages);
                        stack.AddComponentParameter(169, "Selected", _categories.Page);
                        stack.AddComponentParameter(170, "BoundaryCount", 1);
                        stack.AddComponentParameter(171, "Size", Size.Small);
                        stack.AddComponentParameter(172, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                        stack.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    // Shown when the load returned no items, including after a failed load, which
                    // leaves an empty page.
                    builder.OpenElement(173, "div");
                    builder.AddAttribute(174, "class", "card p-4 text-center border-0");
                    builder.AddMarkupContent(175, "<span class=\"material-symbols-outlined mb-2 text-secondary\">category</span>");
                    builder.AddMarkupContent(176, "<div class=\"mb-1 fw-medium\">No Categories Found</div>");
                    builder.OpenElement(177, "div");
                    builder.AddAttribute(178, "class", "text-muted mb-2 small");
                    // The hint depends on whether a search term is active, because an empty result
                    // for a search does not mean no categories exist.
                    if (!string.IsNullOrEmpty(_searchTerm))
                    {
                        builder.AddMarkupContent(179, "<span>Try adjusting your search criteria.</span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(180, "<span>Get started by adding your first category.</span>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one MudTh using four consecutive sequence numbers, sequence through sequence+3;
        /// callers must space their start values at least 4 apart so cells do not share numbers.
        /// </summary>
        private static void AddHeaderCell(RenderTreeBuilder header, int sequence, string title)
        {
            header.OpenComponent<MudTh>(sequence);
            header.AddComponentParameter(sequence + 1, "Style", "padding: 8px;");
            header.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 3, title)));
            header.CloseComponent();
        }
    }
}
