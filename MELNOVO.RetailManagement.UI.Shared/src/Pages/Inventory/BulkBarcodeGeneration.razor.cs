/*
 * Renders a page where the user filters a paged product list by search text, category and missing
 * barcode, picks products, and gets new barcodes for them in one bulk request. BuildRenderTree
 * builds all markup by hand with RenderTreeBuilder. It splits the work into header, toolbar and
 * product-list helpers, which all read the same fields: _products, _selectedProducts, the filter
 * fields and _currentPage. The filter, page and selection handlers change those fields and call
 * LoadProducts, which queries the products API and re-pages the result locally when the no-barcode
 * filter is on. GenerateBarcodes fetches one code per selected product, posts them together,
 * reloads the list and opens BarcodePreviewDialog with the products the server returns.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory;

/// <summary>
/// Both attributes apply together, so a user must be signed in and must also pass the
/// ProductsFeature.Edit policy to reach the route.
/// </summary>
[Authorize]
[Authorize(Policy = "ProductsFeature.Edit")]
[Route("/products/bulk-barcodes")]
public class BulkBarcodeGeneration : BaseComponent
{
    [Inject]
    private IAPIService ApiService { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Stays null until the first LoadProducts response arrives, which is why render code reaches
    /// it through null-conditional access. While it is null and a load is running,
    /// RenderProductList shows only a progress bar.
    /// </summary>
    private PagedResult<List<GetProduct>> _products = null!;
    private List<GetCategory> _categories = new();
    /// <summary>
    /// Bound two-way to the MudTable. OnSelectedItemsChanged and SelectAll replace the set, while
    /// other paths clear it in place. It survives search and page changes but is emptied when the
    /// category or the no-barcode filter changes.
    /// </summary>
    private HashSet<GetProduct> _selectedProducts = new();
    private string _searchTerm = string.Empty;
    private Guid? _selectedCategory;
    /// <summary>
    /// Defaults to true, so the first load in OnInitializedAsync already runs the multi-page
    /// no-barcode scan in LoadProducts.
    /// </summary>
    private bool _showOnlyWithoutBarcode = true;

    /// <summary>
    /// One-based page index. It is sent to the server as page= and passed to MudPagination as
    /// Selected.
    /// </summary>
    private int _currentPage = 1;
    private const int PageSize = 10;
    
    private string _storeName = "Store";

    /// <summary>
    /// SVG inner markup passed as the Icon of the per-row preview button in RenderTableRow.
    /// </summary>
    private const string QrCodeIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M3,11h8V3H3V11z M5,5h4v4H5V5z\"/><path d=\"M3,21h8v-8H3V21z M5,15h4v4H5V15z\"/><path d=\"M13,3v8h8V3H13z M19,9h-4V5h4V9z\"/><rect height=\"2\" width=\"2\" x=\"19\" y=\"19\"/><rect height=\"2\" width=\"2\" x=\"13\" y=\"13\"/><rect height=\"2\" width=\"2\" x=\"15\" y=\"15\"/><rect height=\"2\" width=\"2\" x=\"13\" y=\"17\"/><rect height=\"2\" width=\"2\" x=\"15\" y=\"19\"/><rect height=\"2\" width=\"2\" x=\"17\" y=\"17\"/><rect height=\"2\" width=\"2\" x=\"17\" y=\"13\"/><rect height=\"2\" width=\"2\" x=\"19\" y=\"15\"/></g></g>";

    /// <summary>
    /// Renders the page title, then a card holding the header, the toolbar and a MudPaper.
    /// RenderProductList is passed as the paper's ChildContent fragment, so the list renders inside
    /// the paper.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Bulk Barcode Generation")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card p-3");
        RenderHeader(builder);
        RenderToolbar(builder);

        builder.OpenComponent<MudPaper>(5);
        builder.AddComponentParameter(6, "Elevation", 0);
        builder.AddComponentParameter(7, "Class", "pa-2 border");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderProductList);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-between align-items-center mb-3 gap-2");
        builder.AddMarkupContent(2, "<h6 class=\"mb-0 fw-medium\">Bulk Barcode Generation</h6>");

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "btn btn-outline-primary btn-sm d-flex align-items-center gap-1");
        // Leaves the page without touching any state here; the current selection is not kept.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/products")));
        builder.AddMarkupContent(7, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;\">arrow_back</span>");
        builder.AddMarkupContent(8, "<span class=\"d-none d-sm-inline\">Back to Products</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        // Computed once per render and reused to set the disabled and active states of the Select
        // All, Deselect and Generate buttons below.
        var hasProducts = _products?.Items != null && _products.Items.Any();
        var hasSelection = _selectedProducts.Any();

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sales-list-filter-toolbar mb-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row g-2 align-items-center");

        // Search
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col col-md-auto flex-grow-1");
        builder.OpenElement(6, "input");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "class", "form-control form-control-sm");
        builder.AddAttribute(9, "placeholder", "Search products...");
        builder.AddAttribute(10, "value", _searchTerm);
        // Fires on every keystroke, and each one resets to page 1 and starts a new product load.
        builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => OnSearchChanged(e.Value?.ToString() ?? string.Empty)));
        builder.CloseElement();
        builder.CloseElement();

        // Filter dropdown
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-auto");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "dropdown");

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "style", "width:45px;height:31px;");
        builder.AddAttribute(19, "class", "btn btn-sm d-flex align-items-center justify-content-center btn-outline-secondary");
        builder.AddAttribute(20, "data-bs-toggle", "dropdown");
        builder.AddAttribute(21, "aria-expanded", "false");
        builder.AddAttribute(22, "title", "Filter options");
        builder.AddMarkupContent(23, "<span class=\"material-symbols-outlined\" style=\"font-size:20px;\">tune</span>");
        // The badge counts active filters. With a category chosen and the switch on it shows 2;
        // with only the default switch on it shows 1; with neither it is not rendered.
        if (_selectedCategory.HasValue || _showOnlyWithoutBarcode)
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "badge btn-secondary rounded-pill ms-1");
            builder.AddAttribute(26, "style", "font-size:0.6rem;padding:2px 4px;");
            builder.AddContent(27, (_selectedCategory.HasValue ? 1 : 0) + (_showOnlyWithoutBarcode ? 1 : 0));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "dropdown-menu p-3 shadow-sm");
        builder.AddAttribute(30, "style", "min-width: 240px;");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "mb-3");
        builder.AddMarkupContent(33, "<label class=\"form-label form-label-sm fw-medium\">Category</label>");
        builder.OpenElement(34, "select");
        builder.AddAttribute(35, "class", "form-select form-select-sm");
        builder.AddAttribute(36, "value", _selectedCategory?.ToString() ?? "");
        builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            var raw = e.Value?.ToString();
            // An empty value means the All Categories option and maps to null. Any other value
            // comes from a category Id written into an option below, so Guid.Parse receives text
            // that Guid.ToString produced.
            OnCategoryChanged(!string.IsNullOrEmpty(raw) ? Guid.Parse(raw) : null);
        }));
        builder.OpenElement(38, "option");
        builder.AddAttribute(39, "value");
        builder.AddContent(40, "All Categories");
        builder.CloseElement();
        foreach (var category in _categories)
        {
            builder.OpenElement(41, "option");
            builder.AddAttribute(42, "value", category.Id);
            builder.AddContent(43, category.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "form-check form-switch");
        builder.OpenElement(46, "input");
        builder.AddAttribute(47, "class", "form-check-input");
        builder.AddAttribute(48, "type", "checkbox");
        builder.AddAttribute(49, "role", "switch");
        builder.AddAttribute(50, "id", "noBarcodeSwitch");
        builder.AddAttribute(51, "checked", _showOnlyWithoutBarcode);
        builder.AddAttribute(52, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => OnShowOnlyWithoutBarcodeChanged((bool)(e.Value ?? false))));
        builder.CloseElement();
        builder.AddMarkupContent(53, "<label class=\"form-check-label small\" for=\"noBarcodeSwitch\">No barcode only</label>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Selection and active filter chips
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "col-12 col-md order-3 order-md-0");
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "status-filter-scroll sales-list-payment-chips sales-list-payment-chips--row w-100");
        builder.OpenElement(58, "ul");
        builder.AddAttribute(59, "class", "nav filter-tabs d-flex mb-0 align-items-center flex-nowrap");

        builder.OpenElement(60, "li");
        builder.AddAttribute(61, "class", "nav-item");
        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "type", "button");
        // Marked active only when the selection count equals the number of items on the current
        // page. It compares counts only, not which products are selected.
        builder.AddAttribute(64, "class", "nav-link " + (hasProducts && _selectedProducts.Count == _products!.Items.Count ? "active" : ""));
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAll));
        builder.AddAttribute(66, "disabled", !hasProducts);
        builder.AddContent(67, "Select All");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(68, "li");
        builder.AddAttribute(69, "class", "nav-item");
        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "type", "button");
        builder.AddAttribute(72, "class", "nav-link " + (hasSelection ? "active" : ""));
        builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeselectAll));
        builder.AddAttribute(74, "disabled", !hasSelection);
        builder.AddContent(75, "Deselect");
        builder.CloseElement();
        builder.CloseElement();

        // Shows a removable chip for the chosen category. If the Id is not in _categories (for
        // example, categories failed to load), the label falls back to "Category". Clicking the
        // chip clears the filter through OnCategoryChanged(null).
        if (_selectedCategory.HasValue)
        {
            var categoryName = _categories.FirstOrDefault(c => c.Id == _selectedCategory.Value)?.Name ?? "Category";
            builder.OpenElement(76, "li");
            builder.AddAttribute(77, "class", "nav-item ms-1 d-flex align-items-center");
            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "type", "button");
            builder.AddAttribute(80, "class", "nav-link active d-flex align-items-center gap-1");
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCategoryChanged(null)));
            builder.AddContent(82, categoryName);
            builder.AddContent(83, " ");
            builder.AddMarkupContent(84, "<span class=\"material-symbols-outlined\" style=\"font-size:14px;line-height:1;\">close</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_showOnlyWithoutBarcode)
        {
            builder.OpenElement(85, "li");
            builder.AddAttribute(86, "class", "nav-item ms-1 d-flex align-items-center");
            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "type", "button");
            builder.AddAttribute(89, "class", "nav-link active d-flex align-items-center gap-1");
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnShowOnlyWithoutBarcodeChanged(false)));
            builder.AddContent(91, "No barcode ");
            builder.AddMarkupContent(92, "<span class=\"material-symbols-outlined\" style=\"font-size:14px;line-height:1;\">close</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Generate button
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "col-12 col-md-auto order-4 order-md-0");
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "type", "button");
        builder.AddAttribute(97, "class", "btn btn-primary btn-sm w-100 w-md-auto d-flex align-items-center justify-content-center gap-1");
        builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateBarcodes));
        // Disabled while nothing is selected or a busy operation is running. The label appends the
        // selection size, for example "Generate Barcodes (3)".
        builder.AddAttribute(99, "disabled", !hasSelection || IsBusy);
        builder.AddMarkupContent(100, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;\">qr_code</span>");
        builder.OpenElement(101, "span");
        builder.AddContent(102, "Generate Barcodes");
        builder.AddContent(103, hasSelection ? $" ({_selectedProducts.Count})" : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderProductList(RenderTreeBuilder builder)
    {
        // The progress bar appears only before the first result exists. Later reloads keep showing
        // the previous table because _products is no longer null.
        if (IsBusy && _products == null)
        {
            builder.OpenComponent<MudProgressLinear>(0);
            builder.AddComponentParameter(1, "Color", Color.Primary);
            builder.AddComponentParameter(2, "Indeterminate", true);
            builder.AddComponentParameter(3, "Class", "my-2");
            builder.CloseComponent();
            return;
        }

        if (_products?.Items != null && _products.Items.Any())
        {
            builder.OpenComponent<MudTable<GetProduct>>(4);
            builder.AddComponentParameter(5, "Items", (IEnumerable<GetProduct>)_products.Items);
            builder.AddComponentParameter(6, "Elevation", 0);
            builder.AddComponentParameter(7, "Margin", "Margin.None");
            builder.AddComponentParameter(8, "Hover", true);
            builder.AddComponentParameter(9, "Striped", true);
            builder.AddComponentParameter(10, "MultiSelection", true);
            // SelectedItems together with SelectedItemsChanged forms the two-way selection
            // binding; changes coming from the table arrive in OnSelectedItemsChanged.
            builder.AddComponentParameter(11, "SelectedItems", _selectedProducts);
            builder.AddComponentParameter(12, "SelectedItemsChanged",
                EventCallback.Factory.Create<HashSet<GetProduct>>(this, OnSelectedItemsChanged));
            builder.AddAttribute(13, "HeaderContent", (RenderFragment)RenderTableHeader);
            // Each row gets a fragment that calls RenderTableRow with that row's product.
            builder.AddAttribute(14, "RowTemplate", (RenderFragment<GetProduct>)(product => row => RenderTableRow(row, product)));
            builder.CloseComponent();

            // Pagination and the range caption appear only when there is more than one page.
            if (_products.TotalPages > 1)
            {
                builder.OpenComponent<MudStack>(15);
                builder.AddComponentParameter(16, "Row", true);
                builder.AddComponentParameter(17, "Justify", (Justify?)Justify.SpaceBetween);
                builder.AddComponentParameter(18, "AlignItems", (AlignItems?)AlignItems.Center);
                builder.AddComponentParameter(19, "Class", "mt-2");
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudText>(21);
                    stack.AddComponentParameter(22, "Typo", Typo.caption);
                    stack.AddAttribute(23, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(24, "Showing ");
                        // Worked example: page 3 with 27 products in total gives a start of
                        // (3-1)*10+1 = 21 and an end of min(30, 27) = 27, so the caption reads
                        // "Showing 21 - 27 of 27 products".
                        text.AddContent(25, (_currentPage - 1) * PageSize + 1);
                        text.AddContent(26, " - ");
                        text.AddContent(27, Math.Min(_currentPage * PageSize, _products.TotalCount));
                        text.AddContent(28, " of ");
                        text.AddContent(29, _products.TotalCount);
                        text.AddContent(30, " products");
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MudPagination>(31);
                    stack.AddComponentParameter(32, "Count", _products.TotalPages);
                    stack.AddComponentParameter(33, "Selected", _currentPage);
                    stack.AddComponentParameter(34, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                    stack.AddComponentParameter(35, "Size", Size.Small);
                    stack.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }
        else
        {
            builder.OpenComponent<MudText>(36);
            builder.AddComponentParameter(37, "Typo", Typo.body2);
            builder.AddComponentParameter(38, "Class", "mud-text-secondary pa-4");
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(40, "No products found. ");
                if (_showOnlyWithoutBarcode)
                {
                    text.AddContent(41, "All products have barcodes assigned.");
                }
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// These titles must stay in the same order as the AddCell calls in RenderTableRow, which reuse
    /// the same text as each cell's DataLabel.
    /// </summary>
    private static void RenderTableHeader(RenderTreeBuilder builder)
    {
        foreach (var title in new[] { "Product Name", "Category", "Current Item Code", "Price", "Stock", "Actions" })
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(2, title)));
            builder.CloseComponent();
        }
    }

    private void RenderTableRow(RenderTreeBuilder builder, GetProduct product)
    {
        AddCell(builder, "Product Name", cell => cell.AddContent(0, product.ProductName));
        AddCell(builder, "Category", cell => cell.AddContent(0, product.Category?.Name ?? "-"));
        AddCell(builder, "Current Item Code", cell =>
        {
            // A null, empty or whitespace barcode shows a warning chip reading "No Code" instead
            // of the value.
            if (string.IsNullOrWhiteSpace(product.Barcode))
            {
                cell.OpenComponent<MudChip<string>>(0);
                cell.AddComponentParameter(1, "Size", (Size?)Size.Small);
                cell.AddComponentParameter(2, "Color", (Color?)Color.Warning);
                cell.AddAttribute(3, "ChildContent", (RenderFragment)(chip => chip.AddContent(4, "No Code")));
                cell.CloseComponent();
                return;
            }

            cell.OpenComponent<MudText>(5);
            cell.AddComponentParameter(6, "Typo", Typo.body2);
            cell.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, product.Barcode)));
            cell.CloseComponent();
        });
        AddCell(builder, "Price", cell => cell.AddContent(0, FormatAmount(product.PricePerUnit)));
        AddCell(builder, "Stock", cell => cell.AddContent(0, product.AvailableQuantity.ToString("N0")));
        AddCell(builder, "Actions", cell =>
        {
            // The preview button is rendered only for products that have a barcode;
            // OpenBarcodePreview still repeats the check.
            if (!string.IsNullOrWhiteSpace(product.Barcode))
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "Icon", QrCodeIcon);
                cell.AddComponentParameter(2, "Size", Size.Small);
                cell.AddComponentParameter(3, "Color", Color.Primary);
                cell.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBarcodePreview(product)));
                cell.AddComponentParameter(5, "Title", "Preview Barcode");
                cell.CloseComponent();
            }
        });
    }

    /// <summary>
    /// Wraps one cell's content in a MudTd and labels it with the column name through DataLabel.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, string label, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Store settings and then the store name load one after the other. Categories and products
    /// then load concurrently; they write to different fields.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);
        await LoadStoreNameAsync();
        await Task.WhenAll(LoadCategories(), LoadProducts());
    }

    private async Task LoadCategories()
    {
        // The request carries no paging or filter parameters. _categories is replaced only when
        // the call succeeds with items; otherwise it stays empty and the dropdown offers only All
        // Categories.
        var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetCategory>>>>("api/category/ViewCategoryList");
        if (response?.IsSuccess == true && response.Data?.Items != null)
        {
            _categories = response.Data.Items;
        }
    }

    private async Task LoadProducts()
    {
        await RunBusy(async () =>
        {
            // Worked example: page 2, search "red cup" and a category chosen give
            // page=2&size=10&searchTerm=red%20cup&category=<id>. EscapeDataString encodes the
            // space as %20.
            var filterParams = string.Empty;
            if (!string.IsNullOrEmpty(_searchTerm))
                filterParams += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";
            if (_selectedCategory.HasValue)
                filterParams += $"&category={_selectedCategory.Value}";
            var queryParams = $"page={_currentPage}&size={PageSize}{filterParams}";

            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetProduct>>>>(
                $"api/products/ViewProductList?{queryParams}");

            if (response?.IsSuccess == true && response.Data != null)
            {
                _products = response.Data;
                
                // The server applies only search and category, so its TotalPages counts all
                // matching products. The block below rebuilds the page from the products whose
                // barcode is null or whitespace.
                if (_showOnlyWithoutBarcode && _products.Items != null)
                {
                    // Collects barcode-less products from every server page, then pages them here.
                    var serverPages = _products.TotalPages;
                    var withoutBarcode = new List<GetProduct>();
                    for (var page = 1; page <= serverPages; page++)
                    {
                        // The current page's items were already fetched above and are reused. For
                        // every other page, an unsuccessful response yields null and that page's
                        // products are skipped.
                        var pageItems = page == _currentPage
                            ? _products.Items
                            : (await ApiService.GetAsync<ResponseModel<PagedResult<List<GetProduct>>>>(
                                $"api/products/ViewProductList?page={page}&size={PageSize}{filterParams}")) is { IsSuccess: true } pageResponse
                                ? pageResponse.Data?.Items
                                : null;
                        if (pageItems != null)
                            withoutBarcode.AddRange(pageItems.Where(p => string.IsNullOrWhiteSpace(p.Barcode)));
                    }

                    // Worked example: 3 server pages whose products include 12 without a barcode
                    // give TotalCount 12 and TotalPages ceil(12/10) = 2. On page 2,
                    // Skip(10).Take(10) leaves the last 2 products.
                    _products.TotalCount = withoutBarcode.Count;
                    _products.TotalPages = (int)Math.Ceiling(_products.TotalCount / (double)PageSize);
                    _products.Items = withoutBarcode
                        .Skip((_currentPage - 1) * PageSize)
                        .Take(PageSize)
                        .ToList();
                }
            }
            else
            {
                // On failure an empty result replaces the old one, so the list shows the "No
                // products found" text and no pagination.
                _products = new PagedResult<List<GetProduct>> { Items = new List<GetProduct>() };
            }
        });
    }

    /// <summary>
    /// Resets to page 1 but keeps the selection. It starts LoadProducts without awaiting it, so the
    /// handler returns before the load finishes.
    /// </summary>
    private void OnSearchChanged(string value)
    {
        _searchTerm =  value ?? string.Empty;
        _currentPage = 1;
        LoadProducts();
    }

    /// <summary>
    /// Changing the category returns to page 1 and empties the selection before reloading.
    /// </summary>
    private void OnCategoryChanged(Guid? value)
    {
        _selectedCategory = value;
        _currentPage = 1;
        _selectedProducts.Clear();
        LoadProducts();
    }

    /// <summary>
    /// Used by both the switch and the close button on its chip. It empties the selection and
    /// reloads from page 1, since the set of rows changes.
    /// </summary>
    private void OnShowOnlyWithoutBarcodeChanged(bool value)
    {
        _showOnlyWithoutBarcode = value;
        _currentPage = 1;
        _selectedProducts.Clear();
        LoadProducts();
    }

    /// <summary>
    /// Keeps the selection so that products picked on other pages stay selected.
    /// </summary>
    private void OnPageChanged(int page)
    {
        _currentPage = page;
        LoadProducts();
    }

    /// <summary>
    /// Takes the set handed back by MudTable and rerenders so the toolbar's counts and disabled
    /// states follow it.
    /// </summary>
    private void OnSelectedItemsChanged(HashSet<GetProduct> selectedItems)
    {
        _selectedProducts = selectedItems;
        StateHasChanged();
    }

    private void SelectAll()
    {
        if (_products?.Items != null)
        {
            // Replaces the selection with the current page's items only, so picks made on other
            // pages are dropped.
            _selectedProducts = new HashSet<GetProduct>(_products.Items);
            StateHasChanged();
        }
    }

    private void DeselectAll()
    {
        _selectedProducts.Clear();
        StateHasChanged();
    }

    /// <summary>
    /// Rejects an empty selection before any API call. Otherwise it runs the whole
    /// generate-and-assign flow inside RunBusy.
    /// </summary>
    private async Task GenerateBarcodes()
    {
        if (!_selectedProducts.Any())
        {
            ShowError("Please select at least one product", 2500);
            return;
        }

        await RunBusy(async () =>
        {
            // Keyed by product Id; the endpoint called below takes no product data. Products whose
            // call fails or returns a blank code are left out of the request, not reported one by
            // one.
            var productBarcodes = new Dictionary<Guid, string>();
            foreach (var product in _selectedProducts)
            {
                var barcodeResponse = await ApiService.GetAsync<ResponseModel<string>>(
                    $"api/products/GenerateBarcode");
                
                if (barcodeResponse?.IsSuccess == true && !string.IsNullOrWhiteSpace(barcodeResponse.Data))
                {
                    productBarcodes[product.Id] = barcodeResponse.Data;
                }
            }

            // The bulk request is sent only if at least one code was obtained.
            if (!productBarcodes.Any())
            {
                ShowError("Failed to generate barcodes", 2500);
                return;
            }

            // Serialized as an object with a single ProductBarcodes property mapping product Id to
            // code.
            var bulkAssignRequest = new
            {
                ProductBarcodes = productBarcodes
            };

            var response = await ApiService.PostAsync<ResponseModel<List<GetProduct>>>(
                "api/products/BulkAssignBarcodes", bulkAssignRequest);

            if (response?.IsSuccess == true && response.Data != null)
            {
                // Dialog items are built from the products the server returns, not from the
                // selection, with dashes and spaces removed from the code. For example, "123-456
                // 78" becomes "12345678".
                var barcodeItems = response.Data.Select(p => new BarcodePreviewDialog.BarcodeItem
                {
                    ItemName = p.ProductName,
                    ItemCode = (p.Barcode ?? string.Empty).Replace("-", "").Replace(" ", "").Trim(),
                    SalePrice = p.PricePerUnit
                }).ToList();

                // The count comes from the returned list, so it can be smaller than the number of
                // products selected.
                ShowSuccess($"Successfully generated barcodes for {barcodeItems.Count} product(s)", 1500);
                // The selection is cleared and the list is reloaded before the dialog opens, so
                // the updated products no longer appear when the no-barcode filter is on.
                _selectedProducts.Clear();
                await LoadProducts();

                var parameters = new DialogParameters<BarcodePreviewDialog>
                {
                    { x => x.BarcodeItems, barcodeItems },
                    { x => x.InitialOptions, new BarcodePreviewDialog.BarcodeOptions() }
                };
                var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };
                await DialogService.ShowAsync<BarcodePreviewDialog>("Print Barcodes", parameters, options);
            }
            else
            {
                ShowError(response?.Message ?? "Failed to assign barcodes", 2500);
            }
        });
    }

    /// <summary>
    /// Reads the StoreId claim. A missing or non-Guid value skips the store request, and a failed
    /// or blank response leaves the current name as it is.
    /// </summary>
    private async Task LoadStoreNameAsync()
    {
        try
        {
            var authState = await AuthStateTask;
            var storeIdClaim = authState.User?.FindFirst("StoreId")?.Value;

            if (Guid.TryParse(storeIdClaim, out var storeId))
            {
                var storeResponse = await ApiService.GetAsync<ResponseModel<GetStore>>($"api/store/ViewStoreDetail/{storeId}");
                if (storeResponse?.IsSuccess == true && !string.IsNullOrWhiteSpace(storeResponse.Data?.StoreName))
                {
                    _storeName = storeResponse.Data.StoreName.Trim();
                }
            }
        }
        catch
        {
            // optional
        }

        // Guarantees the name is never blank after this method, whichever path ran above.
        if (string.IsNullOrWhiteSpace(_storeName))
        {
            _storeName = "Store";
        }
    }

    /// <summary>
    /// Opens the same dialog as the bulk flow but with a single item, using the same code
    /// normalization. It shows an error instead if the product has no barcode.
    /// </summary>
    private async Task OpenBarcodePreview(GetProduct product)
    {
        if (string.IsNullOrWhiteSpace(product.Barcode))
        {
            ShowError("Product does not have a barcode.", 2500);
            return;
        }

        var item = new BarcodePreviewDialog.BarcodeItem
        {
            ItemName = product.ProductName,
            ItemCode = product.Barcode.Replace("-", "").Replace(" ", "").Trim(),
            SalePrice = product.PricePerUnit
        };

        var parameters = new DialogParameters<BarcodePreviewDialog>
        {
            { x => x.BarcodeItems, new List<BarcodePreviewDialog.BarcodeItem> { item } },
            { x => x.InitialOptions, new BarcodePreviewDialog.BarcodeOptions() }
        };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };
        await DialogService.ShowAsync<BarcodePreviewDialog>("Print Barcode", parameters, options);
    }
}
