/*
 * Drives the line items of the sales form: copying a chosen original invoice into the model,
 * assigning products, batches, units and tax rates to each line, and handling free-typed lines
 * that become new items through a per-line draft. Each line is an AddSalesDetail used by reference
 * as the key of _newItemDrafts and _itemSearchTexts, while _productCache and _productBatchCache
 * are keyed by product id and must be filled before pricing or batch lookups can succeed. Nearly
 * every handler ends by calling RecalculateTotals and then StateHasChanged, so totals stay in step
 * with each edit.
 */
using MELNOVO.RetailManagement.UI.Shared.Common;
using System.Net.Http.Json;
using System.Text.Json;
using MELNOVO.RetailManagement.Domain.DTOs;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Primitives;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.Domain;

using Microsoft.AspNetCore.WebUtilities;
using System.Web;
using System.Text.RegularExpressions;
using System.Linq;
namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public partial class SalesForm : BaseComponent
    {
        private async Task OnInvoiceSelected(GetSales? invoice)
        {
            // The selection and search text are updated before the null check, so clearing the
            // picker also empties its text box.
            _selectedOriginalInvoice = invoice;
            _originalInvoiceSearchText = invoice?.InvoiceNo ?? string.Empty;
            if (invoice is null)
                return;

            // Parties are reloaded first so the invoice's party can be found in _parties; if it is
            // missing, the party fields are left untouched.
            _salesModel.LinkedInvoiceId = invoice.Id;
            await LoadParties(null);
            var party = _parties.FirstOrDefault(p => p.Id == invoice.PartyId);
            if (party is not null)
            {
                _selectedPartyOption = new PartyOption { Party = party };
                _salesModel.PartyId = invoice.PartyId;
                _partySearchText = string.IsNullOrWhiteSpace(party.Name)
                    ? Helpers.Helpers.FormatMobileWithCountryCode(party.CountryCode, party.Mobile ?? string.Empty)
                    : party.Name;
                await LoadPartyBalance();
                ApplyPlaceOfSupplyForParty(party);
            }

            // Both per-line maps are rebuilt from scratch because every line object below is newly
            // created, so entries keyed by old lines or old positions would no longer apply.
            _itemSearchTexts.Clear();
            _originalInvoiceQuantities.Clear();
            // The quantity map is filled as a side effect inside Select, so it is only populated
            // when ToList runs; it is keyed by line position, e.g. the third invoice line is
            // stored under index 2.
            _salesModel.SalesDetails = invoice.SalesDetails.Select((d, index) =>
            {
                _originalInvoiceQuantities[index] = d.Quantity;
                return new AddSalesDetail
                {
                    ProductId = d.ProductId,
                    Quantity = d.Quantity,
                    UnitPrice = d.UnitPrice,
                    TaxRate = d.TaxRate,
                    DiscountPercentage = d.DiscountPercentage,
                    ProductName = d.ProductName,
                    HSNCode = d.HSNCode,
                    EntryUnit = d.EntryUnit,
                    ConversionToBase = d.ConversionToBase,
                    BatchId = d.BatchId
                };
            }).ToList();

            // Only ids not already cached are checked here, but when any are missing the fetch
            // below asks for every line's product id, not just the missing ones.
            var missingProductIds = _salesModel.SalesDetails
                .Select(d => d.ProductId)
                .Distinct()
                .Where(id => !_productCache.ContainsKey(id))
                .ToList();

            if (missingProductIds.Any())
            {
                try
                {
                    var products = await ProductPicker.GetByIdsAsync(ApiService, _salesModel.SalesDetails.Select(d => d.ProductId));
                    // The product cache, names and drafts are cleared and refilled only with the
                    // products of this invoice, so cached products from other lines are dropped.
                    _productCache.Clear();
                    _productNames.Clear();
                    _newItemDrafts.Clear();
                    foreach (var detail in _salesModel.SalesDetails)
                    {
                        if (products.TryGetValue(detail.ProductId, out var product))
                        {
                            _productCache[detail.ProductId] = product;
                            _productNames[detail.ProductId] = product.ProductName;
                            _itemSearchTexts[detail] = product.ProductName;
                            // Service products carry no entry unit and a conversion of 1, so
                            // pricing and quantities stay in base units.
                            if (product.ItemType == ItemTypeEnum.Service)
                            {
                                detail.EntryUnit = null;
                                detail.ConversionToBase = 1m;
                            }
                        }
                        else
                        {
                            // A product the API did not return falls back to the name stored on
                            // the invoice line, or a placeholder when that is null.
                            _productNames[detail.ProductId] = detail.ProductName ?? "Unknown Product";
                            _itemSearchTexts[detail] = detail.ProductName ?? string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ShowError("Error loading products: " + ex.Message, 2500);
                    // On failure no line is left without a display name, but the product cache
                    // stays as it was before the fetch.
                    foreach (var detail in _salesModel.SalesDetails)
                    {
                        if (!_productNames.ContainsKey(detail.ProductId))
                            _productNames[detail.ProductId] = detail.ProductName ?? "Unknown Product";
                    }
                }
            }
            else
            {
                // Every product is already cached, so names, search texts and the service-unit
                // reset come straight from the cache without a network call.
                foreach (var detail in _salesModel.SalesDetails)
                {
                    if (_productCache.TryGetValue(detail.ProductId, out var product))
                    {
                        _productNames[detail.ProductId] = product.ProductName;
                        _itemSearchTexts[detail] = product.ProductName;
                        if (product.ItemType == ItemTypeEnum.Service)
                        {
                            detail.EntryUnit = null;
                            detail.ConversionToBase = 1m;
                        }
                    }
                    else
                    {
                        _productNames[detail.ProductId] = detail.ProductName ?? "Unknown Product";
                        _itemSearchTexts[detail] = detail.ProductName ?? string.Empty;
                    }
                }
            }

            _originalInvoicePaidAmount = invoice.TotalPaid();
            // Payment history is not copied; a single OUT cash payment of zero is prepared and
            // given its amount once totals are known.
            _salesModel.PaymentHistory = new List<SalesPaymentHistoryDTO>();
            _payment = new SalesPaymentHistoryDTO
            {
                PaymentType = PaymentType.OUT,
                PaymentMode = PaymentMode.Cash,
                PaymentDate = DateTime.UtcNow,
                Amount = 0m
            };
            _salesModel.IsFullyPaid = false;
            _salesModel.InvoiceDate = BusinessClock.Today;

            _batchWarnings.Clear();
            // Batches are fetched one product at a time, and only for batch-tracked goods, because
            // services have no stock.
            foreach (var detail in _salesModel.SalesDetails)
            {
                if (_productCache.TryGetValue(detail.ProductId, out var product)
                    && product.EnableBatchTracking
                    && product.ItemType != ItemTypeEnum.Service)
                {
                    await FetchProductBatchesAsync(detail.ProductId, product.ProductName);
                }
            }

            // Totals must be recalculated before the payment amount is derived, since it depends
            // on _finalAmount.
            RecalculateTotals();
            // The refund is capped by what was paid on the original invoice; e.g. paid 500, final
            // 800 and GetCnOriginalInvoiceDue returning 200 gives min(500, max(0, 600)) = 500, and
            // IsFullyPaid is false because 500 < 800.
            _payment.Amount = Math.Min(_originalInvoicePaidAmount, Math.Max(0m, _finalAmount - GetCnOriginalInvoiceDue()));
            _salesModel.IsFullyPaid = _payment.Amount >= _finalAmount;
            StateHasChanged();
        }

        private GetProduct? GetProductForItem(AddSalesDetail item) =>
            _productCache.TryGetValue(item.ProductId, out var product) ? product : null;

        private async Task OnProductSelectedForItem(AddSalesDetail item, GetProduct? product)
        {
            if (product is null)
                return;

            // Any new-item draft on the row is dropped first so the line saves as a plain catalog
            // line for the chosen product.
            ClearTypedItemState(item);
            item.ProductId = product.Id;
            item.BatchId = null;
            // The price, unit and conversion reset to the product's base values; a batch found
            // below may then replace the price.
            item.UnitPrice = product.PricePerUnit;
            item.EntryUnit = null;
            item.ConversionToBase = 1m;
            item.TaxRate = (int)product.GSTPercentage;
            _productNames[product.Id] = product.ProductName;
            _productCache[product.Id] = product;

            if (product.EnableBatchTracking && product.ItemType != ItemTypeEnum.Service)
            {
                await FetchProductBatchesAsync(product.Id, product.ProductName);
                if (_productBatchCache.TryGetValue(product.Id, out var batches))
                {
                    // The default batch is the earliest-expiring unexpired batch with stock;
                    // batches with no expiry date sort last through DateTime.MaxValue.
                    var firstBatch = batches
                        .Where(b => !b.IsExpired && b.Quantity > 0)
                        .OrderBy(b => b.ExpiryDate ?? DateTime.MaxValue)
                        .FirstOrDefault();
                    if (firstBatch is not null)
                    {
                        item.BatchId = firstBatch.Id;
                        // The price is resolved after BatchId is set so a positive batch sale
                        // price takes precedence over the product price.
                        item.UnitPrice = ResolveUnitPriceForItem(item, product);
                    }
                }
            }

            RecalculateTotals();
            StateHasChanged();
        }

        private void OnBatchSelectedForItem(AddSalesDetail item, Guid? batchId)
        {
            // Clearing the batch keeps the current price; only choosing a batch re-resolves it.
            item.BatchId = batchId;
            if (batchId.HasValue)
            {
                // A product missing from the cache passes null, so pricing falls back to the batch
                // price or keeps the existing price.
                _productCache.TryGetValue(item.ProductId, out var product);
                item.UnitPrice = ResolveUnitPriceForItem(item, product);
            }
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// Expired batches are left out but zero-quantity ones remain, so the list can still show
        /// empty batches; an uncached product yields an empty list.
        /// </summary>
        private List<GetItemBatch> GetAvailableBatches(Guid productId)
        {
            if (!_productBatchCache.TryGetValue(productId, out var batches))
                return new List<GetItemBatch>();

            return batches
                .Where(b => !b.IsExpired)
                .OrderBy(b => b.ExpiryDate ?? DateTime.MaxValue)
                .ToList();
        }

        private bool IsLineService(AddSalesDetail item) =>
            _productCache.TryGetValue(item.ProductId, out var product) && product.ItemType == ItemTypeEnum.Service;

        /// <summary>
        /// Draft lines are checked first and offer the industry's units; services get the fixed
        /// service list, and an uncached product gets the general product list.
        /// </summary>
        private IEnumerable<UOMEnum> GetUomOptionsForLine(AddSalesDetail item)
        {
            if (_newItemDrafts.ContainsKey(item))
                return UnitConversions.UnitsForIndustry(_storeIndustry);
            if (IsLineService(item))
                return ServiceLineUoms;
            if (!_productCache.TryGetValue(item.ProductId, out var product))
                return ProductLineUoms;

            var units = new List<UOMEnum>();
            // The product's base unit comes first; the secondary unit is added only if it parses,
            // has a positive conversion factor and differs from the base.
            if (Enum.TryParse<UOMEnum>(product.UOM, out var baseUnit))
                units.Add(baseUnit);
            if (Enum.TryParse<UOMEnum>(product.SecondaryUOM, out var secondaryUnit)
                && product.SecondaryConversionFactor > 0
                && !units.Contains(secondaryUnit))
                units.Add(secondaryUnit);

            if (units.Count <= 0)
                return ProductLineUoms;
            return units;
        }

        private string GetUnitDisplayForItem(AddSalesDetail item)
        {
            // An explicit entry unit wins; otherwise services show Pieces and products show their
            // stored UOM text, or Pieces when that is null.
            if (item.EntryUnit.HasValue)
                return item.EntryUnit.Value.ToString();

            if (_productCache.TryGetValue(item.ProductId, out var product))
            {
                if (product.ItemType == ItemTypeEnum.Service)
                    return UOMEnum.Pieces.ToString();
                return product.UOM ?? UOMEnum.Pieces.ToString();
            }

            return UOMEnum.Pieces.ToString();
        }

        private decimal ResolveUnitPriceForItem(AddSalesDetail item, GetProduct? product)
        {
            // A conversion of zero or less is treated as 1 so a bad factor never zeroes the price.
            var factor = item.ConversionToBase <= 0 ? 1m : item.ConversionToBase;

            if (item.BatchId.HasValue && _productBatchCache.TryGetValue(item.ProductId, out var batches))
            {
                var batch = batches.FirstOrDefault(b => b.Id == item.BatchId.Value);
                // A batch price of zero or less falls through to the product price; e.g. sale
                // price 12.345 with factor 10 gives 123.45.
                if (batch is not null && batch.SalePrice > 0)
                    return decimal.Round(batch.SalePrice * factor, 2, MidpointRounding.AwayFromZero);
            }

            if (product is not null && product.PricePerUnit > 0)
                return decimal.Round(product.PricePerUnit * factor, 2, MidpointRounding.AwayFromZero);

            // With neither a positive batch nor a positive product price, the current price is
            // kept rather than set to zero.
            return item.UnitPrice;
        }

        private void SetUnitForItem(AddSalesDetail item, string uomStr)
        {
            // Draft lines take their unit from the draft, which then overwrites the line's unit
            // and conversion through ApplyNewItemDraft.
            if (_newItemDrafts.TryGetValue(item, out var draft))
            {
                if (Enum.TryParse<UOMEnum>(uomStr, out var draftUnit))
                    draft.SetEntryUnit(draftUnit);
                ApplyNewItemDraft(item);
                RecalculateTotals();
                StateHasChanged();
                return;
            }

            if (!Enum.TryParse<UOMEnum>(uomStr, out var unit))
            {
                // An unparseable unit string resets the line to base units but leaves the price
                // and totals as they were.
                item.EntryUnit = null;
                item.ConversionToBase = 1m;
                StateHasChanged();
                return;
            }

            _productCache.TryGetValue(item.ProductId, out var product);
            var conversion = 1m;
            // Only the product's secondary unit gets its conversion factor; the base unit or any
            // other unit keeps 1, e.g. a secondary unit with factor 12 and base price 5 prices at
            // 60.
            if (product is not null
                && Enum.TryParse<UOMEnum>(product.SecondaryUOM, out var secondaryUnit)
                && unit == secondaryUnit
                && product.SecondaryConversionFactor > 0)
            {
                conversion = product.SecondaryConversionFactor;
            }

            item.EntryUnit = unit;
            item.ConversionToBase = conversion;
            item.UnitPrice = ResolveUnitPriceForItem(item, product);
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// A zero rate shows as Select, which OnTaxChanged maps back to zero.
        /// </summary>
        private string GetTaxTypeForItem(AddSalesDetail item) =>
            item.TaxRate == 0 ? "Select" : $"GST@{item.TaxRate}%";

        private void OnTaxChanged(AddSalesDetail item, string taxStr)
        {
            if (taxStr == "Select" || string.IsNullOrEmpty(taxStr))
            {
                item.TaxRate = 0;
            }
            else
            {
                // The first run of digits is taken as the rate, e.g. GST@18% gives 18; text with
                // no digits leaves the rate unchanged.
                var match = Regex.Match(taxStr, @"(\d+)");
                if (match.Success && decimal.TryParse(match.Value, out var rate))
                    item.TaxRate = rate;
            }
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// New batches can only be entered when the store tracks batches and the document is a tax
        /// invoice.
        /// </summary>
        private bool CanSeedBatch => _storeBatchEnabled && _salesModel.SalesType == SalesTypeEnum.TaxInvoice;
        private bool IsTypedItem(AddSalesDetail item) => _newItemDrafts.ContainsKey(item);

        /// <summary>
        /// A catalog line that carries a batch number. Batch-tracked goods only move as a specific
        /// batch, so the sale has to name which one it came out of — and what the line actually costs.
        /// </summary>
        private bool IsTrackedCatalogLine(AddSalesDetail item)
        {
            // An empty product id means no catalog product is on the line, so it cannot be
            // tracked.
            if (item.ProductId == Guid.Empty) return false;
            var product = GetProductForItem(item);
            return product is { EnableBatchTracking: true } && product.ItemType != ItemTypeEnum.Service;
        }

        private void EnsureNewItemDraft(AddSalesDetail item)
        {
            // Only lines with a typed name and no catalog product get a draft.
            if (item.ProductId != Guid.Empty || string.IsNullOrWhiteSpace(item.ProductName))
                return;
            // Credit notes reverse an existing sale — there is nothing to open a new item against.
            if (_salesModel.SalesType == SalesTypeEnum.CreditNote)
                return;
            // An existing draft is kept so re-entering the row does not reset its unit or pack
            // settings.
            if (_newItemDrafts.ContainsKey(item))
                return;

            _newItemDrafts[item] = NewItemDraft.Create(_storeIndustry, false);
            ApplyNewItemDraft(item);
        }

        /// <summary>
        /// Forget any create-new setup on the row so it prices and saves like a catalog line again.
        /// </summary>
        private void ClearTypedItemState(AddSalesDetail item)
        {
            // Called before a catalog product is assigned, so no draft, new-item setup or opening
            // batch stays on the row.
            _newItemDrafts.Remove(item);
            item.NewItem = null;
            item.OpeningBatchNo = null;
            item.OpeningBatchExpiry = null;
        }

        // Pack/batch widgets show once the name can't match the catalog — unless this row is still in
        // the middle of being typed, when the flyout is open and the columns would only be clutter.
        private bool ShowTypedCells(AddSalesDetail item, int lineIndex) =>
            IsTypedItem(item) && _activeItemLineIndex != lineIndex && !IsItemDropdownOpen(lineIndex);

        /// <summary>
        /// True if any visible typed row has a draft with a smaller unit; rows still being edited
        /// are excluded through ShowTypedCells.
        /// </summary>
        private bool AnyPackCells() =>
            _salesModel.SalesDetails.Select((d, i) => (d, i)).Any(x => ShowTypedCells(x.d, x.i) && _newItemDrafts.TryGetValue(x.d, out var draft) && draft.HasSmallerUnit);

        private bool AnyTypedCells() =>
            _salesModel.SalesDetails.Select((d, i) => (d, i)).Any(x => ShowTypedCells(x.d, x.i));

        /// <summary>
        /// A sale with nothing in stock behind it. The seller still has to scan something, so the
        /// batch box has to exist even though there is no list to pick from.
        /// </summary>
        private bool NeedsOpeningBatch(AddSalesDetail item)
        {
            // Only new tax invoices with batch-tracked catalog lines can need an opening batch;
            // edits and other document types never do.
            if (!IsTrackedCatalogLine(item) || _isEdit || _salesModel.SalesType != SalesTypeEnum.TaxInvoice)
                return false;
            if (!_productBatchCache.ContainsKey(item.ProductId))
                return false; // never finished loading — assume the user knows what they're doing

            // True when no unexpired batch has stock, so the batch must be typed in rather than
            // picked.
            return !GetAvailableBatches(item.ProductId).Any(b => b.Quantity > 0);
        }

        /// <summary>
        /// Batches are typed as text for typed items that can seed a batch, and for tracked lines
        /// with no stock.
        /// </summary>
        private bool UsesBatchTextInput(AddSalesDetail item) =>
            (IsTypedItem(item) && CanSeedBatch) || NeedsOpeningBatch(item);

        /// <summary>
        /// Tracked catalog lines always show the batch cell; typed items show it only when batches
        /// can be seeded and the row is not being edited.
        /// </summary>
        private bool ShowBatchCell(AddSalesDetail item, int lineIndex) =>
            IsTrackedCatalogLine(item) || (IsTypedItem(item) && CanSeedBatch && ShowTypedCells(item, lineIndex));

        private bool AnyBatchCell() =>
            _salesModel.SalesDetails.Select((d, i) => (d, i)).Any(x => ShowBatchCell(x.d, x.i));

        /// <summary>Row-level nudge shown under a batch box when there is nothing to pick from.</summary>
        private string? NoStockHint(AddSalesDetail item) =>
            NeedsOpeningBatch(item) && string.IsNullOrWhiteSpace(item.OpeningBatchNo)
                ? "Out of stock — enter the batch you are selling from"
                : null;

        /// <summary>
        /// Expiry of the batch this line draws from, for the small sub-line under the Batch box.
        /// </summary>
        private string? SelectedBatchNote(AddSalesDetail item)
        {
            if (item.BatchId is null)
                return null;

            // Only unexpired batches are searched, so a line pointing at an expired batch, or a
            // batch without an expiry date, gets no note.
            var expiry = GetAvailableBatches(item.ProductId).FirstOrDefault(b => b.Id == item.BatchId.Value)?.ExpiryDate;
            return expiry is { } e ? $"Exp {e:MMM yyyy}" : null;
        }

        /// <summary>Apply the typed entry's unit and item setup to the line.</summary>
        private void ApplyNewItemDraft(AddSalesDetail item)
        {
            // Lines without a draft are left as they are.
            if (!_newItemDrafts.TryGetValue(item, out var d))
                return;
            item.EntryUnit = d.EntryUnit;
            // Draft lines always use a conversion of 1, whatever unit the draft holds.
            item.ConversionToBase = 1m;
            item.NewItem = d.ToSetup();
            // Opening batch details are cleared whenever batches cannot be seeded, so they are not
            // saved for other document types.
            if (!CanSeedBatch)
            {
                item.OpeningBatchNo = null;
                item.OpeningBatchExpiry = null;
            }
        }

        private void OnSmallerUnitChanged(AddSalesDetail item, ChangeEventArgs e)
        {
            if (!_newItemDrafts.TryGetValue(item, out var draft))
                return;
            // A value that does not parse as a unit passes null to the draft.
            draft.SetSoldUnit(Enum.TryParse<UOMEnum>(e.Value?.ToString(), out var u) ? u : null);
            ApplyNewItemDraft(item);
            StateHasChanged();
        }

        private void OnPackSizeChanged(AddSalesDetail item, ChangeEventArgs e)
        {
            if (!_newItemDrafts.TryGetValue(item, out var draft))
                return;
            // The pack size is parsed with invariant culture, so 2.5 must use a dot; text that
            // does not parse passes null.
            draft.SetPackSize(decimal.TryParse(e.Value?.ToString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : null);
            ApplyNewItemDraft(item);
            StateHasChanged();
        }
    }
}
