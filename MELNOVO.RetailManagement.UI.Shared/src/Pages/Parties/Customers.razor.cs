/*
 * Drives a party page that lists customers, suppliers or both, one page at a time, and shows
 * details for one selected party. The list comes from LoadParties, which builds the query from the
 * current tab, page and search term, and it selects the first party when none is selected.
 * SelectParty replaces the detail state and starts the aging, recent-documents and summary loaders
 * at the same time. Every loader checks the selection version it was given, so a response for a
 * party the user has already left is thrown away. Initialization honours a deep-linked PartyId and
 * the "search" query string, and SearchCustomers filters a customer list that is fetched once and
 * kept in memory.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System.Text.Json;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    [Authorize]
    [Authorize(Policy = "PartyFeature.View")]
    [Route("/customers")]
    [Route("/customers/{PartyId:guid}")]
    public partial class Customers : BaseComponent, IDisposable
     {
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        
        /// <summary>
        /// Used both as the page size for the list request and as the limit on autocomplete
        /// results.
        /// </summary>
        private const int PageSize = 20;

        /// <summary>
        /// Comes from the "/customers/{PartyId:guid}" route and is read only in OnInitializedAsync,
        /// so a later change to it does not select a different party.
        /// </summary>
        [Parameter] public Guid? PartyId { get; set; }
        /// <summary>
        /// Read once at initialization and then again by OnParametersSetAsync whenever its value
        /// changes.
        /// </summary>
        [SupplyParameterFromQuery(Name = "search")]
        [Parameter] public string? SearchQuery { get; set; }
        [Inject] private IDialogService DialogService { get; set; } = null!;

        /// <summary>
        /// Any tab name other than "customers" or "suppliers" maps to index 2. The method resets
        /// paging, selection and search, and empties both autocomplete caches so they are fetched
        /// again. Because _selectedParty is cleared, LoadParties selects the first party of the new
        /// list.
        /// </summary>
        private async Task SwitchPartyTab(string tab)
        {
            _partyTypeTab = tab;
            _activeTabIndex = tab == "customers" ? 0 : tab == "suppliers" ? 1 : 2;
            _currentPage = 1;
            _selectedParty = null;
            _searchValue = null;
            _searchTerm = string.Empty;
            _customersCache.Clear();
            _suppliersCache.Clear();
            await LoadParties();
        }

        /// <summary>
        /// Holds the page currently shown. When loading fails it is set to an empty list instead of
        /// null.
        /// </summary>
        private PagedResult<List<GetParty>>? _parties;
        /// <summary>The value of SearchQuery that was last applied to _searchTerm.</summary>
        private string? _appliedSearchQuery;

        /// <summary>
        /// Called on every parameter change (including same-page query-string navigations).
        /// Re-applies SearchQuery only when it actually changed.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // A null value means initialization has not yet recorded the query it applied. Change
            // detection starts only after that.
            // Initialization records a missing query as empty, so it is compared as empty too.
            if (_appliedSearchQuery != null && (SearchQuery ?? string.Empty) != _appliedSearchQuery)
            {
                _appliedSearchQuery = SearchQuery ?? string.Empty;
                _searchTerm = SearchQuery ?? string.Empty;
                // Going back to page 1 and clearing the selection lets LoadParties select the
                // first match of the new search.
                _currentPage = 1;
                _selectedParty = null;
                await LoadParties();
            }
        }
        /// <summary>
        /// Set by LoadParties from the tab name. Null means the request has no type filter.
        /// </summary>
        private Party.TypeEnum? _selectedType;
        private Timer? _searchTimer;
        /// <summary>
        /// Starts as the list item. SelectParty then replaces it with the detail response, and the
        /// loaders read its Balance from there.
        /// </summary>
        private GetParty? _selectedParty;
        private GetParty? _searchValue;
        private PartyAgingAnalysis? _agingAnalysis;
        private SalesSummary? _partySummary;
        private PartyStatement? _partyStatement;
        /// <summary>
        /// This total and _toPayAmount are filled by LoadSummaryAmounts. If their requests fail,
        /// they keep their earlier values, which start at zero.
        /// </summary>
        private decimal _toCollectAmount;
        private decimal _toPayAmount;
        private bool _isMobilePartyDetailOpen;
        private bool _showMobileQuickActions;
        /// <summary>
        /// SelectParty increments this counter, and each loader compares its own copy after every
        /// await. Example: selecting A sets it to 1 and selecting B sets it to 2, so when A's aging
        /// response arrives, 1 != 2 and the response is dropped.
        /// </summary>
        private int _selectVersion;
        
        protected override async Task OnInitializedAsync()
        {
            _searchTerm = SearchQuery ?? string.Empty;
            // Recording the applied value here means the first OnParametersSetAsync, which runs
            // after initialization, sees no change and does not load the list again.
            _appliedSearchQuery = _searchTerm;
            await LoadStoreSettingsAsync(ApiService);

            if (PartyId.HasValue)
            {
                // Started without an await so the summary totals load while the party detail is
                // being fetched.
                var summaryTask = LoadSummaryAmounts();
                var partyResponse = await ApiService.GetAsync<ResponseModel<GetParty>>($"api/party/ViewPartyDetail/{PartyId.Value}");
                if (partyResponse?.IsSuccess == true && partyResponse.Data != null)
                {
                    var party = partyResponse.Data;
                    // Every party that is not a Customer opens on the suppliers tab.
                    _partyTypeTab = party.Type == Party.TypeEnum.Customer ? "customers" : "suppliers";
                    _activeTabIndex = party.Type == Party.TypeEnum.Customer ? 0 : 1;
                    // Nothing is selected yet, so LoadParties selects the first list item. The
                    // SelectParty call below increments the version, which makes that first
                    // selection's loaders drop their results.
                    await LoadParties();
                    // A deep-linked party that is not on page 1 is put at the top so it can be
                    // seen, and the page then holds PageSize + 1 items.
                    if (_parties?.Items != null && !_parties.Items.Any(p => p.Id == party.Id))
                        _parties.Items.Insert(0, party);
                    await Task.WhenAll(SelectParty(party), summaryTask);
                }
                else
                {
                    // If the party detail cannot be loaded, the page acts as if no PartyId was
                    // given and selects the first party in the list.
                    await Task.WhenAll(LoadParties(), summaryTask);
                }
            }
            else
            {
                await Task.WhenAll(LoadSummaryAmounts(), LoadParties());
            }
        }

        /// <summary>
        /// Gets the amount to collect from the total-outstanding endpoint. If that fails, it uses
        /// the sales summary since a fixed early date. The amount to pay comes from the purchase
        /// summary, and the two lookups run one after the other.
        /// </summary>
        private async Task LoadSummaryAmounts()
        {
            var toCollectResponse = await ApiService.GetAsync<ResponseModel<decimal>>("api/sales/GetTotalOutstanding");
            if (toCollectResponse?.IsSuccess == true)
            {
                _toCollectAmount = toCollectResponse.Data;
            }
            else
            {
                var summaryResponse = await ApiService.GetAsync<ResponseModel<SalesSummary>>("api/sales/ViewSalesSummary?fromDate=2010-01-01");
                if (summaryResponse?.IsSuccess == true && summaryResponse.Data != null)
                {
                    _toCollectAmount = summaryResponse.Data.TotalOutstanding;
                }
            }

            var purchaseSummaryResponse = await ApiService.GetAsync<ResponseModel<PurchaseSummary>>("api/purchase/ViewPurchaseSummary");
            if (purchaseSummaryResponse?.IsSuccess == true && purchaseSummaryResponse.Data != null)
            {
                _toPayAmount = purchaseSummaryResponse.Data.TotalOutstanding;
            }
        }

        private async Task LoadParties()
        {
            await RunBusy(async () =>
            {
                // Example: page 2, search "ab c", customers tab gives
                // "page=2&size=20&search=ab%20c&type=Customer". The enum goes in as its name.
                var queryString = $"page={_currentPage}&size={PageSize}";

                if (!string.IsNullOrEmpty(_searchTerm))
                    queryString += $"&search={Uri.EscapeDataString(_searchTerm)}";

                if (_partyTypeTab == "customers")
                    _selectedType = Party.TypeEnum.Customer;
                else if (_partyTypeTab == "suppliers")
                    _selectedType = Party.TypeEnum.Supplier;
                else
                    _selectedType = null;

                if (_selectedType.HasValue)
                    queryString += $"&type={_selectedType}";

                var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>($"api/party/ViewPartiesList?{queryString}");

                if (response?.IsSuccess == true && response.Data != null)
                {
                    _parties = ApplyOutstandingFilter(response.Data);

                    // Auto-select first party
                    if (_selectedParty == null && _parties.Items != null && _parties.Items.Any())
                    {
                        await SelectParty(_parties.Items.First());
                    }
                }
                else
                {
                    Console.WriteLine("Error loading parties: " + JsonSerializer.Serialize(response));
                    ShowError(response?.Message ?? "Failed to load parties", 2500);
                    // An empty list lets the page show no rows instead of handling a null result.
                    _parties = new PagedResult<List<GetParty>> { Items = [] };
                }
            });
        }

        private async Task SelectParty(GetParty? party)
        {
            if (party == null)
            {
                _selectedParty = null;
                _agingAnalysis = null;
                _recentSales = [];
                _recentPurchases = [];
                _partySummary = null;
                _partyStatement = null;
                return;
            }

            // Old details are cleared and the page re-renders at once, so the previous party's
            // data is not shown next to the new party's name while loading.
            var myVersion = ++_selectVersion;
            _selectedParty = party;
            _partyDetailsTab = "profile";
            _partySummary = null;
            _agingAnalysis = null;
            _recentSales = [];
            _recentPurchases = [];
            _partyStatement = null;
            StateHasChanged();

            var partyResponse = await ApiService.GetAsync<ResponseModel<GetParty>>(
                $"api/party/ViewPartyDetail/{party.Id}");

            // A newer selection started during the await, so this one stops before it writes
            // anything.
            if (myVersion != _selectVersion) return;

            if (partyResponse?.IsSuccess == true && partyResponse.Data != null)
                _selectedParty = partyResponse.Data;

            // The three loaders run at the same time. Each gets myVersion so it can drop its
            // result if the selection changes.
            await Task.WhenAll(
                LoadAgingAnalysis(myVersion),
                LoadRecentSales(myVersion),
                LoadPartySummary(myVersion)
            );
        }

        private async Task OpenMobilePartyDetails(GetParty party)
        {
            _showMobileQuickActions = false;
            // The panel opens only after all detail loaders have finished, and always on the
            // profile tab.
            await SelectParty(party);
            _mobileDetailsTab = "profile";
            _isMobilePartyDetailOpen = true;
        }

        private void CloseMobilePartyDetails()
        {
            _isMobilePartyDetailOpen = false;
        }

        private void SetMobileDetailsTab(string tab)
        {
            _mobileDetailsTab = tab;
        }

        /// <summary>
        /// A version of -1 skips the stale-response check, which is for callers that do not come
        /// from SelectParty. The request has no paging parameters.
        /// </summary>
        private async Task LoadPartySummary(int version = -1)
        {
            var party = _selectedParty;
            if (party == null) return;

            if (party.Type == Party.TypeEnum.Supplier)
            {
                var purchaseResponse = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>(
                    $"api/purchase/ViewPurchaseList?partyId={party.Id}");

                if (version >= 0 && version != _selectVersion) return;

                if (purchaseResponse?.IsSuccess == true && purchaseResponse.Data?.Items != null)
                {
                    var purchases = purchaseResponse.Data.Items
                        .Where(p => p.PurchaseType == PurchaseTypeEnum.PurchaseInvoice)
                        .ToList();

                    var totalPurchases = purchases.Sum(p => p.GrandTotal);
                    var totalPaid = purchases.Sum(p => p.PaidAmount);
                    // For suppliers, the party's Balance is used as it is when a party is
                    // selected. The invoice difference is used only when _selectedParty is null.
                    var totalOutstanding = _selectedParty?.Balance ?? (totalPurchases - totalPaid);

                    _partySummary = new SalesSummary
                    {
                        TotalSales = totalPurchases,
                        TotalPaid = totalPaid,
                        TotalOutstanding = totalOutstanding,
                        TotalInvoices = purchases.Count,
                        PaidInvoices = purchases.Count(p => p.PaymentStatus == PaymentStatus.FullyPaid),
                        PendingInvoices = purchases.Count(p => p.PaymentStatus != PaymentStatus.FullyPaid)
                    };
                }
            }
            else
            {
                var salesResponse = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                    $"api/sales/ViewSalesList?partyId={party.Id}");

                if (version >= 0 && version != _selectVersion) return;

                if (salesResponse?.IsSuccess == true && salesResponse.Data?.Items != null)
                {
                    var sales = salesResponse.Data.Items
                        .Where(s => s.SalesType == SalesTypeEnum.TaxInvoice && s.Status != StatusEnum.Cancelled)
                        .ToList();

                    var totalSales = sales.Sum(s => s.GrandTotal);
                    var totalPaid = sales.Sum(s => s.PaidAmount);
                    // For customers, the sign of Balance is flipped. Example: a Balance of -150
                    // gives an outstanding amount of 150.
                    var totalOutstanding = _selectedParty != null ? -_selectedParty.Balance : (totalSales - totalPaid);

                    _partySummary = new SalesSummary
                    {
                        TotalSales = totalSales,
                        TotalPaid = totalPaid,
                        TotalOutstanding = totalOutstanding,
                        TotalInvoices = sales.Count,
                        PaidInvoices = sales.Count(s => s.PaymentStatus == PaymentStatus.FullyPaid || s.PaymentStatus == PaymentStatus.OverPaid),
                        PendingInvoices = sales.Count(s => s.PaymentStatus != PaymentStatus.FullyPaid && s.PaymentStatus != PaymentStatus.OverPaid)
                    };
                }
            }
        }

        /// <summary>
        /// Example: a status of FullyPaid gives "/sales?partyId={id}&amp;paymentStatus=FullyPaid".
        /// The mobile panel is closed first so it is not left open.
        /// </summary>
        private void NavigateToSales(Guid partyId, PaymentStatus? paymentStatus = null)
        {
            _isMobilePartyDetailOpen = false;
            var query = $"partyId={partyId}";
            if (paymentStatus.HasValue)
                query += $"&paymentStatus={paymentStatus}";
            Navigation.NavigateTo($"/sales?{query}");
        }

        private async Task LoadAgingAnalysis(int version = -1)
        {
            var party = _selectedParty;
            if (party == null) return;

            var response = await ApiService.GetAsync<ResponseModel<PartyAgingAnalysis>>(
                $"api/party/ViewPartyAging/{party.Id}");

            if (version >= 0 && version != _selectVersion) return;

            if (response?.IsSuccess == true && response.Data != null)
            {
                _agingAnalysis = response.Data;
            }
        }

        /// <summary>
        /// Asks for the first 10 documents of the party and empties the other party type's list, so
        /// only one list has data. Filtering out cancelled documents, and for suppliers all
        /// non-invoice types, can leave fewer than 10.
        /// </summary>
        private async Task LoadRecentSales(int version = -1)
        {
            var party = _selectedParty;
            if (party == null) return;

            if (party.Type == Party.TypeEnum.Supplier)
            {
                var purchaseResponse = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetPurchase>>>>(
                    $"api/purchase/ViewPurchaseList?page=1&size=10&partyId={party.Id}");

                if (version >= 0 && version != _selectVersion) return;

                _recentSales = [];
                if (purchaseResponse?.IsSuccess == true && purchaseResponse.Data != null)
                {
                    _recentPurchases = (purchaseResponse.Data.Items ?? [])
                        .Where(p => p.PurchaseType == PurchaseTypeEnum.PurchaseInvoice && p.Status != StatusEnum.Cancelled)
                        .ToList();
                }
            }
            else
            {
                var salesResponse = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                    $"api/sales/ViewSalesList?page=1&size=10&partyId={party.Id}");

                if (version >= 0 && version != _selectVersion) return;

                _recentPurchases = [];
                if (salesResponse?.IsSuccess == true && salesResponse.Data != null)
                {
                    // Customers keep every sales type except cancelled ones, unlike the summary,
                    // which counts only tax invoices.
                    _recentSales = (salesResponse.Data.Items ?? [])
                        .Where(s => s.Status != StatusEnum.Cancelled)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Does nothing unless both dates are set. It reads the version without incrementing it, so
        /// changing the party while the request is running makes the response be dropped.
        /// </summary>
        private async Task LoadStatement()
        {
            var party = _selectedParty;
            if (party == null || !_statementFromDate.HasValue || !_statementToDate.HasValue)
                return;

            var myVersion = _selectVersion;
            await RunBusy(async () =>
            {
                var fromDate = _statementFromDate.Value.ToString("yyyy-MM-dd");
                var toDate = _statementToDate.Value.ToString("yyyy-MM-dd");

                var response = await ApiService.GetAsync<ResponseModel<PartyStatement>>(
                    $"api/party/ViewPartyStatement/{party.Id}?fromDate={fromDate}&toDate={toDate}");

                if (myVersion != _selectVersion) return;

                if (response?.IsSuccess == true && response.Data != null)
                    _partyStatement = response.Data;
                else
                    ShowError(response?.Message ?? "Failed to load statement", 2500);
            });
        }

        private async Task FilterByOutstanding(bool isCustomer)
        {
            var key = isCustomer ? "collect" : "pay";
            // Pressing the same button twice turns the filter off. Example: "collect", then
            // customer again gives "", then supplier gives "pay". The view switches to the
            // all-parties tab so both types can match.
            _outstandingFilter = _outstandingFilter == key ? string.Empty : key;
            _currentPage = 1;
            _selectedParty = null;
            _partyTypeTab = "all";
            _activeTabIndex = 2;
            await LoadParties();
        }

        /// <summary>
        /// Autocomplete search. The first call fetches customers without paging and keeps them. The
        /// cache is refilled after SwitchPartyTab clears it, or when an earlier fetch failed or
        /// returned no items. Blank input returns the first PageSize customers. Otherwise the
        /// trimmed term is matched without case against name and email, and with case against
        /// mobile. Cancellation returns an empty result.
        /// </summary>
        private async Task<IEnumerable<GetParty>> SearchCustomers(string? value, CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                if (!_customersCache.Any())
                {
                    var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>(
                        $"api/party/ViewPartiesList?type={(int)Party.TypeEnum.Customer}");
                    token.ThrowIfCancellationRequested();

                    if (response?.IsSuccess == true)
                    {
                        if (response.Data?.Items != null)
                            _customersCache = response.Data.Items;

                    }
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    return _customersCache.Take(PageSize);
                }

                var searchTerm = value.Trim();
                return _customersCache.Where(p =>
                    (!string.IsNullOrWhiteSpace(p.Name) && p.Name.Contains(searchTerm, StringComparison.InvariantCultureIgnoreCase)) ||
                    (!string.IsNullOrWhiteSpace(p.Mobile) && p.Mobile.Contains(searchTerm)) ||
                    (!string.IsNullOrWhiteSpace(p.Email) && p.Email.Contains(searchTerm, StringComparison.InvariantCultureIgnoreCase))
                ).Take(PageSize);
            }
            catch (OperationCanceledException)
            {
                return [];
            }
        }
    }
}
