/*
 * Shows catalog entries as a fallback in a purchase line's item dropdown when the product search
 * found nothing, and turns a picked entry into a product on that line. A pick imports the entry
 * through CatalogApi, loads the new product through ProductPicker, caches it, clears both
 * suggestion lists and passes it to SelectItemFromDropdown. _catalogImportingId links the render
 * and pick paths: it places the spinner and blocks a second import while one is running. The class
 * also holds the form's model and search state, and debounces supplier search so that only the
 * newest term updates the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;


namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases
{
    public partial class PurchaseForm : BaseComponent
    {
        /// <summary>
        /// Emits markup only when the product results are empty and catalog suggestions exist, so
        /// the section disappears once either list changes. Sequence numbers are fixed per source
        /// position, which lets Blazor match each entry's elements across loop iterations.
        /// </summary>
        private RenderFragment CatalogSuggestionsFor(AddPurchaseDetail item) => builder =>
        {
            if (!_itemSearchResults.Any() && _catalogSuggestions.Any())
            {
                builder.AddMarkupContent(0, "<div class=\"tax-inv-dropdown-empty\">No items found</div>");
                builder.AddMarkupContent(1, "<div class=\"rm-catalog-suggest-head\">From catalog</div>");
                foreach (var cat in _catalogSuggestions)
                {
                    var c = cat;
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "tax-inv-dropdown-item " + (c.AlreadyAdded ? "text-muted" : ""));
                    // A null value makes Blazor leave the attribute out, so entries that can be
                    // picked carry no aria-disabled.
                    builder.AddAttribute(4, "aria-disabled", c.AlreadyAdded ? "true" : null);
                    // The click is wired for every entry; PickCatalogSuggestionAsync itself
                    // ignores already-added ones.
                    builder.AddAttribute(5, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => PickCatalogSuggestionAsync(item, c)));
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "tax-inv-dropdown-name");
                    builder.AddContent(8, c.Name);
                    if (c.AlreadyAdded)
                    {
                        builder.AddMarkupContent(9, "<span class=\"badge text-bg-secondary ms-1\">Added</span>");
                    }
                    // Only the entry whose import is in flight gets the spinner.
                    if (_catalogImportingId == c.Id)
                    {
                        builder.AddMarkupContent(10, "<span class=\"spinner-border spinner-border-sm ms-1\" aria-hidden=\"true\"></span>");
                    }
                    builder.CloseElement();
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "tax-inv-dropdown-sub");
                    builder.AddContent(13, CatalogApi.DescribeLine(c));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        };

        /// <summary>
        /// Returns at once for an already-added entry or while any import is running. The first
        /// StateHasChanged runs before the await so the spinner appears while the import is
        /// pending.
        /// </summary>
        private async Task PickCatalogSuggestionAsync(AddPurchaseDetail item, CatalogItemDto suggestion)
        {
            if (suggestion.AlreadyAdded || _catalogImportingId.HasValue)
            {
                return;
            }

            _catalogImportingId = suggestion.Id;
            StateHasChanged();
            try
            {
                var (result, error) = await CatalogApi.ImportAsync(ApiService, new[] { suggestion.Id });
                // Only the first imported product is used. A null result, an empty product list or
                // a null id all go to the error branch.
                var productId = result?.Products.FirstOrDefault()?.ProductId;
                if (productId is null)
                {
                    // The message falls back in order: the call's error, then the result's first
                    // message, then fixed text.
                    ShowError(error ?? result?.Messages.FirstOrDefault() ?? "Could not add this item.", 2500);
                    return;
                }

                var product = await ProductPicker.GetByIdAsync(ApiService, productId.Value);
                if (product is null)
                {
                    // The import has already succeeded here, so only the lookup failed, and the
                    // text asks the user to search again rather than retry the pick.
                    ShowError("The item was added, but could not be opened. Search for it again.", 2500);
                    return;
                }

                // The product is cached before both lists are emptied. Emptying
                // _catalogSuggestions stops CatalogSuggestionsFor from rendering the fallback.
                _productCache[product.Id] = product;
                _catalogSuggestions = new List<CatalogItemDto>();
                _itemSearchResults = new List<GetProduct>();
                await SelectItemFromDropdown(item, product);
            }
            finally
            {
                // Runs on the early returns and on exceptions too, so the pick lock and spinner
                // are always released.
                _catalogImportingId = null;
                StateHasChanged();
            }
        }


        private StatusEnum _savingStatus = StatusEnum.Draft;
        /// <summary>
        /// A new purchase starts with empty detail and payment lists and is marked fully paid.
        /// </summary>
        private AddPurchase _purchaseModel = new AddPurchase
        {
            PurchaseDetails = new List<AddPurchaseDetail>(),
            PaymentHistory  = new List<PurchasePaymentHistoryDTO>(),
            IsFullyPaid     = true
        };

        // Supplier search
        private StatusEnum _pendingStatus = StatusEnum.Draft;
        private List<GetParty> _parties = new();
        private string _supplierSearchText = string.Empty;
        private string _newSupplierName = string.Empty;
        private string _newSupplierMobile = string.Empty;
        private List<GetParty> _supplierSearchResults = new();

        private List<GetPurchase> _invoiceSearchResults = new();
        private List<GetPurchase> _invoiceSearchCache = new();
        private string _originalInvoiceSearchText = string.Empty;

        private readonly Dictionary<int, decimal> _originalInvoiceQuantities = new();

        private string _billingAddress = string.Empty;
        private Dictionary<Guid, string> _productNames = new();
        private Dictionary<Guid, GetProduct?> _productCache = new();

        // Item line search state
        private int _activeItemLineIndex = -1;
        private List<GetProduct> _itemSearchResults = new();
        private readonly Dictionary<Guid, List<GetItemBatch>> _productBatchCache = new();
        private readonly Dictionary<Guid, bool> _sellingUnitEditable = new();
        private readonly HashSet<AddPurchaseDetail> _autoPriced = new();
        private readonly LatestWinsDebouncer _itemSearch = new();
        private List<CatalogItemDto> _catalogSuggestions = new();

        private readonly Dictionary<AddPurchaseDetail, NewItemDraft> _newItemDrafts = new();

        private readonly HashSet<AddPurchaseDetail> _priceTyped = new();

        private string _billPrefix = "PUR-";
        private string _billNumber = "1";
        private string _storeGstin = string.Empty;
        private string _storeStateCode = string.Empty;

        /// <summary>
        /// The default payment is an outgoing cash payment of 0, dated in UTC when the component is
        /// constructed.
        /// </summary>
        private PurchasePaymentHistoryDTO _payment = new PurchasePaymentHistoryDTO
        {
            PaymentType = PaymentType.OUT,
            PaymentMode = PaymentMode.Cash,
            PaymentDate = DateTime.UtcNow,
            Amount = 0
        };

        private int _activeBatchLineIndex = -1;

        /// <summary>
        /// Debounces supplier search with a fresh token per call. A blank term returns without
        /// cancelling a search that is already pending.
        /// </summary>
        private async Task OnSupplierSearchChanged(string? term)
        {
            if (string.IsNullOrWhiteSpace(term))
            {
                return;
            }

            var previous = _supplierSearchCts;
            var cts = _supplierSearchCts = new CancellationTokenSource();
            previous?.Cancel();
            previous?.Dispose();
            try
            {
                // Another keystroke within 250 ms cancels this delay; the resulting
                // OperationCanceledException is caught below, and nothing is fetched.
                await Task.Delay(250, cts.Token);
                var parties = await FetchPartiesAsync(term);
                // Drops results that arrive after a newer term has replaced this call.
                if (cts.Token.IsCancellationRequested || cts != _supplierSearchCts) return;
                // A null fetch result keeps the earlier party list instead of clearing it.
                if (parties != null)
                    _parties = parties;
                await UpdateSupplierSearchResultsAsync();
                StateHasChanged();
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }

    }
}
