/*
 * Manages the sales form's line items, batch details, totals, payment figures and save flow. Row
 * edits (quantity, price, discount, batch) change the shared _salesModel and then call
 * RecalculateTotals, which refreshes _subtotal, _totalTax and _finalAmount and clamps
 * _payment.Amount to them. Credit notes add two limits: per-row return quantities from
 * _originalInvoiceQuantities, keyed by row position, and a payment cap from
 * _originalInvoicePaidAmount. Batches fetched per product are kept in _productBatchCache, which
 * feeds default prices, available stock and the earliest-expiring batch shown. HandleSubmit
 * validates, confirms edits that would drop recorded payments, resolves party fields, replaces
 * payment history with the single form payment, saves, then opens the preview.
 */
using AutoMapper;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public partial class SalesForm : BaseComponent
    {
        /// <summary>
        /// Blank input becomes null and also clears the expiry. When a cached batch for the row's
        /// product matches the typed number, the batch only fills the price if it is still zero or
        /// less, and only fills the expiry if it is empty, so values the user entered are kept.
        /// </summary>
        private void OnOpeningBatchNoChanged(AddSalesDetail item, string? value)
        {
            item.OpeningBatchNo = string.IsNullOrWhiteSpace(value) ? null : value;

            if (item.OpeningBatchNo == null)
                item.OpeningBatchExpiry = null;

            if (item.OpeningBatchNo != null
                && item.ProductId != Guid.Empty
                && _productBatchCache.TryGetValue(item.ProductId, out var batches))
            {
                // Only the typed value is trimmed for the comparison, and case is ignored; the
                // stored OpeningBatchNo keeps its original spacing.
                var match = batches.FirstOrDefault(b =>
                    string.Equals(b.BatchNo, item.OpeningBatchNo.Trim(), StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    if (item.UnitPrice <= 0 && match.SalePrice > 0)
                    {
                        // The batch sale price goes through UnitConversions.RateFromBase with the
                        // row's conversion factor, where zero or a negative factor counts as 1.
                        // The result is rounded to 2 places with halves away from zero, e.g.
                        // 12.345 becomes 12.35.
                        item.UnitPrice = decimal.Round(
                            UnitConversions.RateFromBase(match.SalePrice,
                                item.ConversionToBase <= 0 ? 1 : item.ConversionToBase),
                            2,
                            MidpointRounding.AwayFromZero
                        );
                    }
                    item.OpeningBatchExpiry ??= match.ExpiryDate;
                    // Totals are recalculated only when a batch matched; a non-matching number
                    // just re-renders.
                    RecalculateTotals();
                }
            }

            StateHasChanged();
        }

        private void OnOpeningBatchExpiryChanged(AddSalesDetail item, DateTime? value)
        {
            item.OpeningBatchExpiry = value;
            StateHasChanged();
        }
        /// <summary>
        /// Used both by CanSubmit and by HandleSubmit to choose which error message to show.
        /// </summary>
        private bool HasBlockedLine()
            => _salesModel.SalesDetails.Any(IsLineBlocked);

        /// <summary>
        /// A row is blocked when its new-item draft is flagged as blocked, or when it takes a typed
        /// batch whose expiry ExpiryRules.IsExpired reports as expired as of BusinessClock.Today.
        /// </summary>
        private bool IsLineBlocked(AddSalesDetail item)
        {
            if (_newItemDrafts.TryGetValue(item, out var draft) && draft.IsBlocked)
                return true;

            return UsesBatchTextInput(item)
                && ExpiryRules.IsExpired(item.OpeningBatchExpiry, BusinessClock.Today);
        }


        private void AddNewRow()
        {
            // A new row starts with an empty product id and quantity 1; it counts toward CanSubmit
            // only once a product id or name is set.
            _salesModel.SalesDetails.Add(new()
            {
                ProductId = Guid.Empty,
                Quantity = 1,
                UnitPrice = 0,
                TaxRate = 0,
                DiscountPercentage = 0
            });
            StateHasChanged();
        }

        /// <summary>
        /// Only the non-null arguments are applied, so one input callback can change a single
        /// field. On a credit note with an original invoice selected, a quantity above the row's
        /// cap rejects the whole call. Any price or discount passed alongside is then dropped and
        /// totals stay as they were. For example, with a cap of 5, entering 6 shows an error and
        /// keeps the old quantity.
        /// </summary>
        private void UpdateSalesDetail(AddSalesDetail item, decimal? quantity = null, decimal? price = null, decimal? discount = null)
        {
            if (quantity is not null)
            {
                if (_salesModel.SalesType == SalesTypeEnum.CreditNote && _selectedOriginalInvoice != null)
                {
                    // Caps are looked up by the row's position, so they stay correct only while
                    // row order matches the positions the caps were stored under.
                    var itemIndex = _salesModel.SalesDetails.IndexOf(item);
                    if (itemIndex >= 0 && _originalInvoiceQuantities.TryGetValue(itemIndex, out var maxQty))
                    {
                        if (quantity.Value > maxQty)
                        {
                            ShowError($"Cannot return more than {maxQty:0.###} units. Original invoice quantity is {maxQty:0.###}.", 2500);
                            return;
                        }
                    }
                }
                item.Quantity = quantity.Value;
            }
            if (price is not null) item.UnitPrice = price.Value;
            if (discount is not null) item.DiscountPercentage = discount.Value;
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// Entries keyed by the row object are removed from the search-text and draft dictionaries
        /// first; the row index is read before the row itself is removed.
        /// </summary>
        private void RemoveSalesDetail(AddSalesDetail item)
        {
            _itemSearchTexts.Remove(item);
            _newItemDrafts.Remove(item);
            var removedIndex = _salesModel.SalesDetails.IndexOf(item);
            _salesModel.SalesDetails.Remove(item);
            if (removedIndex >= 0)
            {
                // Return caps are keyed by row index, so rows after the removed one move down by one.
                var caps = _originalInvoiceQuantities.Where(kv => kv.Key != removedIndex).ToList();
                _originalInvoiceQuantities.Clear();
                foreach (var kv in caps)
                    _originalInvoiceQuantities[kv.Key > removedIndex ? kv.Key - 1 : kv.Key] = kv.Value;
            }
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// Returns decimal.MaxValue, meaning no limit, for other sales types or rows without a
        /// stored cap. Unlike UpdateSalesDetail, it does not check whether an original invoice is
        /// selected.
        /// </summary>
        private decimal GetMaxReturnableQuantity(AddSalesDetail item)
        {
            if (_salesModel.SalesType != SalesTypeEnum.CreditNote)
                return decimal.MaxValue;

            var itemIndex = _salesModel.SalesDetails.IndexOf(item);
            if (itemIndex >= 0 && _originalInvoiceQuantities.TryGetValue(itemIndex, out var maxQty))
                return maxQty;

            return decimal.MaxValue;
        }

        /// <summary>
        /// On a successful response the product's cached batch list is replaced. Every warning
        /// whose text contains the product name is removed, and one warning is added for each batch
        /// that is expiring soon but not yet expired. An unsuccessful response or an exception
        /// leaves the cache and warnings as they were.
        /// </summary>
        private async Task FetchProductBatchesAsync(Guid productId, string productName)
        {
            try
            {
                var resp = await ApiService.GetAsync<ResponseModel<List<GetItemBatch>>>(
                    $"api/products/ViewProductBatches/{productId}");
                if (resp?.IsSuccess == true && resp.Data != null)
                {
                    _productBatchCache[productId] = resp.Data;
                    _batchWarnings.RemoveAll(w => w.Contains(productName));
                    foreach (var b in resp.Data.Where(b => b.IsExpiringSoon && !b.IsExpired))
                        _batchWarnings.Add($"⚠ '{productName}' batch '{b.BatchNo}' expires on {b.ExpiryDate:dd-MMM-yyyy}.");
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds up the quantities of non-expired cached batches; returns 0 when the product has no
        /// cached list.
        /// </summary>
        private decimal GetBatchAvailableQty(Guid productId)
        {
            if (!_productBatchCache.TryGetValue(productId, out var batches))
                return 0;
            return batches.Where(b => !b.IsExpired).Sum(b => b.Quantity);
        }
        /// <summary>
        /// Picks the non-expired batch with the earliest expiry; batches without an expiry sort
        /// last through DateTime.MaxValue. Returns an empty string when nothing is cached or no
        /// batch qualifies.
        /// </summary>
        private string GetFefoDisplayBatch(Guid productId)
        {
            if (!_productBatchCache.TryGetValue(productId, out var batches))
                return string.Empty;

            var fefoBatch = batches
                .Where(b => !b.IsExpired)
                .OrderBy(b => b.ExpiryDate ?? DateTime.MaxValue)
                .FirstOrDefault();

            return fefoBatch?.BatchNo ?? string.Empty;
        }
        /// <summary>
        /// Covers only the row's own discount, e.g. 100 × 2 × 10 / 100 = 20; the form-wide
        /// additional discount is not included.
        /// </summary>
        private decimal GetDiscountAmount(AddSalesDetail item) => item.UnitPrice * item.Quantity * item.DiscountPercentage / 100;

        /// <summary>
        /// Tax is charged on the price after the row discount and then after the form-wide
        /// AdditionalDiscount, all as percentages. Example: price 100, quantity 2, discount 10,
        /// additional 5, tax 18 gives 200 × 0.9 = 180, × 0.95 = 171, × 0.18 = 30.78.
        /// </summary>
        private decimal GetLineTax(AddSalesDetail d)
        {
            return d.UnitPrice
                 * d.Quantity
                 * (1m - d.DiscountPercentage / 100m)
                 * (1m - _salesModel.AdditionalDiscount / 100m)
                 * (d.TaxRate / 100m);
        }

        /// <summary>
        /// Net amount plus tax, with no rounding; the example above gives 171 + 30.78 = 201.78.
        /// </summary>
        private decimal GetLineTotal(AddSalesDetail d)
        {
            decimal gross = d.UnitPrice
                          * d.Quantity
                          * (1m - d.DiscountPercentage / 100m)
                          * (1m - _salesModel.AdditionalDiscount / 100m);
            decimal tax = GetLineTax(d);
            return gross + tax;
        }
        /// <summary>
        /// The totals come from the model's own methods. A fully paid sale has its payment set to
        /// the final amount; otherwise the payment is only lowered when it exceeds that amount.
        /// </summary>
        private void RecalculateTotals()
        {
            _subtotal = _salesModel.Subtotal();
            _totalTax = _salesModel.CalculateTotalTax();
            _finalAmount = _salesModel.FinalTotal();

            if (_salesModel.IsFullyPaid)
                _payment.Amount = _finalAmount;
            else if (_payment.Amount > _finalAmount)
                _payment.Amount = _finalAmount;

            // A credit note's payment is further capped at the smaller of the original paid amount
            // and what remains after the original invoice's due. Example: final 300, original due
            // 100, original paid 250 gives a cap of min(250, 200) = 200.
            if (_salesModel.SalesType == SalesTypeEnum.CreditNote)
            {
                var paidCapFromOriginal = Math.Min(_originalInvoicePaidAmount,
                    Math.Max(0m, _finalAmount - GetCnOriginalInvoiceDue()));
                if (_payment.Amount > paidCapFromOriginal)
                    _payment.Amount = paidCapFromOriginal;
            }

            StateHasChanged();
        }

        private void OnAdditionalDiscountChanged(decimal value)
        {
            _salesModel.AdditionalDiscount = value;
            RecalculateTotals();
        }

        /// <summary>
        /// Sets the payment to the full final amount or to zero without recalculating totals.
        /// </summary>
        private void OnPaymentStatusChanged(bool isFullyPaid)
        {
            _salesModel.IsFullyPaid = isFullyPaid;
            _payment.Amount = isFullyPaid ? _finalAmount : 0;
            StateHasChanged();
        }

        /// <summary>
        /// Rounds to 2 places and clamps to between 0 and the final amount; on credit notes the
        /// upper limit is also the original paid amount. The sale counts as fully paid when the
        /// payment is within 0.01 of the final amount. RecalculateTotals may then lower the payment
        /// again under the credit note rule.
        /// </summary>
        private void OnPaymentAmountChanged(decimal value)
        {
            var rounded = Math.Round(value, 2, MidpointRounding.AwayFromZero);
            if (rounded < 0) rounded = 0;
            var maxPaid = _salesModel.SalesType == SalesTypeEnum.CreditNote
                ? Math.Min(_originalInvoicePaidAmount, _finalAmount)
                : _finalAmount;
            if (rounded > maxPaid) rounded = maxPaid;
            _payment.Amount = rounded;
            _salesModel.IsFullyPaid = Math.Abs(_finalAmount - _payment.Amount) < 0.01m;
            RecalculateTotals();
        }

        private void OnUsePartyBalanceChanged(bool useBalance)
        {
            _salesModel.UsePartyBalance = useBalance;
            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// Algebraically this equals Balance − (final − paid), because remainingDue cancels out.
        /// Example: balance 500, final 300, paid 100 gives 300. Returns 0 when no existing party is
        /// selected.
        /// </summary>
        private decimal GetProjectedClosingBalance()
        {
            if (_selectedPartyOption?.Party == null) return 0;
            var remainingDue = GetAdjustedDueAmount();
            var appliedAdvance = (_finalAmount - _payment.Amount) - remainingDue;
            return _selectedPartyOption.Party.Balance - appliedAdvance - remainingDue;
        }

        /// <summary>
        /// Starts from final minus paid. A positive party balance is used only when UsePartyBalance
        /// is set, and it reduces the due by the smaller of balance and due. Example: due 200 with
        /// balance 150 leaves 50; with balance 300 it leaves 0.
        /// </summary>
        private decimal GetAdjustedDueAmount()
        {
            decimal due = _finalAmount - _payment.Amount;

            if (_salesModel.UsePartyBalance &&
                _selectedPartyOption?.Party != null &&
                _selectedPartyOption.Party.Balance > 0)
            {
                decimal advanceToApply =
                    Math.Min(_selectedPartyOption.Party.Balance, due);
                return due - advanceToApply;
            }

            return due;
        }

        private void OnApplyRoundOffChanged(bool value)
        {
            _salesModel.ApplyRoundOff = value;
            RecalculateTotals();
        }

        /// <summary>
        /// These helpers parse the value's string form with the current culture and return the
        /// fallback, or null, for null or unparseable input.
        /// </summary>
        private static int ParseInt(object? value, int fallback = 0) =>
            int.TryParse(value?.ToString(), out var parsed) ? parsed : fallback;

        private static decimal ParseDecimal(object? value, decimal fallback = 0m) =>
            decimal.TryParse(value?.ToString(), out var parsed) ? parsed : fallback;

        private static Guid? ParseNullableGuid(object? value) =>
            Guid.TryParse(value?.ToString(), out var parsed) ? parsed : null;
        private async Task OnInvoiceDateInputChanged(ChangeEventArgs e)
        {
            // An unparseable date is passed on as null.
            if (DateTime.TryParse(e.Value?.ToString(), out var date))
                await OnInvoiceDateChanged(date);
            else
                await OnInvoiceDateChanged(null);
        }

        private void OnPaymentModeChanged(ChangeEventArgs e)
        {
            // An unrecognised mode is ignored, so the current payment mode stays.
            if (Enum.TryParse<PaymentMode>(e.Value?.ToString(), out var mode))
            {
                _payment.PaymentMode = mode;
                StateHasChanged();
            }
        }

        private void OnAdditionalDiscountInputChanged(ChangeEventArgs e) =>
            OnAdditionalDiscountChanged(ParseDecimal(e.Value, 0m));

        /// <summary>
        /// Accepts a bool, or the text "true" in any case; anything else is treated as false.
        /// </summary>
        private void OnApplyRoundOffInputChanged(ChangeEventArgs e) =>
            OnApplyRoundOffChanged(e.Value is bool b ? b : string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase));

        private void OnPaymentStatusInputChanged(ChangeEventArgs e) =>
            OnPaymentStatusChanged(e.Value is bool b ? b : string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase));

        private void OnPaymentAmountInputChanged(ChangeEventArgs e) =>
            OnPaymentAmountChanged(ParseDecimal(e.Value, 0m));

        /// <summary>
        /// Requires at least one row, at least one row with a product id or a product name, no
        /// blocked row, and a payment no larger than the final amount.
        /// </summary>
        private bool CanSubmit()
        {
            if (!_salesModel.SalesDetails.Any())
            {
                return false;
            }

            if (!_salesModel.SalesDetails.Any(d => d.ProductId != Guid.Empty || !string.IsNullOrWhiteSpace(d.ProductName)))
                return false;
            if (HasBlockedLine())
                return false;

            if (_payment.Amount > _finalAmount)
                return false;

            return true;
        }

        private async Task HandleSubmit()
        {
            if (!CanSubmit())
            {
                ShowError(HasBlockedLine()
                    ? "Fix the items marked in red before saving"
                    : "Please complete all required fields",
                    2500);
                return;
            }

            // Confirmation is asked only when editing an invoice that already has payments; any
            // answer other than an explicit yes, including closing the box, stops the save.
            if (_isEdit
                && _salesModel.PaymentHistory != null
                && _salesModel.PaymentHistory.Any())
            {
                var confirm = await Dialogs.ShowMessageBox(
                    title: "Editing will delete recorded payments",
                    message:
                    "This invoice has recorded payments. Saving this edit will " +
                    "permanently delete all existing payment records and replace " +
                    "them with the payment entered on this form.\n\n" +
                    "The party balance will be recalculated automatically.\n\n" +
                    "This cannot be undone. Continue?",
                    yesText: "Yes, Delete & Save",
                    noText: "Cancel");

                if (confirm != true)
                    return;
            }

            // For a newly typed party the id is left empty. Typed text that looks like a mobile
            // number becomes the mobile, and the separate name field becomes the name. Otherwise
            // the text is the name, and only the digits of _newPartyMobile are kept as the mobile.
            if (_selectedPartyOption?.IsNew == true)
            {
                var typedParty = _selectedPartyOption.Input?.Trim() ?? string.Empty;
                _salesModel.PartyId = Guid.Empty;

                if (LooksLikeMobile(typedParty))
                {
                    _salesModel.PartyMobile = typedParty;
                    _salesModel.PartyName =
                        string.IsNullOrWhiteSpace(_newPartyName) ? null : _newPartyName.Trim();
                }
                else
                {
                    _salesModel.PartyName =
                        string.IsNullOrWhiteSpace(typedParty) ? null : typedParty;
                    var digits = new string((_newPartyMobile ?? string.Empty).Where(char.IsDigit).ToArray());
                    _salesModel.PartyMobile =
                        string.IsNullOrWhiteSpace(digits) ? null : digits;
                }
            }
            else if (_selectedPartyOption?.Party != null)
            {
                // An existing party is sent by id only, with name and mobile cleared; with no
                // party at all, every party field is emptied.
                _salesModel.PartyId = _selectedPartyOption.Party.Id;
                _salesModel.PartyMobile = null;
                _salesModel.PartyName = null;
            }
            else
            {
                _salesModel.PartyId = Guid.Empty;
                _salesModel.PartyMobile = null;
                _salesModel.PartyName = null;
            }

            // The form's single payment replaces any earlier payment history. A final amount of
            // zero or less also counts as fully paid. The filter then drops zero-amount entries.
            bool hasPayment = _payment.Amount > 0;

            _salesModel.PaymentHistory = hasPayment
                ? new List<SalesPaymentHistoryDTO> { _payment }
                : new List<SalesPaymentHistoryDTO>();
            _salesModel.IsFullyPaid = _finalAmount <= 0 || _payment.Amount >= _finalAmount;

            _salesModel.PaymentHistory = _salesModel.PaymentHistory
                .Where(p => p.Amount > 0)
                .ToList();

            // Runs after IsFullyPaid is set, so a fully paid sale has its payment set to the final
            // amount before sending.
            RecalculateTotals();

            await RunBusy(async () =>
            {
                ResponseModel<GetSales?> resp;

                // Edits use PUT to the current Id and new sales use POST. Success needs both
                // IsSuccess and returned data, and then navigates to the saved sale's preview;
                // otherwise the server message or a default error is shown.
                if (_isEdit)
                    resp = await ApiService.PutAsync<ResponseModel<GetSales?>>(
                        $"api/sales/EditSales/{Id}", _salesModel);
                else
                    resp = await ApiService.PostAsync<ResponseModel<GetSales?>>(
                        "api/sales/AddSales", _salesModel);

                if (resp?.IsSuccess == true && resp.Data != null)
                {
                    var savedId = resp.Data.Id;
                    ShowSuccess("Sale saved successfully", 1500);
                    Navigation.NavigateTo($"/sales/{savedId}/preview", false, false);
                }
                else
                {
                    ShowError(resp?.Message ?? "Failed to save sale", 2500);
                }
            });
        }

        private void Cancel()
        {
            Navigation.NavigateTo("/sales", forceLoad: false, replace: false);
        }

        private async Task OpenAddPartyDialog()
        {
            // The dialog opens with a new customer-type party in create mode. Only a non-cancelled
            // result carrying a GetParty is used.
            var model = new CreateParty();
            model.Type = Party.TypeEnum.Customer;

            var parameters = new DialogParameters<PartyDialog>
            {
                { x => x.Party, model },
                { x => x.IsEdit, false }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraLarge,
                FullWidth = true
            };

            var dialog = await Dialogs.ShowAsync<PartyDialog>(
                "Add Party",
                parameters,
                options
            );

            var result = await dialog.Result;

            if (result is not null &&
                !result.Canceled &&
                result.Data is GetParty newParty)
            {
                // The party list is reloaded before the new party is selected and its id, billing
                // address and search text are set.
                await LoadParties();

                _selectedPartyOption = new PartyOption { Party = newParty };

                _salesModel.PartyId = newParty.Id;
                _billingAddress = newParty.Address ?? string.Empty;

                // The search box shows the party name, or the mobile formatted with its country
                // code when the name is blank.
                _partySearchText = string.IsNullOrWhiteSpace(newParty.Name)
                   ? Helpers.Helpers.FormatMobileWithCountryCode(newParty.CountryCode, newParty.Mobile ?? string.Empty)
                   : newParty.Name;

                ApplyPlaceOfSupplyForParty(newParty);

                // Immediately check credit limit and load balance for the new party
                await CheckCreditLimit();
                await LoadPartyBalance();

                StateHasChanged();
            }
        }
    }
}
