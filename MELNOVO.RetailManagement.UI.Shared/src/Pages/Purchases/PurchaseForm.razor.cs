/*
 * Sets up and keeps in step the state of a form for creating or editing purchase documents, with
 * the document type taken from a route value or query text, plus supplier picking, bill numbering
 * and place of supply. Start-up loads store settings and user flags, records the resolved purchase
 * type, then calls InitializeFormAsync. That method either loads a saved record through
 * LoadPurchase when an Id is present, or resets every search, cache and line field for a new
 * document, fetches a number preview and defaults the place of supply. OnParametersSetAsync
 * repeats that reset only for a new document whose type parameter changed. After either path
 * totals are recalculated and the pending payment amount is synced to or capped by the final
 * amount. The supplier typing, focus and blur handlers share the party list, search text and
 * dropdown flags, and disposal cancels pending supplier and item searches.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;
using System.Net.Http.Json;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases;

/// <summary>
/// Create or edit purchase bills, purchase orders, purchase returns, and debit notes with matching fields and payments.
/// </summary>
[Authorize]
[Authorize(Policy = "PurchaseFeature.Add")]
[Route("/purchases/new")]
[Route("/purchases/{Id:guid}/edit")]
public partial class PurchaseForm : BaseComponent
{
    #region Parameters

    /// <summary>
    /// Purchase ID - when provided, the form is in edit mode
    /// </summary>
    [Parameter]
    public Guid? Id { get; set; }

    /// <summary>
    /// Document type for new records (from route)
    /// </summary>
    [Parameter]
    public PurchaseTypeEnum? PurchaseType { get; set; }

    /// <summary>
    /// Document type for new records (from query string: 0=Order, 1=Bill, 2=Return, 3=DebitNote)
    /// </summary>
    [SupplyParameterFromQuery]
    public string? Type { get; set; }

    #endregion

    #region Properties

    /// <summary>
    /// Used for every server call here: store details, number previews, purchase detail and the
    /// party list.
    /// </summary>
    [Inject]
    private IAPIService ApiService { get; set; } = default!;

    /// <summary>
    /// Used to leave the form when an edit is opened on a return or debit note.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IDialogService Dialogs { get; set; } = default!;

    /// <summary>
    /// Passed to the catalog check at start-up to decide _canUseCatalog for the signed-in user.
    /// </summary>
    [Inject]
    private IAuthorizationService AuthorizationService { get; set; } = default!;

    /// <summary>
    /// Edit mode depends only on the route Id; while it is true, type changes from parameters never
    /// reset the form.
    /// </summary>
    private bool _isEdit => Id.HasValue;

    // Supplier selection state
    private GetParty? _selectedParty;
    /// <summary>
    /// Set by SelectNewSupplierFromDropdown to enter create-supplier mode, and cleared whenever the
    /// supplier text is edited.
    /// </summary>
    private bool _isNewSupplier;
    /// <summary>
    /// Opened on focus and on input, closed after a short delay on blur and when create-supplier
    /// mode is chosen.
    /// </summary>
    private bool _showSupplierDropdown;
    /// <summary>
    /// Reset to closed, along with its result lists, whenever a new document is initialised.
    /// </summary>
    private bool _showInvoiceDropdown;

    // Linked original-invoice state (for Purchase Return / Debit Note against a purchase bill).
    private GetPurchase? _selectedOriginalPurchase;
    /// <summary>
    /// Reset to zero for each new document, together with the linked original invoice and its
    /// quantities.
    /// </summary>
    private decimal _originalInvoicePaidAmount;


    // Supplier balance
    private decimal _partyBalance = 0;

    // Store batch expiry tracking flag
    private bool _storeBatchEnabled;
    /// <summary>
    /// Loaded once at start-up for the signed-in user.
    /// </summary>
    private IndustryTypeEnum? _storeIndustry;
    private bool _canUseCatalog;
    private Guid? _catalogImportingId;

    // Totals
    private decimal _subtotal = 0;
    private decimal _totalTax = 0;
    /// <summary>
    /// Target for the pending payment amount: it follows this value when fully paid, and otherwise
    /// this value caps it.
    /// </summary>
    private decimal _finalAmount = 0;
    private bool _paymentAmountManuallySet;
    /// <summary>
    /// Purchase type the form was last initialised for; a re-render with the same type keeps the
    /// user's entries.
    /// </summary>
    private PurchaseTypeEnum? _previousPurchaseType;

    /// <summary>
    /// Cancellation source for a supplier search; disposal cancels and releases it.
    /// </summary>
    private CancellationTokenSource? _supplierSearchCts;

    private bool _batchTyping;

    /// <summary>
    /// Reads and writes straight through to the model's PlaceOfSupply; reads give empty text when
    /// the model is null, and writes are dropped then.
    /// </summary>
    private string _stateOfSupply
    {
        get => _purchaseModel?.PlaceOfSupply ?? "";
        set
        {
            if (_purchaseModel is not null)
            {
                // A null value is stored as empty text.
                _purchaseModel.PlaceOfSupply = value ?? string.Empty;
            }
        }
    }

    #endregion

    #region Lifecycle Methods

    protected override async Task OnInitializedAsync()
    {
        // Store settings must be loaded before GetBoolSetting can read the batch expiry flag,
        // which is false when the setting is absent.
        await LoadStoreSettingsAsync(ApiService);
        _storeBatchEnabled = GetBoolSetting("EnableBatchExpiryTracking", false);
        // Both helpers take the same user from the awaited authentication state.
        _storeIndustry = await Helpers.StoreIndustryLoader.LoadAsync(ApiService, (await AuthStateTask).User);
        _canUseCatalog = await Helpers.CatalogApi.CanUseAsync(AuthorizationService, (await AuthStateTask).User);
        // The type this start-up initializes for, so OnParametersSetAsync does not start the form again.
        _previousPurchaseType = GetPurchaseTypeFromParameters();
        await InitializeFormAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // For a new document, moving from ?Type=0 to ?Type=1 changes the resolved type, so the
        // form is reset and a fresh number fetched; in edit mode the loaded record's type stands
        // and nothing is reset.
        var purchaseType = GetPurchaseTypeFromParameters();

        if (!_isEdit &&
            purchaseType != _previousPurchaseType)
        {
            _previousPurchaseType = purchaseType;
            await InitializeFormAsync();
        }
    }

    /// <summary>
    /// Get purchase type from route parameter or query string
    /// </summary>
    private PurchaseTypeEnum? GetPurchaseTypeFromParameters()
    {
        // A route value takes precedence over the query string.
        if (PurchaseType.HasValue)
        {
            return PurchaseType.Value;
        }

        if (!string.IsNullOrEmpty(Type))
        {
            // Numeric text is accepted by this branch only when it is a defined enum value.
            if (int.TryParse(Type, out var typeInt) && Enum.IsDefined(typeof(PurchaseTypeEnum), typeInt))
            {
                return (PurchaseTypeEnum)typeInt;
            }

            // Name matching ignores case, so "debitnote" resolves to DebitNote.
            if (Enum.TryParse<PurchaseTypeEnum>(Type, true, out var typeEnum))
            {
                return typeEnum;
            }
        }

        // Null leaves the model's current purchase type unchanged during initialisation.
        return null;
    }

    /// <summary>
    /// Initialize form based on mode (add or edit)
    /// </summary>
    private async Task InitializeFormAsync()
    {
        if (_isEdit)
        {
            await LoadPurchase();
        }
        else
        {
            // Clear supplier, linked-invoice, item-search and product state so nothing from the
            // previous document carries into the new one.
            _selectedParty = null;
            _supplierSearchText = string.Empty;
            _showSupplierDropdown = false;
            _supplierSearchResults = new List<GetParty>();
            _showInvoiceDropdown = false;
            _invoiceSearchResults = new List<GetPurchase>();
            _invoiceSearchCache = new List<GetPurchase>();
            _selectedOriginalPurchase = null;
            _originalInvoiceSearchText = string.Empty;
            _originalInvoiceQuantities.Clear();
            _originalInvoicePaidAmount = 0;
            _purchaseModel.LinkedPurchaseId = null;
            _activeItemLineIndex = -1;
            _itemSearchResults = new List<GetProduct>();
            _productCache.Clear();
            _productNames.Clear();
            _productBatchCache.Clear();
            _newItemDrafts.Clear();
            _priceTyped.Clear();
            // A new document starts with one blank line: quantity 1, zero price, tax and discount,
            // and no batches.
            _purchaseModel.PurchaseDetails = new List<AddPurchaseDetail> { new() { ProductId = Guid.Empty, Quantity = 1, UnitPrice = 0, TaxRate = 0, DiscountPercentage = 0, Batches = null } };
            _purchaseModel.PaymentHistory = new List<PurchasePaymentHistoryDTO>();
            _purchaseModel.IsFullyPaid = true; // default: fully paid until user picks otherwise
            _purchaseModel.InvoiceDate = BusinessClock.Today;

            // The type must be set before LoadBillSettings, which picks the number sequence from
            // it.
            var purchaseType = GetPurchaseTypeFromParameters();
            if (purchaseType.HasValue)
            {
                _purchaseModel.PurchaseType = purchaseType.Value;
            }

            await LoadBillSettings();
            // Runs after numbering; it also fills the store GSTIN and state code used later when a
            // supplier has no state on file.
            await SetDefaultPlaceOfSupply();
        }

        // Totals are recalculated first because both branches below compare against _finalAmount.
        RecalculateTotals();
        // Fully Paid chip is on => keep the "amount to be recorded" in sync with the new total.
        if (_purchaseModel.IsFullyPaid)
        {
            _payment.Amount = _finalAmount;
        }
        else if (_payment.Amount > _finalAmount)
        {
            // Clamp the payment amount to the new total.
            _payment.Amount = _finalAmount;
        }

        // Re-render, since this also runs from parameter changes after the first render.
        StateHasChanged();
    }

    private async Task OnInvoiceDateChanged(DateTime? date)
    {
        // Clearing the date picker falls back to today from BusinessClock instead of leaving the
        // date empty.
        if (!date.HasValue)
        {
            _purchaseModel.InvoiceDate = BusinessClock.Today;
            return;
        }

        _purchaseModel.InvoiceDate = date.Value;
    }

    /// <summary>
    /// Default the Place of Supply to the store's own state (state of origin),
    /// formatted as "StateName (Code)".
    /// </summary>
    private async Task SetDefaultPlaceOfSupply()
    {
        // Any failure leaves the place of supply and store GSTIN fields as they were.
        try
        {
            var authState = await AuthStateTask;
            var storeIdClaim = authState.User?.FindFirst("StoreId")?.Value;

            // Without a parseable StoreId claim no default is applied.
            if (!Guid.TryParse(storeIdClaim, out var storeId))
            {
                return;
            }

            var response = await ApiService.GetAsync<ResponseModel<GetStore>>($"api/store/ViewStoreDetail/{storeId}");
            if (response?.IsSuccess != true || response.Data == null)
            {
                return;
            }

            _storeGstin = response.Data.GSTIN ?? string.Empty;
            // The seller state code is resolved from the store's state code and GSTIN, then
            // formatted into the place of supply.
            _storeStateCode = GSTHelper.ResolveSellerStateCode(response.Data.StateCode, string.Empty, _storeGstin);
            ApplyPlaceOfSupplyFromStateCode(_storeStateCode);
        }
        catch
        {
            // Non-fatal.
        }
    }

    /// <summary>
    /// Default the Place of Supply to the supplier party's state. Falls back
    /// to the store's own state when the party has no GSTIN or state code on file.
    /// </summary>
    private void ApplyPlaceOfSupplyForParty(GetParty party)
    {
        // The supplier's state comes from its state code or, failing that, its GSTIN.
        var partyStateCode = GSTHelper.ResolvePartyStateCode(party.StateCode, party.GSTIN);

        if (!string.IsNullOrWhiteSpace(partyStateCode))
        {
            ApplyPlaceOfSupplyFromStateCode(partyStateCode);
            return;
        }

        // An empty _storeStateCode here formats to nothing, so the current place of supply is
        // kept.
        ApplyPlaceOfSupplyFromStateCode(_storeStateCode);
    }

    /// <summary>
    /// Apply a derived state code to the Place of Supply, formatted as "Name (Code)".
    /// </summary>
    private void ApplyPlaceOfSupplyFromStateCode(string stateCode)
    {
        var formatted = GSTHelper.FormatPlaceOfSupplyValue(stateCode);
        // An empty formatted value leaves the existing place of supply untouched rather than
        // clearing it.
        if (string.IsNullOrWhiteSpace(formatted))
        {
            return;
        }

        _stateOfSupply = formatted;
    }

    private async Task LoadBillSettings()
    {
        try
        {
            var authState = await AuthStateTask;
            var storeIdClaim = authState.User?.FindFirst("StoreId")?.Value;

            if (Guid.TryParse(storeIdClaim, out var storeId))
            {
                // Bills and any type not listed use the purchase invoice sequence.
                var sequenceType = _purchaseModel.PurchaseType switch
                {
                    PurchaseTypeEnum.PurchaseOrder => SequenceTypeEnum.PurchaseOrder,
                    PurchaseTypeEnum.PurchaseReturn => SequenceTypeEnum.PurchaseReturn,
                    PurchaseTypeEnum.DebitNote => SequenceTypeEnum.DebitNote,
                    _ => SequenceTypeEnum.PurchaseInvoice
                };

                // If the preview call fails or returns blank text, "PUR-00001" is split instead.
                var previewResponse = await ApiService.GetAsync<ResponseModel<string>>($"api/sequence/ViewPreview/{storeId}/{sequenceType}?fresh=true");
                var fullNumber = previewResponse?.IsSuccess == true && !string.IsNullOrWhiteSpace(previewResponse.Data)
                    ? previewResponse.Data.Trim()
                    : "PUR-00001";

                // Split at the last dash: "PUR-00042" gives prefix "PUR-" and number "00042"; no
                // dash, or a dash at the first or last position, leaves the prefix empty and the
                // whole text as the number.
                var dashIndex = fullNumber.LastIndexOf('-');
                if (dashIndex > 0 && dashIndex < fullNumber.Length - 1)
                {
                    _billPrefix = fullNumber.Substring(0, dashIndex + 1);
                    _billNumber = fullNumber.Substring(dashIndex + 1);
                }
                else
                {
                    _billPrefix = string.Empty;
                    _billNumber = fullNumber;
                }
            }
        }
        catch
        {
            // Non-fatal.
        }
    }

    /// <summary>
    /// Unknown types fall back to the generic purchase titles.
    /// </summary>
    private string GetPageTitle()
    {
        return _purchaseModel.PurchaseType switch
        {
            PurchaseTypeEnum.PurchaseInvoice => _isEdit ? "Edit Purchase" : "New Purchase",
            PurchaseTypeEnum.PurchaseOrder => _isEdit ? "Edit Purchase Order" : "New Purchase Order",
            PurchaseTypeEnum.PurchaseReturn => _isEdit ? "Edit Purchase Return" : "New Purchase Return",
            PurchaseTypeEnum.DebitNote => _isEdit ? "Edit Debit Note" : "New Debit Note",
            _ => _isEdit ? "Edit Purchase" : "New Purchase"
        };
    }

    private string GetDocumentTitle()
    {
        return _purchaseModel.PurchaseType switch
        {
            PurchaseTypeEnum.PurchaseInvoice => "Purchase",
            PurchaseTypeEnum.PurchaseOrder => "Purchase Order",
            PurchaseTypeEnum.PurchaseReturn => "Purchase Return",
            PurchaseTypeEnum.DebitNote => "Debit Note",
            _ => "Purchase"
        };
    }

    /// <summary>
    /// Returns and debit notes get their own label; orders and bills share "Bill Number".
    /// </summary>
    private string GetBillNumberLabel()
    {
        return _purchaseModel.PurchaseType switch
        {
            PurchaseTypeEnum.PurchaseReturn => "Return No.",
            PurchaseTypeEnum.DebitNote => "Debit Note No.",
            _ => "Bill Number"
        };
    }

    private string GetBillDateLabel()
    {
        return _purchaseModel.PurchaseType switch
        {
            PurchaseTypeEnum.PurchaseReturn => "Date",
            PurchaseTypeEnum.DebitNote => "Date",
            _ => "Bill Date"
        };
    }

    private async Task LoadPurchase()
    {
        if (!Id.HasValue) return;

        try
        {
            var response = await ApiService.GetAsync<ResponseModel<GetPurchase>>($"api/purchase/ViewPurchaseDetail/{Id}");
            if (response?.IsSuccess == true && response.Data != null)
            {
                var purchase = response.Data;

                // Returns and debit notes cannot be edited: an error is shown and the user is sent
                // back to the list before any field is copied.
                if (purchase.PurchaseType == PurchaseTypeEnum.PurchaseReturn || purchase.PurchaseType == PurchaseTypeEnum.DebitNote)
                {
                    ShowError("Purchase returns/debit notes cannot be edited. Cancel this document and create a new one if needed.", 2500);
                    Navigation.NavigateTo("/purchases", forceLoad: false);

                    return;
                }


                _purchaseModel.PartyId = purchase.PartyId;


                _purchaseModel.InvoiceDate = purchase.InvoiceDate;
                _purchaseModel.PurchaseType = purchase.PurchaseType;
                _purchaseModel.AdditionalDiscount = purchase.AdditionalDiscount;
                _purchaseModel.ApplyRoundOff = purchase.ApplyRoundOff;
                _purchaseModel.Notes = purchase.Notes ?? string.Empty;
                _purchaseModel.PlaceOfSupply = purchase.PlaceOfSupply ?? string.Empty;
                _purchaseModel.Status = purchase.Status;
                _purchaseModel.LinkedPurchaseId = purchase.LinkedPurchaseId;

                // The saved number is split like the preview, e.g. "PB-17" into "PB-" and "17"; a
                // blank number leaves the prefix and number fields as they were.
                if (!string.IsNullOrWhiteSpace(purchase.InvoiceNo))
                {
                    var invoiceNo = purchase.InvoiceNo.Trim();
                    var dashIndex = invoiceNo.LastIndexOf('-');
                    if (dashIndex > 0 && dashIndex < invoiceNo.Length - 1)
                    {
                        _billPrefix = invoiceNo.Substring(0, dashIndex + 1);
                        _billNumber = invoiceNo.Substring(dashIndex + 1);
                    }
                    else
                    {
                        _billPrefix = string.Empty;
                        _billNumber = invoiceNo;
                    }
                }

                // The unfiltered first page of suppliers is loaded; if the document's party is not
                // in it, only the name from the response is shown and no party is selected.
                await LoadParties();
                var party = _parties.FirstOrDefault(p => p.Id == purchase.PartyId);
                if (party != null)
                {
                    _selectedParty = party;
                    // The name is preferred; the mobile number is shown when the name is blank.
                    _supplierSearchText = !string.IsNullOrWhiteSpace(party.Name) ? party.Name : party.Mobile ?? string.Empty;
                }
                else if (purchase.Party != null)
                {
                    _supplierSearchText = purchase.Party.Name ?? string.Empty;
                }


                // Lines and their batch entries are rebuilt as new objects; a null detail list
                // gives an empty form rather than failing.
                _purchaseModel.PurchaseDetails = purchase.PurchaseDetails?.Select(d => new AddPurchaseDetail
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
                }).ToList() ?? new List<AddPurchaseDetail>();


                // Products for all lines are fetched by id in one call; the caches are then
                // cleared and refilled from that result.
                var documentProducts = await Helpers.ProductPicker.GetByIdsAsync(ApiService, _purchaseModel.PurchaseDetails.Select(d => d.ProductId));
                _productCache.Clear();
                _productNames.Clear();
                _newItemDrafts.Clear();
                _priceTyped.Clear();

                foreach (var detail in _purchaseModel.PurchaseDetails)
                {
                    if (documentProducts.TryGetValue(detail.ProductId, out var product))
                    {
                        _productCache[detail.ProductId] = product;
                        _productNames[detail.ProductId] = product.ProductName;

                        // Only batch-tracked, non-service items need their batches fetched.
                        if (product.EnableBatchTracking && product.ItemType != ItemTypeEnum.Service)
                        {
                            // Batches are fetched one product at a time, in line order.
                            await FetchProductBatchesAsync(product.Id, product.ProductName);
                        }
                    }
                    else
                    {
                        // When a product is not returned, the saved line's product name is used
                        // for display if present.
                        var name = purchase.PurchaseDetails?.FirstOrDefault(d => d.ProductId == detail.ProductId)?.ProductName;
                        if (!string.IsNullOrWhiteSpace(name)) _productNames[detail.ProductId] = name;
                    }
                }

                // Load payment history if exists
                if (purchase.PaymentHistory != null && purchase.PaymentHistory.Any())
                {
                    // Use the first payment for editing
                    var lastPayment = purchase.PaymentHistory.First();
                    _payment.Amount = lastPayment.Amount;
                    _payment.PaymentMode = lastPayment.PaymentMode;
                    _payment.PaymentDate = lastPayment.PaymentDate;
                    _payment.Note = lastPayment.Note ?? string.Empty;

                    // Payment fields are pre-filled before the full history is copied, so the form
                    // shows the entry as saved.
                    _payment.PaymentType = lastPayment.PaymentType;

                    // Load all payment history for display
                    _purchaseModel.PaymentHistory = purchase.PaymentHistory.Select(p => new PurchasePaymentHistoryDTO
                    {
                        Id = p.Id,
                        Amount = p.Amount,
                        PaymentMode = p.PaymentMode,
                        PaymentType = p.PaymentType,
                        PaymentDate = p.PaymentDate,
                        Note = p.Note,
                        BalanceUsed = p.BalanceUsed
                    }).ToList();
                }

                else
                {
                    _purchaseModel.PaymentHistory = new List<PurchasePaymentHistoryDTO>();
                }

                // Fully-paid state follows the saved payment status, so InitializeFormAsync then
                // sets the pending amount to the total when it is fully paid.
                _purchaseModel.IsFullyPaid = purchase.PaymentStatus == PaymentStatus.FullyPaid;

                if (party != null)
                {
                    // The balance is loaded only when the party was found in the loaded list.
                    await LoadPartyBalance();
                }

                await SetDefaultPlaceOfSupply();

                RecalculateTotals();
            }
            else
            {
                // A failed response shows the server's message when one is given.
                ShowError(response?.Message ?? "Failed to load purchase", 2500);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are shown as an error message instead of breaking the page.
            ShowError("Error loading purchase: " + ex.Message, 2500);
        }
    }

    /// <summary>
    /// A failed fetch keeps the previous list instead of clearing it.
    /// </summary>
    private async Task LoadParties(string? searchTerm = null)
    {
        var loaded = await FetchPartiesAsync(searchTerm);
        if (loaded != null)
        {
            _parties = loaded;
        }
    }

    private async Task<List<GetParty>?> FetchPartiesAsync(string? searchTerm)
    {
        // Only the first page of parties with type=1 is requested; a search term is trimmed and
        // URL-escaped.
        var url = "api/party/ViewPartiesList?page=1&type=1";
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            url += $"&searchTerm={Uri.EscapeDataString(searchTerm.Trim())}";
        }

        var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetParty>>>>(url);
        // Null tells LoadParties the fetch failed; a successful response with no data also yields
        // null.
        return response?.IsSuccess == true ? response.Data?.Items : null;
    }

    /// <summary>
    /// Loads only when the list is empty, so repeated focus on the field does not refetch.
    /// </summary>
    private async Task EnsurePartiesLoadedAsync()
    {
        if (!_parties.Any())
        {
            await LoadParties();
        }
    }

    // Switches into create-supplier mode, keeping the typed text.
    private async Task SelectNewSupplierFromDropdown(string typed)
    {
        _showSupplierDropdown = false;
        // Clears the current supplier first; the typed text is set after this call so it is what
        // the field shows.
        await OnPartyChanged(null);
        _supplierSearchText = typed;
        _isNewSupplier = true;
        _newSupplierName = string.Empty;
        _newSupplierMobile = string.Empty;
        // Guid.Empty marks that no existing party is chosen while the new supplier is entered.
        _purchaseModel.PartyId = Guid.Empty;
        StateHasChanged();
    }

    private async Task OnSupplierSearchTextChanged(ChangeEventArgs e)
    {
        // Text is trimmed, and any edit leaves create-supplier mode.
        _supplierSearchText = e.Value?.ToString()?.Trim() ?? string.Empty;
        _isNewSupplier = false;

        await UpdateSupplierSearchResultsAsync();

        if (string.IsNullOrWhiteSpace(_supplierSearchText))
        {
            await OnPartyChanged(null);
        }
        else
        {
            // An exact, case-insensitive match on name or on a non-blank mobile selects that
            // party; otherwise the selection, balance and billing address are cleared while the
            // text is kept.
            var matchedParty = _parties.FirstOrDefault(p =>
                string.Equals(p.Name, _supplierSearchText, StringComparison.InvariantCultureIgnoreCase) ||
                (!string.IsNullOrWhiteSpace(p.Mobile) && string.Equals(p.Mobile, _supplierSearchText, StringComparison.InvariantCultureIgnoreCase)));

            if (matchedParty != null)
            {
                await OnPartyChanged(matchedParty);
            }
            else
            {
                _selectedParty = null;
                _purchaseModel.PartyId = Guid.Empty;
                _partyBalance = 0;
                _billingAddress = string.Empty;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Ensure the list exists, then filter it, then open the dropdown, so the first view shows
    /// results.
    /// </summary>
    private async Task OnSupplierFocusAsync()
    {
        await EnsurePartiesLoadedAsync();
        await UpdateSupplierSearchResultsAsync();
        _showSupplierDropdown = true;
    }

    private async Task OnSupplierInputChangedAsync(ChangeEventArgs e)
    {
        await OnSupplierSearchTextChanged(e);
        // The search started here is not awaited, so the dropdown flag is set without waiting for
        // it.
        _ = OnSupplierSearchChanged(_supplierSearchText);
        _showSupplierDropdown = true;
    }

    public override async ValueTask DisposeAsync()
    {
        // Cancels the supplier search source and the item search before base disposal; the source
        // is set to null once released.
        _supplierSearchCts?.Cancel();
        _supplierSearchCts?.Dispose();
        _supplierSearchCts = null;
        _itemSearch.Cancel();
        await base.DisposeAsync();
    }

    private async Task OnSupplierBlurAsync()
    {
        // The 150 ms delay lets a click on a dropdown entry land before the list is hidden.
        await Task.Delay(150);
        _showSupplierDropdown = false;
        StateHasChanged();
    }

    #endregion
}
