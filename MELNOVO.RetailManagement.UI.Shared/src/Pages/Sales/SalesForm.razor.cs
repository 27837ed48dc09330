using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    [Authorize]
    [Authorize(Policy = "SalesFeature.Add")]
    [Route("/sales/new")]
    [Route("/sales/{Id:guid}/edit")]
    public partial class SalesForm : BaseComponent
    {
        [Parameter] public Guid? Id { get; set; }
        [Parameter] public SalesTypeEnum? SalesType { get; set; }
        [SupplyParameterFromQuery] public string Type { get; set; }

        [Inject] private IAPIService ApiService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IDialogService Dialogs { get; set; }
        [Inject] private IAuthorizationService AuthorizationService { get; set; }
        [Inject] private IScannerService ScannerService { get; set; }
        [Inject] private IFormFactor FormFactor { get; set; }
        /// <summary>
        /// The form factor must be exactly "Phone", with case counted, for phone-style scanning to
        /// apply.
        /// </summary>
        private bool IsPhoneForScan => string.Equals(FormFactor.GetFormFactor(), "Phone", System.StringComparison.Ordinal);

        private bool _isEdit => Id.HasValue;

        internal static bool LooksLikeMobile(string text)
        {
            var s = text?.Trim();
            // Surrounding whitespace is ignored, and the rest must be at least six characters, all
            // digits. For example, " 987654 " passes, while "12345", "+91987654" and null do not.
            return !string.IsNullOrEmpty(s) && s.Length >= 6 && s.All(char.IsDigit);
        }

        private PartyOption _selectedPartyOption;
        private CreditLimitCheck _creditLimitCheck;
        /// <summary>
        /// This reads and writes straight through to _salesModel.PlaceOfSupply. A null write is
        /// stored as an empty string, and writes are dropped while there is no model.
        /// </summary>
        private string _stateOfSupply
        {
            get => _salesModel?.PlaceOfSupply ?? "";
            set { if (_salesModel != null) _salesModel.PlaceOfSupply = value ?? string.Empty; }
        }
        private decimal _partyBalance;

        private bool _showPartyDropdown;
        private bool _showInvoiceDropdown;
        // Store industry + variant-batch capability flags
        // (drive the conditional breed columns / quick-add panel + Add-button gating).
        private IndustryTypeEnum? _storeIndustry;
        private bool _storeBatchEnabled;
        // Catalog import wiring (globally enabled + permission).
        private bool _canUseCatalog;
        private Guid? _catalogImportingId;
        private GetSales _selectedOriginalInvoice;
        private decimal _subtotal;
        private decimal _totalTax;
        private decimal _finalAmount;
        private SalesTypeEnum? _previousSalesType;
        private Guid? _previousId;
        private CancellationTokenSource _partySearchCts;
        private decimal _originalInvoicePaidAmount;

        protected override async Task OnInitializedAsync()
        {
            // Store settings must load before GetBoolSetting can read the batch/expiry flag below.
            await LoadStoreSettingsAsync(ApiService);
            // Batch / expiry capability drives the Add-button gate.
            _storeBatchEnabled = GetBoolSetting("EnableBatchExpiryTracking");
            _storeIndustry = await StoreIndustryLoader.LoadAsync(ApiService, (await AuthStateTask).User);
            _canUseCatalog = await CatalogApi.CanUseAsync(AuthorizationService, (await AuthStateTask).User);

            // When editing, the sale is not considered loaded until LoadSale has finished.
            if (_isEdit) _salesLoadComplete = false;
            _previousId = Id;

            // For a new sale opened with a type in the URL, OnParametersSetAsync still sees
            // _previousSalesType as null and runs InitializeFormAsync a second time.
            await InitializeFormAsync();
            // Preload the store's barcode index so product-entry scans resolve quickly.
            WarmBarcodeIndexAsync();
        }

        /// <summary>
        /// MudDatePicker fires this with <see langword="null"/> the moment the user
        /// clears the field. Substitute today's business date so the model never holds
        /// a null invoice date.
        /// </summary>
        private async Task OnInvoiceDateChanged(DateTime? date)
        {
            if (date is null)
            {
                _salesModel.InvoiceDate = BusinessClock.Today;     // never submitted to the backend as null
                return;
            }
            _salesModel.InvoiceDate = date.Value;
        }

        // IMPORTANT: Navigating between SalesForm instances (e.g. /sales/{Id}/edit → /sales/new)
        // does NOT re-run OnInitializedAsync — Blazor just sets parameters on the SAME component instance.
        // So any reset logic must live in OnParametersSetAsync, which fires on every parameter change.
        //
        // We Re-Initialize ONLY when the Id or SalesType actually changes — otherwise every incidental
        // OnParametersSetAsync re-run would reset _payment back to defaults and erase whatever
        // the user had typed.
        protected override async Task OnParametersSetAsync()
        {
            var resolved = GetSalesTypeFromParameters();
            if (Id != _previousId)
            {
                _previousId = Id;
                _previousSalesType = resolved;
                if (_isEdit) _salesLoadComplete = false;
                await InitializeFormAsync();
                return;
            }
            // In edit mode the type comes from the loaded sale, so only a change of Id
            // re-initialises. _previousSalesType is updated before the await, so a parameter pass
            // arriving during initialisation sees the type as handled.
            if (!_isEdit && resolved != _previousSalesType)
            {
                _previousSalesType = resolved;
                await InitializeFormAsync();
            }
        }

        private SalesTypeEnum? GetSalesTypeFromParameters()
        {
            // Prefer the strongly-typed route parameter...
            if (SalesType.HasValue) return SalesType.Value;

            // ...with the ?type= query string as a fallback. Accept either the enum's
            // numeric value or its name.
            if (!string.IsNullOrEmpty(Type))
            {
                // Numeric values are checked first, and IsDefined rejects a number that names no
                // enum member.
                if (int.TryParse(Type, out var n) && Enum.IsDefined(typeof(SalesTypeEnum), n))
                    return (SalesTypeEnum)n;
                // Names match case-insensitively, so "creditnote" and "CreditNote" give the same
                // type.
                if (Enum.TryParse<SalesTypeEnum>(Type, ignoreCase: true, out var byName))
                    return byName;
            }

            // Null means no type was requested, and the model's SalesType is left as it stands.
            return null;
        }

        private async Task InitializeFormAsync()
        {
            // Edit: the URL already identifies the invoice, so the type comes from the loaded data.
            if (_isEdit)
            {
                // LoadSale does the mapping. Totals are recalculated after it returns so the grid
                // and summary agree with the loaded lines.
                await LoadSale();
                RecalculateTotals();
                StateHasChanged();
                return;
            }

            // Reuse of the same instance for a new sale means every piece of per-sale state must
            // be reset here. Anything left over would leak into the next sale.
            _selectedPartyOption = null;
            _partySearchText = string.Empty;
            _partyBalance = 0;

            // Reset inline-new-party form state for the new instance
            _newPartyName = string.Empty;
            _newPartyMobile = string.Empty;

            // Reset the per-instance caches — these are populated by SearchProducts/selection.
            _productCache.Clear();
            _productNames.Clear();
            _invoiceSearchCache.Clear();
            _selectedOriginalInvoice = null;
            _originalInvoiceSearchText = string.Empty;
            _originalInvoicePaidAmount = 0;

            // Clear any invoice linked by a previous credit note.
            _salesModel.LinkedInvoiceId = null;

            // Dropdown / search visibility flags
            _showPartyDropdown = false;
            _partySearchResults = new List<GetParty>();
            _activeItemLineIndex = -1;
            _itemSearchTexts.Clear();
            _newItemDrafts.Clear();
            _itemSearchResults = new List<GetProduct>();
            _showInvoiceDropdown = false;
            _invoiceSearchResults = new List<GetSales>();

            // Start the item grid with one blank row so the user lands ready to type.
            _salesModel.SalesDetails = new List<AddSalesDetail>
            {
                new
                AddSalesDetail
                {
                    // Guid.Empty marks the line as having no product chosen yet. The quantity of 1
                    // is the default a cashier most often wants.
                    ProductId = Guid.Empty,
                    Quantity = 1,
                    UnitPrice = 0,
                    TaxRate = 0,
                    DiscountPercentage = 0
                }
            };

            _salesModel.PaymentHistory = new List<SalesPaymentHistoryDTO>();
            // A fresh sale starts as fully paid. LoadSale sets this from the stored payment status
            // when editing.
            _salesModel.IsFullyPaid = true;

            // Seed to today's server business date.
            _salesModel.InvoiceDate = BusinessClock.Today;

            await LoadParties();

            // Honour the URL type in the new-sale case too, so /sales/new?type=2 produces a
            // Credit Note without the user having to pick it.
            var urlType = GetSalesTypeFromParameters();
            // The type must be set before LoadInvoiceSettings, which picks the number series from
            // _salesModel.SalesType. With no URL type, the model keeps whatever type it already
            // holds.
            if (urlType.HasValue)
                _salesModel.SalesType = urlType.Value;

            // Initialize payment with default values
            _payment = new SalesPaymentHistoryDTO
            {
                PaymentType = Domain.PaymentType.IN,
                PaymentMode = PaymentMode.Cash,
                PaymentDate = DateTime.UtcNow,
                Amount = 0
            };

            // Load invoice settings for auto-generated invoice number
            await LoadInvoiceSettings();

            // GST: default Place of Supply to the OUTLET's own state (seller's state),
            // overridden once a party is selected. Intra-state by default.
            await SetDefaultPlaceOfSupply();

            RecalculateTotals();
            StateHasChanged();
        }

        /// <summary>
        /// Pre-fill Place of Supply with the outlet (seller) state pulled from the
        /// current store's profile, so a fresh sale is intra-state by default.
        /// </summary>
        private async Task SetDefaultPlaceOfSupply()
        {
            try
            {
                var authState = await AuthStateTask;
                var storeIdStr = authState.User?.FindFirst("StoreId")?.Value;
                // Without a parsable StoreId claim the place of supply and seller state are left
                // untouched.
                if (!Guid.TryParse(storeIdStr, out var storeId)) return;

                var resp = await ApiService.GetAsync<ResponseModel<GetStore>>($"api/store/ViewStoreDetail/{storeId}");
                // A failed or empty store lookup leaves the defaults as they were. Any exception
                // is swallowed below because the form works without a default.
                if (resp?.IsSuccess != true || resp.Data == null) return;

                // Derive the seller state code from the stored state code or the GSTIN.
                _storeGstin = resp.Data.GSTIN ?? string.Empty;
                _storeStateCode = GSTHelper.ResolveSellerStateCode(
                    resp.Data.StateCode, string.Empty, _storeGstin);

                // This also records _storeStateCode, which ApplyPlaceOfSupplyForParty later uses
                // as the walk-in fallback. The fallback only works once this has run.
                ApplyPlaceOfSupplyFromStateCode(_storeStateCode);
            }
            catch { /* non-critical */ }
        }

        /// <summary>
        /// GST: Place of Supply follows the BILLED party — the party's own state is the
        /// default declared state. Walk-in / unknown-state parties fall back to the
        /// seller/outlet state (intra-state) so a walk-in bill doesn't suddenly become
        /// inter-state via a stale value carried over from the previously selected party.
        /// The result is still user-editable after the auto-fill.
        /// </summary>
        private void ApplyPlaceOfSupplyForParty(GetParty party)
        {
            // The party state comes from its state code or, failing that, from its GSTIN.
            var partyState = GSTHelper.ResolvePartyStateCode(party.StateCode, party.GSTIN);
            if (!string.IsNullOrWhiteSpace(partyState))
            {
                ApplyPlaceOfSupplyFromStateCode(partyState);
                return;
            }

            // Walk-in / unknown-state party: default to the seller's own state so the
            // bill stays intra-state instead of inheriting the previous party's value.
            ApplyPlaceOfSupplyFromStateCode(_storeStateCode);
        }

        /// <summary>Maps a resolved 2-digit state code onto the Place of Supply field (if valid).</summary>
        private void ApplyPlaceOfSupplyFromStateCode(string stateCode)
        {
            var formatted = GSTHelper.FormatPlaceOfSupplyValue(stateCode);
            // A blank formatted value leaves the current place of supply unchanged, so an
            // unrecognised code never wipes it.
            if (!string.IsNullOrWhiteSpace(formatted))
                _stateOfSupply = formatted;
        }

        private async Task LoadInvoiceSettings()
        {
            try
            {
                // Get store ID from current authenticated user
                var authState = await AuthStateTask;
                var storeIdStr = authState.User?.FindFirst("StoreId")?.Value;
                
                // Without a StoreId claim, the previously shown prefix and number stay on screen.
                if (!Guid.TryParse(storeIdStr, out var storeId))
                {
                    return;
                }

                // Proforma invoices and credit notes each have their own number series;
                // everything else uses the sales series.
                var sequenceType = _salesModel.SalesType switch
                {
                    SalesTypeEnum.Proforma   => SequenceTypeEnum.ProformaInvoice,
                    SalesTypeEnum.CreditNote => SequenceTypeEnum.CreditNote,
                    _                        => SequenceTypeEnum.SaleInvoice
                };

                // Preview (not take) — opening this form does not reserve a number.
                // fresh=true busts the response cache so a second sale doesn't preview
                // the same number as the first.
                var response = await ApiService.GetAsync<ResponseModel<string>>($"api/sequence/ViewPreview/{storeId}/{sequenceType}?fresh=true");
                
                // A failed or blank preview falls back to "INV-00001", which splits into the same
                // "INV-" and "00001" that the catch block sets.
                var invoice = response?.IsSuccess == true && !string.IsNullOrWhiteSpace(response.Data) 
                    ? response.Data.Trim() 
                    : "INV-00001";
                
                // The split happens at the last dash, and the prefix keeps that dash. For example,
                // "CN-A-0042" gives prefix "CN-A-" and number "0042".
                var lastDash = invoice.LastIndexOf('-');
                // A dash at either end does not count as a separator, so "-12" or "ABC-" become
                // the whole number with an empty prefix.
                if (lastDash > 0 && lastDash < invoice.Length - 1)
                {
                    _invoicePrefix = invoice.Substring(0, lastDash + 1);
                    _invoiceNumber = invoice.Substring(lastDash + 1);
                }
                else
                {
                    _invoicePrefix = string.Empty;
                    _invoiceNumber = invoice;
                }
            }
            catch
            {
                // Fallback to default
                _invoicePrefix = "INV-";
                _invoiceNumber = "00001";
            }
        }

        private string GetPageTitle() => _salesModel.SalesType switch
        {
            SalesTypeEnum.TaxInvoice => _isEdit ? "Edit Sale" : "New Sale",
            SalesTypeEnum.Proforma => _isEdit ? "Edit Proforma Invoice" : "New Proforma Invoice",
            SalesTypeEnum.CreditNote => _isEdit ? "Edit Credit Note" : "New Credit Note",
            _ => _isEdit ? "Edit Sale" : "New Sale"
        };

        private string GetDocumentTitle() => _salesModel.SalesType switch
        {
            SalesTypeEnum.TaxInvoice => "Sale",
            SalesTypeEnum.Proforma => "Proforma Invoice",
            SalesTypeEnum.CreditNote => "Credit Note / Sales Return",
            _ => "Sale"
        };

        private string GetInvoiceNumberLabel() =>
            _salesModel.SalesType == SalesTypeEnum.CreditNote ? "Return No." : "Invoice Number";

        private string GetInvoiceDateLabel() =>
            _salesModel.SalesType == SalesTypeEnum.CreditNote ? "Return Date" : "Invoice Date";

        private string GetPaymentLabel() =>
            _salesModel.SalesType == SalesTypeEnum.CreditNote ? "Refund Amount" : "Received";

        // For a credit note the Received box carries the refund (cash). The remainder of
        // the CN is adjusted against the party's outstanding balance:
        // AdjustedToBalance = max(0, FinalAmount − Received).
        private decimal GetCnAdjustedToBalance() => Math.Max(0, _finalAmount - _payment.Amount);

        // Display only — for a credit note linked to an invoice, the amount still due
        // on that invoice.
        private decimal GetCnOriginalInvoiceDue()
        {
            // With no linked invoice there is nothing due to show.
            if (_selectedOriginalInvoice is null)
                return 0;
            // A negative remaining amount, as on an overpaid invoice, shows as 0.
            return Math.Max(0, _selectedOriginalInvoice.RemainingAmount());
        }

        /// <summary>
        /// Example: a final amount of 1000 with a refund of 300 adjusts 700. Against an invoice due
        /// of 500 this nets to 200. A due of 900 would net to −200.
        /// </summary>
        private decimal GetCnNetBalanceAdjustment() =>
            GetCnAdjustedToBalance() - GetCnOriginalInvoiceDue();

        private async Task LoadSale()
        {
            if (!Id.HasValue)
                return;

            try
            {
                var response = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/sales/ViewSalesDetail/{Id}");
                if (response?.IsSuccess == true && response.Data != null)
                {
                    var sale = response.Data;

                    // A credit note already issued to a customer cannot be edited
                    // (cancel-and-reissue only), so refuse here with a clear message.
                    if (sale.SalesType == SalesTypeEnum.CreditNote)
                    {
                        // The finally block still marks the load complete on this early return.
                        ShowError("Credit notes cannot be edited. Cancel this credit note and create a new one if needed.", 2500);
                        Navigation.NavigateTo("/sales");
                        return;
                    }

                    // Map basic info
                    _salesModel.PartyId = sale.PartyId;
                    _salesModel.InvoiceDate = sale.InvoiceDate;
                    _salesModel.SalesType = sale.SalesType;
                    _salesModel.AdditionalDiscount = sale.AdditionalDiscount;
                    _salesModel.ApplyRoundOff = sale.ApplyRoundOff;
                    _salesModel.Notes = sale.Notes;
                    // A null place of supply is stored as an empty string.
                    _salesModel.PlaceOfSupply = sale.PlaceOfSupply ?? string.Empty;

                    // Parse invoice number
                    if (!string.IsNullOrWhiteSpace(sale.InvoiceNo))
                    {
                        // This uses the same last-dash split as LoadInvoiceSettings. A blank
                        // InvoiceNo keeps the prefix and number already shown.
                        var invoice = sale.InvoiceNo.Trim();
                        var lastDash = invoice.LastIndexOf('-');
                        if (lastDash > 0 && lastDash < invoice.Length - 1)
                        {
                            _invoicePrefix = invoice.Substring(0, lastDash + 1);
                            _invoiceNumber = invoice.Substring(lastDash + 1);
                        }
                        else
                        {
                            _invoicePrefix = string.Empty;
                            _invoiceNumber = invoice;
                        }
                    }

                    // Load parties and set selected
                    await LoadParties();
                    // The party is looked up only in the first page returned by LoadParties. When
                    // it is not there, the field text is built from the sale's own party data.
                    var selectedParty = _parties.FirstOrDefault(p => p.Id == sale.PartyId);
                    if (selectedParty != null)
                    {
                        _selectedPartyOption = new PartyOption { Party = selectedParty };
                        _partySearchText = string.IsNullOrWhiteSpace(selectedParty.Name)
                            ? Helpers.Helpers.FormatMobileWithCountryCode(selectedParty.CountryCode, selectedParty.Mobile ?? string.Empty)
                            : selectedParty.Name;
                    }
                    else
                    {
                        // The name is shown if present, then the formatted mobile. If both are
                        // blank, the field ends up empty.
                        _partySearchText = string.IsNullOrWhiteSpace(sale.Party?.Name)
                            ? string.IsNullOrWhiteSpace(sale.Party?.Mobile)
                                ? sale.Party?.Name ?? string.Empty
                                : Helpers.Helpers.FormatMobileWithCountryCode(sale.Party?.CountryCode, sale.Party.Mobile)
                            : sale.Party.Name;
                    }

                    // Load sale details
                    _salesModel.SalesDetails = sale.SalesDetails != null
                        ? sale.SalesDetails.Select(d => new AddSalesDetail
                        {
                            ProductId = d.ProductId,
                            ProductName = d.ProductName,
                            HSNCode = d.HSNCode,
                            Quantity = d.Quantity,
                            UnitPrice = d.UnitPrice,
                            TaxRate = d.TaxRate,
                            TaxAmount = d.TaxAmount,
                            LineTotal = d.LineTotal,
                            DiscountPercentage = d.DiscountPercentage,
                            EntryUnit = d.EntryUnit,
                            ConversionToBase = d.ConversionToBase,
                            BatchId = d.BatchId
                        }).ToList()
                        : new List<AddSalesDetail>();

                    // Hydrate the display-name cache so existing lines render their product
                    // names instead of "Product not selected".
                    var productsById = await ProductPicker.GetByIdsAsync(
                        ApiService, _salesModel.SalesDetails.Select(d => d.ProductId));

                    // The caches are cleared only after the lookup returns, then rebuilt from the
                    // loaded lines. Search texts are keyed by the line object itself.
                    _productCache.Clear();
                    _productNames.Clear();
                    _itemSearchTexts.Clear();
                    _newItemDrafts.Clear();
                    // Pre-seed each row's search text with the row's product name.
                    foreach (var detail in _salesModel.SalesDetails)
                    {
                        // Lines whose product is not returned by the lookup fall through to their
                        // saved ProductName.
                        if (productsById.TryGetValue(detail.ProductId, out var product))
                        {
                            _productCache[detail.ProductId] = product;
                            _productNames[detail.ProductId] = product.ProductName;
                            _itemSearchTexts[detail] = product.ProductName;

                            // A SERVICE row has no physical unit — clear the entry unit
                            // and reset the conversion so it round-trips cleanly.
                            if (product.ItemType == ItemTypeEnum.Service)
                            {
                                // This overrides whatever unit and conversion were stored on the
                                // line.
                                detail.EntryUnit = null;
                                detail.ConversionToBase = 1;
                            }
                        }
                        else
                        {
                            // Product deleted or unavailable — render the saved row name so the
                            // line still shows *something* in the autocomplete field.
                            _itemSearchTexts[detail] = detail.ProductName ?? string.Empty;
                        }
                    }
                    
                    // Load payment history
                    if (sale.PaymentHistory != null && sale.PaymentHistory.Any())
                    {
                        // Only the first history entry fills the payment box. The full history is
                        // still kept on the model.
                        var lastPayment = sale.PaymentHistory.First();
                        _payment.Amount = lastPayment.Amount;
                        _payment.PaymentMode = lastPayment.PaymentMode;
                        _payment.PaymentDate = lastPayment.PaymentDate;
                        _payment.Note = lastPayment.Note;
                        _payment.PaymentType = lastPayment.PaymentType;
                        _salesModel.PaymentHistory = sale.PaymentHistory;
                    }
                    else
                    {
                        _salesModel.PaymentHistory = new List<SalesPaymentHistoryDTO>();
                    }

                    // Set payment status
                    _salesModel.IsFullyPaid = sale.PaymentStatus == PaymentStatus.FullyPaid;
                    
                    RecalculateTotals();
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to load sales invoice", 2500);
                }
            }
            catch (Exception ex)
            {
                ShowError($"Error loading sales: {ex.Message}", 2500);
            }
            finally
            {
                // This runs on success, failure, exception and the credit-note redirect alike, so
                // the form never waits forever for the load.
                _salesLoadComplete = true;
                StateHasChanged();
            }
        }

        private async Task LoadParties(string searchTerm = null)
        {
            // A null result signals failure, and the current list is kept rather than cleared.
            var fetched = await FetchPartiesAsync(searchTerm);
            if (fetched != null)
                _parties = fetched;
        }

        /// <summary>
        /// Query the party endpoint without side-effects. A non-empty
        /// <paramref name="searchTerm"/> is passed as <c>searchTerm</c> so the backend
        /// filters the list. Returns null on error so the caller can decide
        /// whether to clear its state.
        /// </summary>
        private async Task<List<GetParty>> FetchPartiesAsync(string searchTerm)
        {
            // Only the first page of type 0 parties is fetched. The search term is trimmed and
            // escaped, so "A&B" is sent as "A%26B".
            var url = "api/party/ViewPartiesList?page=1&type=0";
            if (!string.IsNullOrWhiteSpace(searchTerm))
                url += "&searchTerm=" + Uri.EscapeDataString(searchTerm.Trim());

            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>(url);
            // Null covers both a failed call and a missing payload.
            return response?.IsSuccess == true ? response.Data?.Items : null;
        }

        public override async ValueTask DisposeAsync()
        {
            // Cancel any pending remote party fetch so a stale response from a
            // navigated-away page can't overwrite _parties on the unmounted instance.
            _partySearchCts?.Cancel();
            _partySearchCts?.Dispose();
            _partySearchCts = null;
            _itemSearch.Cancel();

            await base.DisposeAsync();
        }

        /// <summary>
        /// Load the party list if it hasn't been loaded yet. LoadParties keeps the
        /// existing list when the fetch fails.
        /// </summary>
        private async Task EnsurePartiesLoadedAsync()
        {
            // An empty list, whether never loaded or loaded with no parties, triggers a fetch on
            // every call.
            if (!_parties.Any())
                await LoadParties();
        }

        // --- Party search combobox handlers (custom dropdown).

        private async Task OnPartyFocusAsync()
        {
            await EnsurePartiesLoadedAsync();
            FilterParties(_partySearchText);
            _showPartyDropdown = true;
            StateHasChanged();
        }

        private async Task OnPartyBlurAsync()
        {
            // Delay so a click on a dropdown row still registers before the list closes.
            await Task.Delay(150);
            _showPartyDropdown = false;
            StateHasChanged();
        }

        private async Task OnPartyInputChangedAsync(ChangeEventArgs e)
        {
            var term = e.Value?.ToString() ?? string.Empty;
            _partySearchText = term;

            if (!_parties.Any())
                await EnsurePartiesLoadedAsync();

            // Local filtering gives instant results. The remote search is not awaited, so typing
            // is never blocked and its results arrive later.
            FilterParties(term);
            _ = OnPartySearchChanged(term);
            _showPartyDropdown = true;

            // Typing away from a previously selected party clears the selection so the
            // form doesn't keep submitting the old PartyId with a fresh typed name.
            if (_selectedPartyOption?.Party != null
                && !string.Equals(term, _selectedPartyOption.Party.Name, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(term, _selectedPartyOption.Party.Mobile, StringComparison.OrdinalIgnoreCase))
            {
                _selectedPartyOption = null;
                // Guid.Empty means no party. The balance and credit-limit check belong to the
                // dropped party and are reset with it.
                _salesModel.PartyId = Guid.Empty;
                _partyBalance = 0;
                _creditLimitCheck = null;
            }

            StateHasChanged();
        }

        private void FilterParties(string term)
        {
            if (string.IsNullOrWhiteSpace(term))
            {
                // A blank term shows the first 15 loaded parties.
                _partySearchResults = _parties.Take(15).ToList();
                return;
            }

            // A match in the name, mobile or email counts, null fields never match, and at most 15
            // results are shown.
            _partySearchResults = _parties
                .Where(p =>
                    (p.Name?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (p.Mobile?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (p.Email?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false))
                .Take(15)
                .ToList();
        }

        /// <summary>Pick a party from the custom dropdown into the search field.</summary>
        private async Task SelectPartyFromDropdown(GetParty party)
        {
            // The list is closed before the awaited selection work, so it hides even while that
            // work runs.
            _showPartyDropdown = false;
            await OnPartyOptionChanged(new PartyOption { Party = party });
        }

        /// <summary>Commit the typed value as a brand-new party through the inline-create path.</summary>
        private async Task SelectNewPartyFromDropdown(string typed)
        {
            _showPartyDropdown = false;
            // Setting Input rather than Party is what routes this to creating a new party.
            await OnPartyOptionChanged(new PartyOption { Input = typed });
        }
    }
}
