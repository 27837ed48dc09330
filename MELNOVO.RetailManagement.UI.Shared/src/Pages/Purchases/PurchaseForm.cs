using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using System.Text.RegularExpressions;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases
{
    public partial class PurchaseForm : BaseComponent
    {
        /// <summary>
        /// A pack needs a parseable secondary unit other than None and a positive factor.
        /// </summary>
        private static bool HasPack(GetProduct p)
            => Enum.TryParse(p.SecondaryUOM, out UOMEnum s) && s != UOMEnum.None && p.SecondaryConversionFactor > 0;

        // The product's stored UOM string → enum.
        private static UOMEnum BaseUnitOf(GetProduct p)
            => Enum.TryParse(p.UOM, out UOMEnum u) ? u : UOMEnum.Pieces;

        private async Task LoadSellingUnitEditableAsync(GetProduct product)
        {
            if (IsReturnDocument() || product.ItemType == ItemTypeEnum.Service
                || _sellingUnitEditable.ContainsKey(product.Id))
                return;
            try
            {
                var resp = await ApiService.GetAsync<ResponseModel<bool>>(
                    $"api/Purchase/CheckSellingUnitEditable/{product.Id}");
                _sellingUnitEditable[product.Id] = resp?.IsSuccess == true && resp.Data;
            }
            catch
            {
                // An exception also caches false, so the check is not retried for this product.
                _sellingUnitEditable[product.Id] = false;
            }
        }

        /// <summary>
        /// A product without a cached entry counts as not editable until the load completes.
        /// </summary>
        private bool CanEditSellingUnit(AddPurchaseDetail item)
            => IsExistingExtras(item) && _sellingUnitEditable.TryGetValue(item.ProductId, out var ok) && ok;

        private bool IsSellingUnitChanged(AddPurchaseDetail item)
        {
            // The enum's default value counts as unset, the same as null.
            if (item.NewItem?.SoldUnit is { } u && u != default)
            {
                var product = GetProductForItem(item);
                if (product != null)
                    return u != BaseUnitOf(product);
            }
            return false;
        }

        private UOMEnum EffectiveBase(AddPurchaseDetail item)
        {
            if (!IsSellingUnitChanged(item))
            {
                var product = GetProductForItem(item);
                return product == null ? UOMEnum.Pieces : BaseUnitOf(product);
            }
            // Non-null here, because IsSellingUnitChanged is true only when NewItem.SoldUnit has a
            // value.
            return item.NewItem!.SoldUnit!.Value;
        }

        private bool EffectiveHasPack(AddPurchaseDetail item)
        {
            if (!IsSellingUnitChanged(item))
            {
                var product = GetProductForItem(item);
                if (product != null) return HasPack(product);
            }
            // Once the selling unit changes, the product's secondary pack no longer counts. The
            // pack then comes only from NewItem.PackSize.
            return false;
        }

        // Existing-product sold unit changed (_sellingUnitEditable only, no new-item draft).
        private void OnExistingSoldInChanged(AddPurchaseDetail item, ChangeEventArgs e)
        {
            var product = GetProductForItem(item);
            if (product == null || !CanEditSellingUnit(item)) return;

            // Read the base before SoldUnit is overwritten below, because EffectiveBase reads
            // SoldUnit. Reading it afterwards would compare against the new unit.
            var before = EffectiveBase(item);   // existing DB base (after any prior edit)
            var sold = Enum.TryParse(e.Value?.ToString(), out UOMEnum s) && s != UOMEnum.None
                ? s : BaseUnitOf(product);

            var ns = item.NewItem ?? (item.NewItem = new NewItemSetup());
            // Choosing the product's own base stores null, so IsSellingUnitChanged goes back to
            // false and the product's pack rules apply again.
            ns.SoldUnit = sold != BaseUnitOf(product) ? sold : null;
            // Any pack size was measured against the previous base, so it is cleared and must be
            // entered again.
            ns.PackSize = 0;

            // An entry unit equal to the old base or the new sold unit is cleared. In every case
            // the conversion goes back to 1.
            if (item.EntryUnit == before) item.EntryUnit = null;
            if (item.EntryUnit == sold) { item.EntryUnit = null; item.ConversionToBase = 1; }
            else item.ConversionToBase = 1;

            RecalculateTotals();
            StateHasChanged();
        }

        // True for every existing (non-New-Item) line — used to gate the Existing-Item cells.
        private bool IsExistingExtras(AddPurchaseDetail item)
            => !IsReturnDocument() && !_newItemDrafts.ContainsKey(item)
               && item.ProductId != Guid.Empty
               && GetProductForItem(item) is { } product
               && product.ItemType != ItemTypeEnum.Service;

        /// <summary>
        /// Hidden on the line being edited and while its item dropdown is open.
        /// </summary>
        private bool ShowExistingExtras(AddPurchaseDetail item, int lineIndex)
            => IsExistingExtras(item) && _activeItemLineIndex != lineIndex && !IsItemDropdownOpen(lineIndex);

        /// <summary>
        /// The entry unit differs from the base and there is no product pack, so the user must
        /// supply a pack size.
        /// </summary>
        private bool ExistingNeedsPack(AddPurchaseDetail item)
            => IsExistingExtras(item) && GetProductForItem(item) != null
               && item.EntryUnit is { } u && u != EffectiveBase(item) && !EffectiveHasPack(item);

        private bool AnyExistingExtras()
            => _purchaseModel.PurchaseDetails.Select((d, i) => ShowExistingExtras(d, i)).Any(x => x);

        private bool AnyExistingPack()
            => _purchaseModel.PurchaseDetails.Select((d, i) => (d, i)).Any(x => ShowExistingExtras(x.d, x.i) && ExistingNeedsPack(x.d));

        private string ExistingBaseUnitName(AddPurchaseDetail item)
            => GetProductForItem(item) == null ? string.Empty : UnitConversions.Name(EffectiveBase(item));

        private string ExistingPackCaption(AddPurchaseDetail item)
            => GetProductForItem(item) is { } && item.EntryUnit is { } u
                ? UnitConversions.Name(EffectiveBase(item)) + " per " + UnitConversions.Name(u)
                : "Pack size";

        private void OnExistingPackChanged(AddPurchaseDetail item, ChangeEventArgs e)
        {
            // Invariant culture makes "." the decimal separator whatever the browser locale.
            // Negative input clamps to 0.
            var pack = decimal.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var n) ? Math.Max(0m, n) : 0m;
            (item.NewItem ??= new NewItemSetup()).PackSize = pack;
            // A pack of 0, whether cleared, negative or unparsable, leaves the line stocking 1:1.
            item.ConversionToBase = pack > 0 ? pack : 1;

            if (pack > 0)
            {
                var product = GetProductForItem(item);
                if (product != null && product.PurchasePrice > 0 && !IsTypedFreeLine(item))
                    item.UnitPrice = Math.Round(product.PurchasePrice * pack, 2, MidpointRounding.AwayFromZero);
            }

            RecalculateTotals();
            StateHasChanged();
        }

        // The effective sell price for the currently selected entry unit. Batch-tracked
        // products store it per-batch (live only while an existing batch is matched);
        // plain items store it (base unit) on the product. null = not set yet.
        private decimal? CurrentSellPrice(AddPurchaseDetail item)
        {
            var product = GetProductForItem(item);
            if (product == null) return null;

            if (product.EnableBatchTracking)
            {
                var batch = FindExistingBatch(item);
                // Only a matched batch with a positive price counts. A batch number that is still
                // new yields null.
                return batch is { SalePrice: > 0 }
                    ? UnitConversions.RateFromBase(batch.SalePrice, item.ConversionToBase)
                    : null;
            }
            return product.PricePerUnit > 0
                ? UnitConversions.RateFromBase(product.PricePerUnit, item.ConversionToBase)
                : null;
        }

        // Reference sell price shown while typing a NEW (unsaved) batch — the product's
        // price, else the newest non-expired batch of this product.
        private decimal? ReferenceSellPrice(AddPurchaseDetail item)
        {
            var product = GetProductForItem(item);
            if (product is not { EnableBatchTracking: true }) return null;

            var price = product.PricePerUnit;
            // The fallback is used only when the product has no positive price. Batches without an
            // expiry sort last, behind MinValue.
            if (price <= 0 && _productBatchCache.TryGetValue(item.ProductId, out var batches))
                price = batches.Where(b => !b.IsExpired && b.SalePrice > 0)
                               .OrderByDescending(b => b.ExpiryDate ?? DateTime.MinValue)
                               .Select(b => b.SalePrice).FirstOrDefault();
            // If no batch qualifies, FirstOrDefault gives 0, which returns null.
            return price > 0 ? UnitConversions.RateFromBase(price, item.ConversionToBase) : null;
        }

        private GetItemBatch? FindExistingBatch(AddPurchaseDetail item)
        {
            var typed = GetSelectedBatchDisplay(item);
            if (string.IsNullOrWhiteSpace(typed) || !_productBatchCache.TryGetValue(item.ProductId, out var batches))
                return null;
            // Batch numbers match ignoring case, so "b12" finds "B12".
            return batches.FirstOrDefault(b => string.Equals(b.BatchNo, typed, StringComparison.OrdinalIgnoreCase));
        }

        // The sell price the user sees: the line's own value, else the current one.
        private decimal ShownSellPrice(AddPurchaseDetail item)
            => item.NewItem?.SellingPrice > 0
                ? item.NewItem!.SellingPrice
                : CurrentSellPrice(item) ?? 0m;

        // Writes the shown sell price into every existing batch-tracked line with new
        // batches that has no sell price of its own yet.
        private void ApplyShownSellPriceToNewBatches()
        {
            foreach (var item in _purchaseModel.PurchaseDetails)
            {
                if (!IsExistingExtras(item))
                    continue;
                var product = GetProductForItem(item);
                if (product is not { EnableBatchTracking: true }
                    || item.Batches is not { Count: > 0 }
                    || item.NewItem?.SellingPrice > 0)
                    continue;
                // A matched batch's price wins over the reference price. If both are null the line
                // is left untouched.
                if ((CurrentSellPrice(item) ?? ReferenceSellPrice(item)) is { } shown)
                    (item.NewItem ??= new NewItemSetup()).SellingPrice = shown;
            }
        }

        // Typing the sell price on an Existing item applies immediately: for a batch
        // item the new price flows into the first new batch.
        private void OnExistingSellingPriceChanged(AddPurchaseDetail item, ChangeEventArgs e)
        {
            var v = decimal.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var n) ? Math.Max(0m, n) : 0m;
            (item.NewItem ??= new NewItemSetup()).SellingPrice = v;
            // Only the first batch receives the price, and a 0 never overwrites it.
            if (item.Batches is { Count: > 0 } && v > 0)
                item.Batches[0].SalePrice = v;
            StateHasChanged();
        }

        private bool IsTypedItem(AddPurchaseDetail item)
            => !IsReturnDocument() && _newItemDrafts.ContainsKey(item);

        private bool ShowTypedCells(AddPurchaseDetail item, int lineIndex)
            => IsTypedItem(item) && _activeItemLineIndex != lineIndex && !IsItemDropdownOpen(lineIndex);

        private bool AnyPackCells()
            => _purchaseModel.PurchaseDetails.Select((d, i) => (d, i))
                .Any(x => ShowTypedCells(x.d, x.i) && _newItemDrafts.TryGetValue(x.d, out var dr) && dr.HasSmallerUnit);

        private bool AnyTypedCells()
            => _purchaseModel.PurchaseDetails.Select((d, i) => ShowTypedCells(d, i)).Any(x => x);

        // Batch cell is relevant for typed New Item lines when store batches are enabled,
        // and for non-service products that track batches (or may start to).
        private bool BatchApplies(AddPurchaseDetail item)
        {
            // Typed lines ignore product settings, since there is no product yet.
            if (_newItemDrafts.ContainsKey(item))   // typed New Item line
                return _storeBatchEnabled;

            if (item.ProductId == Guid.Empty || GetProductForItem(item) is not { } product || product.ItemType == ItemTypeEnum.Service)
                return false;
            // A non-tracking product shows the cell only when store batches are on and the
            // document is not a return.
            return product.EnableBatchTracking || (_storeBatchEnabled && !IsReturnDocument());
        }

        // Hint shown under the batch box of plain (non-tracking) existing items only.
        private string? OptionalBatchHint(AddPurchaseDetail item)
            => !_newItemDrafts.ContainsKey(item) && item.ProductId != Guid.Empty
               && string.IsNullOrWhiteSpace(GetSelectedBatchDisplay(item))
               && GetProductForItem(item) is { EnableBatchTracking: false, ItemType: not ItemTypeEnum.Service } product
               && _storeBatchEnabled && !IsReturnDocument()
                ? "Optional — add a batch to start tracking this item"
                : null;

        /// <summary>
        /// Existing lines show the cell even while active. Typed lines show it only with the other
        /// typed cells.
        /// </summary>
        private bool ShowBatchCell(AddPurchaseDetail item, int lineIndex)
            => BatchApplies(item) && (!_newItemDrafts.ContainsKey(item) || ShowTypedCells(item, lineIndex));

        private bool AnyBatchCell()
            => _purchaseModel.PurchaseDetails.Select((d, i) => ShowBatchCell(d, i)).Any(x => x);

        // Copies a typed New Item draft onto its line (unit, setup and first batch).
        private void ApplyNewItemDraft(AddPurchaseDetail item)
        {
            if (!_newItemDrafts.TryGetValue(item, out var draft))
                return;

            item.EntryUnit = draft.EntryUnit;
            // Typed lines always enter 1:1. Their unit data travels in NewItem.
            item.ConversionToBase = 1;
            item.NewItem = draft.ToSetup();
            if (!_storeBatchEnabled)
            {
                // With store batches off, typed lines carry no batches at all.
                item.Batches = null;
                return;
            }
            if (item.Batches is { Count: > 0 })
            {
                // Batch quantity follows the line quantity but never drops below 0.001. A line
                // with quantity 0 still gets a positive batch.
                item.Batches[0].Quantity = Math.Max(0.001m, item.Quantity);
                item.Batches[0].SalePrice = draft.SellingPrice;
            }
        }

        private void OnSoldInChanged(AddPurchaseDetail item, ChangeEventArgs e)
        {
            if (!_newItemDrafts.TryGetValue(item, out var draft))
                return;

            // An unparsable value passes null to the draft.
            draft.SetSoldUnit(Enum.TryParse(e.Value?.ToString(), out UOMEnum u) ? u : (UOMEnum?)null);
            ApplyNewItemDraft(item);
            StateHasChanged();
        }

        private void OnPackSizeChanged(AddPurchaseDetail item, ChangeEventArgs e)
        {
            if (!_newItemDrafts.TryGetValue(item, out var draft))
                return;

            draft.SetPackSize(decimal.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : (decimal?)null);
            ApplyNewItemDraft(item);
            StateHasChanged();
        }

        private void OnSellingPriceChanged(AddPurchaseDetail item, ChangeEventArgs e)
        {
            if (!_newItemDrafts.TryGetValue(item, out var draft))
                return;

            draft.SellingPrice = Math.Max(0m, decimal.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 0m);
            ApplyNewItemDraft(item);
            StateHasChanged();
        }

        // Selling price per smaller sold unit, shown under a typed New Item's price.
        private string? SellingPricePerSoldUnitNote(AddPurchaseDetail item)
        {
            if (!_newItemDrafts.TryGetValue(item, out var draft) || !draft.HasSmallerUnit
                || draft.PackMissing || draft.SellingPrice <= 0)
                return null;
            // For example, a price of 120 with pack 12 shows "≈ 10.00 per" the sold unit.
            // PackMissing is checked above before PackSize is read.
            return $"≈ {CurrencySymbol}{draft.SellingPrice / draft.PackSize!.Value:N2} per {UnitConversions.Name(draft.SoldUnit!.Value)}";
        }

        // ── Unit / conversion seam ─────────────────────────────────────────
        // Sets the entry unit for a line and updates the multiply-at-save seam.
        // The user's typed Qty is never touched — only ConversionToBase changes.
        // Store/base unit: 1 entered unit = pack-size pieces (when the current entry
        // unit is the pack unit); any other entered unit stocks 1:1.
        private void SetUnitForItem(AddPurchaseDetail item, string unit)
        {
            // Typed lines are handled entirely by the draft. An unparsable unit leaves the draft's
            // unit unchanged but still re-applies it.
            if (_newItemDrafts.TryGetValue(item, out var draft))
            {
                if (Enum.TryParse(unit, out UOMEnum du))
                    draft.SetEntryUnit(du);
                ApplyNewItemDraft(item);
                RecalculateTotals();
                StateHasChanged();
                return;
            }
            // An unparsable unit clears the entry unit and goes back to 1:1.
            if (!Enum.TryParse(unit, out UOMEnum u))
            {
                item.EntryUnit = null;
                item.ConversionToBase = 1;
                StateHasChanged();
                return;
            }

            _productCache.TryGetValue(item.ProductId, out var product);

            // Pack-size rule applies to every item type: 1 pack = PackSize base pieces.
            decimal ratio = 1;
            // The product's pack applies only while the selling unit is unchanged. For example, a
            // secondary unit with factor 12 gives ratio 12, so 1 entered pack stocks 12 base
            // units.
            if (product != null && !IsSellingUnitChanged(item) && Enum.TryParse(product.SecondaryUOM, out UOMEnum packUnit)
                && u == packUnit && product.SecondaryConversionFactor > 0)
            {
                ratio = product.SecondaryConversionFactor;
            }
            else if (product != null && IsExistingExtras(item) && u != EffectiveBase(item))
            {
                // Store = pack unit: the pack size lives on the item, not the product —
                // start from whatever is already defined there (editable below).
                var ns = item.NewItem;
                // With no pack on the item yet, the ratio stays 1 until one is typed.
                // ExistingNeedsPack flags the line meanwhile.
                ratio = ns is { PackSize: > 0 } ? ns.PackSize : 1;
            }
            // Picking the store-stocking unit resets the item's pack back to 0 — at
            // 1 a pack and a piece are the same, and a stale pack would multiply again.
            if (product != null && item.NewItem != null && IsExistingExtras(item) && u == EffectiveBase(item))
                item.NewItem.PackSize = 0;

            item.EntryUnit = u;
            item.ConversionToBase = ratio;

            // P2.3 — a unit change re-fills a still auto-filled price from the matched
            // batch; otherwise the product's purchase price applies (never to free lines).
            if (_autoPriced.Contains(item) && !_priceTyped.Contains(item)
                && FindExistingBatch(item) is { PurchasePrice: > 0 } matchedBatch)
            {
                item.UnitPrice = Math.Round(
                    UnitConversions.RateFromBase(matchedBatch.PurchasePrice, ratio),
                    2, MidpointRounding.AwayFromZero);
            }
            else if (product != null && product.PurchasePrice > 0 && !IsTypedFreeLine(item))
            {
                // For example, a purchase price of 2.50 per base unit with ratio 12 gives 30.00.
                item.UnitPrice = Math.Round(product.PurchasePrice * ratio, 2, MidpointRounding.AwayFromZero);
            }

            RecalculateTotals();
            StateHasChanged();
        }

        private string GetTaxTypeForItem(AddPurchaseDetail item)
        {
            // A zero rate shows the "Select" placeholder. OnTaxChanged maps "Select" back to 0.
            if (item.TaxRate == 0) return "Select";
            return $"GST@{item.TaxRate}%";
        }

        private void OnTaxChanged(AddPurchaseDetail item, string taxStr)
        {
            if (taxStr == "Select" || string.IsNullOrEmpty(taxStr))
            {
                item.TaxRate = 0;
            }
            else
            {
                // Takes the first run of digits, so "GST@18%" gives 18. With no digits the rate
                // stays unchanged.
                var match = System.Text.RegularExpressions.Regex.Match(taxStr, @"(\d+)");
                if (match.Success && decimal.TryParse(match.Value, out var val))
                {
                    item.TaxRate = val;
                }
            }
            RecalculateTotals();
            StateHasChanged();
        }

        // True while the line is marked free (price 0) and its price was typed by hand.
        private bool IsTypedFreeLine(AddPurchaseDetail item)
            => item.UnitPrice == 0 && _priceTyped.Contains(item);

    }
}
