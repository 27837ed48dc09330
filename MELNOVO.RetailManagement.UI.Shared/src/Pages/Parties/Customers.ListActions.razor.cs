/*
 * Handles the list actions of the Customers page: debounced text search, supplier lookup from a
 * lazily filled cache, tab and outstanding-balance filters, paging, dialogs for bulk import, edit,
 * delete and WhatsApp marketing, and balance colour and label helpers. Most actions reset
 * `_selectedParty` (and often `_currentPage`) and then call `LoadParties`, so the list shown
 * always reflects the current filter fields. Successful edits and any finished bulk import clear
 * `_customersCache` and `_suppliersCache`, which forces `SearchSuppliers` to fetch again. The
 * search debounce timer is held in `_searchTimer` and released in `Dispose`.
 */
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using Microsoft.AspNetCore.Components;
using PartyTypeEnum = MELNOVO.RetailManagement.Domain.Party.TypeEnum;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    public partial class Customers : BaseComponent, IDisposable
    {
        /// <summary>
        /// Fetches the supplier list only while `_suppliersCache` is empty, then filters it in
        /// memory and returns at most `PageSize` matches. A cancelled token yields an empty
        /// sequence instead of an exception.
        /// </summary>
        private async Task<IEnumerable<GetParty>> SearchSuppliers(string value, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                // If the request fails or returns no items, the cache stays empty and the next
                // call requests the list again.
                if (!_suppliersCache.Any())
                {
                    var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>($"api/party/ViewPartiesList?type={(int)PartyTypeEnum.Supplier}");

                    // Checked again after the await, so a search cancelled while the request was
                    // in flight drops the response before it reaches the cache.
                    token.ThrowIfCancellationRequested();

                    if (response?.IsSuccess == true)
                    {
                        if (response.Data?.Items != null)
                        {
                            _suppliersCache = response.Data.Items;
                        }
                    }
                }

                // Blank input returns the first `PageSize` cached suppliers unfiltered.
                if (string.IsNullOrWhiteSpace(value))
                    return _suppliersCache.Take(PageSize);

                var searchTerm = value.Trim();

                // Name and email match case-insensitively, while mobile uses a plain `Contains`.
                // For example, "ram" matches a supplier named "Ramesh", and "98" matches any
                // mobile containing those digits.
                return _suppliersCache
                    .Where(p =>
                        (!string.IsNullOrWhiteSpace(p.Name) && p.Name.Contains(searchTerm, StringComparison.InvariantCultureIgnoreCase)) ||
                        (!string.IsNullOrWhiteSpace(p.Mobile) && p.Mobile.Contains(searchTerm)) ||
                        (!string.IsNullOrWhiteSpace(p.Email) && p.Email.Contains(searchTerm, StringComparison.InvariantCultureIgnoreCase))
                    )
                    .Take(PageSize);
            }
            catch (OperationCanceledException)
            {
                return Enumerable.Empty<GetParty>();
            }
        }

        private async Task OnPartySelected(GetParty? party)
        {
            if (party is not null)
            {
                // Any type other than `Customer` maps to the suppliers tab. A switch happens only
                // when a different specific tab is open, because "all" already shows both types.
                var targetTab = party.Type == PartyTypeEnum.Customer ? "customers" : "suppliers";
                if (_partyTypeTab != "all" && _partyTypeTab != targetTab)
                {
                    await SwitchPartyTab(targetTab);
                }

                await SelectParty(party);
            }
            else
            {
                // A null selection means the lookup was cleared, so the text search is dropped and
                // the full list reloads.
                _searchTerm = string.Empty;
                _selectedParty = null;
                await LoadParties();
            }
            // Reset in both branches so the lookup box is empty after every selection or clear.
            _searchValue = null;
        }

        private async Task OnPageChanged(int page)
        {
            _currentPage = page;
            // The selection is cleared before reloading the new page.
            _selectedParty = null;
            await LoadParties();
        }

        /// <summary>
        /// The term, page reset and cleared selection apply immediately, but the reload is
        /// debounced.
        /// </summary>
        private void OnSearchInputChanged(ChangeEventArgs e)
        {
            _searchTerm = e.Value?.ToString() ?? string.Empty;
            _currentPage = 1;
            _selectedParty = null;

            // Disposing the previous timer cancels its pending load, so only input followed by 500
            // ms of quiet triggers `LoadParties`.
            _searchTimer?.Dispose();
            // A one-shot timer, since the period is `Timeout.Infinite`. Its callback runs off the
            // render context, so `InvokeAsync` marshals the reload back onto the component.
            _searchTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(async () =>
                {
                    await LoadParties();
                });
            }, null, 500, Timeout.Infinite);
        }

        private void ToggleMobileQuickActions()
        {
            _showMobileQuickActions = !_showMobileQuickActions;
        }

        private void CloseMobileQuickActions()
        {
            _showMobileQuickActions = false;
        }

        /// <summary>
        /// Each quick-menu action hides the mobile menu before awaiting its dialog.
        /// </summary>
        private async Task OpenAddFromQuickMenu()
        {
            _showMobileQuickActions = false;
            await OpenAddPartyDialog();
        }

        private async Task OpenBulkImportFromQuickMenu()
        {
            _showMobileQuickActions = false;
            await OpenBulkImportDialog();
        }

        private async Task OpenWhatsAppMarketingFromQuickMenu()
        {
            _showMobileQuickActions = false;
            await OpenWhatsAppMarketingHub();
        }

        private bool HasActivePartyFilters()
        {
            // Any one of a search term, a specific tab, or an outstanding filter counts as active.
            return !string.IsNullOrWhiteSpace(_searchTerm)
                || _partyTypeTab != "all"
                || !string.IsNullOrWhiteSpace(_outstandingFilter);
        }

        private string? GetOutstandingFilterSummary()
        {
            // Returns null for any value other than "collect" or "pay".
            return _outstandingFilter switch
            {
                "collect" => "Showing: To Collect (customer receivables)",
                "pay" => "Showing: To Pay (supplier payables)",
                _ => null
            };
        }

        private async Task ClearPartyFilters()
        {
            _searchTerm = string.Empty;
            _currentPage = 1;
            _outstandingFilter = string.Empty;
            _showMobileQuickActions = false;
            _searchValue = null;

            // When a specific tab is open, `SwitchPartyTab("all")` is called and the method
            // returns without calling `LoadParties` itself.
            if (_partyTypeTab != "all")
            {
                await SwitchPartyTab("all");
                return;
            }

            _selectedParty = null;
            await LoadParties();
        }

        /// <summary>
        /// Filters only the items of the page passed in and rewrites the result as a single page.
        /// "collect" keeps customers with a negative balance, and "pay" keeps suppliers with a
        /// positive balance.
        /// </summary>
        private PagedResult<List<GetParty>> ApplyOutstandingFilter(PagedResult<List<GetParty>> source)
        {
            if (string.IsNullOrWhiteSpace(_outstandingFilter))
            {
                return source;
            }

            // Null items are treated as an empty list.
            var items = source.Items ?? [];
            var filtered = _outstandingFilter switch
            {
                "collect" => items
                    .Where(p => p.Type == PartyTypeEnum.Customer && p.Balance < 0)
                    .ToList(),
                "pay" => items
                    .Where(p => p.Type == PartyTypeEnum.Supplier && p.Balance > 0)
                    .ToList(),
                _ => items
            };

            // PageSize becomes the match count so the pager shows one full page. For example, a
            // page of 20 with 3 matching customers gives Items 3, PageSize 3, TotalCount 3,
            // TotalPages 1. With zero matches the source page size is kept. An unrecognised filter
            // value keeps all items but is still reshaped this way.
            return new PagedResult<List<GetParty>>
            {
                Items = filtered,
                Page = 1,
                PageSize = filtered.Count == 0 ? source.PageSize : filtered.Count,
                TotalCount = filtered.Count,
                TotalPages = 1
            };
        }

        private void NavigateToDetails(Guid id)
        {
            // The mobile detail panel is closed before navigation.
            _isMobilePartyDetailOpen = false;
            Navigation.NavigateTo($"/customers/{id}");
        }

        private async Task OpenBulkImportDialog()
        {
            var parameters = new DialogParameters<BulkImportDialog>
            {
                { x => x.TemplateUrl, "api/party/GetImportTemplate" },
                { x => x.UploadUrl, "api/party/BulkImportParties" },
                { x => x.EntityLabel, "Party" },
                { x => x.TemplateFileName, "PartyImportTemplate.xlsx" }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<BulkImportDialog>("Bulk Import Parties", parameters, options);
            var result = await dialog.Result;

            // Only null is checked, so a cancelled import dialog also clears both caches and
            // reloads.
            if (result != null)
            {
                _customersCache.Clear();
                _suppliersCache.Clear();
                await LoadParties();
            }
        }

        private async Task OpenEditDialog(GetParty party)
        {
            if (party == null) return;

            // Null fields become empty strings, the country code defaults to "+91", and missing
            // bank details get a new `BankDetails`, so the dialog receives no null text.
            var updateModel = new UpdateParty
            {
                Id = party.Id,
                Type = party.Type,
                Name = party.Name ?? string.Empty,
                CountryCode = party.CountryCode ?? "+91",
                Mobile = party.Mobile ?? string.Empty,
                Email = party.Email ?? string.Empty,
                Address = party.Address ?? string.Empty,
                GSTIN = party.GSTIN ?? string.Empty,
                PAN = party.PAN ?? string.Empty,
                StateCode = party.StateCode ?? string.Empty,
                CreditLimit = party.CreditLimit,
                BankDetails = party.BankDetails ?? new BankDetails()
            };

            var parameters = new DialogParameters<PartyDialog>
            {
                { x => x.Party, updateModel },
                { x => x.IsEdit, true }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Medium,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<PartyDialog>("Edit Party", parameters, options);
            var result = await dialog.Result;

            if (result is not null && !result.Canceled)
            {
                _customersCache.Clear();
                _suppliersCache.Clear();
                await LoadParties();

                // Runs after the reload, so the selection is compared against the refreshed state.
                // It re-selects using the `party` object passed in before the dialog opened.
                if (_selectedParty?.Id == party.Id)
                {
                    await SelectParty(party);
                }
            }
        }

        private async Task DeleteCustomer(Guid id, string name)
        {
            var parameters = new DialogParameters<AppDialog>
            {
                { x => x.Message, $"Are you sure you want to delete party '{name}'? Deleting this party will also delete all related invoices and other customer-related information. This action cannot be undone." },
                { x => x.OkText, "Delete" },
                { x => x.ShowCancel, true },
                { x => x.ShowOk, true }
            };

            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.ExtraSmall
            };

            var dialog = await DialogService.ShowAsync<AppDialog>("Confirm Delete", parameters, options);
            var result = await dialog.Result;

            // Deletion also requires non-null `Data` from the confirm dialog, not just a
            // non-cancelled result.
            if (result != null && !result.Canceled && result.Data != null)
            {
                await RunBusy(async () =>
                {
                    var response = await ApiService.DeleteAsync<ResponseModel<object>>($"api/party/DeleteParty/{id}");

                    if (response?.IsSuccess == true)
                    {
                        ShowSuccess("Party deleted successfully", 1500);
                        _selectedParty = null;
                        await LoadParties();
                    }
                    else
                    {
                        // Falls back to a fixed message when the response or its message is null.
                        ShowError(response?.Message ?? "Failed to delete party", 2500);
                    }
                });
            }
        }

        private static string GetInitials(string? name) => Helpers.Helpers.GetInitials(name);

        private static string GetAvatarColor(string? name) => Helpers.Helpers.GetAvatarColor(name);

        private static string GetStmtBalanceColor(decimal balance)
        {
            // Zero keeps the surrounding colour. A positive balance is red and a negative one
            // green, whatever the party type.
            if (balance == 0) return "inherit";
            return balance > 0 ? "#d32f2f" : "#2e7d32";
        }

        private string GetStmtClosingLabel(decimal cb)
        {
            // With no selected party, the label uses the customer wording.
            var isSupplier = _selectedParty?.Type == PartyTypeEnum.Supplier;
            if (cb == 0) return "Settled";
            // For example, 500 gives " (To Pay)" for a supplier and " (Outstanding)" for a
            // customer, while -200 gives " (Adv. Paid)" or " (Adv. Credit)". Each label except
            // "Settled" starts with a space so it can follow an amount.
            if (cb > 0) return isSupplier ? " (To Pay)" : " (Outstanding)";
            return isSupplier ? " (Adv. Paid)" : " (Adv. Credit)";
        }

        private static string GetStmtTxnLabel(decimal balance)
            => balance < 0 ? " Adv" : "";

        private static string GetBalanceColor(GetParty party)
        {
            if (party.Balance == 0) return "inherit";

            var isSupplier = party.Type == PartyTypeEnum.Supplier;
            var isPositive = party.Balance > 0;
            // The colour depends on party type: red for a supplier with a positive balance or a
            // customer with a negative one, the same split `ApplyOutstandingFilter` uses. For
            // example, a customer at -300 gives isPositive false, isNormal true, and so "#c62828".
            var isNormal = isSupplier ? isPositive : !isPositive;
            return isNormal ? "#c62828" : "#2e7d32";
        }

        public void Dispose()
        {
            // Stops a pending debounced reload from firing after the component is torn down.
            _searchTimer?.Dispose();
            _isMobilePartyDetailOpen = false;
        }

        /// <summary>The renderer calls only this when a component has both, so it runs Dispose.</summary>
        public override ValueTask DisposeAsync()
        {
            Dispose();
            return base.DisposeAsync();
        }

        private async Task OpenWhatsAppMarketingHub()
        {
            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };

            // Opened without parameters, and its result is not awaited, so nothing reloads
            // afterwards.
            await DialogService.ShowAsync<WhatsAppMarketingHubPopup>("WhatsApp Marketing", options);
        }

        private string GetSearchPlaceholder()
        {
            // Any tab value other than the two named, including "all", gets the combined
            // placeholder.
            return _partyTypeTab switch
            {
                "customers" => "Search customers...",
                "suppliers" => "Search suppliers...",
                _ => "Search customers/suppliers..."
            };
        }
    }
}
