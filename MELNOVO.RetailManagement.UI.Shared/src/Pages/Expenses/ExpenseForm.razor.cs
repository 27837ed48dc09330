/*
 * Dialog form that adds a new expense or edits an existing one. On open it loads store settings
 * and the store's industry to build the category list, and in edit mode it copies the fetched
 * record into a CreateExpense model. Save tidies the recurrence fields and may ask the user to
 * confirm a low balance warning and, for new entries, a possible duplicate; it then posts or puts
 * the JSON record. A bill picked in the browser is held in memory and is uploaded or removed only
 * after the save returns an id. An optional link to one tax invoice is found by a debounced
 * search, and the whole UI is built by hand in BuildRenderTree and its helpers.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.Sales;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Expenses;

/// <summary>
/// Runs inside a MudBlazor dialog: MudDialog is cascaded in, closed with Ok(true) after a
/// successful save and cancelled by Cancel, while Id decides between edit and create.
/// </summary>
public class ExpenseForm : BaseComponent
{
    /// <summary>
    /// Null when rendered outside a dialog; each use goes through ?. so Close and Cancel then do
    /// nothing.
    /// </summary>
    [CascadingParameter]
    public IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// Set when editing an existing expense; null opens the form for a new one.
    /// </summary>
    [Parameter]
    public Guid? Id { get; set; }

    [Inject]
    private IAPIService ApiService { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Edit mode is derived from Id on every read rather than stored, so it follows the parameter.
    /// </summary>
    private bool _isEdit => Id.HasValue;
    private CreateExpense _model = new();
    private decimal _originalAmount;     // amount on the record when editing — counted back when checking balance
    /// <summary>
    /// Payment mode as loaded; Save passes the original amount to the balance check only while the
    /// mode is still the same.
    /// </summary>
    private PaymentMode _originalMode;
    /// <summary>
    /// Content type sent with the pending upload; OnBillChosen overwrites it and falls back to
    /// application/octet-stream when the browser reports none.
    /// </summary>
    private string _pendingType = "image/jpeg";
    /// <summary>
    /// Display text for the pending file size, such as 2.5 MB or 340 KB, built in OnBillChosen.
    /// </summary>
    private string _pendingSize = string.Empty;

    // Attaching the bill happens after the record exists. We hold the picked
    // bytes here until the user hits Save, then upload them against the saved id.
    private const int MaxBillBytes = 5 * 1024 * 1024;
    /// <summary>
    /// Filled by the reference capture in BuildBillBox; OnBillChosen needs its Element to hand the
    /// input to the JavaScript helper.
    /// </summary>
    private InputFile? _fileInput;
    /// <summary>
    /// Non-null means a new bill is waiting for upload; ApplyBillChangeAsync checks this before any
    /// removal, so a picked file wins over a pending remove.
    /// </summary>
    private byte[]? _pendingBytes;
    private string? _pendingName;
    /// <summary>
    /// Shown in red under the bill box; cleared at the start of each pick and by ClearPending.
    /// </summary>
    private string? _billError;

    // The categories for this user's line of business, then a short list that always
    // applies.
    private List<string> _commonCategories = ExpenseCategoryConstants.GetCommonCategories();
    /// <summary>
    /// Filled in OnInitializedAsync from the store's industry, and empty until then.
    /// </summary>
    private List<string> _industryCategories = new();

    // Auto-entries cannot repeat again (the job would create more), so the toggle is
    // hidden for them. _hasBill is "the expense already has one on the server".
    private bool _isAuto;
    private bool _hasBill;
    /// <summary>
    /// Set by the Remove button on an existing bill; nothing is deleted until Save calls
    /// ApplyBillChangeAsync, and picking a new file resets it to false.
    /// </summary>
    private bool _removeBill;
    private IndustryTypeEnum? _industry;

    // A category saved earlier that is no longer in the list (it was renamed or
    // removed). Kept selectable so opening the record never wipes the value.
    private string? _legacyCategory;

    // The sale this expense belongs to, as shown to the user, and the search for one.
    private string? _linkedLabel;
    private List<GetSales> _invoiceResults = new();
    /// <summary>
    /// One instance serves every keystroke of the invoice search box, so all searches pass through
    /// the same debouncer.
    /// </summary>
    private readonly LatestWinsDebouncer _invoiceSearch = new();

    /// <summary>
    /// Order matters here: the industry categories must be loaded before LoadExpense, which
    /// compares the saved category against them to decide whether to keep it as _legacyCategory.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);

        _industry = await StoreIndustryLoader.LoadAsync(ApiService, (await AuthStateTask).User);
        _industryCategories = ExpenseCategoryConstants.SpecificTo(_industry);

        if (_isEdit && Id.HasValue)
            await LoadExpense(Id.Value);
        else
        {
            // A new expense starts dated today by BusinessClock and paid in Cash; an edit keeps
            // the values from the server instead.
            _model.ExpenseDate = BusinessClock.Today;
            _model.PaymentMode = PaymentMode.Cash;
        }
    }

    private async Task LoadExpense(Guid id)
    {
        // The fetch runs inside RunBusy; if it fails, the default empty model stays in place and
        // ShowError gets the server message or a fallback text.
        await RunBusy(async () =>
        {
            var response = await ApiService.GetAsync<ResponseModel<GetExpense>>($"api/expense/ViewExpenseDetail/{id}");
            if (response?.IsSuccess == true && response.Data is { } e)
            {
                // The detail is copied into a fresh CreateExpense so one model type serves both
                // create and edit; Save later copies it back into UpdateExpense.
                _model = new CreateExpense
                {
                    Amount = e.Amount,
                    Category = e.Category,
                    PaymentMode = e.PaymentMode,
                    ExpenseDate = e.ExpenseDate,
                    Notes = e.Notes,
                    AttachmentPath = e.AttachmentPath,
                    IsRecurring = e.IsRecurring,
                    RecurrenceFrequency = e.RecurrenceFrequency,
                    RecurrenceEndDate = e.RecurrenceEndDate,
                    PartyId = e.PartyId,
                    SaleId = e.SaleId,
                };
                // Not awaited: the form renders at once and the invoice label arrives later, when
                // LoadLinkedInvoiceLabelAsync triggers its own re-render.
                if (e.SaleId.HasValue) _ = LoadLinkedInvoiceLabelAsync(e.SaleId.Value);

                // Remembered so that Save can hand the old amount to the balance check.
                _originalAmount = e.Amount;
                _originalMode   = e.PaymentMode;
                // A blank or whitespace path counts as no bill; _isAuto marks entries created from
                // a template, which hides recurrence and invoice linking.
                _hasBill        = !string.IsNullOrWhiteSpace(e.AttachmentPath);
                _isAuto         = e.TemplateId.HasValue;

                // An old value the user made up is still this record's — keep it visible.
                if (!string.IsNullOrWhiteSpace(e.Category)
                    && !_industryCategories.Contains(e.Category)
                    && !_commonCategories.Contains(e.Category))
                    _legacyCategory = e.Category;
            }
            else
            {
                ShowError(response?.Message ?? "Failed to load expense", 2500);
            }
        });
    }

    private async Task Save()
    {
        // A cleared date picker leaves ExpenseDate null, so it falls back to today before anything
        // is checked or sent.
        _model.ExpenseDate ??= BusinessClock.Today;

        // A non-recurring entry sends no end date and an empty frequency; a recurring one with no
        // chosen frequency defaults to Monthly, the same default OnRecurringChanged uses.
        if (!_model.IsRecurring) _model.RecurrenceEndDate = null;
        if (!_model.IsRecurring) _model.RecurrenceFrequency = string.Empty;
        else if (string.IsNullOrWhiteSpace(_model.RecurrenceFrequency))
            _model.RecurrenceFrequency = "Monthly";

        // Auto-entries do not repeat again by themselves.
        if (_isAuto) _model.IsRecurring = false;

        // The old amount goes to the balance check only when the payment mode is unchanged:
        // editing a Cash 500 expense to Cash 700 passes 500, while switching it to Online passes
        // 0.
        var heldBack = _isEdit && _originalMode == _model.PaymentMode ? _originalAmount : 0;
        var warning  = await CashBankWarning.CheckAsync(ApiService, _model.PaymentMode, _model.Amount, FormatAmount, heldBack);
        if (warning != null)
        {
            // Only Save anyway returns true; Go back or dismissing the box returns without saving.
            var proceed = await DialogService.ShowMessageBox("Low balance", warning, "Save anyway", null, "Go back");
            if (proceed != true) return;
        }

        // Same category and amount around the same date is usually the same payment
        // recorded twice — offered as a warning, never a block, since two genuinely
        // different purchases can be identical.
        if (!_isEdit)
        {
            var duplicate = await DuplicateWarningAsync();
            if (duplicate != null)
            {
                var proceed = await DialogService.ShowMessageBox("Possible duplicate", duplicate, "Save anyway", null, "Go back");
                if (proceed != true) return;
            }
        }

        await RunBusy(async () =>
        {
            ResponseModel<GetExpense>? response;

            // Edit path: the model is copied into UpdateExpense, with null Notes, AttachmentPath
            // and RecurrenceFrequency turned into empty strings.
            if (_isEdit && Id.HasValue)
            {
                var updateModel = new UpdateExpense
                {
                    Id = Id.Value,
                    Amount = _model.Amount,
                    Category = _model.Category,
                    PaymentMode = _model.PaymentMode,
                    ExpenseDate = _model.ExpenseDate,
                    Notes = _model.Notes ?? string.Empty,
                    AttachmentPath = _model.AttachmentPath ?? string.Empty,
                    IsRecurring = _model.IsRecurring,
                    RecurrenceFrequency = _model.RecurrenceFrequency ?? string.Empty,
                    RecurrenceEndDate = _model.RecurrenceEndDate,
                    PartyId = _model.PartyId,
                    // A repeating expense is a timetable, not a charge on one sale.
                    SaleId = _model.IsRecurring ? null : _model.SaleId,
                };

                response = await ApiService.PutAsync<ResponseModel<GetExpense>>("api/expense/EditExpense", updateModel);
            }
            else
            {
                // A new expense is always posted with an empty attachment path and no party; any
                // bill is uploaded separately once the record has an id.
                _model.AttachmentPath = string.Empty;
                _model.PartyId = null;

                response = await ApiService.PostAsync<ResponseModel<GetExpense>>("api/expense/AddExpense", _model);
            }

            if (response?.IsSuccess == true)
            {
                // Attach the bill to whichever record this save produced — the new one
                // on a first save, the existing one on an edit.
                var savedId = response.Data?.Id ?? Id ?? Guid.Empty;
                // When neither the response nor Id supplies an id, the result is Guid.Empty and
                // the bill step is skipped entirely.
                var billWarning = savedId != Guid.Empty ? await ApplyBillChangeAsync(savedId) : null;

                // Success is reported even when the bill step failed; the bill problem follows as
                // a separate warning.
                ShowSuccess(_isEdit ? "Expense updated successfully" : "Expense created successfully", 1500);
                // The record is there — don't make this look like a failure.
                if (billWarning != null)
                    ShowWarning($"Saved, but the bill could not be attached ({billWarning}). Open the expense and try Add bill again.", 1500);

                // Closing with Ok(true) tells the opener that a record was saved; on failure the
                // dialog stays open with the user's input intact.
                MudDialog?.Close(DialogResult.Ok(true));
            }
            else
            {
                ShowError(response?.Message ?? (_isEdit ? "Failed to update expense" : "Failed to create expense"), 2500);
            }
        });
    }

    // ---------------------------------------------------------------------
    // Possible duplicates. Same category, same amount, within a few days of
    // each other — that is almost always one payment entered twice. It is a
    // warning, not a block, because two genuinely different purchases really
    // can be identical (two auto-rickshaw trips at the same fare).
    // We search a window, not just the exact date, because the date is often
    // the only field a person got wrong.
    // ---------------------------------------------------------------------
    private async Task<string?> DuplicateWarningAsync()
    {
        try
        {
            // The window runs three days either side of the expense date: an expense on day D
            // searches D-3 through D+3, both sent as yyyy-MM-dd.
            var date = (_model.ExpenseDate ?? BusinessClock.Today).Date;
            var from = date.AddDays(-3).ToString("yyyy-MM-dd");
            var to = date.AddDays(3).ToString("yyyy-MM-dd");
            // Only category and dates go to the server; the category is URL-escaped, and a null
            // category is sent as empty.
            var url = $"api/expense/ViewExpenseList?category={Uri.EscapeDataString(_model.Category ?? string.Empty)}&fromDate={from}&toDate={to}";

            var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetExpense>>>>(url);
            var items = response?.Data?.Items;
            // A missing response, missing data or an empty list all mean no warning.
            if (items is not { Count: > 0 }) return null;

            // Amounts must match exactly; among the matches, the one closest in days to the
            // entered date is reported, so an entry two days off beats one three days off.
            var match = items
                .Where(e => e.Amount == _model.Amount)
                .OrderBy(e => Math.Abs((e.ExpenseDate.Date - date).TotalDays))
                .FirstOrDefault();

            return match is null
                ? null
                : $"A similar expense exists on {match.ExpenseDate:dd MMM yyyy} ({FormatAmount(match.Amount)}) under {match.Category}. Save anyway?";
        }
        catch
        {
            // A failed lookup must never stop a save — it is only a warning.
            return null;
        }
    }

    // Called after the expense row exists. The JSON save above never waits on the bill.
    private async Task<string?> ApplyBillChangeAsync(Guid expenseId)
    {
        // Returns null when there was nothing to do or the call succeeded, otherwise a short
        // reason that Save shows in its warning; exceptions become their message, so a bill
        // failure never aborts the save flow.
        try
        {
            if (_pendingBytes is not null)
            {
                // The bytes go as one multipart part named file, with the picked name (or bill
                // when none was given) and the remembered content type.
                using var form = new MultipartFormDataContent();
                var content = new ByteArrayContent(_pendingBytes);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(_pendingType);
                form.Add(content, "file", _pendingName ?? "bill");

                var up = await ApiService.PostAsync<ResponseModel<GetExpense>>($"api/expense/UploadAttachment/{expenseId}", form);
                return up?.IsSuccess == true ? null : up?.Message ?? "upload failed";
            }

            // Removal is sent only when a bill existed on load and the user marked it; an upload
            // above returns first, so the two never run in one save.
            if (_removeBill && _hasBill)
            {
                var rm = await ApiService.DeleteAsync<ResponseModel<GetExpense>>($"api/expense/RemoveAttachment/{expenseId}");
                return rm?.IsSuccess == true ? null : rm?.Message ?? "remove failed";
            }

            return null;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    // The browser shrinks the picture before it travels — a phone photo is several MB.
    private async Task OnBillChosen(InputFileChangeEventArgs e)
    {
        // Any earlier error is cleared before reading, so only the latest pick's problem is shown.
        _billError = null;
        try
        {
            // The JS module is imported on each pick; readAndCompress gets the hidden input's
            // element with 1600 and 0.8, and resetInput runs before the size check, so it happens
            // whether or not the file is kept.
            var module = await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/MELNOVO.RetailManagement.UI.Shared/js/attachmentHelper.js");

            var picked = await module.InvokeAsync<PickedFile>("readAndCompress", _fileInput!.Element, 1600, 0.8);
            await module.InvokeVoidAsync("resetInput", _fileInput.Element);

            // A null result, or one without bytes, leaves the pending state as it was.
            if (picked?.Bytes is null) return;

            // The limit applies to the bytes the helper returned: 5 × 1024 × 1024 = 5,242,880
            // bytes. Anything larger is refused, and any previously pending file stays.
            if (picked.Bytes.Length > MaxBillBytes)
            {
                _billError = "That file is too large (max 5 MB). Try a photo instead of a scan.";
                return;
            }

            _pendingBytes = picked.Bytes;
            _pendingName  = picked.Name;
            _pendingType  = string.IsNullOrWhiteSpace(picked.Type) ? "application/octet-stream" : picked.Type;
            // From 1,048,576 bytes upward the size shows in MB with one decimal (2,621,440 bytes
            // gives 2.5 MB); below that it shows whole KB with a floor of 1, so 300 bytes shows 1
            // KB and 1,048,575 shows 1023 KB.
            _pendingSize  = picked.Bytes.Length >= 1048576
                ? $"{picked.Bytes.Length / 1024d / 1024d:0.0} MB"
                : $"{Math.Max(1, picked.Bytes.Length / 1024)} KB";
            // A fresh pick cancels a pending removal; the new file then replaces the old bill in
            // the box.
            _removeBill = false;
        }
        catch (Exception ex)
        {
            _billError = "Could not read that file. " + ex.Message;
        }
    }

    /// <summary>
    /// Shape the readAndCompress result is read into; any field may come back null, which
    /// OnBillChosen checks.
    /// </summary>
    private sealed class PickedFile
    {
        public string? Name { get; set; }
        public string? Type { get; set; }
        public byte[]? Bytes { get; set; }
    }

    private void OnRecurringChanged(bool on)
    {
        _model.IsRecurring = on;
        // Turning the switch on with no frequency chosen picks Monthly, so the Repeats select
        // never opens empty; turning it off leaves the frequency for Save to clear.
        if (on && string.IsNullOrWhiteSpace(_model.RecurrenceFrequency))
            _model.RecurrenceFrequency = "Monthly";

        // A repeating expense is a standing cost, not one sale's cost — drop the link.
        if (on) ClearLinkedInvoice();
    }

    // ---------------------- linked invoice ------------------------
    // An expense can belong to a sale — its delivery charge, a fee for that one
    // order.

    private static string InvoiceLabel(GetSales s) =>
        $"{s.InvoiceNo} · {(string.IsNullOrWhiteSpace(s.Party?.Name) ? "Walk-in" : s.Party!.Name)} · ₹{s.GrandTotal:N0}";

    private void OnInvoiceSearch(ChangeEventArgs e)
    {
        // The input's raw value is trimmed, so an all-space term counts as empty and clears the
        // list at once without a request.
        var term = e.Value?.ToString()?.Trim() ?? string.Empty;
        if (term.Length == 0)
        {
            _invoiceResults = new();
            return;
        }

        // One request, not one per keystroke — see LatestWinsDebouncer for why.
        _invoiceSearch.RunAsync(250,
            async () =>
            {
                // Any exception or unsuccessful response yields an empty list, so the result list
                // simply disappears.
                try
                {
                    var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetSales>>>>(
                        "api/sales/ViewSalesList?page=1&size=15&searchTerm=" + Uri.EscapeDataString(term));

                    if (response?.IsSuccess != true) return new List<GetSales>();
                    // Of up to 15 server matches, only tax invoices that are not cancelled are
                    // kept, and at most 8 of those are shown.
                    return (response.Data?.Items ?? new List<GetSales>())
                        .Where(s => s.SalesType == SalesTypeEnum.TaxInvoice && s.Status != StatusEnum.Cancelled)
                        .Take(8)
                        .ToList();
                }
                catch
                {
                    return new List<GetSales>();
                }
            },
            results =>
            {
                // This callback runs outside a Blazor event handler, so it asks for a re-render
                // itself through InvokeAsync(StateHasChanged).
                _invoiceResults = results;
                return InvokeAsync(StateHasChanged);
            });
    }

    /// <summary>
    /// Choosing a result stores the sale id, swaps the search box for the label badge and empties
    /// the results.
    /// </summary>
    private void PickInvoice(GetSales sale)
    {
        _model.SaleId = sale.Id;
        _linkedLabel = InvoiceLabel(sale);
        _invoiceResults = new();
    }

    /// <summary>
    /// Used by the badge's Remove button and by OnRecurringChanged; the next render shows the
    /// search box again.
    /// </summary>
    private void ClearLinkedInvoice()
    {
        _model.SaleId = null;
        _linkedLabel = null;
        _invoiceResults = new();
    }

    // When an expense is opened for editing, only the linked sale's id is known.
    // We resolve it back to a readable label once, here, so the link is visible.
    private async Task LoadLinkedInvoiceLabelAsync(Guid saleId)
    {
        try
        {
            var response = await ApiService.GetAsync<ResponseModel<GetSales>>($"api/sales/ViewSalesDetail/{saleId}");
            // A failed or empty lookup still yields the generic Linked invoice label, so the badge
            // appears and the search box stays hidden while SaleId is set.
            _linkedLabel = response?.IsSuccess == true && response.Data is not null
                ? InvoiceLabel(response.Data)
                : "Linked invoice";
        }
        catch
        {
            _linkedLabel = "Linked invoice"; // the link itself is still intact
        }

        // Needed because this runs detached from LoadExpense, outside any event that would
        // re-render the form.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Drops only the picked file and leaves _removeBill as it is, so the box falls back to the
    /// existing bill or the add button; the badge keys on _pendingName, so the leftover size text
    /// is hidden too.
    /// </summary>
    private void ClearPending() { _pendingBytes = null; _pendingName = null; _billError = null; }

    private async Task ViewBill()
    {
        // Only a saved record can have a bill on the server; the dialog is handed the ExpenseId to
        // load it.
        if (!Id.HasValue) return;
        var parameters = new DialogParameters { ["ExpenseId"] = Id.Value };
        await DialogService.ShowAsync<ExpenseBillDialog>("Bill", parameters,
            new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true, CloseButton = true });
    }
    /// <summary>
    /// Cancels the dialog without saving; a picked bill or a marked removal is simply dropped with
    /// it.
    /// </summary>
    private void Cancel() => MudDialog?.Cancel();

    // ---------------------------- layout ----------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tree is built by hand: each sequence number is a fixed literal for its call site so
        // the renderer can diff frames between renders, and loop bodies reuse the same numbers for
        // each item.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, _isEdit ? "Edit Expense" : "Add Expense")));
            title.CloseComponent();
        }));
        builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<EditForm>(7);
            content.AddComponentParameter(8, "Model", _model);
            // Save runs only through OnValidSubmit, after DataAnnotationsValidator has accepted
            // the model.
            content.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            content.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(11);
                form.CloseComponent();
                form.OpenComponent<ValidationSummary>(13);
                form.CloseComponent();

                form.OpenComponent<MudStack>(15);
                form.AddComponentParameter(16, "Spacing", 3);
                // BuildFields is passed as a render fragment, so every field is rebuilt each time
                // the stack renders.
                form.AddAttribute(17, "ChildContent", (RenderFragment)BuildFields);
                form.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildFields(RenderTreeBuilder fields)
    {
        fields.OpenComponent<MudNumericField<decimal>>(18);
        // Each field follows one pattern: For ties validation messages to the model property,
        // Value shows the current model value and ValueChanged writes edits straight back to the
        // model.
        fields.AddComponentParameter(19, "For", (Expression<Func<decimal>>)(() => _model.Amount));
        fields.AddComponentParameter(20, "Label", "Amount");
        fields.AddComponentParameter(21, "ShrinkLabel", true);
        fields.AddComponentParameter(22, "Variant", Variant.Outlined);
        fields.AddComponentParameter(23, "Required", true);
        // Min 0.01 sets the field's lower bound above zero.
        fields.AddComponentParameter(24, "Min", 0.01m);
        fields.AddComponentParameter(25, "Value", _model.Amount);
        fields.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _model.Amount = value));
        fields.CloseComponent();

        fields.OpenComponent<MudSelect<string>>(28);
        fields.AddComponentParameter(29, "For", (Expression<Func<string>>)(() => _model.Category));
        fields.AddComponentParameter(30, "Label", "Category");
        fields.AddComponentParameter(31, "ShrinkLabel", true);
        fields.AddComponentParameter(32, "Variant", Variant.Outlined);
        fields.AddComponentParameter(33, "Required", true);
        fields.AddComponentParameter(34, "Value", _model.Category);
        fields.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Category = value));
        fields.AddAttribute(36, "ChildContent", (RenderFragment)(items =>
        {
            // Industry categories come first, then the common ones; a saved value outside both
            // lists is added last so the select can still show it.
            foreach (var category in _industryCategories.Concat(_commonCategories))
            {
                items.OpenComponent<MudSelectItem<string>>(37);
                items.AddComponentParameter(38, "Value", category);
                items.AddAttribute(39, "ChildContent", (RenderFragment)(item => item.AddContent(40, category)));
                items.CloseComponent();
            }

            if (_legacyCategory != null)
            {
                items.OpenComponent<MudSelectItem<string>>(41);
                items.AddComponentParameter(42, "Value", _legacyCategory);
                items.AddAttribute(43, "ChildContent", (RenderFragment)(item => item.AddContent(44, _legacyCategory)));
                items.CloseComponent();
            }
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudDatePicker>(46);
        fields.AddComponentParameter(47, "For", (Expression<Func<DateTime?>>)(() => _model.ExpenseDate));
        fields.AddComponentParameter(48, "Label", "Expense Date");
        fields.AddComponentParameter(49, "ShrinkLabel", true);
        fields.AddComponentParameter(50, "Variant", Variant.Outlined);
        fields.AddComponentParameter(51, "DateFormat", "dd/MM/yyyy");
        fields.AddComponentParameter(52, "Required", true);
        // The date picker binds through Date and DateChanged; the model holds a nullable date,
        // which Save defaults to today.
        fields.AddComponentParameter(53, "Date", _model.ExpenseDate);
        fields.AddComponentParameter(54, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _model.ExpenseDate = value));
        fields.CloseComponent();

        fields.OpenComponent<MudSelect<PaymentMode>>(56);
        fields.AddComponentParameter(57, "For", (Expression<Func<PaymentMode>>)(() => _model.PaymentMode));
        fields.AddComponentParameter(58, "Label", "Payment Mode");
        fields.AddComponentParameter(59, "ShrinkLabel", true);
        fields.AddComponentParameter(60, "Variant", Variant.Outlined);
        fields.AddComponentParameter(61, "Required", true);
        fields.AddComponentParameter(62, "Value", _model.PaymentMode);
        fields.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<PaymentMode>(this, value => _model.PaymentMode = value));
        fields.AddAttribute(64, "ChildContent", (RenderFragment)(items =>
        {
            // Only Cash and Online are offered as payment modes here.
            items.OpenComponent<MudSelectItem<PaymentMode>>(65);
            items.AddComponentParameter(66, "Value", PaymentMode.Cash);
            items.AddAttribute(67, "ChildContent", (RenderFragment)(item => item.AddContent(68, "Cash")));
            items.CloseComponent();

            items.OpenComponent<MudSelectItem<PaymentMode>>(70);
            items.AddComponentParameter(71, "Value", PaymentMode.Online);
            items.AddAttribute(72, "ChildContent", (RenderFragment)(item => item.AddContent(73, "Online")));
            items.CloseComponent();
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudTextField<string>>(75);
        fields.AddComponentParameter(76, "For", (Expression<Func<string>>)(() => _model.Notes));
        fields.AddComponentParameter(77, "Label", "Notes");
        fields.AddComponentParameter(78, "ShrinkLabel", true);
        fields.AddComponentParameter(79, "Variant", Variant.Outlined);
        fields.AddComponentParameter(80, "Lines", 2);
        fields.AddComponentParameter(81, "MaxLength", 500);
        fields.AddComponentParameter(82, "Value", _model.Notes);
        fields.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Notes = value));
        fields.CloseComponent();

        // Invoice linking is hidden for recurring entries and for auto-created ones, while the
        // bill box is shown in every case.
        if (!_model.IsRecurring && !_isAuto)
            BuildLinkedInvoice(fields);

        BuildBillBox(fields);

        // Auto-created entries get a notice instead of the recurrence switch, so they cannot be
        // made recurring from this form.
        if (_isAuto)
        {
            fields.AddMarkupContent(160, "<div class=\"alert alert-info py-2 small mb-0\">\r\n                        🔁 This expense was added automatically from a repeating expense. You can edit it; it won't repeat again by itself.\r\n                    </div>");
        }
        else
        {
            BuildRecurrence(fields);
        }

        fields.OpenComponent<MudStack>(203);
        fields.AddComponentParameter(204, "Row", true);
        fields.AddComponentParameter(205, "Justify", (Justify?)Justify.FlexEnd);
        fields.AddComponentParameter(206, "Spacing", 2);
        fields.AddComponentParameter(207, "Class", "mt-4");
        fields.AddAttribute(208, "ChildContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<MudButton>(209);
            buttons.AddComponentParameter(210, "Variant", Variant.Text);
            buttons.AddComponentParameter(211, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            buttons.AddAttribute(212, "ChildContent", (RenderFragment)(text => text.AddContent(213, "Cancel")));
            buttons.CloseComponent();

            buttons.OpenComponent<MudButton>(215);
            buttons.AddComponentParameter(216, "ButtonType", ButtonType.Submit);
            buttons.AddComponentParameter(217, "Variant", Variant.Filled);
            buttons.AddComponentParameter(218, "Color", Color.Primary);
            // The submit button is disabled while IsBusy and, in that state, shows a small spinner
            // before its text.
            buttons.AddComponentParameter(219, "Disabled", IsBusy);
            buttons.AddAttribute(220, "ChildContent", (RenderFragment)(text =>
            {
                if (IsBusy)
                {
                    text.OpenComponent<MudProgressCircular>(221);
                    text.AddComponentParameter(222, "Indeterminate", true);
                    text.AddComponentParameter(223, "Size", Size.Small);
                    text.AddComponentParameter(224, "Class", "mr-2");
                    text.CloseComponent();
                }
                text.AddContent(225, _isEdit ? "Update" : "Save");
            }));
            buttons.CloseComponent();
        }));
        fields.CloseComponent();
    }

    private void BuildLinkedInvoice(RenderTreeBuilder fields)
    {
        // Shows either the linked invoice badge with Remove or, when nothing is linked, the search
        // box with its results and a hint.
        fields.OpenElement(84, "div");
        fields.AddAttribute(85, "class", "rm-bill-box");
        fields.AddMarkupContent(86, "<div class=\"small fw-semibold mb-1\">Linked invoice <span class=\"text-muted fw-normal\">(optional)</span></div>");
        if (_linkedLabel != null)
        {
            fields.OpenElement(87, "div");
            fields.AddAttribute(88, "class", "d-flex align-items-center gap-2");
            fields.OpenElement(89, "span");
            fields.AddAttribute(90, "class", "badge bg-primary-subtle text-primary-emphasis border text-truncate");
            fields.AddAttribute(91, "style", "max-width:75%");
            fields.AddMarkupContent(92, "🧾 ");
            fields.AddContent(93, _linkedLabel);
            fields.CloseElement();
            fields.OpenElement(95, "button");
            fields.AddAttribute(96, "type", "button");
            fields.AddAttribute(97, "class", "btn btn-sm btn-link text-danger p-0");
            fields.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearLinkedInvoice));
            fields.AddContent(99, "Remove");
            fields.CloseElement();
            fields.CloseElement();
        }
        else
        {
            fields.OpenElement(100, "input");
            fields.AddAttribute(101, "class", "form-control form-control-sm");
            fields.AddAttribute(102, "placeholder", "Search invoice no. or customer");
            fields.AddAttribute(103, "autocomplete", "off");
            // oninput fires on every keystroke; OnInvoiceSearch decides when a query actually goes
            // out.
            fields.AddAttribute(104, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInvoiceSearch));
            fields.CloseElement();
            if (_invoiceResults.Count > 0)
            {
                fields.OpenElement(105, "div");
                fields.AddAttribute(106, "class", "list-group mt-1");
                foreach (var sale in _invoiceResults)
                {
                    fields.OpenElement(107, "button");
                    fields.AddAttribute(108, "type", "button");
                    fields.AddAttribute(109, "class", "list-group-item list-group-item-action py-2 small");
                    // The lambda captures each iteration's sale, so a click picks the item that
                    // row was drawn for.
                    fields.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickInvoice(sale)));
                    fields.AddContent(111, InvoiceLabel(sale));
                    fields.CloseElement();
                }
                fields.CloseElement();
            }
            fields.AddMarkupContent(112, "<div class=\"form-text\">Use this for a cost that belongs to one sale, like its delivery.</div>");
        }
        fields.CloseElement();
    }

    private void BuildBillBox(RenderTreeBuilder fields)
    {
        // Three states, checked in order: a picked file waiting for upload, an existing bill not
        // marked for removal, or the add button; a pending file wins over the existing bill.
        fields.OpenElement(113, "div");
        fields.AddAttribute(114, "class", "rm-bill-box");
        fields.AddMarkupContent(115, "<div class=\"small fw-semibold mb-1\">Bill or receipt <span class=\"text-muted fw-normal\">(optional)</span></div>");
        if (_pendingName != null)
        {
            fields.OpenElement(116, "div");
            fields.AddAttribute(117, "class", "d-flex align-items-center gap-2");
            fields.OpenElement(118, "span");
            fields.AddAttribute(119, "class", "badge bg-success-subtle text-success-emphasis border text-truncate");
            fields.AddAttribute(120, "style", "max-width:70%");
            fields.AddMarkupContent(121, "📎 ");
            fields.AddContent(122, _pendingName);
            fields.AddMarkupContent(123, " · ");
            fields.AddContent(124, _pendingSize);
            fields.CloseElement();
            fields.OpenElement(126, "button");
            fields.AddAttribute(127, "type", "button");
            fields.AddAttribute(128, "class", "btn btn-sm btn-link text-danger p-0");
            fields.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPending));
            fields.AddContent(130, "Remove");
            fields.CloseElement();
            fields.CloseElement();
        }
        else if (_hasBill && !_removeBill)
        {
            fields.OpenElement(131, "div");
            fields.AddAttribute(132, "class", "d-flex flex-wrap align-items-center gap-2");
            fields.AddMarkupContent(133, "<span class=\"small\">📎 Bill attached</span>");
            fields.OpenElement(134, "button");
            fields.AddAttribute(135, "type", "button");
            fields.AddAttribute(136, "class", "btn btn-sm btn-outline-secondary");
            fields.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewBill));
            fields.AddContent(138, "View");
            fields.CloseElement();
            // Replace and the add button are labels for billFile, so clicking either opens the
            // hidden InputFile's picker.
            fields.AddMarkupContent(140, "<label for=\"billFile\" class=\"btn btn-sm btn-outline-secondary mb-0\">Replace</label>");
            fields.OpenElement(141, "button");
            fields.AddAttribute(142, "type", "button");
            fields.AddAttribute(143, "class", "btn btn-sm btn-link text-danger p-0");
            // Only marks the bill for removal; the delete request goes out in ApplyBillChangeAsync
            // after Save.
            fields.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _removeBill = true));
            fields.AddContent(145, "Remove");
            fields.CloseElement();
            fields.CloseElement();
        }
        else
        {
            fields.OpenElement(146, "label");
            fields.AddAttribute(147, "for", "billFile");
            fields.AddAttribute(148, "class", "btn btn-outline-primary btn-sm mb-0");
            fields.AddContent(149, _removeBill ? "Add a different bill" : "Add bill photo or PDF");
            fields.CloseElement();
            if (_removeBill)
                fields.AddMarkupContent(150, "<span class=\"small text-muted ms-2\">The current bill will be removed when you save.</span>");
        }

        // The InputFile is always rendered but hidden by d-none, so both label states can reach it
        // and the reference capture keeps _fileInput set.
        fields.OpenComponent<InputFile>(151);
        fields.AddComponentParameter(152, "id", "billFile");
        fields.AddComponentParameter(153, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnBillChosen));
        // The picker is limited to images and PDFs.
        fields.AddComponentParameter(154, "accept", "image/*,application/pdf");
        fields.AddComponentParameter(155, "class", "d-none");
        fields.AddComponentReferenceCapture(156, value => _fileInput = (InputFile)value);
        fields.CloseComponent();

        if (_billError != null)
        {
            fields.OpenElement(157, "div");
            fields.AddAttribute(158, "class", "small text-danger mt-1");
            fields.AddContent(159, _billError);
            fields.CloseElement();
        }
        fields.CloseElement();
    }

    private void BuildRecurrence(RenderTreeBuilder fields)
    {
        // Rendered only for entries that are not auto-created; the frequency and end-date fields
        // appear only while the switch is on.
        fields.OpenElement(161, "div");
        fields.OpenComponent<MudSwitch<bool>>(162);
        fields.AddComponentParameter(163, "Value", _model.IsRecurring);
        // The switch goes through OnRecurringChanged rather than setting the model directly, so
        // turning it on also fills the frequency and unlinks any invoice.
        fields.AddComponentParameter(164, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnRecurringChanged));
        fields.AddComponentParameter(165, "Label", "Repeats automatically (rent, salary, subscription…)");
        fields.AddComponentParameter(166, "Color", Color.Primary);
        fields.CloseComponent();

        if (_model.IsRecurring)
        {
            fields.AddMarkupContent(167, "<div class=\"small text-muted mb-2\">\r\n                                This entry is the first one. The next ones are added by themselves on their due date.\r\n                            </div>");

            fields.OpenComponent<MudSelect<string>>(168);
            fields.AddComponentParameter(169, "Label", "Repeats");
            fields.AddComponentParameter(170, "ShrinkLabel", true);
            fields.AddComponentParameter(171, "Variant", Variant.Outlined);
            fields.AddComponentParameter(172, "Value", _model.RecurrenceFrequency);
            fields.AddComponentParameter(173, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.RecurrenceFrequency = value));
            fields.AddAttribute(174, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<string>>(175);
                // The stored values are Daily, Weekly, Monthly and Yearly, while the user sees
                // Every day, Every week and so on.
                items.AddComponentParameter(176, "Value", "Daily");
                items.AddAttribute(177, "ChildContent", (RenderFragment)(item => item.AddContent(178, "Every day")));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<string>>(180);
                items.AddComponentParameter(181, "Value", "Weekly");
                items.AddAttribute(182, "ChildContent", (RenderFragment)(item => item.AddContent(183, "Every week")));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<string>>(185);
                items.AddComponentParameter(186, "Value", "Monthly");
                items.AddAttribute(187, "ChildContent", (RenderFragment)(item => item.AddContent(188, "Every month")));
                items.CloseComponent();

                items.OpenComponent<MudSelectItem<string>>(190);
                items.AddComponentParameter(191, "Value", "Yearly");
                items.AddAttribute(192, "ChildContent", (RenderFragment)(item => item.AddContent(193, "Every year")));
                items.CloseComponent();
            }));
            fields.CloseComponent();

            fields.OpenComponent<MudDatePicker>(194);
            // The end date is optional, and Save clears it whenever the expense is not recurring.
            fields.AddComponentParameter(195, "For", (Expression<Func<DateTime?>>)(() => _model.RecurrenceEndDate));
            fields.AddComponentParameter(196, "Label", "Stop after (optional)");
            fields.AddComponentParameter(197, "ShrinkLabel", true);
            fields.AddComponentParameter(198, "Variant", Variant.Outlined);
            fields.AddComponentParameter(199, "DateFormat", "dd/MM/yyyy");
            fields.AddComponentParameter(200, "Class", "mt-2");
            fields.AddComponentParameter(201, "Date", _model.RecurrenceEndDate);
            fields.AddComponentParameter(202, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _model.RecurrenceEndDate = value));
            fields.CloseComponent();
        }
        fields.CloseElement();
    }
}
