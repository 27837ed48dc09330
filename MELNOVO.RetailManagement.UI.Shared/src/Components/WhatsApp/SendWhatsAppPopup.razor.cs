/*
 * Composes a WhatsApp message in a dialog and opens the links built by WhatsAppHelper.GenerateLink
 * through the JS "open" call, either for the single CustomerPhone or, in bulk mode, for a
 * recipient list. Recipients come from the RecipientPhones parameter at start-up, from free text
 * typed into the bulk input, or from a customer picker fed by a paged party API. In bulk mode Send
 * only builds the links, and each OpenNextBulkLink call then opens the next one, advancing a
 * shared index. Emoji insertion uses a JS module imported on first render and falls back to
 * appending with spacing when the module is absent or fails.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp
{
    public partial class SendWhatsAppPopup : BaseComponent, IAsyncDisposable
    {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        [Parameter] public string CustomerName { get; set; } = string.Empty;
        [Parameter] public string CustomerPhone { get; set; } = string.Empty;
        [Parameter] public string DefaultMessage { get; set; } = string.Empty;

        [Parameter] public bool EnableBulkMode { get; set; } = false;

        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;

        private string _message = string.Empty;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each dialog instance has its own
        /// id and the JS caret insert targets only this dialog's message input.
        /// </summary>
        private readonly string _messageInputId = $"wa_msg_{Guid.NewGuid():N}";
        private IJSObjectReference? _whatsAppJsModule;

        /// <summary>
        /// Raw text typed by the user; AddRecipientsFromInput parses it into _recipients and then
        /// empties it.
        /// </summary>
        private string _bulkRecipientsInput = string.Empty;
        /// <summary>
        /// Position of the next link in _bulkLinks to open; once it equals the link count, every
        /// link has been opened.
        /// </summary>
        private int _bulkIndex = 0;
        /// <summary>
        /// Holds trimmed, non-blank numbers, deduplicated case-insensitively by TryAddRecipient.
        /// </summary>
        private readonly List<string> _recipients = new();
        private readonly List<string> _bulkLinks = new();

        private List<GetParty> _customers = new();
        /// <summary>
        /// Kept across picker openings so the previous choice is shown preselected the next time.
        /// </summary>
        private readonly HashSet<Guid> _selectedCustomerIds = new();
        private bool _customersLoaded;

        [Parameter]
        public List<string>? RecipientPhones { get; set; }
        [Parameter]
        public bool EnableCustomerPicker { get; set; } = false;

        protected override void OnInitialized()
        {
            // OnInitialized runs once, so later changes to DefaultMessage or RecipientPhones are
            // not applied to the message or list.
            _message = DefaultMessage;

            if (RecipientPhones != null && RecipientPhones.Count > 0)
            {
                foreach (var phone in RecipientPhones)
                {
                    // Going through TryAddRecipient drops blank and duplicate phones passed in by
                    // the caller.
                    TryAddRecipient(phone);
                }
            }
        }

        private async Task Send()
        {
            if (string.IsNullOrWhiteSpace(_message))
            {
                ShowError("Message cannot be empty", 2500);
                return;
            }

            if (!EnableBulkMode)
            {
                var url = WhatsAppHelper.GenerateLink(CustomerPhone, _message);

                // A blank result from GenerateLink counts as a bad phone or message.
                if (string.IsNullOrWhiteSpace(url))
                {
                    ShowError("Invalid phone number or message", 2500);
                    return;
                }

                await InvokeJsSafeAsync("open", url, "_blank");

                ShowSuccess("Opening WhatsApp...", 1500);
                // Only single mode closes the dialog; bulk mode leaves it open so the user can
                // step through the prepared links.
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }

            if (_recipients.Count == 0)
            {
                ShowError("Please add at least one recipient", 2500);
                return;
            }

            // Links are rebuilt from scratch, and recipients whose link comes back blank are
            // skipped, e.g. three recipients with one invalid give "Prepared 2 WhatsApp links".
            _bulkLinks.Clear();
            foreach (var phone in _recipients)
            {
                var link = WhatsAppHelper.GenerateLink(phone, _message);
                if (!string.IsNullOrWhiteSpace(link))
                    _bulkLinks.Add(link);
            }

            if (_bulkLinks.Count == 0)
            {
                ShowError("No valid recipients found", 2500);
                return;
            }

            // Restarting at zero makes the next OpenNextBulkLink open the first freshly built
            // link.
            _bulkIndex = 0;
            ShowSuccess($"Prepared {_bulkLinks.Count} WhatsApp links", 1500);
        }

        private void Cancel() => MudDialog.Cancel();

        private async Task OpenEmojiPicker()
        {
            var options = new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<EmojiPickerPopup>("Emoji Picker", options);
            var result = await dialog.Result;

            // Closing or cancelling the picker leaves the message unchanged.
            if (result is null || result.Canceled || result.Data is null)
                return;

            var selectedEmoji = result.Data.ToString();
            if (!string.IsNullOrWhiteSpace(selectedEmoji))
                await InsertAtCursorAsync(selectedEmoji);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // Until this import finishes, _whatsAppJsModule is null and InsertAtCursorAsync
                // uses the plain append fallback.
                _whatsAppJsModule = await this.InvokeJsSafeAsync<IJSObjectReference>(
                    "import",
                    "./_content/MELNOVO.RetailManagement.UI.Shared/js/whatsapp.js"
                );
            }
        }

        private async Task InsertAtCursorAsync(string text)
        {
            try
            {
                if (_whatsAppJsModule == null)
                {
                    // JS module not available; fallback to safe insert
                    _message = InsertWithSpacingFallback(_message, text);
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // JS does caret-insert using the id
                var updatedValue = await _whatsAppJsModule.InvokeAsync<string?>(
                    "insertTextAtCursorById",
                    _messageInputId,
                    text
                );

                // A blank value from JS keeps the current _message instead of wiping it.
                if (!string.IsNullOrWhiteSpace(updatedValue))
                    _message = updatedValue;

                await InvokeAsync(StateHasChanged);
            }
            catch
            {
                // Any JS failure falls back to appending, so the emoji is still added, though not
                // at the caret.
                _message = InsertWithSpacingFallback(_message, text);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Appends text with one separating space when needed: "Hi" plus "😀" gives "Hi 😀", "Hi "
        /// plus "😀" gives "Hi 😀", and an empty message gives just the text.
        /// </summary>
        private static string InsertWithSpacingFallback(string? message, string text)
        {
            if (string.IsNullOrEmpty(message))
                return text ?? string.Empty;

            if (string.IsNullOrEmpty(text))
                return message;

            if (!message.EndsWith(" ") && !message.EndsWith("\n"))
                return message + " " + text;

            return message + text;
        }

        private void AddRecipientsFromInput()
        {
            if (string.IsNullOrWhiteSpace(_bulkRecipientsInput))
                return;

            // Commas, semicolons, whitespace and line breaks all separate numbers: "111,
            // 222;333\n222" yields 111, 222, 333 and a second 222, which TryAddRecipient skips.
            var tokens = _bulkRecipientsInput
                .Split(new[] { ',', ';', '\n', '\r', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            foreach (var t in tokens)
                TryAddRecipient(t);

            _bulkRecipientsInput = string.Empty;
        }

        private void TryAddRecipient(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            var v = value.Trim();

            // Matching is on the exact trimmed string, so "+911" and "911" count as different
            // recipients.
            if (_recipients.Any(x => string.Equals(x, v, StringComparison.OrdinalIgnoreCase)))
                return;

            _recipients.Add(v);
        }

        private void RemoveRecipient(string recipient)
        {
            // Removes the first exact match only; the built links are left as they are until the
            // next Send.
            _recipients.Remove(recipient);
        }

        private void ClearRecipients()
        {
            // Resets every piece of bulk state so a later Send starts from nothing.
            _recipients.Clear();
            _bulkLinks.Clear();
            _bulkIndex = 0;
        }

        private async Task OpenNextBulkLink()
        {
            // After the last link, further clicks do nothing until Send or ResetBulkProgress
            // resets the index.
            if (_bulkIndex >= _bulkLinks.Count) return;

            var link = _bulkLinks[_bulkIndex];
            // The index advances before the open call, so a link whose open fails is not retried
            // on the next click.
            _bulkIndex++;

            await InvokeJsSafeAsync("open", link, "_blank");
        }

        private void ResetBulkProgress()
        {
            _bulkIndex = 0;
        }

        private async Task OpenCustomerPicker()
        {
            try
            {
                // Customers load at most once per component; later openings reuse the cached list.
                await EnsureCustomersLoadedAsync();

                if (_customers.Count == 0)
                {
                    ShowError("No customers found", 2500);
                    return;
                }

                var parameters = new DialogParameters<SelectCustomersPopup>
        {
            { x => x.Customers, _customers },
            { x => x.PreSelectedCustomerIds, _selectedCustomerIds.ToList() }
        };

                var options = new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.Large,
                    FullWidth = true
                };

                var dialog = await DialogService.ShowAsync<SelectCustomersPopup>("Select Customers", parameters, options);
                var result = await dialog.Result;

                if (result is null || result.Canceled || result.Data is null)
                    return;

                // Only a List<Guid> result is used; any other data type is ignored.
                if (result.Data is List<Guid> selected)
                {
                    // The selection is replaced, but recipients are only ever added here, so
                    // numbers of customers deselected later stay in _recipients.
                    _selectedCustomerIds.Clear();
                    foreach (var id in selected)
                        _selectedCustomerIds.Add(id);

                    var selectedCustomers = _customers
                        .Where(c => _selectedCustomerIds.Contains(c.Id))
                        .ToList();

                    var phones = new List<string>();
                    foreach (var c in selectedCustomers)
                    {
                        // Customers whose formatted number comes back blank are left out of the
                        // count and the list.
                        var phone = MELNOVO.RetailManagement.UI.Shared.Helpers.Helpers.FormatMobileWithCountryCode(c.CountryCode, c.Mobile);
                        if (!string.IsNullOrWhiteSpace(phone))
                            phones.Add(phone);
                    }

                    if (phones.Count == 0)
                    {
                        ShowWarning("Selected customers don't have valid phone numbers", 1500);
                        return;
                    }

                    // The numbers are shown in the input box as well as added directly; parsing
                    // that box again is harmless because duplicates are skipped.
                    _bulkRecipientsInput = string.Join(", ", phones);
                    foreach (var p in phones)
                        TryAddRecipient(p);

                    ShowSuccess($"Added {phones.Count} customers", 1500);
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                // Loading or dialog errors are shown as a message rather than thrown.
                ShowError(ex.Message, 2500);
            }
        }

        private async Task EnsureCustomersLoadedAsync()
        {
            if (_customersLoaded) return;

            // Fetches customers 200 per page; the cap is checked before each request, so at most
            // 25 full pages (5000 rows) are read.
            await RunBusy(async () =>
            {
                var all = new List<GetParty>();
                var page = 1;
                var pageSize = 200;
                var maxRows = 5000;

                while (all.Count < maxRows)
                {
                    var url = $"api/party/ViewPartiesList?page={page}&size={pageSize}&type={(int)MELNOVO.RetailManagement.Domain.Party.TypeEnum.Customer}";

                    var response = await ApiService
                        .GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<PagedResult<List<GetParty>>>>(url);

                    // A failed or empty response ends the loop but keeps rows already read, and
                    // loading is still marked done below, so there is no retry.
                    if (response?.IsSuccess != true)
                        break;

                    var items = response.Data?.Items;
                    if (items == null)
                        break;

                    var batch = items;

                    if (batch.Count == 0)
                        break;

                    all.AddRange(batch);

                    // Stop conditions:
                    if (batch.Count < pageSize) break;

                    page++;
                }

                // Filters again by Customer type on the client and sorts by Name for the picker.
                _customers = all
                    .Where(p => p.Type == MELNOVO.RetailManagement.Domain.Party.TypeEnum.Customer)
                    .OrderBy(p => p.Name)
                    .ToList();
                _customersLoaded = true;
            });
        }

        public override async ValueTask DisposeAsync()
        {
            try
            {
                // Errors while disposing the JS module are swallowed so disposing the dialog does
                // not throw.
                if (_whatsAppJsModule != null)
                    await _whatsAppJsModule.DisposeAsync();
            }
            catch
            {
                // ignore disposal errors
            }
        }
    }
}
