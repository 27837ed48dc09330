/*
 * Holds the sales form's working state: the sale being built, party and item search state, caches
 * of products, barcodes and batches, invoice numbering and a pending payment. Party search
 * debounces keystrokes by storing a new cancellation source, waiting, querying the server, and
 * applying results only if that source is still the current one. Picking a catalog suggestion
 * imports it on the server, loads the resulting product, caches it, clears both suggestion lists
 * and passes it to the same selection path as a dropdown pick. A guard lets only one import run at
 * a time.
 */
using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public partial class SalesForm : BaseComponent
    {
        #region Fields

        /// <summary>
        /// The lists start empty rather than null so lines and payments can be appended directly,
        /// and a new sale starts marked fully paid.
        /// </summary>
        private AddSales _salesModel = new AddSales
        {
            SalesDetails = new List<AddSalesDetail>(),
            PaymentHistory = new List<SalesPaymentHistoryDTO>(),
            IsFullyPaid = true
        };
        private List<GetParty> _parties = new List<GetParty>();
        private string _billingAddress = string.Empty;
        private string _newPartyName = string.Empty;
        private string _newPartyMobile = string.Empty;
        private string _partySearchText = string.Empty;
        private List<GetParty> _partySearchResults = new List<GetParty>();
        /// <summary>
        /// -1 is outside any valid list index.
        /// </summary>
        private int _activeItemLineIndex = -1;
        /// <summary>
        /// Keyed by the detail line object rather than its position, so each row keeps its own
        /// search text.
        /// </summary>
        private readonly Dictionary<AddSalesDetail, string> _itemSearchTexts = new Dictionary<AddSalesDetail, string>();
        private List<GetProduct> _itemSearchResults = new List<GetProduct>();
        private List<GetSales> _invoiceSearchResults = new List<GetSales>();
        private Dictionary<Guid, string> _productNames = new Dictionary<Guid, string>();
        private Dictionary<Guid, GetProduct> _productCache = new Dictionary<Guid, GetProduct>();
        /// <summary>
        /// Lookups ignore case, so "ab12" and "AB12" find the same product.
        /// </summary>
        private readonly Dictionary<string, GetProduct> _barcodeIndex = new Dictionary<string, GetProduct>(StringComparer.OrdinalIgnoreCase);
        private readonly LatestWinsDebouncer _itemSearch = new LatestWinsDebouncer();
        private List<CatalogItemDto> _catalogSuggestions = new List<CatalogItemDto>();
        private readonly Dictionary<AddSalesDetail, NewItemDraft> _newItemDrafts = new Dictionary<AddSalesDetail, NewItemDraft>();
        private List<GetSales> _invoiceSearchCache = new List<GetSales>();
        private string _originalInvoiceSearchText = string.Empty;
        private readonly Dictionary<int, decimal> _originalInvoiceQuantities = new Dictionary<int, decimal>();
        private readonly Dictionary<Guid, List<GetItemBatch>> _productBatchCache = new Dictionary<Guid, List<GetItemBatch>>();
        private readonly List<string> _batchWarnings = new List<string>();
        private string _invoicePrefix = "";
        private string _invoiceNumber = "";
        private string _storeGstin = string.Empty;
        private string _storeStateCode = string.Empty;
        private string _priceType = "Without Tax";
        private SalesPaymentHistoryDTO _payment = new SalesPaymentHistoryDTO
        {
            PaymentType = PaymentType.IN,
            PaymentMode = PaymentMode.Cash,
            PaymentDate = DateTime.UtcNow,
            Amount = 0m
        };
        private bool _salesLoadComplete = true;

        /// <summary>
        /// Service lines get this short fixed set, which includes None.
        /// </summary>
        private static readonly UOMEnum[] ServiceLineUoms =
        {
            UOMEnum.None,
            UOMEnum.Pieces,
            UOMEnum.Hours,
            UOMEnum.Days,
            UOMEnum.Job
        };

        /// <summary>
        /// Product lines get every unit except None.
        /// </summary>
        private static readonly UOMEnum[] ProductLineUoms = Enum.GetValues<UOMEnum>()
            .Where(u => u != UOMEnum.None)
            .ToArray();

        #endregion

        // ── Payment type helpers ─────────────────────────────────────────────

        private void OnUsePartyBalanceInput(ChangeEventArgs e)
            => OnUsePartyBalanceChanged(e.Value is bool value && value);

        #region Nested Types

        /// <summary>
        /// A null Party marks an option for a party that does not exist yet, and Input carries the
        /// typed text.
        /// </summary>
        private sealed class PartyOption
        {
            public GetParty? Party { get; set; }
            public bool IsNew => Party is null;
            public string Input { get; set; } = string.Empty;
        }

        #endregion

        #region Party Search Methods

        private async Task OnPartySearchChanged(string term)
        {
            // Cancel any in-flight debounce for the previous keystroke, then arm a fresh one.
            var previous = _partySearchCts;
            // The new source is stored before the old one is cancelled and disposed, so an older
            // search that is already past its delay still fails the reference check below.
            var cts = new CancellationTokenSource();
            _partySearchCts = cts;
            previous?.Cancel();
            previous?.Dispose();

            // Re-query the server after a short pause, so the whole party list doesn't
            // need to be loaded up front.
            try
            {
                // Each keystroke waits 250 ms, and a newer keystroke cancels the wait, so only the
                // pause after the last key reaches the server.
                await Task.Delay(250, cts.Token);
                var results = await FetchPartiesAsync(term);
                // Only the search whose source is still current may apply results, so a slow older
                // fetch cannot overwrite newer ones.
                if (cts.Token.IsCancellationRequested || !ReferenceEquals(cts, _partySearchCts))
                    return; // a newer keystroke arrived, or the component moved on

                // A null result keeps the previous party list, and the local filter still runs
                // against it.
                if (results is not null)
                    _parties = results;

                FilterParties(term);
                StateHasChanged();
            }
            catch (OperationCanceledException)
            {
                // A newer keystroke superseded this one.
            }
            catch (Exception)
            {
                // Keep whatever the local filter produced.
            }
        }

        #endregion

        #region Item Search Methods

        private async Task OnCatalogSuggestionSelected(CatalogItemDto suggestion, AddSalesDetail item)
        {
            // Ignores suggestions already on the sale and any click made while another import is
            // running.
            if (suggestion.AlreadyAdded || _catalogImportingId.HasValue)
                return;

            // Setting the id and re-rendering before the await makes the guard visible in the UI
            // during the import.
            _catalogImportingId = suggestion.Id;
            StateHasChanged();

            try
            {
                var (result, error) = await CatalogApi.ImportAsync(ApiService, new[] { suggestion.Id });
                // Only the first imported product is used.
                var productId = result?.Products.FirstOrDefault()?.ProductId;
                if (!productId.HasValue)
                {
                    // Prefers the call's error, then the first server message, then a generic
                    // text.
                    ShowError(error ?? result?.Messages.FirstOrDefault() ?? "Could not add this item.", 2500);
                    return;
                }

                var product = await ProductPicker.GetByIdAsync(ApiService, productId.Value);
                if (product is null)
                {
                    ShowError("The item was added, but could not be opened. Search for it again.", 2500);
                    return;
                }

                // The product is cached before selection so the selection path can find it.
                RememberProducts([product]);
                _catalogSuggestions = new List<CatalogItemDto>();
                _itemSearchResults = new List<GetProduct>();

                await SelectItemFromDropdown(item, product);
            }
            finally
            {
                // Clearing in finally releases the guard after success, failure or an early
                // return.
                _catalogImportingId = null;
                StateHasChanged();
            }
        }

        #endregion
    }
}
