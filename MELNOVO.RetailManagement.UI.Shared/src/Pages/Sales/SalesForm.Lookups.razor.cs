using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Extensions;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;
using System.Linq;
using System.Net.Http.Json;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public partial class SalesForm : BaseComponent
    {
        private async Task<IEnumerable<PartyOption>> SearchParties(string value, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                // Parties are loaded once on demand. An empty party list is reloaded on every
                // search.
                if (!_parties.Any())
                {
                    await LoadParties(null);
                }

                token.ThrowIfCancellationRequested();

                var searchTerm = value?.Trim() ?? string.Empty;
                var response = new List<PartyOption>();

                if (string.IsNullOrWhiteSpace(searchTerm))
                {
                    // Show top parties when nothing typed
                    response.AddRange(_parties.Take(20)
                        .Select(p => new PartyOption { Party = p }));
                    return response;
                }

                var filtered = _parties
                    .Where(p =>
                        (!string.IsNullOrWhiteSpace(p.Name) && p.Name.Contains(searchTerm, StringComparison.InvariantCultureIgnoreCase)) ||
                        (!string.IsNullOrWhiteSpace(p.Mobile) && p.Mobile.Contains(searchTerm, StringComparison.InvariantCultureIgnoreCase)))
                    .Take(20)
                    .Select(p => new PartyOption { Party = p })
                    .ToList();

                response.AddRange(filtered);

                // All() is true for an empty string; the empty case has already returned above.
                // char.IsDigit rejects '+', spaces and dashes, so such input gets no new-party
                // option.
                var isNumericMobile = searchTerm.All(char.IsDigit) && !string.IsNullOrWhiteSpace(searchTerm);

                // Offer the typed digits as a new party only when no existing name or mobile
                // contains them.
                if (!filtered.Any() && isNumericMobile)
                {
                    response.Add(new PartyOption { Input = searchTerm });
                }

                return response;
            }
            catch (OperationCanceledException)
            {
                // A cancelled search yields an empty list instead of an exception to the
                // autocomplete.
                return Enumerable.Empty<PartyOption>();
            }
        }

        private void OnPartySearchBlur()
        {
            if (!string.IsNullOrWhiteSpace(_partySearchText))
            {
                var trimmed = _partySearchText.Trim();
                // Only all-digit text becomes a pending new party. Typed names are left without a
                // selection.
                if (trimmed.All(char.IsDigit))
                {
                    _selectedPartyOption = new PartyOption { Input = trimmed };
                }
            }
        }

        private async Task OnPartyOptionChanged(PartyOption? option)
        {
            // Set first, because CheckCreditLimit and LoadPartyBalance read the party from
            // _selectedPartyOption rather than from the argument.
            _selectedPartyOption = option;
            if (option == null)
            {
                _salesModel.PartyId = Guid.Empty;
                _partyBalance = 0;
                _billingAddress = String.Empty;
                _newPartyName = string.Empty;
                _newPartyMobile = string.Empty;
                _partySearchText = String.Empty;
                _creditLimitCheck = null;
                StateHasChanged();
                return;
            }

            if (option.IsNew)
            {
                _salesModel.PartyId = Guid.Empty;
                _partyBalance = 0;
                _billingAddress = String.Empty;
                _newPartyName = "";
                _newPartyMobile = "";
                _creditLimitCheck = null;
                // Keep the typed input visible as the field text for the new party.
                _partySearchText = option.Input;
            }
            else if (option.Party != null)
            {
                _salesModel.PartyId = option.Party.Id;
                _billingAddress = option.Party.Address ?? string.Empty;
                _newPartyName = "";
                _newPartyMobile = "";
                // A party without a name is shown by its mobile with country code.
                _partySearchText = string.IsNullOrWhiteSpace(option.Party.Name)
                    ? Helpers.Helpers.FormatMobileWithCountryCode(option.Party.CountryCode, option.Party.Mobile ?? string.Empty)
                    : option.Party.Name;
                ApplyPlaceOfSupplyForParty(option.Party);
                // Order matters: CheckCreditLimit runs after LoadPartyBalance so that, for a non-zero
                // total, its check for the invoice amount replaces the zero-amount check.
                await LoadPartyBalance();
                await CheckCreditLimit();
            }
            StateHasChanged();
        }

        private async Task OnPartySearchTextChanged(ChangeEventArgs e)
        {
            _partySearchText = e.Value?.ToString()?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(_partySearchText))
            {
                await OnPartyOptionChanged(null);
                return;
            }

            if (!_parties.Any())
            {
                await LoadParties(null);
            }

            // Matches the whole name or mobile, ignoring case. If several parties match, the first
            // in _parties wins.
            var exactMatch = _parties.FirstOrDefault(p =>
                (!string.IsNullOrWhiteSpace(p.Name) && string.Equals(p.Name, _partySearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(p.Mobile) && string.Equals(p.Mobile, _partySearchText, StringComparison.InvariantCultureIgnoreCase)));

            if (exactMatch != null)
            {
                await OnPartyOptionChanged(new PartyOption { Party = exactMatch });
                return;
            }

            // Not an existing party but shaped like a mobile: carry the text as a new-party input.
            if (LooksLikeMobile(_partySearchText))
            {
                await OnPartyOptionChanged(new PartyOption { Input = _partySearchText });
                return;
            }

            // Do NOT clear _partySearchText here — that would reset the autocomplete input mid-typing.
            // Instead, just revert the selected party to null while keeping the typed text visible.
            _selectedPartyOption = null;
            _salesModel.PartyId = Guid.Empty;
            _partyBalance = 0;
            _billingAddress = string.Empty;
            _newPartyName = string.Empty;
            _newPartyMobile = string.Empty;
            _creditLimitCheck = null;
            StateHasChanged();
        }

        /// <summary>
        /// Lazy-loads the full sales invoice list on first focus, populating the dropdown with all invoices.
        /// </summary>
        private async Task EnsureSalesInvoicesLoadedAsync()
        {
            // Only an empty cache triggers a load, so a search that returned zero items is retried
            // on the next focus. The cache holds at most one page of 20 invoices.
            if (_invoiceSearchCache.Any())
                return;

            await SearchSalesInvoices(string.Empty, CancellationToken.None);
            StateHasChanged();
        }

        /// <summary>
        /// On focus: lazy-loads the invoice list and shows the dropdown with all invoices.
        /// </summary>
        private async Task OnInvoiceFocusAsync()
        {
            await EnsureSalesInvoicesLoadedAsync();
            FilterInvoices(_originalInvoiceSearchText);
            _showInvoiceDropdown = true;
            StateHasChanged();
        }

        /// <summary>
        /// On blur: hide dropdown after a delay so clicks on options register first.
        /// </summary>
        private async Task OnInvoiceBlurAsync()
        {
            await Task.Delay(150);
            _showInvoiceDropdown = false;
            StateHasChanged();
        }

        /// <summary>
        /// On input change: load cache if needed, then filter and show dropdown.
        /// </summary>
        private async Task OnInvoiceInputChangedAsync(ChangeEventArgs e)
        {
            _originalInvoiceSearchText = e.Value?.ToString()?.Trim() ?? string.Empty;

            // After the first load, typing filters only the cached page locally. Invoices outside
            // it are found only through LoadInvoiceByNumberAsync when a number is confirmed.
            if (!_invoiceSearchCache.Any())
            {
                await SearchSalesInvoices(_originalInvoiceSearchText, CancellationToken.None);
            }

            FilterInvoices(_originalInvoiceSearchText);
            _showInvoiceDropdown = true;
            StateHasChanged();
        }

        /// <summary>
        /// Filters the invoice cache by invoice number or party name,
        /// limits to 10 results. Empty term returns top 10.
        /// </summary>
        private void FilterInvoices(string term)
        {
            _invoiceSearchResults = string.IsNullOrWhiteSpace(term)
                ? _invoiceSearchCache.Take(10).ToList()
                : _invoiceSearchCache
                    .Where(i => (i.InvoiceNo?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                                (i.Party?.Name?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false))
                    .Take(10)
                    .ToList();
        }

        /// <summary>
        /// When an invoice chip is selected from the dropdown, hides the dropdown and calls the standard selection handler.
        /// </summary>
        private async Task SelectInvoiceFromDropdown(GetSales invoice)
        {
            _showInvoiceDropdown = false;
            await OnInvoiceSelected(invoice);
        }

        /// <summary>
        /// Called as the user types in the invoice search; reloads the invoice list for the typed text.
        /// </summary>
        private async Task OnOriginalInvoiceSearchInputChanged(ChangeEventArgs e)
        {
            _originalInvoiceSearchText = e.Value?.ToString()?.Trim() ?? string.Empty;
            // Replaces _invoiceSearchCache with the server's first page for this term, so later
            // local filtering works on that set.
            await SearchSalesInvoices(_originalInvoiceSearchText, CancellationToken.None);
        }


        /// <summary>
        /// Called when the user picks an invoice from the dropdown or confirms a typed invoice number.
        /// Looks up from the loaded collection; only loads from the API if not already loaded.
        /// No .Where() filtering — invoice number is a unique identifier.
        /// </summary>
        private async Task OnOriginalInvoiceSelectionChanged(ChangeEventArgs e)
        {
            _originalInvoiceSearchText = e.Value?.ToString()?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(_originalInvoiceSearchText))
            {
                await OnInvoiceSelected(null);
                return;
            }

            // Exact match from already-loaded collection — no need to reload
            var exactMatch = _invoiceSearchCache.FirstOrDefault(i =>
                string.Equals(i.InvoiceNo, _originalInvoiceSearchText, StringComparison.InvariantCultureIgnoreCase));

            if (exactMatch == null)
            {
                // Fallback: try to load details for a single invoice by exact number
                exactMatch = await LoadInvoiceByNumberAsync(_originalInvoiceSearchText);
            }

            // An unknown number leaves the current invoice selection unchanged.
            if (exactMatch != null)
            {
                await OnInvoiceSelected(exactMatch);
            }
        }

        /// <summary>
        /// Loads a sales invoice by exact invoice number, including its line items.
        /// Used as a fallback when the invoice is not already in the loaded collection.
        /// Returns the matching invoice, or null when none matches or on failure.
        /// </summary>
        private async Task<GetSales?> LoadInvoiceByNumberAsync(string invoiceNo)
        {
            try
            {
                var encoded = Uri.EscapeDataString(invoiceNo.Trim());
                var url = $"api/sales/ViewSalesList?page=1&size=20&searchTerm={encoded}&includeDetails=true";
                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(url);
                if (response?.IsSuccess == true)
                {
                    if (response.Data?.Items != null)
                    {
                        // Only a result with exactly this number is returned.
                        return response.Data.Items.FirstOrDefault(i =>
                            string.Equals(i.InvoiceNo, invoiceNo.Trim(), StringComparison.InvariantCultureIgnoreCase));
                    }
                }
            }
            catch
            {
                // Non-fatal: invoice lookup failure leaves original invoice fields empty
            }
            return null;
        }

        private async Task OnPartySearchBlurAsync()
        {
            // Re-resolve the typed text on blur so an exact name or mobile typed without picking
            // from the list still selects the party.
            await OnPartySearchTextChanged(new ChangeEventArgs { Value = _partySearchText });
        }

        private async Task LoadPartyBalance()
        {
            if (_selectedPartyOption?.Party == null)
                return;

            try
            {
                var url = $"api/party/ViewPartyDetail/{_selectedPartyOption.Party.Id}";
                var response = await ApiService.GetAsync<ResponseModel<GetParty>>(url);

                if (response?.IsSuccess == true && response.Data != null)
                {
                    // This replaces the option with a new instance built from the detail response,
                    // so later code sees the refreshed party and not the one picked from the list.
                    _selectedPartyOption = new PartyOption { Party = response.Data };
                    _partyBalance = response.Data.Balance;
                }

                // requestedAmount=0 asks only for the party's current standing, independent of
                // this invoice's total.
                url = $"api/party/CheckCreditLimit/{_selectedPartyOption.Party.Id}?requestedAmount=0";

                var creditResponse = await ApiService.GetAsync<ResponseModel<CreditLimitCheck>>(url);
                if (creditResponse?.IsSuccess == true && creditResponse.Data != null)
                {
                    _creditLimitCheck = creditResponse.Data;
                }
            }
            catch
            {
                // If the detail call throws, fall back to the balance already held on the party. A
                // response with IsSuccess false leaves the previous balance as it was.
                _partyBalance = _selectedPartyOption?.Party?.Balance ?? 0;
            }
        }

        private async Task CheckCreditLimit()
        {
            // With a zero total there is nothing to check, and the previous _creditLimitCheck is
            // kept.
            if (_selectedPartyOption?.Party == null || _finalAmount == 0)
                return;

            var url = $"api/party/CheckCreditLimit/{_selectedPartyOption.Party.Id}?requestedAmount={_finalAmount}";
            var response = await ApiService.GetAsync<ResponseModel<CreditLimitCheck>>(url);
            if (response?.IsSuccess == true && response.Data != null)
            {
                _creditLimitCheck = response.Data;
            }
        }

        /// <summary>
        /// Seeds the per-item barcode index (and product cache) from the full product list when a sale is opened/cloned.
        /// This lets OnScanAsync resolve with a single indexed lookup instead of first pulling the whole catalog.
        /// </summary>
        private void RememberProducts(IEnumerable<GetProduct> products)
        {
            foreach (var p in products)
            {
                _productCache[p.Id] = p;
                // Keys are trimmed to match the trimmed scan code. A later product with the same
                // barcode replaces the earlier entry.
                if (!string.IsNullOrWhiteSpace(p.Barcode))
                    _barcodeIndex[p.Barcode.Trim()] = p;
            }
        }

        /// <summary>
        /// Optional single-call prefetch of the whole product catalog so scanning in line 1 has zero extra latency.
        /// Uses the existing product search with no term.
        /// </summary>
        private async Task WarmBarcodeIndexAsync()
        {
            // A null term runs the product search with no filter, so every product it returns is
            // indexed.
            var list = await Helpers.ProductPicker.SearchAsync(ApiService, null);
            if (list != null) RememberProducts(list);
        }

        /// <summary>
        /// Debounced, biased item search. A single <see cref="LatestWinsDebouncer"/> covers keystroke debounce
        /// (250ms while typing, 0 on focus), request coalescing (latest input wins — avoids the duplicate-request
        /// race) and biasing applied at the source, so matching results replace the list as the user types.
        /// </summary>
        private Task RunItemSearchAsync(string term, int delayMs)
        {
            return _itemSearch.RunAsync(delayMs, async () =>
            {
                var results = await Helpers.ProductPicker.SearchAsync(ApiService, term);
                List<CatalogItemDto>? suggestions = null;
                // Only consult the catalog when the local search genuinely found nothing.
                if (_canUseCatalog && _salesModel.SalesType != SalesTypeEnum.CreditNote
                    && results != null && results.Count == 0 && term.Trim().Length >= 2)
                {
                    suggestions = await Helpers.CatalogApi.SuggestAsync(ApiService, term, 5);
                }
                return (results, suggestions);
            }, r =>
            {
                // A null result from the product search leaves the current lists as they were but
                // still re-renders.
                if (r.results != null)
                {
                    // Found products are indexed so a later scan of one of them needs no API call.
                    RememberProducts(r.results);
                    _itemSearchResults = r.results;
                    _catalogSuggestions = r.suggestions ?? new();
                }
                StateHasChanged();
                return Task.CompletedTask;
            });
        }

        /// <summary>Whether the item autocomplete for this line should be visible — shows local matches or catalog suggestions.</summary>
        private bool IsItemDropdownOpen(int lineIndex)
            => _activeItemLineIndex == lineIndex
                && (_itemSearchResults.Any() || _catalogSuggestions.Any());

        /// <summary>On focus: shows the item dropdown for this line and searches for the current text.</summary>
        private async Task OnItemFocusAsync(AddSalesDetail item, int index)
        {
            _activeItemLineIndex = index;

            // Seed the text once from the product display. Later focuses keep whatever was typed.
            if (!_itemSearchTexts.ContainsKey(item))
                _itemSearchTexts[item] = GetProductDisplayForItem(item);

            // Clear the previous results before the refresh below.
            _itemSearchResults = new();
            _catalogSuggestions = new();
            StateHasChanged();

            // Immediate search on focus (zero-delay) for the current text.
            _itemSearchTexts.TryGetValue(item, out var focusText);
            await RunItemSearchAsync(focusText ?? string.Empty, 0);
        }

        private async Task OnItemBlurAsync(AddSalesDetail item)
        {
            // Same delay as the invoice dropdown, so a click on an option is handled before the
            // dropdown closes.
            await Task.Delay(150);
            _activeItemLineIndex = -1;

            // If user typed something that's not a selected product, treat it as a new item name
            if (item.ProductId == Guid.Empty && _itemSearchTexts.TryGetValue(item, out var typed)
                && !string.IsNullOrWhiteSpace(typed))
            {
                item.ProductName = typed.Trim();
                EnsureNewItemDraft(item);
            }

            StateHasChanged();
        }

        /// <summary>
        /// When the item field is cleared, the product was removed from the line — wipe all line data so
        /// no stale product name, price, tax or trade lock lingers (required: empty field after scan removal).
        /// </summary>
        private Task OnItemInputChangedAsync(AddSalesDetail item, int index, ChangeEventArgs e)
        {
            var typed = e.Value?.ToString() ?? string.Empty;
            _itemSearchTexts[item] = typed;
            _activeItemLineIndex = index;

            if (string.IsNullOrWhiteSpace(typed))
            {
                // Mirror the Party field: clearing the autocomplete text clears the selection,
                // so removing a product truly empties the line (name, price, tax, batch, lock, draft).
                item.ProductId = Guid.Empty;
                item.ProductName = string.Empty;
                item.UnitPrice = 0;
                item.TaxRate = 0;
                item.BatchId = null;
                ClearTypedItemState(item);
                _itemSearchResults = new();
                _catalogSuggestions = new();
                // Clearing a line changes the invoice total, so totals are recomputed right away.
                RecalculateTotals();
            }
            else
            {
                // Drop catalog suggestions for very short input; the debounced search below refreshes them.
                if (typed.Trim().Length < 2) _catalogSuggestions = new();
                StateHasChanged();

                // Debounce typing: 250ms from the latest keystroke. The debouncer coalesces
                // concurrent searches (latest result wins) and applies biasing at the source.
                _ = RunItemSearchAsync(typed, 250);
            }

            return Task.CompletedTask;
        }

        private async Task SelectItemFromDropdown(AddSalesDetail item, GetProduct product)
        {
            _activeItemLineIndex = -1;
            _itemSearchResults = new();
            // Set the text before selection so the field shows the chosen name rather than the
            // partial search text.
            _itemSearchTexts[item] = product.ProductName;
            await OnProductSelectedForItem(item, product);
        }

        private string GetProductDisplayForItem(AddSalesDetail item)
        {
            // Precedence is typed text, then the cached product, then _productNames. An empty
            // typed string falls through.
            if (_itemSearchTexts.TryGetValue(item, out var text) && !string.IsNullOrEmpty(text))
                return text;

            if (_productCache.TryGetValue(item.ProductId, out var product))
                return product.ProductName;

            if (_productNames.TryGetValue(item.ProductId, out var name))
                return name;

            return string.Empty;
        }

        private async Task ScanBarcodeForItem(AddSalesDetail item)
        {
            var barcode = await ScannerService.ScanAsync();
            if (string.IsNullOrWhiteSpace(barcode))
                return;

            var code = barcode.Trim();
            // The local index is checked first. An API hit is remembered so repeat scans of the
            // same code stay local.
            if (!_barcodeIndex.TryGetValue(code, out var matched))
            {
                // Not in the local index — do a single–indexed DB lookup instead of pulling the whole catalog.
                matched = await Helpers.ProductPicker.GetByBarcodeAsync(ApiService, code);
                if (matched != null) RememberProducts(new[] { matched });
            }

            if (matched == null)
            {
                ShowError($"No product found for barcode: {code}", 2500);
                return;
            }

            // Set the display text before selection so the field shows the product name.
            _itemSearchTexts[item] = matched.ProductName;
            await OnProductSelectedForItem(item, matched);
        }

        private async Task<IEnumerable<GetSales>> SearchSalesInvoices(string value, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                var searchTerm = string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                    $"api/sales/ViewSalesList?page=1&size=20&searchTerm={Uri.EscapeDataString(searchTerm)}&includeDetails=true");

                // Re-check after the await so a cancelled search does not overwrite the cache.
                token.ThrowIfCancellationRequested();

                if (response?.IsSuccess == true)
                {
                    if (response.Data?.Items != null)
                    {
                        // The cache is replaced only on a successful response with items. On
                        // failure the previous cache is kept. Exceptions other than cancellation
                        // propagate to the caller.
                        _invoiceSearchCache = response.Data.Items;
                        return _invoiceSearchCache;
                    }
                }

                return Enumerable.Empty<GetSales>();
            }
            catch (OperationCanceledException)
            {
                return Enumerable.Empty<GetSales>();
            }
        }
    }
}
