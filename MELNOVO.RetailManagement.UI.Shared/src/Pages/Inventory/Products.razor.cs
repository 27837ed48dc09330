/*
 * Runs a product inventory page. It loads one page of products from the API using the current
 * filters, keeps one product selected, and fills that product's detail, recent sales, stock
 * history and batch panels. Every search, filter, paging, dialog and delete handler writes the
 * shared filter fields, clears the selection and calls LoadProducts. LoadProducts rebuilds the
 * query from those fields and, when nothing is selected, selects the first row of the new page.
 * The detail loaders capture the selected product before awaiting and discard their result if the
 * selection changed meanwhile. Search typing is debounced by a one-shot timer that hands the
 * reload back to the component through InvokeAsync.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using BarcodePreviewDialog = MELNOVO.RetailManagement.UI.Shared.Pages.Inventory.BarcodePreviewDialog;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory
{
    [Authorize]
    [Authorize(Policy = "ProductsFeature.View")]
    [Route("/products")]
    public partial class Products : BaseComponent, IDisposable
    {
        #region Services

        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        #endregion

        #region Private Fields - State Management

        /// <summary>
        /// Filled from the category list endpoint; a failed call keeps whatever list was already
        /// there.
        /// </summary>
        private List<GetCategory> _categories = new();
        /// <summary>
        /// Null until the first product load finishes; after a failed load it holds an empty page
        /// rather than null.
        /// </summary>
        private PagedResult<List<GetProduct>>? _products;

        // Search and filter state
        private string _searchTerm = string.Empty;
        private Guid? _selectedCategory = null;
        /// <summary>
        /// One-based page number sent as the page query parameter; each filter, search and chip
        /// change resets it to 1.
        /// </summary>
        private int _currentPage = 1;
        private const int PageSize = 20;
        private bool _lowStockOnly = false;
        private bool _outOfStockOnly = false;
        private bool? _isServiceFilter = null; // null = All, true = Service only, false = Goods only
        private Timer? _searchTimer;
        /// <summary>
        /// Chip marker set by SetChipFilter and the stat card handlers, for example "lowstock",
        /// "outofstock", "services" or "expiring"; HasActiveFilters counts it as an active filter.
        /// </summary>
        private string? _activeChipFilter = null;
        private Timer? _chipFilterTimer;

        // Dashboard summary (independent of filters)
        private ProductSummary _productSummary = new();

        // Selected product and its detail data
        private GetProduct? _selectedProduct;
        /// <summary>
        /// Name of the open detail tab; SelectProduct sets "batches" for batch-tracked goods and
        /// "profile" otherwise.
        /// </summary>
        private string _productTab = "profile";
        private List<GetSales>? _recentSales = new();
        private List<StockHistory> _stockHistory = new();
        private List<GetItemBatch> _productBatches = new();
        private bool _isMobileProductDetailOpen = false;

        // Mobile quick action menu (opens above the list header FAB).
        private bool _showMobileQuickActions = false;

        #endregion

        #region Lifecycle Methods

        protected override async Task OnInitializedAsync()
        {
            // The three loads run concurrently and each writes its own fields; LoadProducts can
            // also call SelectProduct for the first row, so the detail panels fill during
            // initialization.
            await Task.WhenAll(LoadCategories(), LoadProductSummary(), LoadProducts());
        }

        #endregion

        #region Data Loading Methods

        private async Task LoadCategories()
        {
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetCategory>>>>("api/category/ViewCategoryList");
            if (response?.IsSuccess == true && response.Data != null)
            {
                _categories = response.Data.Items ?? new List<GetCategory>();
            }
        }

        private async Task LoadProducts()
        {
            await RunBusy(async () =>
            {
                // Example: page 2, search "tea" and goods only give
                // page=2&size=20&searchTerm=tea&isService=false; unset filters add nothing.
                var query = $"page={_currentPage}&size={PageSize}";

                // The term is escaped so spaces or ampersands typed by the user can't break the
                // query string.
                if (!string.IsNullOrEmpty(_searchTerm))
                    query += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

                if (_selectedCategory.HasValue)
                    query += $"&category={_selectedCategory.Value}";

                if (_lowStockOnly)
                    query += "&lowStock=true";

                if (_outOfStockOnly)
                    query += "&outOfStock=true";

                if (_isServiceFilter.HasValue)
                    query += _isServiceFilter.Value ? "&isService=true" : "&isService=false";

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetProduct>>>>(
                    $"api/products/ViewProductList?{query}");

                if (response?.IsSuccess == true && response.Data != null)
                {
                    _products = response.Data;

                    // Select the first product by default if none is selected and products exist
                    if (_selectedProduct == null && _products.Items != null && _products.Items.Any())
                    {
                        // Handlers clear _selectedProduct before reloading, so a filter or page
                        // change moves the detail panel to the first row of the new result; a
                        // selection that is still set, as after an edit, is kept.
                        await SelectProduct(_products.Items.First());
                    }
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to load products", 2500);
                    // An empty page instead of null lets the list render as empty after a failed
                    // load.
                    _products = new PagedResult<List<GetProduct>> { Items = new List<GetProduct>() };
                }
            });
        }

        private async Task SelectProduct(GetProduct product)
        {
            // Assigned before any await so the staleness checks here and in the detail loaders
            // compare against this product.
            _selectedProduct = product;
            var isService = product.ItemType == ItemTypeEnum.Service;
            // Example: a batch-tracked goods item opens on "batches"; a service or a goods item
            // without batch tracking opens on "profile".
            _productTab = product.EnableBatchTracking && !isService ? "batches" : "profile";

            var response = await ApiService.GetAsync<ResponseModel<GetProduct>>(
                $"api/products/ViewProductDetail/{product.Id}");
            // If another product was selected, or the selection was cleared, while the request was
            // in flight, the result is dropped and no detail loads start.
            if (_selectedProduct?.Id != product.Id) return;
            if (response?.IsSuccess == true && response.Data != null)
            {
                // The list row is replaced by the full detail record; on failure the list row
                // stays selected and the detail loads still run.
                _selectedProduct = response.Data;
                isService = _selectedProduct.ItemType == ItemTypeEnum.Service;
                // Services have no stock history tab; fall back to Profile.
                if (isService && _productTab == "stock")
                    _productTab = "profile";
            }

            // The loaders read _selectedProduct themselves, so they must start after it has been
            // set above.
            var detailLoads = new List<Task> { LoadRecentSales(), LoadStockHistory() };
            // Batches are fetched only for batch-tracked goods, matching the tab choice above.
            if (_selectedProduct.EnableBatchTracking && !isService)
                detailLoads.Add(LoadProductBatches());
            await Task.WhenAll(detailLoads);
        }

        private async Task LoadStockHistory()
        {
            // Captured before the await so the response can be checked against the selection
            // afterwards.
            var product = _selectedProduct;
            if (product is null) return;

            var response = await ApiService.GetAsync<ResponseModel<List<StockHistory>>>(
                $"api/products/ViewStockHistory/{product.Id}");
            if (_selectedProduct?.Id != product.Id) return;
            // On success the history is ordered newest first; on failure the list is emptied so a
            // previous product's history isn't shown.
            if (response?.IsSuccess == true && response.Data != null)
                _stockHistory = response.Data.OrderByDescending(sh => sh.Date).ToList();
            else
                _stockHistory = new List<StockHistory>();
        }

        private async Task LoadRecentSales()
        {
            var product = _selectedProduct;
            if (product is null) return;

            // Example: of 25 sales returned, if 4 are cancelled, the first 10 of the remaining 21,
            // in server order, are kept.
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                $"api/sales/ViewSalesList?productId={product.Id}&includeDetails=true&size=25");
            if (_selectedProduct?.Id != product.Id) return;
            if (response?.IsSuccess == true && response.Data != null)
                _recentSales = response.Data.Items?.Where(s => s.Status != StatusEnum.Cancelled).Take(10).ToList() ?? new List<GetSales>();
            else
                _recentSales = new List<GetSales>();
        }

        private async Task LoadProductBatches()
        {
            var product = _selectedProduct;
            if (product is null) return;

            // Asks for expired batches as well as current ones, so the batch list and GetBatchNo
            // see both.
            var response = await ApiService.GetAsync<ResponseModel<List<GetItemBatch>>>(
                $"api/products/ViewProductBatches/{product.Id}?includeExpired=true");
            if (_selectedProduct?.Id != product.Id) return;
            if (response?.IsSuccess == true && response.Data != null)
                _productBatches = response.Data;
            else
                _productBatches = new List<GetItemBatch>();
        }

        private string GetBatchNo(Guid? batchId)
        {
            // Returns "-" when there is no batch id, no loaded batches, or no batch with that id.
            if (!batchId.HasValue || _productBatches is null || _productBatches.Count == 0) return "-";
            return _productBatches.FirstOrDefault(b => b.Id == batchId.Value)?.BatchNo ?? "-";
        }

        private async Task<IEnumerable<string>> SearchProducts(string value, CancellationToken token)
        {
            // Autocomplete lookup: null, blank or one-character terms return no suggestions and
            // send no request.
            if (string.IsNullOrWhiteSpace(value) || value.Length < 2)
                return new List<string>();

            try
            {
                token.ThrowIfCancellationRequested();

                // Only the item-type filter is applied to suggestions; category and stock filters
                // are not.
                var serviceParam = "";
                if (_isServiceFilter.HasValue)
                    serviceParam = _isServiceFilter.Value ? "&isService=true" : "&isService=false";

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetProduct>>>>(
                    $"api/products/ViewProductList?page=1&size=10&searchTerm={Uri.EscapeDataString(value)}{serviceParam}");

                // Checked again after the request so a superseded lookup returns an empty list
                // instead of stale names.
                token.ThrowIfCancellationRequested();

                if (response?.IsSuccess == true && response.Data?.Items != null)
                {
                    // Example: names "A", "B", "A" and an empty name yield "A" and "B"; at most 10
                    // names come back.
                    return response.Data.Items
                        .Where(p => !string.IsNullOrEmpty(p.ProductName))
                        .Select(p => p.ProductName)
                        .Distinct()
                        .Take(10)
                        .ToList();
                }
            }
            catch (OperationCanceledException)
            {
                return new List<string>();
            }

            return new List<string>();
        }


        #endregion

        #region Event Handlers

        /// <summary>
        /// Each change resets page and selection and restarts a 500 ms one-shot timer; disposing
        /// the previous timer means only the last change in that window triggers LoadProducts.
        /// </summary>
        private void OnSearchValueChanged(string value)
        {
            _searchTerm = value;
            _currentPage = 1;
            _selectedProduct = null;

            // Dispose existing timer
            _searchTimer?.Dispose();

            // Create new timer for debounced search
            _searchTimer = new Timer(async _ =>
            {
                // Timer callbacks run on a thread-pool thread, so the reload is marshalled back
                // onto the component's dispatcher with InvokeAsync.
                await InvokeAsync(async () =>
                {
                    await LoadProducts();
                });
            }, null, 500, Timeout.Infinite); // 500ms debounce, don't repeat
        }

        private async Task OnCategoryChanged(Guid? value)
        {
            _selectedCategory = value;
            // Passing false also sets the low-stock flag to false before paging and selection are
            // reset and the list reloads.
            await OnFilterChanged(false);
        }

        private async Task OnFilterChanged(bool value)
        {
            // The toggle value drives only the low-stock flag; the out-of-stock flag is set by the
            // chip handlers.
            _lowStockOnly = value;
            _currentPage = 1;
            _selectedProduct = null;
            await LoadProducts();
        }

        private async Task OnItemTypeFilterChanged(bool? value)
        {
            // Skips the reload when the same item type is chosen again.
            if (_isServiceFilter == value) return;
            _isServiceFilter = value;
            _currentPage = 1;
            _selectedProduct = null;
            await LoadProducts();
        }

        private async Task OnPageChanged(int page)
        {
            _currentPage = page;
            // Clearing the selection makes LoadProducts select the first product of the new page.
            _selectedProduct = null;
            await LoadProducts();
        }

        private async Task OpenMobileProductDetails(GetProduct product)
        {
            // Details are loaded before the mobile panel opens, so it opens with the selected
            // product's data.
            await SelectProduct(product);
            _isMobileProductDetailOpen = true;
        }

        private void CloseMobileProductDetails() => _isMobileProductDetailOpen = false;

        #endregion

        #region Dialog Methods

        /// <summary>
        /// Opens the catalog picker and reloads categories and products after an import.
        /// </summary>
        private async Task OpenCatalogPickerDialog()
        {
            // Set by the dialog's OnImported callback and read only after the dialog has closed.
            var imported = false;
            var parameters = new DialogParameters<CatalogPickerDialog>
            {
                { x => x.OnImported, EventCallback.Factory.Create<CatalogImportResult>(this,
                    _ => { imported = true; return Task.CompletedTask; }) }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraExtraLarge,
                FullWidth = true
            };

            // Awaiting Result waits until the dialog closes, so the reload below runs once, after
            // all imports.
            await (await DialogService.ShowAsync<CatalogPickerDialog>(
                "Import from catalog", parameters, options)).Result;

            if (imported)
            {
                // Categories and then products are reloaded one after the other, not concurrently.
                await LoadCategories();
                await LoadProducts();
            }
        }

        /// <summary>
        /// Opens the bulk import dialog so a user can upload the product template
        /// without leaving the Products page.
        /// </summary>
        private async Task OpenBulkImportDialog()
        {
            var parameters = new DialogParameters<BulkImportDialog>
            {
                { x => x.TemplateUrl, "api/products/GetImportTemplate" },
                { x => x.UploadUrl, "api/products/BulkImportProducts" },
                { x => x.EntityLabel, "Product" },
                { x => x.TemplateFileName, "ProductImportTemplate.xlsx" },
                { x => x.ShowDuplicateNameAction, true }
            };
            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraExtraLarge,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<BulkImportDialog>("Bulk Import Products", parameters, options);
            var result = await dialog.Result;
            // Products are reloaded only when the dialog returns true in Data; a cancel, a null
            // result or any other data leaves the list as it is.
            if (result is not null && !result.Canceled && result.Data is bool changed && changed)
                await LoadProducts();
        }

        private async Task OpenAddDialog()
        {
            // Passes a null Id, unlike OpenEditDialog, which passes the product's id.
            var parameters = new DialogParameters<ProductForm> { { x => x.Id, null } };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };

            var dialog = await DialogService.ShowAsync<ProductForm>("Add Product", parameters, options);
            var result = await dialog.Result;

            // Refresh categories in case a new one was created in the dialog
            await LoadCategories();

            // Data must be non-null for a product reload; categories are reloaded above either
            // way.
            if (result is not null && !result.Canceled && result.Data != null)
            {
                await LoadProducts();
            }
        }

        private void ToggleMobileQuickActions() => _showMobileQuickActions = !_showMobileQuickActions;

        private void CloseMobileQuickActions() => _showMobileQuickActions = false;

        // Each quick-menu action closes the menu, then runs the shared open* handler.
        private async Task OpenAddFromQuickMenu()
        {
            // The menu flag is cleared before the dialog opens, because the call below does not
            // return until the dialog closes.
            _showMobileQuickActions = false;
            await OpenAddDialog();
        }

        private async Task OpenBulkImportFromQuickMenu()
        {
            _showMobileQuickActions = false;
            await OpenBulkImportDialog();
        }

        private async Task OpenCatalogFromQuickMenu()
        {
            _showMobileQuickActions = false;
            await OpenCatalogPickerDialog();
        }

        private Task OpenGenerateBarcodeFromQuickMenu()
        {
            _showMobileQuickActions = false;
            Navigation.NavigateTo("/products/bulk-barcodes");
            return Task.CompletedTask;
        }

        private async Task OpenEditDialog(GetProduct product)
        {
            var parameters = new DialogParameters<ProductForm> { { x => x.Id, product.Id } };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };

            var dialog = await DialogService.ShowAsync<ProductForm>("Edit Product", parameters, options);
            var result = await dialog.Result;

            await LoadCategories(); // dialog may have added or edited a category

            if (result is not null && !result.Canceled && result.Data != null)
            {
                // LoadProducts keeps the current selection because it isn't null here, so the
                // edited product is re-selected explicitly to refetch its detail record and
                // panels.
                await LoadProducts();
                // Compared by id because _selectedProduct may hold the detail record rather than
                // the list item passed in.
                if (_selectedProduct?.Id == product.Id)
                    await SelectProduct(product);
            }
        }

        private async Task DeleteProduct(Guid id, string name)
        {
            var parameters = new DialogParameters<AppDialog>
            {
                { x => x.Message, $"Are you sure you want to delete product '{name}'? This action cannot be undone." },
                { x => x.OkText, "Delete" },
                { x => x.ShowCancel, true },
                { x => x.ShowOk, true }
            };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall };

            var dialog = await DialogService.ShowAsync<AppDialog>("Confirm Delete", parameters, options);
            var result = await dialog.Result;

            // The delete request is sent only when the confirmation dialog returns data;
            // cancelling or closing it sends nothing.
            if (result is not null && !result.Canceled && result.Data != null)
            {
                await RunBusy(async () =>
                {
                    var response = await ApiService.DeleteAsync<ResponseModel<object>>(
                        $"api/products/DeleteProduct/{id}");

                    if (response?.IsSuccess == true)
                    {
                        ShowSuccess("Product deleted successfully", 1500);
                        // Clearing the selection before the reload lets LoadProducts select the
                        // first remaining product instead of the deleted one.
                        _selectedProduct = null;
                        await LoadProducts();
                    }
                    else
                    {
                        ShowError(response?.Message ?? "Failed to delete product", 2500);
                    }
                });
            }
        }

        private string GetQuantityStyle(decimal quantity)
        {
            // Positive quantities get one color; zero and negative quantities get the other.
            var color = quantity > 0 ? "#2e7d32" : "#d32f2f";
            return $"font-size: 0.875rem; color: {color};";
        }

        /// <summary>
        /// Opens a barcode print preview dialog for a single product.
        /// </summary>
        private async Task OpenBarcodePreview(GetProduct product)
        {
            if (string.IsNullOrWhiteSpace(product.Barcode))
            {
                ShowError("Product does not have a barcode. Please assign a barcode first.", 2500);
                return;
            }

            // Hyphens and spaces are stripped from the barcode, so "12-34 56" becomes "123456".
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

            // The dialog is shown without awaiting its Result, so this method returns as soon as
            // it is open.
            await DialogService.ShowAsync<BarcodePreviewDialog>("Print Barcode", parameters, options);
        }

        /// <summary>
        /// Loads the independent dashboard summary (not affected by filters).
        /// </summary>
        private async Task LoadProductSummary()
        {
            var response = await ApiService.GetAsync<ResponseModel<ProductSummary>>(
                "api/products/ViewProductSummary");
            if (response?.IsSuccess == true && response.Data != null)
            {
                _productSummary = response.Data;
            }
            else
            {
                // A failed call resets the summary to defaults instead of keeping old figures.
                _productSummary = new ProductSummary();
            }
        }

        /// <summary>
        /// Stat card click: filter to Low Stock.
        /// </summary>
        private async Task FilterLowStock()
        {
            // Search text and category are kept; out-of-stock and item-type filters are cleared in
            // favour of low stock.
            _activeChipFilter = "lowstock";
            _lowStockOnly = true;
            _outOfStockOnly = false;
            _isServiceFilter = null;
            _currentPage = 1;
            _selectedProduct = null;
            await LoadProducts();
        }

        /// <summary>
        /// Stat card click: filter to goods (non-service) products.
        /// </summary>
        private async Task FilterBatchProducts()
        {
            // Sets goods only and clears the chip and low stock; search, category and the
            // out-of-stock flag are left unchanged.
            _activeChipFilter = null;
            _lowStockOnly = false;
            _isServiceFilter = false;
            _currentPage = 1;
            _selectedProduct = null;
            await LoadProducts();
        }

        /// <summary>
        /// Stat card click: filter to Expiring Soon.
        /// </summary>
        private async Task FilterExpiringSoon()
        {
            // Clears low stock and item type but keeps search, category and the out-of-stock flag.
            _activeChipFilter = "expiring";
            _lowStockOnly = false;
            _isServiceFilter = null;
            _currentPage = 1;
            _selectedProduct = null;
            await LoadProducts();
        }

        /// <summary>
        /// Applies a quick-filter chip.
        /// </summary>
        private async Task SetChipFilter(string? filter)
        {
            // Example: "outofstock" sets only the out-of-stock flag, "services" sets item type to
            // services, and null or any other value clears all three.
            _activeChipFilter = filter;
            _lowStockOnly = filter == "lowstock";
            _outOfStockOnly = filter == "outofstock";
            _isServiceFilter = filter == "services" ? true : null;
            _currentPage = 1;
            _selectedProduct = null;
            await LoadProducts();
        }

        /// <summary>
        /// True when any of search, category, the two stock flags, item type or chip is set.
        /// </summary>
        private bool HasActiveFilters() =>
            !string.IsNullOrEmpty(_searchTerm)
            || _selectedCategory.HasValue
            || _lowStockOnly
            || _outOfStockOnly
            || _isServiceFilter.HasValue
            || !string.IsNullOrEmpty(_activeChipFilter);

        /// <summary>
        /// Resets every field that HasActiveFilters checks, then reloads page 1, which reselects
        /// its first product.
        /// </summary>
        private async Task ClearFilters()
        {
            _searchTerm = string.Empty;
            _selectedCategory = null;
            _lowStockOnly = false;
            _outOfStockOnly = false;
            _isServiceFilter = null;
            _activeChipFilter = null;
            _currentPage = 1;
            _selectedProduct = null;
            await LoadProducts();
        }

        private async Task HandleProductListItemClick(GetProduct product)
        {
            await SelectProduct(product);

            // The layout check goes through JavaScript interop; the separate detail panel opens
            // only on narrow layouts.
            if (await this.InvokeJsSafeAsync<bool>("appShell.isNarrowLayout"))
                _isMobileProductDetailOpen = true;
        }

        private Task OpenCategoryFilterDialog() => Task.CompletedTask;

        /// <summary>
        /// Returns a CSS color string for the left-border accent of a product list row.
        /// </summary>
        private string GetProductStatusColor(GetProduct product)
        {
            // Checks run in order: services first, then out of stock, then low stock, and
            // otherwise the default color.
            if (product.ItemType == ItemTypeEnum.Service)
                return "#01677b";

            if (product.AvailableQuantity <= 0)
                return "#c62828";

            // Example: with ReservedStock 0 the threshold is 10, so 7 on hand counts as low; with
            // ReservedStock 5, 7 on hand falls through to the default.
            var threshold = product.ReservedStock > 0 ? product.ReservedStock : 10m;
            if (product.AvailableQuantity <= threshold)
                return "#e65100";

            return "#ea2831";
        }

        /// <summary>
        /// Search input handler with 500ms debounce to prevent excessive API calls.
        /// </summary>
        private void OnSearchInput(ChangeEventArgs e)
        {
            // Same debounce as OnSearchValueChanged but fed from the raw input event; a null value
            // becomes an empty term.
            _searchTerm = e.Value?.ToString() ?? string.Empty;
            _currentPage = 1;
            _selectedProduct = null;

            _searchTimer?.Dispose();
            _searchTimer = new Timer(async _ =>
            {
                await InvokeAsync(async () => await LoadProducts());
            }, null, 500, Timeout.Infinite);
        }

        private void OnSearchKeyDown(KeyboardEventArgs args) { }

        public void Dispose()
        {
            // Disposing the timers stops a pending debounced reload from firing after the
            // component is gone.
            _searchTimer?.Dispose();
            _chipFilterTimer?.Dispose();
        }

        #endregion
    }
}
