/*
 * Drives the purchase form's lookup dropdowns: supplier search, original-invoice search for
 * returns, and the per-line item search with its unit options. Picking a supplier sets the party
 * id, billing address and place of supply, then totals the supplier's open balance from the
 * server. Picking an original invoice copies its lines into the model, records each line's
 * original quantity by index, and rebuilds the product and batch caches. It then resets the
 * payment and recalculates totals before deriving the refund amount. Item searches fill
 * _productCache, which the display and unit-option methods read back during render.
 */
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Extensions;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MudBlazor;
using Microsoft.AspNetCore.Components;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases;

public partial class PurchaseForm : BaseComponent
{
    /// <summary>Supplier search dropdown — filter parties (first 20 when the search text is empty).</summary>
    private async Task UpdateSupplierSearchResultsAsync()
    {
        // Ensure parties are loaded
        await EnsurePartiesLoadedAsync();

        // An empty or whitespace term lists the first 20 loaded parties in list order. Otherwise a
        // case-insensitive match on name or mobile is made, also capped at 20. For example, "98"
        // matches any party whose mobile contains 98.
        var term = _supplierSearchText.Trim();
        _supplierSearchResults = string.IsNullOrWhiteSpace(term)
            ? _parties.Take(20).ToList()
            : _parties.Where(p =>
                (!string.IsNullOrWhiteSpace(p.Name) && p.Name.Contains(term, StringComparison.InvariantCultureIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(p.Mobile) && p.Mobile.Contains(term, StringComparison.InvariantCultureIgnoreCase)))
              .Take(20)
              .ToList();
    }




    /// <summary>
    /// The dropdown is hidden first so the render triggered by OnPartyChanged no longer shows it.
    /// </summary>
    private async Task SelectSupplierFromDropdown(GetParty party)
    {
        _showSupplierDropdown = false;
        await OnPartyChanged(party);
    }

    /// <summary>
    /// Accepts a <see cref="CancellationToken"/> so pending searches cancel.
    /// </summary>
    private async Task<IEnumerable<GetParty>> SearchParties(string value, CancellationToken token)
    {
        try
        {
            // Cancellation is checked before any loading; an OperationCanceledException is turned
            // into an empty list rather than propagated.
            token.ThrowIfCancellationRequested();
            // Parties are fetched only while the cached list is empty, so later searches filter in
            // memory.
            if (!_parties.Any())
            {
                await LoadParties(null);
            }

            if (string.IsNullOrEmpty(value))
            {
                // An empty value returns every loaded party, unlike the supplier dropdown, which
                // caps at 20.
                return _parties;
            }

            // The query is not materialised, so it is evaluated over _parties when the caller
            // enumerates it.
            return _parties.Where(p =>
                p.Name.Contains(value, StringComparison.InvariantCultureIgnoreCase) ||
                (p.Mobile != null && p.Mobile.Contains(value, StringComparison.InvariantCultureIgnoreCase)));
        }
        catch (OperationCanceledException)
        {
            return new List<GetParty>();
        }
    }

    /// <summary>
    /// PartyId is written only when a party is given; a null party clears the balance and billing
    /// address but leaves PartyId as it was.
    /// </summary>
    private async Task OnPartyChanged(GetParty? party)
    {
        _selectedParty = party;
        // The search box shows the chosen supplier's name, or empties when the selection is
        // cleared.
        _supplierSearchText = party?.Name ?? string.Empty;
        if (party != null)
        {
            _purchaseModel.PartyId = party.Id;
            _billingAddress = party!.Address ?? string.Empty;

            // Apply supplier's state to place of supply automatically
            ApplyPlaceOfSupplyForParty(party!);

            // Runs after _selectedParty is assigned, because LoadPartyBalance reads the selected
            // party's id.
            await LoadPartyBalance();
        }
        else
        {
            _partyBalance = 0m;
            _billingAddress = string.Empty;
        }
        StateHasChanged();
    }

    /// <summary>Loads the selected supplier's outstanding balance (unpaid bills).</summary>
    private async Task LoadPartyBalance()
    {
        // Only the first page of 100 purchases is summed; bills beyond it do not count toward the
        // balance.
        if (_selectedParty == null) return;
        try
        {
            const int balancePurchasePageSize = 100;
            var res = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>(
                $"api/purchase/ViewPurchaseList?page=1&size={balancePurchasePageSize}&partyId={_selectedParty.Id}");
            // An unsuccessful response leaves the previous _partyBalance in place; only an
            // exception resets it to zero.
            if (res?.IsSuccess == true && res.Data?.Items != null)
            {
                // Sums GrandTotal - PaidAmount over confirmed bills that are unpaid or partly
                // paid. Example: bills of 1000 with 400 paid and 500 with 0 paid give 600 + 500 =
                // 1100.
                _partyBalance = res.Data.Items
                    .Where(p => p.Status == StatusEnum.Confirmed &&
                               (p.PaymentStatus == Domain.PaymentStatus.Unpaid || p.PaymentStatus == Domain.PaymentStatus.PartiallyPaid))
                    .Sum(p => p.GrandTotal - p.PaidAmount);
            }
        }
        catch
        {
            _partyBalance = 0m;
        }
    }

    /// <summary>True when posting a Purchase Return or Debit Note.</summary>
    private bool IsReturnDocument() =>
        _purchaseModel.PurchaseType == PurchaseTypeEnum.PurchaseReturn ||
        _purchaseModel.PurchaseType == PurchaseTypeEnum.DebitNote;

    /// <summary>
    /// On focus, the server list is refetched for the current text and then filtered locally before
    /// the dropdown opens.
    /// </summary>
    private async Task OnInvoiceFocusAsync()
    {
        await SearchPurchaseInvoices(_originalInvoiceSearchText, CancellationToken.None);
        FilterInvoices(_originalInvoiceSearchText);
        _showInvoiceDropdown = true;
        StateHasChanged();
    }

    private async Task OnInvoiceBlurAsync()
    {
        // The short wait keeps the dropdown mounted so a click on an entry can reach
        // SelectInvoiceFromDropdown before it hides.
        await Task.Delay(150);
        _showInvoiceDropdown = false;
        StateHasChanged();
    }

    private async Task OnInvoiceInputChangedAsync(ChangeEventArgs e)
    {
        // Each change triggers a server request with CancellationToken.None, so no earlier request
        // is cancelled by a newer one.
        _originalInvoiceSearchText = (e.Value?.ToString() ?? string.Empty).Trim();
        await SearchPurchaseInvoices(_originalInvoiceSearchText, CancellationToken.None);
        FilterInvoices(_originalInvoiceSearchText);
        _showInvoiceDropdown = true;
        StateHasChanged();
    }

    /// <summary>
    /// Filters the cached eligible invoices locally by invoice number or party name, ignoring case,
    /// and shows at most 10. An empty term shows the first 10.
    /// </summary>
    private void FilterInvoices(string term)
    {
        if (string.IsNullOrWhiteSpace(term))
        {
            _invoiceSearchResults = _invoiceSearchCache.Take(10).ToList();
            return;
        }
        _invoiceSearchResults = _invoiceSearchCache
            .Where(i => (i.InvoiceNo?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                        (i.Party?.Name?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false))
            .Take(10)
            .ToList();
    }

    /// <summary>
    /// Original invoices eligible for return: <see cref="PurchaseTypeEnum.PurchaseInvoice"/>, active, and has a returnable amount (GrandTotal - ReturnNoteTotal &gt; 0).
    /// Honors cancellation for stale searches.
    /// </summary>
    private async Task<IEnumerable<GetPurchase>> SearchPurchaseInvoices(string value, CancellationToken token)
    {
        try
        {
            token.ThrowIfCancellationRequested();
            // The term is URL-escaped; a blank term sends an empty searchTerm parameter.
            var searchTermEncoded = string.IsNullOrWhiteSpace(value)
                ? string.Empty
                : Uri.EscapeDataString(value.Trim());
            // When a supplier is already chosen, only that supplier's purchases are requested.
            var partyFilter = _selectedParty != null ? $"&partyId={_selectedParty.Id}" : string.Empty;
            const int invoicePageSize = 50;
            var res = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>(
                $"api/purchase/ViewPurchaseList?page=1&size={invoicePageSize}&searchTerm={searchTermEncoded}&includeDetails=true{partyFilter}");
            // Checked again after the await so a cancelled search cannot overwrite the cache.
            token.ThrowIfCancellationRequested();
            // Only successful responses replace the cache. Example: GrandTotal 1000 with
            // ReturnNoteTotal 1000 leaves 0 and is hidden, while 1000 with 300 returned stays.
            if (res?.IsSuccess == true && res.Data?.Items != null)
            {
                // Returnable = GrandTotal - already-returned — empty invoices hidden.
                _invoiceSearchCache = res.Data.Items
                    .Where(p => p.PurchaseType == PurchaseTypeEnum.PurchaseInvoice &&
                               p.Status == StatusEnum.Confirmed &&
                               (p.GrandTotal - p.ReturnNoteTotal) > 0m)
                    .ToList();
                return _invoiceSearchCache;
            }
        }
        catch (OperationCanceledException)
        {
            // On cancellation or any other error, the previous _invoiceSearchCache is kept and an
            // empty sequence is returned.
            return Enumerable.Empty<GetPurchase>();
        }
        catch
        {
        }
        return Enumerable.Empty<GetPurchase>();
    }

    private async Task SelectInvoiceFromDropdown(GetPurchase invoice)
    {
        _showInvoiceDropdown = false;
        await OnInvoiceSelected(invoice);
    }

    /// <summary>
    /// The link and quantity map are reset before the null check, so clearing the selection leaves
    /// no stale original quantities.
    /// </summary>
    private async Task OnInvoiceSelected(GetPurchase? invoice)
    {
        _selectedOriginalPurchase = invoice;
        _originalInvoiceSearchText = invoice?.InvoiceNo ?? string.Empty;
        _purchaseModel.LinkedPurchaseId = invoice?.Id;

        _originalInvoiceQuantities.Clear();

        if (invoice == null)
            return;

        // Populate from original invoice
        await LoadParties(null);
        // If the invoice's party is not among the loaded parties, the current supplier selection
        // is left unchanged.
        var party = _parties.FirstOrDefault(p => p.Id == invoice.PartyId);
        if (party != null)
        {
            await OnPartyChanged(party);
        }

        // _originalInvoiceQuantities is keyed by line position and filled as ToList runs the
        // projection. Each returned line starts at the invoice's full quantity.
        _purchaseModel.PurchaseDetails = invoice.PurchaseDetails.Select((d, index) =>
        {
            _originalInvoiceQuantities[index] = d.Quantity;
            return new AddPurchaseDetail
            {
                ProductId = d.ProductId,
                Quantity = d.Quantity,
                EntryUnit = d.EntryUnit,
                ConversionToBase = d.ConversionToBase,
                UnitPrice = d.UnitPrice,
                TaxRate = d.TaxRate,
                DiscountPercentage = d.DiscountPercentage,
                BatchDisplay = d.BatchDisplay ?? string.Empty,
                Batches = d.Batches?.Select(b => new PurchaseBatchEntry
                {
                    BatchNo = b.BatchNo,
                    ManufacturingDate = b.ManufacturingDate,
                    ExpiryDate = b.ExpiryDate,
                    Quantity = b.Quantity,
                    SalePrice = b.SalePrice
                }).ToList()
            };
        }).ToList();

        // Warm the product + batch cache so Return selects in the grid show the
        // correct UOM and batch context (entry unit = invoice base unit, batches).
        var invoiceProducts = await ProductPicker.GetByIdsAsync(ApiService,
            _purchaseModel.PurchaseDetails.Select(d => d.ProductId));
        // The caches and drafts are cleared so only the invoice's products remain and no earlier
        // new-item or typed-price state carries over.
        _productCache.Clear();
        _productNames.Clear();
        _newItemDrafts.Clear();
        _priceTyped.Clear();
        foreach (var detail in _purchaseModel.PurchaseDetails)
        {
            // A product found by id is cached and has its batches fetched when batch-tracked and
            // not a service. Otherwise the name comes from the invoice line, or "Unknown Product".
            if (invoiceProducts.TryGetValue(detail.ProductId, out var product))
            {
                _productCache[detail.ProductId] = product;
                _productNames[detail.ProductId] = product.ProductName;
                if (product.EnableBatchTracking && product.ItemType != ItemTypeEnum.Service)
                    await FetchProductBatchesAsync(product.Id, product.ProductName);
            }
            else
            {
                var d = invoice.PurchaseDetails.FirstOrDefault(x => x.ProductId == detail.ProductId);
                _productNames[detail.ProductId] = d?.ProductName ?? "Unknown Product";
            }
        }

        // Payment starts empty; the amount is set after totals are recalculated.
        _originalInvoicePaidAmount = invoice.TotalPaid();
        _payment = new PurchasePaymentHistoryDTO
        {
            PaymentType = PaymentType.IN,
            PaymentMode = PaymentMode.Cash,
            PaymentDate = DateTime.UtcNow,
            Amount = 0
        };
        _purchaseModel.IsFullyPaid = false;

        // Return documents default the date to today.
        _purchaseModel.InvoiceDate = BusinessClock.Today;

        // Must run before the refund is set, because _finalAmount is produced by this
        // recalculation.
        RecalculateTotals();

        // Refund = min(paid, max(0, final - due)). Example: final 300, due 200, paid 500 gives
        // min(500, 100) = 100. If due were 400, the refund would be 0.
        _payment.Amount = Math.Min(_originalInvoicePaidAmount, Math.Max(0m,
            _finalAmount - GetReturnOriginalInvoiceDue()));
        // A final amount of 0 with a 0 refund also counts as fully paid, since 0 >= 0.
        _purchaseModel.IsFullyPaid = _payment.Amount >= _finalAmount;

        StateHasChanged();
    }

    private GetProduct? GetProductForItem(AddPurchaseDetail item)
    {
        return _productCache.TryGetValue(item.ProductId, out var product) ? product : null;
    }

    /// <summary>
    /// The name is taken from the cached product first, then the stored name map, then the text
    /// typed on the line.
    /// </summary>
    private string GetProductDisplayForItem(AddPurchaseDetail item)
    {
        var product = GetProductForItem(item);
        if (product != null)
        {
            return product.ProductName;
        }

        if (_productNames.TryGetValue(item.ProductId, out var name))
        {
            return name;
        }

        return item.ProductName ?? string.Empty;
    }

    /// <summary>Shared product + catalog search behind each line's item dropdown. Catalog
    /// suggestions are fetched only when no shop product matches a term of two or more characters.</summary>
    private Task RunItemSearchAsync(string term, int delayMs) =>
        _itemSearch.RunAsync(delayMs,
            async () =>
            {
                var items = await ProductPicker.SearchAsync(ApiService, term);
                List<CatalogItemDto>? catalog = null;
                // The catalog is consulted only when allowed, the shop search returned an empty
                // list rather than null, and the trimmed term has at least two characters.
                if (_canUseCatalog && items != null && items.Count == 0 && term.Trim().Length >= 2)
                    catalog = await CatalogApi.SuggestAsync(ApiService, term, 5);
                return (items, catalog);
            },
            r =>
            {
                // A null product list keeps the previous results and suggestions, but the
                // component still re-renders.
                if (r.items != null)
                {
                    // Each result is cached so that selecting it later can resolve units and names
                    // from _productCache.
                    foreach (var p in r.items) _productCache[p.Id] = p;
                    _itemSearchResults = r.items;
                    _catalogSuggestions = r.catalog ?? new();
                }
                StateHasChanged();
                return Task.CompletedTask;
            });

    /// <summary>
    /// Only the active line shows a dropdown, and only when there is a product or a catalog
    /// suggestion to list.
    /// </summary>
    private bool IsItemDropdownOpen(int lineIndex)
        => _activeItemLineIndex == lineIndex && (_itemSearchResults.Any() || _catalogSuggestions.Any());

    /// <summary>
    /// Results are cleared and rendered before searching at once (no delay) with the line's current
    /// display text.
    /// </summary>
    private async Task OnItemFocusAsync(AddPurchaseDetail item, int lineIndex)
    {
        _activeItemLineIndex = lineIndex;
        _itemSearchResults = new();
        _catalogSuggestions = new();
        StateHasChanged();
        await RunItemSearchAsync(GetProductDisplayForItem(item), 0);
    }

    private async Task OnItemInputChangedAsync(AddPurchaseDetail item, int lineIndex, ChangeEventArgs e)
    {
        _activeItemLineIndex = lineIndex;
        var input = (e.Value?.ToString() ?? string.Empty).Trim();

        // Empty input clears the line's product through the normal deselect path, and afterwards
        // also blanks its typed name.
        if (string.IsNullOrWhiteSpace(input))
        {
            await OnProductSelectedForItem(item, null);
            item.ProductName = string.Empty;
        }
        else
        {
            item.ProductName = input;
            // New item name typed → seed an inline setup for the store's industry.
            // Return documents never create.
            if (item.ProductId == Guid.Empty && !IsReturnDocument() && !_newItemDrafts.ContainsKey(item))
            {
                _newItemDrafts[item] = NewItemDraft.Create(_storeIndustry, true);
                ApplyNewItemDraft(item);
            }
        }

        // Below two characters the catalog is never queried, so old suggestions are dropped
        // immediately.
        if (input.Length < 2)
            _catalogSuggestions = new();
        StateHasChanged();

        // Not awaited, so the input handler returns at once; the 250 ms delay is passed to
        // _itemSearch.RunAsync.
        _ = RunItemSearchAsync(input, 250);
    }

    private async Task OnItemBlurAsync()
    {
        await Task.Delay(150);
        // -1 matches no line, so IsItemDropdownOpen is false for every row.
        _activeItemLineIndex = -1;
        StateHasChanged();
    }

    private async Task SelectItemFromDropdown(AddPurchaseDetail item, GetProduct product)
    {
        await OnProductSelectedForItem(item, product);
        _activeItemLineIndex = -1;
        await Task.CompletedTask;
    }

    private async Task OnProductSelectedForItem(AddPurchaseDetail item, GetProduct? product)
    {
        // Draft, typed-price and auto-price state are dropped whether a product is chosen or
        // cleared.
        _newItemDrafts.Remove(item);
        _priceTyped.Remove(item);
        _autoPriced.Remove(item);
        item.NewItem = null;

        if (product != null)
        {
            item.ProductId = product.Id;
            item.ProductName = product.ProductName;
            // Rate is the product's PurchasePrice, falling back to PricePerUnit when unset.
            item.UnitPrice = product.PurchasePrice > 0 ? product.PurchasePrice : product.PricePerUnit;
            // Reset the line's entry unit to the product's base unit.
            item.EntryUnit = null;
            item.ConversionToBase = 1m;

            // Tax is seeded from the product's GST percentage.
            item.TaxRate = (decimal)(int)product.GSTPercentage;

            // Cache product name for display
            _productNames[product.Id] = product.ProductName;
            // Cache full product entity for UOM extraction during render
            _productCache[product.Id] = product;

            // Load the product's selling-unit settings.
            await LoadSellingUnitEditableAsync(product);

            // Fetch batches if product has batch tracking enabled (not Service type)
            if (product.EnableBatchTracking && product.ItemType != ItemTypeEnum.Service)
            {
                await FetchProductBatchesAsync(product.Id, product.ProductName);

                // Start with one batch slot so the batch fields show at once;
                // it takes the line quantity, at least 1.
                item.Batches ??= new List<PurchaseBatchEntry> { new PurchaseBatchEntry() };
                if (!item.Batches.Any())
                {
                    item.Batches.Add(new PurchaseBatchEntry());
                }
                item.Batches[0].Quantity = Math.Max(1, item.Quantity);
            }
            else
            {
                // Clear any previous batches for non-batch products
                item.Batches = null;
            }

            RecalculateTotals();
            StateHasChanged();
        }
        else
        {
            // Clearing resets the product id, unit and batches but keeps the line's name, price
            // and tax rate.
            item.ProductId = Guid.Empty;
            item.EntryUnit = null;
            item.ConversionToBase = 1m;
            item.Batches = null; // Clear batches on product removal
            RecalculateTotals();
            StateHasChanged();
        }
    }

    private string GetUnitForItem(AddPurchaseDetail item)
    {
        if (_productCache.TryGetValue(item.ProductId, out var product))
        {
            // "NONE" is returned whenever the product is not cached or has no UOM.
            return product.UOM ?? "NONE";
        }
        return "NONE";
    }

    private IEnumerable<UOMEnum> GetUomOptionsForLine(AddPurchaseDetail item)
    {
        // Lines with a new-item draft offer the store industry's units; uncached products offer
        // only Pieces.
        if (_newItemDrafts.ContainsKey(item))
            return UnitConversions.UnitsForIndustry(_storeIndustry);

        if (!_productCache.TryGetValue(item.ProductId, out var product))
            return new[] { UOMEnum.Pieces };

        var options = new List<UOMEnum>();

        // Base UOM first.
        if (Enum.TryParse<UOMEnum>(product.UOM, out var baseUom))
            options.Add(baseUom);

        // The secondary unit is added only with a positive conversion factor and when it differs
        // from the base unit.
        if (Enum.TryParse<UOMEnum>(product.SecondaryUOM, out var secondaryUom) &&
            product.SecondaryConversionFactor > 0 &&
            !options.Contains(secondaryUom))
        {
            options.Add(secondaryUom);
        }

        // Selling unit changed: offer the effective base unit plus the industry's units.
        if (IsSellingUnitChanged(item) && !IsReturnDocument())
        {
            // With a changed selling unit the list is rebuilt as the effective base unit followed
            // by the industry's other units; return documents keep only the product's own units.
            options.Clear();
            options.Add(EffectiveBase(item));
            options.AddRange(UnitConversions.UnitsForIndustry(_storeIndustry).Where(u => !options.Contains(u)));
        }
        // Products without a pack also get the industry's units, after the product's own.
        else if (!HasPack(product) && !IsReturnDocument() && product.ItemType != ItemTypeEnum.Service)
        {
            options.AddRange(UnitConversions.UnitsForIndustry(_storeIndustry).Where(u => !options.Contains(u)));
        }

        // If neither UOM string parses as a UOMEnum, the list falls back to Pieces.
        return options.Count > 0 ? options : new[] { UOMEnum.Pieces };
    }

    private string GetUnitDisplayForItem(AddPurchaseDetail item)
    {
        // A chosen entry unit wins. Otherwise the effective base is used when the selling unit
        // changed, then the product's UOM, then Pieces.
        if (item.EntryUnit.HasValue)
        {
            return item.EntryUnit.Value.ToString();
        }
        if (_productCache.TryGetValue(item.ProductId, out var product))
        {
            return IsSellingUnitChanged(item) ? EffectiveBase(item).ToString() : (product.UOM ?? UOMEnum.Pieces.ToString());
        }
        return UOMEnum.Pieces.ToString();
    }
}
