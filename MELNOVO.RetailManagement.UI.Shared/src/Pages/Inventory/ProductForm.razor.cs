using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory
{
    [Authorize]
    [Authorize(Policy = "ProductsFeature.Add")]
    [Route("/products/new")]
    [Route("/products/{Id:guid}/edit")]
    public partial class ProductForm : BaseComponent
    {
        /// <summary>
        /// This is null when the page is opened by route. Closing then navigates to the product
        /// list instead of closing a dialog.
        /// </summary>
        [CascadingParameter]
        public MudBlazor.IMudDialogInstance? MudDialog { get; set; }

        [Parameter]
        public Guid? Id { get; set; }
        private bool _isEdit => Id.HasValue;

        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IAuthorizationService AuthorizationService { get; set; } = default!;

        /// <summary>
        /// A new item starts as a CreateProduct. HandleSubmit uses this type to choose between
        /// AddProduct and EditProduct.
        /// </summary>
        private BaseProductDto _model = new CreateProduct();
        private List<GetCategory> _categories = new();
        private int _activeTab = 0;
        private string _itemCode = string.Empty;
        private UOMEnum _uomValue = UOMEnum.Pieces;
        private DateTime? _openingStockDate = BusinessClock.Today;
        /// <summary>
        /// The grid always has at least one row; RemoveBatchRow and the disabled delete button keep
        /// it that way.
        /// </summary>
        private List<ProductBatchUpsertDto> _batchEntries = new() { new ProductBatchUpsertDto() };
        private bool _saveAndNew = false;
        private UOMEnum? _priceEntryUnit;
        private decimal _openingStockPrice;
        private bool _canUseCatalog;
        private List<CatalogItemDto> _nameSuggestions = new();
        private readonly LatestWinsDebouncer _nameSearch = new();

        private bool IsServiceItem => _model.ItemType == ItemTypeEnum.Service;

        // Unit dropdowns list every unit except the "Select" placeholder.
        private static readonly UOMEnum[] AllUomValues = Enum.GetValues(typeof(UOMEnum)).Cast<UOMEnum>().ToArray();
        private static readonly UOMEnum[] ProductUomOptions = AllUomValues.Where(u => u != UOMEnum.None).ToArray();
        // A service's unit dropdown is a short curated list instead of the full UOM enum.
        private static readonly UOMEnum[] ServiceUnitUoms =
        {
            UOMEnum.None, UOMEnum.Pieces, UOMEnum.Hours, UOMEnum.Days, UOMEnum.Visit,
        };
        private IEnumerable<UOMEnum> UomSelectOptions =>
            IsServiceItem ? ServiceUnitUoms : ProductUomOptions;

        // The price/quantity entry unit follows the secondary unit. Prices are always
        // *stored* per base unit; conversions happen only at the inputs.
        private decimal PriceEntryFactor =>
            _priceEntryUnit.HasValue
            && _secondaryUomValue.HasValue
            && _priceEntryUnit.Value == _secondaryUomValue.Value
            && _model.SecondaryConversionFactor > 0
                ? _model.SecondaryConversionFactor
                : 1m;

        /// <summary>
        /// Only a factor above 1 turns on conversion. With a factor of 1 or a fraction such as 0.5,
        /// the inputs work in base units even when the secondary unit is chosen.
        /// </summary>
        private bool IsPackPricing => PriceEntryFactor > 1m;

        /// <summary>
        /// The name follows IsPackPricing rather than the dropdown, so labels never say "per pack"
        /// while values are really per base unit.
        /// </summary>
        private string PriceEntryUnitName =>
            UnitConversions.Name(IsPackPricing && _priceEntryUnit.HasValue
                ? _priceEntryUnit.Value
                : _uomValue);

        // Re-express base-unit values in the chosen entry unit and back. Rounding happens
        // only for display; the base value is what gets stored.
        private decimal ToEntryUnit(decimal baseValue) =>
            IsPackPricing ? decimal.Round(UnitConversions.RateFromBase(baseValue, PriceEntryFactor), 2, MidpointRounding.AwayFromZero) : baseValue;
        /// <summary>
        /// The entered value is converted without rounding, so the stored base value keeps full
        /// precision. Only the displayed value is rounded: 2 places for prices, 4 for quantities.
        /// </summary>
        private decimal ToBaseUnit(decimal entryValue) =>
            IsPackPricing ? UnitConversions.RateToBase(entryValue, PriceEntryFactor) : entryValue;
        private decimal QuantityToEntryUnit(decimal baseQuantity) =>
            IsPackPricing ? decimal.Round(UnitConversions.QuantityFromBase(baseQuantity, PriceEntryFactor), 4, MidpointRounding.AwayFromZero) : baseQuantity;
        private decimal QuantityToBaseUnit(decimal entryQuantity) =>
            IsPackPricing ? UnitConversions.QuantityToBase(entryQuantity, PriceEntryFactor) : entryQuantity;

        private void SyncPriceEntryUnit()
        {
            if (_secondaryUomValue.HasValue && _model.SecondaryConversionFactor > 0)
            {
                // With a usable pack and no choice made yet, prices are entered per pack.
                _priceEntryUnit ??= _secondaryUomValue;
                // The price-unit dropdown offers only the secondary and base units. A choice that
                // matches neither, for example after the base unit changed, goes back to the
                // secondary unit.
                if (_priceEntryUnit != _secondaryUomValue && _priceEntryUnit != _uomValue)
                    _priceEntryUnit = _secondaryUomValue;
            }
            else
            {
                // Without a pack and a factor above zero, prices are entered per base unit.
                _priceEntryUnit = null;
            }
        }

        private string PriceEntryUnitProxy
        {
            get => (_priceEntryUnit ?? _uomValue).ToString();
            // An unrecognised value falls back to the base unit instead of throwing.
            set => _priceEntryUnit = Enum.TryParse<UOMEnum>(value, out var parsed) ? parsed : _uomValue;
        }

        private decimal PricePerUnitProxy
        {
            get => ToEntryUnit(_model.PricePerUnit);
            // The MRP copy happens only while the MRP is zero or less, so later changes to the
            // rate leave the first MRP unchanged.
            set
            {
                _model.PricePerUnit = ToBaseUnit(value);
                // A service has no MRP field of its own (its rate is PricePerUnit). Keep
                // the hidden MRP in step only when none has been set.
                if (IsServiceItem && _model.MRP <= 0)
                    _model.MRP = _model.PricePerUnit;
            }
        }
        private decimal PurchasePriceProxy
        {
            get => ToEntryUnit(_model.PurchasePrice);
            set => _model.PurchasePrice = ToBaseUnit(value);
        }
        private decimal MrpProxy
        {
            get => ToEntryUnit(_model.MRP);
            set => _model.MRP = ToBaseUnit(value);
        }
        private decimal SecondaryConversionFactorProxy
        {
            get => _model.SecondaryConversionFactor;
            set
            {
                _model.SecondaryConversionFactor = value;
                // A new factor can turn per-pack entry on or off. The stored base values stay the
                // same and only the displayed figures change.
                SyncPriceEntryUnit();   // adding a pack shows prices per pack
            }
        }
        /// <summary>
        /// Stock is stored in base units. With a factor of 10 and entry per pack, the input shows
        /// the stock divided into packs.
        /// </summary>
        private decimal OpeningQuantityProxy
        {
            get => QuantityToEntryUnit(_model.AvailableQuantity);
            set => _model.AvailableQuantity = QuantityToBaseUnit(value);
        }

        // The same conversion applies per row of the batches list, whose quantities
        // and prices are kept in base units.
        private decimal GetBatchQuantity(ProductBatchUpsertDto row) => QuantityToEntryUnit(row.Quantity);
        private void SetBatchQuantity(ProductBatchUpsertDto row, decimal value) => row.Quantity = QuantityToBaseUnit(value);
        private decimal GetBatchPurchasePrice(ProductBatchUpsertDto row) => ToEntryUnit(row.PurchasePrice);
        private void SetBatchPurchasePrice(ProductBatchUpsertDto row, decimal value) => row.PurchasePrice = ToBaseUnit(value);
        private decimal GetBatchSalePrice(ProductBatchUpsertDto row) => ToEntryUnit(row.SalePrice);
        private void SetBatchSalePrice(ProductBatchUpsertDto row, decimal value) => row.SalePrice = ToBaseUnit(value);

        // Batch row number inputs share this invariant, culture-independent parse; an
        // unparsable value counts as zero.
        private static decimal ParseDecimal(object? raw) =>
            decimal.TryParse(raw?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var v)
                ? v
                : 0m;

        // ---- Item type & auto-fill -------------------------------------------------------

        private UOMEnum UomValueProxy
        {
            get => _uomValue;
            set
            {
                // Binding the same value again returns early, so the unit setup does not run
                // again.
                if (_uomValue == value) return;
                _uomValue = value;
                _model.UOM = value.ToString();
                OnUnitSetupChanged();
            }
        }

        // The secondary unit is optional, so its select binds to a string and an empty
        // value means "none".
        private UOMEnum? _secondaryUomValue;
        private string SecondaryUomProxy
        {
            get => _secondaryUomValue?.ToString() ?? string.Empty;
            set
            {
                // An empty or unrecognised value removes the pack completely, factor included.
                // Picking a unit again then starts from zero and gets a fresh suggestion.
                if (string.IsNullOrWhiteSpace(value) || !Enum.TryParse<UOMEnum>(value, out var parsed))
                {
                    _secondaryUomValue = null;
                    _model.SecondaryUOM = string.Empty;
                    _model.SecondaryConversionFactor = 0;
                    SyncPriceEntryUnit();
                    return;
                }
                // Picking a different secondary unit keeps the current factor, because a
                // suggestion is only made while the factor is zero or less.
                _secondaryUomValue = parsed;
                _model.SecondaryUOM = parsed.ToString();
                OnUnitSetupChanged();
            }
        }

        private void SuggestConversionFactor()
        {
            // Only a factor of zero or less is filled in, so a factor typed by the user or copied
            // from the catalog is never replaced. When Suggest has nothing for the pair, the
            // factor stays at zero.
            if (_secondaryUomValue is null || _model.SecondaryConversionFactor > 0) return;
            var suggested = UnitConversions.Suggest(_uomValue, _secondaryUomValue);
            if (suggested is not null)
                _model.SecondaryConversionFactor = suggested.Value;
        }

        // Single entry point for every unit change (base dropdown, secondary dropdown,
        // catalog preset). Keeps the pack-factor default and the "prices entered per
        // secondary unit" display toggle in sync in one place.
        private void OnUnitSetupChanged()
        {
            // Order matters: the factor is suggested first, because SyncPriceEntryUnit only
            // switches to per-pack entry once the factor is above zero.
            SuggestConversionFactor();
            SyncPriceEntryUnit();
        }

        // Batch rows apply only to a batch-tracked product, never to a service.
        private bool _itemBatchActive => _model.EnableBatchTracking && !IsServiceItem;
        private bool _storeBatchEnabled;

        // The store's industry type; some industries start a new item as a service.
        private IndustryTypeEnum? _storeIndustry;

        /// <summary>
        /// Switching either way clears nothing the user typed for names, codes or prices.
        /// </summary>
        private void ToggleItemType(bool isService)
        {
            _model.ItemType = isService ? ItemTypeEnum.Service : ItemTypeEnum.Product;
            if (isService)
            {
                // Stock and batches have no meaning for a service.
                _model.AvailableQuantity = 0;
                _model.ReservedStock = 0;
                _openingStockPrice = 0;
                _model.EnableBatchTracking = false;
                // A service starts on the unit placeholder and drops any pack unit that
                // was set for a product.
                _uomValue = UOMEnum.None;
                _model.UOM = UOMEnum.None.ToString();
                _secondaryUomValue = null;
                _model.SecondaryUOM = string.Empty;
                _model.SecondaryConversionFactor = 0;
                SyncPriceEntryUnit();
                // A rate with no MRP under it becomes the MRP for a service.
                if (_model.MRP <= 0 && _model.PricePerUnit > 0)
                    _model.MRP = _model.PricePerUnit;
            }
            else if (_uomValue == UOMEnum.None)
            {
                // Back from a service on the placeholder unit: default to PIECE,
                // leaving any unit the user already picked untouched.
                _uomValue = UOMEnum.Pieces;
                _model.UOM = UOMEnum.Pieces.ToString();
            }
            // The tabs render only for a product; the form goes back to Stock so a product never
            // reopens on Other Details.
            _activeTab = 0;
            StateHasChanged();
        }

        private async Task ApplyDefaultsFromStoreAsync()
        {
            try
            {
                // Without a StoreId claim that parses as a Guid, the store lookup is skipped and
                // the form keeps its defaults.
                if (Guid.TryParse((await AuthStateTask).User?.FindFirst("StoreId")?.Value, out var storeId))
                {
                    var response = await ApiService.GetAsync<ResponseModel<GetStore>>($"api/store/ViewStoreDetail/{storeId}");
                    if (response?.IsSuccess == true && response.Data is not null)
                    {
                        _storeIndustry = response.Data.IndustryType;
                        // Only a new item is switched to a service; an edited item keeps the type
                        // it was loaded with.
                        if (!_isEdit
                            && _storeIndustry is IndustryTypeEnum.Healthcare or IndustryTypeEnum.Service)
                        {
                            ToggleItemType(true);
                        }
                    }
                }
            }
            catch { }   // a failed default fetch just leaves the form as-is

            // This runs even when the store fetch failed, and after the possible switch to a
            // service. Because of that, only a new product, never a service, gets batch tracking
            // on by default.
            if (!_isEdit && _storeBatchEnabled && !IsServiceItem)
            {
                _model.EnableBatchTracking = true;
            }
        }

        // Catalog lookup as the owner types: debounced, with at most five suggestions.
        private void OnNameInput(ChangeEventArgs e)
        {
            // Suggestions are offered only for new products, and only with catalog permission.
            if (!_canUseCatalog || _isEdit || IsServiceItem) return;   // a service has no catalog entry
            var term = (e.Value?.ToString() ?? string.Empty).Trim();
            // A term shorter than 2 characters clears the list and starts no search.
            if (term.Length < 2)
            {
                _nameSuggestions = new();
                return;
            }

            // 250 is the delay given to the debouncer and 5 is the number of suggestions requested
            // from the catalog.
            _nameSearch.RunAsync(250,
                () => CatalogApi.SuggestAsync(ApiService, term, 5),
                list =>
                {
                    _nameSuggestions = list ?? new List<CatalogItemDto>();
                    StateHasChanged();
                    return Task.CompletedTask;
                });
        }

        // Tapping a suggestion copies the catalog entry into the form ready to price.
        // Composition/manufacturer have no column on the item and go in the Description.
        private void ApplyCatalogItem(CatalogItemDto c)
        {
            // Rows already added are ignored; their buttons are also disabled.
            if (c.AlreadyAdded) return;
            _nameSearch.Cancel();
            _nameSuggestions = new();
            _model.ProductName = c.Name;
            if (!string.IsNullOrWhiteSpace(c.HSN)) _model.HSNCode = c.HSN;
            // A catalog rate that GSTEnum does not define becomes GST_0 instead of being cast to
            // an undefined value.
            _model.GSTPercentage = Enum.IsDefined(typeof(GSTEnum), c.GstRate) ? (GSTEnum)c.GstRate : GSTEnum.None;
            // Setting the unit through the proxy runs the unit setup; a catalog SELECT is ignored
            // so the unit is never cleared.
            if (Enum.TryParse<UOMEnum>(c.Uom, out var catUom) && catUom != UOMEnum.None)
                UomValueProxy = catUom;
            // Catalog rows without a conversion factor carry NULLs here.
            if (Enum.TryParse<UOMEnum>(c.SecondaryUom, out var catSecondary)
                && catSecondary != UOMEnum.None && c.ConversionFactor is > 0)
            {
                // Setting the secondary unit through the proxy may suggest a factor; the catalog
                // factor then overwrites it. OnUnitSetupChanged runs again so the entry unit
                // follows the catalog factor.
                SecondaryUomProxy = catSecondary.ToString();
                _model.SecondaryConversionFactor = c.ConversionFactor.Value;
                OnUnitSetupChanged();
            }
            else
            {
                // A catalog row without a usable pack also clears any pack set earlier, factor
                // included.
                SecondaryUomProxy = string.Empty;
            }
            // Categories are matched by name, ignoring case. Without a match the current category
            // stays.
            var match = _categories.FirstOrDefault(x => string.Equals(x.Name, c.Category, StringComparison.OrdinalIgnoreCase));
            if (match is not null) _model.CategoryId = match.Id;

            var lines = new List<string>();
            if (!string.IsNullOrWhiteSpace(c.Composition)) lines.Add($"Composition: {c.Composition}");
            if (!string.IsNullOrWhiteSpace(c.Manufacturer)) lines.Add($"Manufacturer: {c.Manufacturer}");
            // The Description is replaced only when there is something to write, for example
            // "Composition: X. Manufacturer: Y".
            if (lines.Count > 0) _model.Description = string.Join(". ", lines);

            StateHasChanged();
        }

        /// <summary>
        /// Order: store settings come before the batch default, and categories before the product,
        /// so a loaded category id has options to bind to. Store defaults are applied last so they
        /// can override the PIECE default with a service.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Catalog suggestions depend on the user's permission and apply only to new items.
            _canUseCatalog = !_isEdit
                && await CatalogApi.CanUseAsync(AuthorizationService, (await AuthStateTask).User);
            await LoadStoreSettingsAsync(ApiService);
            _storeBatchEnabled = GetBoolSetting("EnableBatchExpiryTracking", false);
            await LoadCategories();
            if (_isEdit)
            {
                if (Id.HasValue) await LoadProduct();
            }
            else
            {
                // A new CreateProduct is expected to start with zero here, so this sets 10 unless
                // the model already carries a value.
                if (_model.ReservedStock <= 0)
                {
                    // A brand-new item starts with a minimum stock of 10.
                    _model.ReservedStock = 10;
                }
                // UOM is required by BaseProductDto, so a blank value would fail validation
                // silently on every save - default it to PIECE, the common case.
                if (string.IsNullOrEmpty(_model.UOM))
                {
                    _uomValue = UOMEnum.Pieces;
                    _model.UOM = UOMEnum.Pieces.ToString();
                }
                else if (Enum.TryParse<UOMEnum>(_model.UOM, out var parsedUom))
                {
                    _uomValue = parsedUom;
                }
            }
            await ApplyDefaultsFromStoreAsync();
        }

        private async Task LoadCategories()
        {
            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetCategory>>>>("api/category/ViewCategoryList");
            if (response?.IsSuccess == true && response.Data is not null)
            {
                // A null item list becomes empty; a failed response keeps the previous list.
                _categories = response.Data.Items ?? new List<GetCategory>();
            }
        }

        private async Task OpenAddCategoryDialog()
        {
            var created = new CreateCategory();
            var parameters = new DialogParameters<CategoryDialog>
            {
                { x => x.Category, created },
                { x => x.IsEdit, false }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Medium,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<CategoryDialog>("Add Category", parameters, options);
            var result = await dialog.Result;

            if (result is not null && !result.Canceled && result.Data is not null)
            {
                await LoadCategories();
                // The dialog fills in the object it is given; the list's order does not tell
                // which category is new, so it is found by its name.
                _model.CategoryId = _categories.FirstOrDefault(c => string.Equals(c.Name, created.Name.Trim(), StringComparison.OrdinalIgnoreCase))?.Id;
                StateHasChanged();
            }
        }

        private async Task LoadProduct()
        {
            await RunBusy(async () =>
            {
                var response = await ApiService.GetAsync<ResponseModel<GetProduct>>($"api/products/ViewProductDetail/{Id}");
                if (response?.IsSuccess == true && response.Data is not null)
                {
                    // The model becomes an UpdateProduct here, and that runtime type is what sends
                    // HandleSubmit down the update path.
                    _model = new UpdateProduct
                    {
                        Id = response.Data.Id,
                        ItemType = response.Data.ItemType,
                        ProductName = response.Data.ProductName,
                        Barcode = response.Data.Barcode,
                        HSNCode = response.Data.HSNCode,
                        PurchasePrice = response.Data.PurchasePrice,
                        PricePerUnit = response.Data.PricePerUnit,
                        MRP = response.Data.MRP,
                        GSTPercentage = response.Data.GSTPercentage,
                        UOM = response.Data.UOM,
                        SecondaryUOM = response.Data.SecondaryUOM,
                        SecondaryConversionFactor = response.Data.SecondaryConversionFactor,
                        AvailableQuantity = response.Data.AvailableQuantity,
                        ReservedStock = response.Data.ReservedStock,
                        CategoryId = response.Data.CategoryId,
                        WholesalePrice = response.Data.WholesalePrice,
                        MinimumWholesaleQuantity = response.Data.MinimumWholesaleQuantity,
                        SerialNo = response.Data.SerialNo,
                        BatchNo = response.Data.BatchNo,
                        ExpDate = response.Data.ExpDate,
                        MfgDate = response.Data.MfgDate,
                        ModelNo = response.Data.ModelNo,
                        Size = response.Data.Size,
                        Description = response.Data.Description,
                        Location = response.Data.Location,
                        EnableBatchTracking = response.Data.EnableBatchTracking
                    };
                    _itemCode = response.Data.Barcode ?? string.Empty;
                    // A blank or unknown stored UOM shows as PIECE. _model.UOM keeps the raw text
                    // until HandleSubmit overwrites it from _uomValue.
                    if (!string.IsNullOrEmpty(response.Data.UOM) &&
                        Enum.TryParse<UOMEnum>(response.Data.UOM, out var parsedUom))
                        _uomValue = parsedUom;
                    else
                        _uomValue = UOMEnum.Pieces;
                    _secondaryUomValue = Enum.TryParse<UOMEnum>(response.Data.SecondaryUOM, out var parsedSecondary)
                        ? parsedSecondary : null;
                    // Both the base and secondary unit fields must be set before this call, since
                    // it compares against both.
                    SyncPriceEntryUnit();
                    // This runs after _model is replaced, because LoadBatchRowsForEditAsync reads
                    // IsServiceItem from the new model.
                    await LoadBatchRowsForEditAsync(response.Data.Id, response.Data.EnableBatchTracking);
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to load product");
                }
            });
        }

        // The batch list includes expired rows, so every batch of the item can be seen and corrected.
        private async Task LoadBatchRowsForEditAsync(Guid productId, bool enableBatchTracking)
        {
            // A service has no stock and never gets batches.
            if (!enableBatchTracking || IsServiceItem)
            {
                _batchEntries = new List<ProductBatchUpsertDto> { new() };
                return;
            }

            // Expired batches are requested too, so old rows can be corrected.
            var response = await ApiService.GetAsync<ResponseModel<List<GetItemBatch>>>($"api/products/ViewProductBatches/{productId}?includeExpired=true");
            if (response?.IsSuccess == true)
            {
                if (response.Data is { Count: > 0 })
                {
                    // Quantities and prices arrive in base units and are shown through the entry
                    // conversion. The loaded ConversionToBase is replaced at submit.
                    _batchEntries = response.Data.Select(b => new ProductBatchUpsertDto
                    {
                        Id = b.Id,
                        BatchNo = b.BatchNo,
                        ManufacturingDate = b.ManufacturingDate,
                        ExpiryDate = b.ExpiryDate,
                        Quantity = b.Quantity,
                        PurchasePrice = b.PurchasePrice,
                        SalePrice = b.SalePrice,
                        ConversionToBase = b.ConversionToBase
                    }).ToList();
                    return;
                }
            }

            // A failed or empty response still leaves one blank row for the grid.
            _batchEntries = new List<ProductBatchUpsertDto> { new() };
        }

        private async Task AssignCode()
        {
            await RunBusy(async () =>
            {
                var response = await ApiService.GetAsync<ResponseModel<string>>($"api/products/GenerateBarcode");
                // A blank barcode from the server counts as a failure.
                if (response?.IsSuccess == true && !string.IsNullOrWhiteSpace(response.Data))
                {
                    _itemCode = response.Data;
                    _model.Barcode = _itemCode;
                    ShowSuccess("Barcode generated successfully");
                    StateHasChanged();
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to generate barcode");
                }
            });
        }

        // A pending catalog lookup is cancelled when the form closes, so a stale
        // dropdown can never outlive it.
        public override ValueTask DisposeAsync()
        {
            _nameSearch.Cancel();
            return base.DisposeAsync();
        }

        private async Task OpenItemSettingsDialog()
        {
            var parameters = new DialogParameters<ItemSettingsDialog>();
            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Small,
                FullWidth = true,
                Position = DialogPosition.TopRight
            };
            await DialogService.ShowAsync<ItemSettingsDialog>("Item Settings", parameters, options);
        }

        // A row without an id (or with an empty one) is a new batch; a row with an id is a persisted batch.
        private static bool IsNewBatchRow(ProductBatchUpsertDto row) => row.Id is null || row.Id.Value == Guid.Empty;
        // An already-expired new batch with stock must not save.
        private static bool IsBlockedExpiryRow(ProductBatchUpsertDto row)
            => IsNewBatchRow(row) && row.Quantity > 0 && ExpiryRules.IsExpired(row.ExpiryDate, BusinessClock.Today);

        // The inline hint shows for any unexpired date, and for an expired one only where
        // it blocks the save.
        private static bool ShowExpiryHint(ProductBatchUpsertDto row)
            => !ExpiryRules.IsExpired(row.ExpiryDate, BusinessClock.Today) || IsBlockedExpiryRow(row);

        private async Task HandleSubmit()
        {
            // This check runs before anything is sent. A blank row can never block the save,
            // because a blocked row needs a quantity above zero.
            if (_itemBatchActive && _batchEntries.Any(IsBlockedExpiryRow))
            {
                ShowError("A new batch is already expired — check its expiry date");
                return;
            }

            await RunBusy(async () =>
            {
                // A service's rate lives in PricePerUnit; mirror it into an unset MRP.
                if (IsServiceItem && _model.MRP <= 0)
                    _model.MRP = _model.PricePerUnit;
                // The code box, not _model.Barcode, holds the value that is saved, so a hand-typed
                // code is kept.
                _model.Barcode = _itemCode;
                _model.UOM = _uomValue.ToString();

                // Every batch row carries the conversion factor of the unit it was entered in.
                var conversion = PriceEntryFactor;
                // Every row, blank ones included, gets the current entry factor; it is 1 when
                // entering per base unit. Only filled rows are sent.
                foreach (var row in _batchEntries) row.ConversionToBase = conversion;

                if (_isEdit && _model is UpdateProduct updateModel)
                {
                    // With batch tracking off, or for a service, no batch rows are sent.
                    updateModel.BatchRows = _itemBatchActive ? FilledBatchRows() : null;
                    var updateResponse = await ApiService.PutAsync<ResponseModel<object>>("api/products/EditProduct", updateModel);
                    if (updateResponse?.IsSuccess == true)
                    {
                        ShowSuccess("Product updated successfully");
                        // In edit mode Save & New leaves for the new-item route; the return skips
                        // closing the dialog. The load is forced, since the router would keep
                        // this instance and its edit model.
                        if (_saveAndNew) { _saveAndNew = false; Navigation.NavigateTo("/products/new", true, false); return; }
                        if (MudDialog is not null)
                            MudDialog.Close(DialogResult.Ok(true));
                        else
                            Navigation.NavigateTo("/products");
                    }
                    else
                    {
                        ShowError(updateResponse?.Message ?? "Update failed");
                    }
                }
                else
                {
                    var createModel = _model as CreateProduct;
                    if (createModel is not null)
                    {
                        createModel.OpeningBatches = _itemBatchActive ? FilledBatchRows() : null;  // create flow: one submit saves item + opening batches
                        var createResponse = await ApiService.PostAsync<ResponseModel<object>>("api/products/AddProduct", createModel);
                        if (createResponse?.IsSuccess == true)
                        {
                            ShowSuccess("Product created successfully");
                            if (_saveAndNew)
                            {
                                // Keep the page - fresh item, store defaults applied again.
                                _saveAndNew = false;
                                // A fresh CreateProduct drops every field from the item just
                                // saved. The fields below then get the same defaults a new page
                                // starts with.
                                _model = new CreateProduct();
                                _nameSuggestions = new();
                                _itemCode = string.Empty;
                                _model.ReservedStock = 10;
                                _openingStockDate = BusinessClock.Today;
                                _openingStockPrice = 0;
                                _uomValue = UOMEnum.Pieces;
                                _model.UOM = UOMEnum.Pieces.ToString();
                                _secondaryUomValue = null;
                                _priceEntryUnit = null;
                                _batchEntries = new List<ProductBatchUpsertDto> { new() };
                                // The store is fetched again, so the service default and the batch
                                // default apply to the next item too.
                                await ApplyDefaultsFromStoreAsync();
                                StateHasChanged();
                            }
                            else if (MudDialog is not null)
                                MudDialog.Close(DialogResult.Ok(true));
                            else
                                Navigation.NavigateTo("/products");
                        }
                        else
                        {
                            ShowError(createResponse?.Message ?? "Create failed");
                        }
                    }
                }
            });
        }

        private void Cancel()
        {
            if (MudDialog is not null)
                MudDialog.Cancel();
            else
                Navigation.NavigateTo("/products");
        }

        // A row only counts once it has content - a blank skeleton row must not block an
        // item save or be submitted as a batch.
        private List<ProductBatchUpsertDto> FilledBatchRows() =>
            _batchEntries
                .Where(r => !string.IsNullOrWhiteSpace(r.BatchNo)
                         || r.Quantity > 0 || r.PurchasePrice > 0 || r.SalePrice > 0)
                .ToList();

        private void AddBatchRow() => _batchEntries.Add(new ProductBatchUpsertDto());

        private void RemoveBatchRow(ProductBatchUpsertDto row)
        {
            // Always keep at least one (blank) row so the grid never disappears entirely.
            if (_batchEntries.Count > 1) _batchEntries.Remove(row);
        }
    }
}
