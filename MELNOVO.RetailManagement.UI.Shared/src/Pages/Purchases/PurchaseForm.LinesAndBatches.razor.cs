/*
 * Manages the purchase form's rows, batch numbers, totals, payment and saving. Batch numbers are
 * typed freely. The typed text is checked against a cache of each product's batches, filled
 * asynchronously and read synchronously, and skipping expired batches. A match takes that batch's
 * purchase price; anything else becomes a new batch with its own editable expiry. The sets
 * _autoPriced and _priceTyped record whether a row's price was filled from a batch or typed, so
 * batch changes only replace auto-filled prices. Most edits end in RecalculateTotals, which caps
 * the payment amount; HandleSubmit validates confirmed documents, fills supplier and payment
 * fields, then saves and opens the preview.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.Sales;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using System.Net.Http.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases
{
    public partial class PurchaseForm : BaseComponent
    {
        /// <summary>
        /// The expiry input shows only on non-return rows whose typed batch number matches no
        /// cached non-expired batch. Typing the number of an expired batch therefore counts as a
        /// new batch.
        /// </summary>
        private bool ShowNewBatchExpiry(AddPurchaseDetail item) =>
            !IsReturnDocument() && BatchApplies(item)
            && item.Batches is { Count: > 0 }
            && IsNewBatchForItem(item);

        /// <summary>
        /// Reads the first batch entry only, giving null when the row has no batch list or it is
        /// empty.
        /// </summary>
        private DateTime? GetNewBatchExpiry(AddPurchaseDetail item) =>
            item.Batches?.FirstOrDefault()?.ExpiryDate;

        /// <summary>
        /// Writes to the first entry only, matching the single-entry row kept by
        /// OnBatchSelectionChanged; with no entry the value is dropped but the form still
        /// re-renders.
        /// </summary>
        private void SetNewBatchExpiry(AddPurchaseDetail item, DateTime? value)
        {
            if (item.Batches is { Count: > 0 })
                item.Batches[0].ExpiryDate = value;
            StateHasChanged();
        }

        /// <summary>
        /// Quiet info line under a chosen existing batch: expiry + stock.
        /// Not shown for returns, new batches (editable inputs) or unknown numbers.
        /// </summary>
        private string? ExistingBatchNote(AddPurchaseDetail item)
        {
            // Returns and rows without batch handling get no note, so the caller renders nothing.
            if (IsReturnDocument() || !BatchApplies(item))
                return null;

            // New batch numbers show editable fields instead of this note, so only a typed number
            // matching an existing batch continues.
            var typed = GetSelectedBatchDisplay(item);
            if (string.IsNullOrWhiteSpace(typed) || IsNewBatchForItem(item))
                return null;

            // Case-insensitive lookup among cached non-expired batches; gives null until
            // FetchProductBatchesAsync has filled this product.
            var batch = GetAvailableBatches(item.ProductId)
                .FirstOrDefault(b => string.Equals(b.BatchNo, typed, StringComparison.OrdinalIgnoreCase));
            if (batch is null)
                return null;

            // Expiry is optional in the note but stock is always shown; the 0.### format drops
            // trailing zeros, so 12.500 shows as "12.5" and 10 as "10".
            var bits = new List<string>();
            if (batch.ExpiryDate.HasValue) bits.Add($"Exp {batch.ExpiryDate.Value:MMM yyyy}");
            bits.Add($"{batch.Quantity:0.###} in stock");
            return string.Join(" · ", bits);
        }

        /// <summary>Save / submit / preview gate - mirrors the per-line checks so no hidden button can submit a blocked document.</summary>
        private bool HasBlockedLine() =>
            !IsReturnDocument()
            && _purchaseModel.PurchaseDetails.Any(IsLineBlocked);

        /// <summary>
        /// A row is blocked for any of three reasons, checked in order: its new-product draft
        /// reports a block, a required pack size is zero or missing, or a new batch's typed expiry
        /// is already past.
        /// </summary>
        private bool IsLineBlocked(AddPurchaseDetail item)
        {
            // Drafts are keyed by the row object, so a row without a draft skips this check.
            if (_newItemDrafts.TryGetValue(item, out var draft) && draft.IsBlocked)
                return true;
            // A missing NewItem counts as pack size 0 and so blocks the row.
            if (ExistingNeedsPack(item) && (item.NewItem?.PackSize ?? 0) <= 0)
                return true;
            // Only new batches are checked for expiry; an existing batch's expiry is never judged
            // here.
            return ShowNewBatchExpiry(item) && ExpiryRules.IsExpired(GetNewBatchExpiry(item), BusinessClock.Today);
        }

        /// <summary>
        /// The row starts with an empty product id and quantity 1. A row with no product id and no
        /// name does not count toward CanSubmit's need for at least one real row.
        /// </summary>
        private void AddNewRow()
        {
            var line = new AddPurchaseDetail
            {
                ProductId = Guid.Empty,
                Quantity = 1,
                UnitPrice = 0,
                TaxRate = 0,
                DiscountPercentage = 0
            };
            _purchaseModel.PurchaseDetails.Add(line);
            StateHasChanged();
        }

        // ── Batch helpers ──

        private string GetSelectedBatchDisplay(AddPurchaseDetail item)
        {
            // The first non-blank batch number is the row's typed value, used by every match,
            // filter and note below; empty means no batch chosen.
            if (item.Batches == null || item.Batches.Count == 0) return string.Empty;
            var first = item.Batches.FirstOrDefault(b => !string.IsNullOrWhiteSpace(b.BatchNo));
            return first?.BatchNo ?? string.Empty;
        }

        /// <summary>Open the quick-add dropdown below the batch field and show every batch.</summary>
        private void OnBatchFocus(int lineIndex)
        {
            // Focusing opens this row's dropdown in show-all mode, because suggestions are
            // filtered only while _batchTyping is true.
            _activeBatchLineIndex = lineIndex;
            _batchTyping = false;
            StateHasChanged();
        }

        /// <summary>Typing filters the dropdown.</summary>
        private void OnBatchInput(AddPurchaseDetail item, int lineIndex, ChangeEventArgs e)
        {
            // Each keystroke is applied straight away as the batch number, so matching, pricing
            // and expiry handling rerun as the user types.
            _activeBatchLineIndex = lineIndex;
            _batchTyping = true;
            OnBatchSelectionChanged(item, e.Value?.ToString());
        }

        /// <summary>Grace period so a dropdown item's click registers before the panel closes.</summary>
        private async Task OnBatchBlurAsync()
        {
            // Setting the index to -1 afterwards closes the dropdown, because no row matches that
            // index.
            await Task.Delay(150);
            _activeBatchLineIndex = -1;
            StateHasChanged();
        }

        private void SelectBatchFromDropdown(AddPurchaseDetail item, GetItemBatch batch)
        {
            // Closes the dropdown and leaves filter mode before applying, so reopening the field
            // lists every batch again.
            _activeBatchLineIndex = -1;
            _batchTyping = false;
            OnBatchSelectionChanged(item, batch.BatchNo);
        }

        /// <summary>Matches what the dropdown shows for this line - all non-expired batches, narrowed by the typed text.</summary>
        private List<GetItemBatch> GetBatchSuggestions(AddPurchaseDetail item)
        {
            // Without typing, or with blank text, every non-expired batch is suggested, nearest
            // expiry first.
            var all = GetAvailableBatches(item.ProductId);
            var typed = GetSelectedBatchDisplay(item);
            if (!_batchTyping || string.IsNullOrWhiteSpace(typed))
                return all;
            // Case-insensitive substring match, so typing "b1" suggests both "B12" and "AB1";
            // batches without a number drop out.
            return all.Where(b => b.BatchNo?.Contains(typed, StringComparison.OrdinalIgnoreCase) == true).ToList();
        }

        /// <summary>True when the typed batch number doesn't match any existing one → entering a NEW batch.</summary>
        private bool IsNewBatchForItem(AddPurchaseDetail item)
        {
            // Blank text never counts as a new batch.
            var typed = GetSelectedBatchDisplay(item);
            if (string.IsNullOrWhiteSpace(typed)) return false;
            var existing = GetAvailableBatches(item.ProductId);
            // All() is true on an empty list, so before the cache is filled, or when the product
            // has no batches, any typed number counts as new.
            return existing.All(b => !string.Equals(b.BatchNo, typed, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Reads the batch-list cache sync (filled by FetchProductBatchesAsync).</summary>
        private List<GetItemBatch> GetAvailableBatches(Guid productId) =>
            _productBatchCache.TryGetValue(productId, out var cached)
                ? cached.Where(b => !b.IsExpired).OrderBy(b => b.ExpiryDate ?? DateTime.MaxValue).ToList()
                : new();

        /// <summary>
        /// Loads this product's current batch list into the cache.
        /// </summary>
        private async Task FetchProductBatchesAsync(Guid productId, string productName)
        {
            // On an exception or an unsuccessful response the cache is left as it was, so an
            // earlier list for the product stays in use.
            try
            {
                var response = await ApiService.GetAsync<ResponseModel<List<GetItemBatch>>>($"api/products/ViewProductBatches/{productId}");
                if (response?.IsSuccess == true && response.Data != null)
                    _productBatchCache[productId] = response.Data;
            }
            catch { /* best-effort - typing a new batch still works */ }
        }

        /// <summary>
        /// Batch number is one free-typed field - matching an existing active batch takes its
        /// purchase price; anything else is saved as a NEW batch with its own editable expiry.
        /// The line's price auto-fills from the batch's purchase price until you type one.
        /// </summary>
        private void OnBatchSelectionChanged(AddPurchaseDetail item, string? selectedBatchNo)
        {
            // When batches don't apply to this row, any batch data is removed so none is saved
            // with it.
            if (!BatchApplies(item))
            {
                item.Batches = null;
                RecalculateTotals();
                StateHasChanged();
                return;
            }

            // The number is trimmed first, so a number typed with spaces around it still matches
            // an existing batch.
            var batchNo = selectedBatchNo?.Trim() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(batchNo))
            {
                // Clearing the batch resets the price to 0 only when the batch had filled it and
                // the user never typed one; Remove drops the auto flag either way.
                if (_autoPriced.Remove(item) && !_priceTyped.Contains(item))
                    item.UnitPrice = 0;

                item.Batches = null; // No batch selected
                RecalculateTotals();
                StateHasChanged();
                return;
            }

            // Reuses entry 0 when it exists, so repeated keystrokes edit one entry instead of
            // adding new ones.
            item.Batches ??= new();
            if (!item.Batches.Any())
                item.Batches.Add(new PurchaseBatchEntry());
            var entry = item.Batches[0];

            entry.BatchNo = batchNo;
            // The entry quantity is at least 1, so a row quantity of 0.5 gives the entry a
            // quantity of 1.
            entry.Quantity = Math.Max(1, item.Quantity);

            // Drafted product → that entry's selling price defaults to the draft's SellingPrice.
            if (_newItemDrafts.TryGetValue(item, out var draft))
                entry.SalePrice = draft.SellingPrice;

            // Existing batch → its purchase price becomes the unit cost (converted to the line's
            // unit). Typed prices always win.
            if (_productBatchCache.TryGetValue(item.ProductId, out var batches)
                && batches.FirstOrDefault(b => string.Equals(b.BatchNo, batchNo, StringComparison.OrdinalIgnoreCase)) is { PurchasePrice: > 0 } existing
                && !_priceTyped.Contains(item)
                && (item.UnitPrice <= 0 || _autoPriced.Contains(item)))
            {
                // The batch price is converted to the row's unit and rounded to 2 places away from
                // zero, so a converted 12.345 becomes 12.35.
                item.UnitPrice = Math.Round(
                    UnitConversions.RateFromBase(existing.PurchasePrice, item.ConversionToBase),
                    2, MidpointRounding.AwayFromZero);
                // Marks the price as auto-filled so a later batch change may replace it. In the
                // else branch the price goes back to 0 only when the cache is loaded, the number
                // matches none of its batches, and the price was auto-filled but not typed. With
                // no cache entry, batches?.Any gives null and the price stays.
                _autoPriced.Add(item);
            }
            else if (batches?.Any(b => string.Equals(b.BatchNo, batchNo, StringComparison.OrdinalIgnoreCase)) == false
                     && _autoPriced.Remove(item) && !_priceTyped.Contains(item))
                item.UnitPrice = 0;

            // Keep a single batch-entry line — choosing a batch must never duplicate the row.
            if (item.Batches.Count > 1)
                item.Batches = new() { entry };

            // Only new batches carry an expiry typed here; matching an existing batch clears any
            // expiry entered while the number was still new.
            if (!IsNewBatchForItem(item))
                entry.ExpiryDate = null;

            // Totals are recomputed because the unit price may have changed above.
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// Adds an entry with default values, then sets the row quantity to the sum of all entries.
        /// </summary>
        private void AddBatchEntry(AddPurchaseDetail item)
        {
            (item.Batches ??= new()).Add(new PurchaseBatchEntry());
            SyncQuantityFromBatches(item);
            StateHasChanged();
        }

        /// <summary>
        /// A missing list or an entry not in it changes nothing, but the quantity is still
        /// resynced.
        /// </summary>
        private void RemoveBatchEntry(AddPurchaseDetail item, PurchaseBatchEntry entry)
        {
            item.Batches?.Remove(entry);
            SyncQuantityFromBatches(item);
            StateHasChanged();
        }

        /// <summary>Adjusts line quantity to match sum of batch quantities entered.</summary>
        private void SyncQuantityFromBatches(AddPurchaseDetail item)
        {
            // A null list leaves the quantity as it is; an empty list sets it to 0.
            if (item.Batches != null)
                item.Quantity = item.Batches.Sum(b => b.Quantity);
            RecalculateTotals();
        }

        private void OnBatchQtyChanged(AddPurchaseDetail item, PurchaseBatchEntry entry, int qty)
        {
            // An entry quantity below 1 is raised to 1 before the row total is resynced.
            entry.Quantity = Math.Max(1, qty);
            SyncQuantityFromBatches(item);
        }

        private void UpdatePurchaseDetail(AddPurchaseDetail item, decimal? quantity = null, decimal? price = null, decimal? discount = null)
        {
            if (quantity.HasValue)
            {
                // Prevent over-returning: check against original quantity
                if (IsReturnDocument() && _selectedOriginalPurchase != null)
                {
                    // Original quantities are keyed by the row's position in PurchaseDetails, so
                    // the limit is the one stored for the row's current index.
                    var idx = _purchaseModel.PurchaseDetails.IndexOf(item);
                    if (idx >= 0 && _originalInvoiceQuantities.TryGetValue(idx, out var origQty))
                    {
                        // With an original quantity of 5, entering 6 shows the error and returns
                        // early, leaving quantity, batch quantities, price and discount unchanged.
                        if (quantity.Value > origQty)
                        {
                            ShowError($"Cannot return more than {origQty:0.###} units. Original purchase quantity is {origQty:0.###}.", 2500);
                            return;
                        }
                    }
                }
                item.Quantity = quantity.Value;
            }

            // Each batch entry is set to the full row quantity, with a floor of 0.001, so a
            // quantity of 0 gives 0.001 per entry.
            if (quantity.HasValue && item.Batches is { Count: > 0 })
            {
                foreach (var batch in item.Batches)
                    batch.Quantity = Math.Max(0.001m, quantity.Value);
            }

            // A typed price marks the row as typed and drops the auto flag, so later batch choices
            // no longer overwrite it.
            if (price.HasValue)
            {
                item.UnitPrice = price.Value;
                _autoPriced.Remove(item);
                _priceTyped.Add(item);
            }
            // The discount percentage is stored as given, with no range check here.
            if (discount.HasValue) item.DiscountPercentage = discount.Value;

            // Drafted products keep their composite fields in step with the row's UOM math
            if (_newItemDrafts.ContainsKey(item))
                ApplyNewItemDraft(item);

            // Runs after the draft update so totals reflect the final row values.
            RecalculateTotals();
            StateHasChanged();
        }

        private void RemovePurchaseDetail(AddPurchaseDetail item)
        {
            // The tracking sets and drafts are keyed by the row object, so they are cleared
            // together with the row.
            _newItemDrafts.Remove(item);
            _priceTyped.Remove(item);
            _autoPriced.Remove(item);
            _purchaseModel.PurchaseDetails.Remove(item);
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// These row figures come from the model's own math; tax and total also take the
        /// document-level additional discount.
        /// </summary>
        private decimal GetDiscountAmount(AddPurchaseDetail item) => item.GetDiscountAmount();
        private decimal GetLineTax(AddPurchaseDetail item) => item.GetTaxAmount(_purchaseModel.AdditionalDiscount);
        private decimal GetLineTotal(AddPurchaseDetail item) => item.GetLineTotal(_purchaseModel.AdditionalDiscount);

        private void RecalculateTotals()
        {
            // The subtotal, tax and final amount are refreshed first, because each payment cap
            // below compares against _finalAmount.
            _subtotal = _purchaseModel.Subtotal();
            _totalTax = _purchaseModel.CalculateTotalTax();
            _finalAmount = _purchaseModel.FinalTotal();

            // Purchase orders carry no payment: the amount is forced to 0 and the order marked
            // unpaid, and the early return skips the caps and the supplier balance refresh.
            if (_purchaseModel.PurchaseType == PurchaseTypeEnum.PurchaseOrder)
            {
                _payment.Amount = 0;
                _purchaseModel.IsFullyPaid = false;
                StateHasChanged();
                return;
            }

            // Fully paid pins the amount to the new total; otherwise a payment above the total is
            // cut down to it.
            if (_purchaseModel.IsFullyPaid)
            {
                _payment.Amount = _finalAmount;
            }
            else if (_payment.Amount > _finalAmount)
            {
                _payment.Amount = _finalAmount;
            }

            // Return: never refund more than the original invoice's paid part
            // (the rest is taken off the supplier's balance).
            if (IsReturnDocument())
            {
                // Example: an original invoice of 1000 with 600 paid and no earlier returns has
                // 400 due. A return totalling 500 then allows min(600, 500 − 400) = 100 as refund.
                // This cap runs after the fully-paid pin, so for returns it wins.
                var refundable = Math.Min(_originalInvoicePaidAmount,
                    Math.Max(0, _finalAmount - GetReturnOriginalInvoiceDue()));
                if (_payment.Amount > refundable)
                    _payment.Amount = refundable;
            }

            // Refresh balance due when totals change
            if (_selectedParty != null && _finalAmount > 0)
                LoadPartyBalance();

            // The final re-render shows the capped payment and any reloaded supplier balance.
            StateHasChanged();
        }

        private void OnAdditionalDiscountChanged(decimal value)
        {
            // The payment is capped again, since the additional discount changes the final total.
            _purchaseModel.AdditionalDiscount = value;
            RecalculateTotals();
        }

        private void OnAdditionalDiscountInputChanged(ChangeEventArgs e)
        {
            // Input that can't be parsed sets the additional discount to 0.
            _purchaseModel.AdditionalDiscount = ParseDecimal(e.Value, 0m);
            RecalculateTotals();
        }

        private void OnPaymentStatusChanged(bool isFullyPaid)
        {
            // Uses the same refund cap as RecalculateTotals. Unticking fully paid leaves the
            // entered amount as it is.
            _purchaseModel.IsFullyPaid = isFullyPaid;
            if (isFullyPaid)
                _payment.Amount = IsReturnDocument()
                    ? Math.Min(_originalInvoicePaidAmount, Math.Max(0, _finalAmount - GetReturnOriginalInvoiceDue()))
                    : _finalAmount;
            StateHasChanged();
        }

        private void OnPaymentStatusInputChanged(ChangeEventArgs e)
        {
            // The value may arrive as a bool or as text; only a case-insensitive "true" counts as
            // text.
            var isFullyPaid = e.Value is bool boolValue
                ? boolValue
                : string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            OnPaymentStatusChanged(isFullyPaid);
        }

        private void OnApplyRoundOffChanged(bool value)
        {
            _purchaseModel.ApplyRoundOff = value;
            RecalculateTotals();
        }

        private void OnApplyRoundOffInputChanged(ChangeEventArgs e)
        {
            // Any value that is not a real bool true, including the text "true", turns round-off
            // off.
            var value = e.Value is bool boolValue && boolValue;
            OnApplyRoundOffChanged(value);
        }

        private void OnPaymentAmountInputChanged(ChangeEventArgs e)
        {
            // Unparseable input becomes 0.
            _payment.Amount = ParseDecimal(e.Value, 0m);
            // Return: the refundable portion can never exceed what was paid on the original invoice
            var refundable = IsReturnDocument()
                ? Math.Min(_originalInvoicePaidAmount, Math.Max(0, _finalAmount - GetReturnOriginalInvoiceDue()))
                : _finalAmount;
            // The upper cap runs before the lower one. For a purchase with total 250, typing 300
            // gives 250 and fully paid; typing -5 gives 0.
            if (_payment.Amount > refundable)
                _payment.Amount = refundable;
            if (_payment.Amount < 0)
                _payment.Amount = 0;
            // A zero or negative total always counts as fully paid.
            _purchaseModel.IsFullyPaid = _finalAmount <= 0 || _payment.Amount >= _finalAmount;
            StateHasChanged();
        }

        private void OnPaymentModeChanged(ChangeEventArgs e)
        {
            // Parsing ignores case; an unrecognised value keeps the previous mode.
            if (Enum.TryParse<PaymentMode>(e.Value?.ToString(), true, out var mode))
                _payment.PaymentMode = mode;
        }

        private void OnInvoiceDateInputChanged(ChangeEventArgs e)
        {
            // Text that isn't a date leaves the invoice date unchanged; parsing uses the current
            // culture.
            if (DateTime.TryParse(e.Value?.ToString(), out var val))
                _purchaseModel.InvoiceDate = val;
        }

        /// <summary>
        /// Floored at 0, so overpayment never shows a negative due.
        /// </summary>
        private decimal GetAdjustedDueAmount() =>
            Math.Max(0, _finalAmount - _payment.Amount);

        /// <summary>
        /// Outstanding on the original invoice is its grand total minus paid and earlier returns,
        /// floored at 0; it is 0 when no original is selected.
        /// </summary>
        private decimal GetReturnOriginalInvoiceDue() =>
            _selectedOriginalPurchase == null
                ? 0m
                : Math.Max(0, _selectedOriginalPurchase.GrandTotal - _selectedOriginalPurchase.PaidAmount - _selectedOriginalPurchase.ReturnNoteTotal);

        /// <summary>
        /// The part of a return's value not refunded in cash goes against the original invoice's
        /// outstanding amount, up to that amount.
        /// </summary>
        private decimal GetReturnAdjustedToBalance()
        {
            if (!IsReturnDocument())
                return 0m;

            // Continuing the example: a 500 return refunding 100 leaves 400, original due is 400,
            // so 400 goes against the balance.
            var returnDue = Math.Max(0, _finalAmount - _payment.Amount);
            var originalDue = _selectedOriginalPurchase == null
                ? 0m
                : Math.Max(0, _selectedOriginalPurchase.GrandTotal - _selectedOriginalPurchase.PaidAmount - _selectedOriginalPurchase.ReturnNoteTotal);

            return Math.Min(returnDue, originalDue);
        }

        private static int ParseInt(object? value, int fallback = 0)
        {
            // Parsing uses the current culture; empty or invalid text gives the fallback.
            return int.TryParse(value?.ToString(), out var parsed) ? parsed : fallback;
        }

        private static decimal ParseDecimal(object? value, decimal fallback = 0m)
        {
            // Same rule as ParseInt, for decimals.
            return decimal.TryParse(value?.ToString(), out var parsed) ? parsed : fallback;
        }

        private bool CanSubmit()
        {
            // Require a supplier — either selected or entered as a new supplier name
            if (_selectedParty == null && !(_isNewSupplier && !string.IsNullOrWhiteSpace(_supplierSearchText)))
                return false;

            // At least one row must exist and at least one must have a product id or a name.
            if (!_purchaseModel.PurchaseDetails.Any()) return false;
            if (!_purchaseModel.PurchaseDetails.Any(d =>
                d.ProductId != Guid.Empty || !string.IsNullOrWhiteSpace(d.ProductName)))
                return false;

            // A return must be linked to the purchase it returns.
            if (IsReturnDocument() && _purchaseModel.LinkedPurchaseId == null)
                return false;

            // This matches the red per-row checks, so a blocked row stops confirmation even if its
            // marker is hidden.
            if (HasBlockedLine())
                return false;

            // The payment may never exceed the final amount.
            return _payment.Amount <= _finalAmount;
        }

        private async Task HandleSubmit()
        {
            // Only confirmed saves are validated; other statuses save without CanSubmit.
            if (_pendingStatus == StatusEnum.Confirmed && !CanSubmit())
            {
                ShowError(HasBlockedLine()
                    ? "Fix the items marked in red before saving"
                    : "Please complete all required fields", 2500);
                return;
            }

            // The status is set on the model before building the payload; _savingStatus keeps a
            // separate copy.
            _purchaseModel.Status = _pendingStatus;
            _savingStatus = _pendingStatus;

            // ── Populate new supplier fields from typed name ──
            if (_isNewSupplier && _purchaseModel.PartyId == Guid.Empty)
            {
                // Typed text that looks like a mobile number becomes the mobile, and the separate
                // name field becomes the name.
                var typed = _supplierSearchText.Trim();
                if (MELNOVO.RetailManagement.UI.Shared.Pages.Sales.SalesForm.LooksLikeMobile(typed))
                {
                    _purchaseModel.PartyMobile = typed;
                    _purchaseModel.PartyName = string.IsNullOrWhiteSpace(_newSupplierName) ? null : _newSupplierName.Trim();
                }
                else
                {
                    _purchaseModel.PartyName = string.IsNullOrWhiteSpace(typed) ? null : typed;
                    // Otherwise the typed text is the name and the mobile field keeps only digits,
                    // so "(01) 234" becomes "01234".
                    var digits = new string((_newSupplierMobile ?? string.Empty).Where(char.IsDigit).ToArray());
                    _purchaseModel.PartyMobile = string.IsNullOrWhiteSpace(digits) ? null : digits;
                }
            }
            else
            {
                // With an existing supplier, only the party id identifies it, so typed name and
                // mobile are not sent.
                _purchaseModel.PartyName = null;
                _purchaseModel.PartyMobile = null;
            }

            // ── Payment history for HOLD/Confirmed ──
            if (_purchaseModel.PurchaseType == PurchaseTypeEnum.PurchaseOrder)
            {
                // Purchase orders are saved with no payment history and marked unpaid.
                _payment.Amount = 0;
                _purchaseModel.PaymentHistory = new();
                _purchaseModel.IsFullyPaid = false;
            }
            else if (_pendingStatus == StatusEnum.Confirmed)
            {
                // Return → supplier refund; purchase → purchase payment
                _payment.PaymentType = IsReturnDocument() ? PaymentType.IN : PaymentType.OUT;
                // A payment is recorded only when its amount is positive; fully paid is set from
                // the amount against the total.
                _purchaseModel.PaymentHistory = _payment.Amount > 0 ? new() { _payment } : new();
                _purchaseModel.IsFullyPaid = _payment.Amount >= _finalAmount;
            }
            else
            {
                // HOLD - ensure payment history is an empty list for the API
                _purchaseModel.PaymentHistory ??= new();
            }

            // Apply the shown selling prices to new batches before saving.
            ApplyShownSellPriceToNewBatches();
            // Recalculates after the sell prices are applied, so the saved totals and payment caps
            // match the final rows.
            RecalculateTotals();

            await RunBusy(async () =>
            {
                // Edit mode updates the existing purchase by Id; otherwise a new purchase is
                // created.
                var response = _isEdit
                    ? await ApiService.PutAsync<ResponseModel<GetPurchase>>($"api/purchase/UpdatePurchase/{Id}", _purchaseModel)
                    : await ApiService.PostAsync<ResponseModel<GetPurchase>>("api/purchase/AddPurchase", _purchaseModel);

                if (response?.IsSuccess == true && response.Data != null)
                {
                    // On success the status name is shown in lower case and the user is sent to
                    // the preview of the returned id.
                    var statusLabel = _pendingStatus.ToString().ToLower();
                    ShowSuccess($"Purchase {statusLabel} saved successfully", 1500);
                    var purchaseId = response.Data.Id;
                    Navigation.NavigateTo($"/purchases/{purchaseId}/preview", forceLoad: false);
                }
                else
                {
                    // The server's message is shown when there is one, else a generic one.
                    ShowError(response?.Message ?? "Failed to save purchase", 2500);
                }
            });
        }

        /// <summary>Cancels the purchase in edit mode after asking for a reason.</summary>
        private async Task CancelPurchaseDocumentAsync()
        {
            // Only an existing purchase in edit mode can be cancelled.
            if (!_isEdit || !Id.HasValue) return;

            // The dialog collects the cancel reason; its result data is expected to be that text.
            var dialog = await Dialogs.ShowAsync<CancelInvoiceDialog>("Cancel Purchase",
                new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, CloseOnEscapeKey = true });
            var dialogResult = await dialog.Result;

            // Cancel asks for the reason up front – empty input means nothing to cancel.
            if (dialogResult.Canceled || dialogResult.Data is not string reason || string.IsNullOrWhiteSpace(reason))
                return;

            // The reason is sent with the cancel request, and busy state covers the call.
            await RunBusy(async () =>
            {
                var request = new CancelPurchaseRequest { Reason = reason };
                var response = await ApiService.PostAsync<ResponseModel<GetPurchase>>(
                    $"api/purchase/CancelPurchase/{Id.Value}", request);

                // On success the form leaves for the purchase list; on failure it stays with the
                // server's message.
                if (response?.IsSuccess == true)
                {
                    ShowSuccess("Purchase cancelled successfully", 1500);
                    Navigation.NavigateTo("/purchases", forceLoad: false);
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to cancel purchase", 2500);
                }
            });
        }

        /// <summary>Shows the success dialog for a saved purchase; closing it returns to the purchase list.</summary>
        private async Task ShowSuccessWithActions(Guid purchaseId)
        {
            // The dialog receives the saved purchase id and is told it is showing a purchase.
            var parameters = new DialogParameters<InvoiceSuccessDialog>
            {
                { x => x.InvoiceId, purchaseId },
                { x => x.IsPurchase, true }
            };
            var options = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true, CloseButton = true };
            var dialog = await Dialogs.ShowAsync<InvoiceSuccessDialog>("Purchase Created Successfully", parameters, options);
            var result = await dialog.Result;

            // A missing result counts as cancelled and also returns to the list; any other close
            // keeps the user on the page.
            if (result?.Canceled ?? true)
                Navigation.NavigateTo("/purchases", forceLoad: false);
        }
    }
}
