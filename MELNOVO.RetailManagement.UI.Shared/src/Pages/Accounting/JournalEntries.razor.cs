/*
 * Renders a page that lists journal entries: it builds a query from paging and filter fields,
 * fetches one page of entries from the API, and draws them as a card list on small screens and a
 * table on wider ones, with a pager beneath. Every filter change resets the page to 1 and reloads,
 * while pager clicks keep the filters and change only the page. Row actions open add, edit and
 * view dialogs, or confirm and send approve and delete calls. After a successful change the
 * current page is loaded again. The render tree is built by hand, and regions give each helper its
 * own sequence numbers.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    /// <summary>
    /// The two Authorize attributes together require a signed-in user who also satisfies the
    /// "JournalEntryFeature.View" policy before the "/journal-entries" route renders.
    /// </summary>
    [Route("/journal-entries")]
    [Authorize]
    [Authorize(Policy = "JournalEntryFeature.View")]
    public class JournalEntries : BaseComponent, IDisposable
    {
        /// <summary>
        /// SVG path markup passed as the Icon parameter of the table's SecureIconButton actions;
        /// the card list uses Material Symbols names instead.
        /// </summary>
        private const string ViewIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4.5C7 4.5 2.73 7.61 1 12c1.73 4.39 6 7.5 11 7.5s9.27-3.11 11-7.5c-1.73-4.39-6-7.5-11-7.5zM12 17c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5zm0-8c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string ApproveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

        /// <summary>
        /// Injected by the framework, so these are null only before injection and the null!
        /// initializers just silence nullable warnings.
        /// </summary>
        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IMapper Mapper { get; set; } = null!;

        /// <summary>
        /// Stays null until the first load finishes, which keeps both the list and the empty-state
        /// message hidden. After a failed load it becomes an empty page rather than null, so the
        /// empty-state message appears instead of nothing.
        /// </summary>
        private PagedResult<List<JournalEntryListItem>>? _entries;
        private DateTime? _fromDate;
        private DateTime? _toDate;
        /// <summary>
        /// Null means the filter is off and the parameter is left out of the query. True and false
        /// come from the select options.
        /// </summary>
        private bool? _selectedIsApproved;
        private bool? _selectedIsManual;
        /// <summary>
        /// One-based page number sent to the API; any filter change sets it back to 1, and only the
        /// pager moves it elsewhere.
        /// </summary>
        private int _currentPage = 1;

        /// <summary>
        /// First render loads page 1 with no date, approval or type filter.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _fromDate = null;
            _toDate = null;
            await LoadEntries();
        }

        /// <summary>
        /// Builds the query from the current fields, so callers set fields first and then call
        /// this. For example, page 3 with only the approval filter set to false gives
        /// "page=3&amp;size=20&amp;isApproved=False", because interpolating a bool writes "True" or
        /// "False". Page size is fixed at 20 here, while the pager reads PageSize back from the
        /// response.
        /// </summary>
        private async Task LoadEntries()
        {
            await RunBusy(async () =>
            {
                try
                {
                    var queryParams = $"page={_currentPage}&size=20";
                    // Dates go out as yyyy-MM-dd with the time part dropped, which matches the
                    // value format of the HTML date inputs.
                    if (_fromDate.HasValue) queryParams += $"&fromDate={_fromDate.Value:yyyy-MM-dd}";
                    if (_toDate.HasValue) queryParams += $"&toDate={_toDate.Value:yyyy-MM-dd}";
                    if (_selectedIsApproved.HasValue) queryParams += $"&isApproved={_selectedIsApproved.Value}";
                    if (_selectedIsManual.HasValue) queryParams += $"&isManual={_selectedIsManual.Value}";

                    var response = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<PagedResult<List<JournalEntryListItem>>>>($"api/journalentry/ViewJournalEntryList?{queryParams}");
                    // Only a success flag with non-null data replaces the list; a null response, a
                    // failure flag or missing data all take the error branch.
                    if (response?.IsSuccess == true && response.Data != null)
                    {
                        _entries = response.Data;
                    }
                    else
                    {
                        // Falls back to a fixed message when the response is null or carries no
                        // message.
                        ShowError(response?.Message ?? "Failed to load journal entries", 2500);
                        _entries = new PagedResult<List<JournalEntryListItem>> { Items = new List<JournalEntryListItem>() };
                    }
                }
                catch (Exception ex)
                {
                    // Network or deserialization exceptions end up here, and the list is emptied
                    // the same way as on an API failure, so no stale rows from an earlier page
                    // remain.
                    ShowError($"Error loading journal entries: {ex.Message}", 2500);
                    _entries = new PagedResult<List<JournalEntryListItem>> { Items = new List<JournalEntryListItem>() };
                }
            });
        }

        /// <summary>
        /// Bound to MudPagination's SelectedChanged, so a page click keeps every filter and reloads
        /// with the new page number.
        /// </summary>
        private async Task OnPageChanged(int page)
        {
            _currentPage = page;
            await LoadEntries();
        }

        private async Task OnFromDateChanged(DateTime? value)
        {
            _fromDate = value;
            await OnFilterChanged();
        }

        /// <summary>
        /// Reads the raw string from the date input's change event. Clearing the input sends an
        /// empty value, which becomes null and removes the filter. A value that DateTime.TryParse
        /// (current culture) rejects is also treated as null rather than raising an error.
        /// </summary>
        private async Task OnFromDateInputChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            DateTime? parsed = null;
            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var date))
                parsed = date;
            await OnFromDateChanged(parsed);
        }

        private async Task OnToDateChanged(DateTime? value)
        {
            _toDate = value;
            await OnFilterChanged();
        }

        private async Task OnToDateInputChanged(ChangeEventArgs e)
        {
            var value = e.Value?.ToString();
            DateTime? parsed = null;
            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out var date))
                parsed = date;
            await OnToDateChanged(parsed);
        }

        /// <summary>
        /// Shared by all four filters: going back to page 1 avoids asking for a page number past
        /// the end of a smaller filtered result.
        /// </summary>
        private async Task OnFilterChanged()
        {
            _currentPage = 1;
            await LoadEntries();
        }

        private async Task OnIsApprovedChanged(bool? value)
        {
            _selectedIsApproved = value;
            await OnFilterChanged();
        }

        private async Task OnIsManualChanged(bool? value)
        {
            _selectedIsManual = value;
            await OnFilterChanged();
        }

        /// <summary>
        /// Maps the select value to a tri-state filter: "true" and "false" become booleans, and
        /// anything else, including the placeholder option, becomes null, which clears the filter.
        /// </summary>
        private async Task OnIsApprovedSelectChanged(ChangeEventArgs e)
        {
            var val = e.Value?.ToString();
            bool? parsed = val switch { "true" => true, "false" => false, _ => null };
            await OnIsApprovedChanged(parsed);
        }

        private async Task OnIsManualSelectChanged(ChangeEventArgs e)
        {
            var val = e.Value?.ToString();
            bool? parsed = val switch { "true" => true, "false" => false, _ => null };
            await OnIsManualChanged(parsed);
        }

        /// <summary>
        /// Opens the entry dialog in create mode with an empty model. The list reloads only when
        /// the dialog closes without being canceled; a cancel or a null result leaves the current
        /// page untouched.
        /// </summary>
        private async Task OpenAddDialog()
        {
            var parameters = new DialogParameters<JournalEntryDialog>
            {
                { x => x.IsEdit, false },
                { x => x.JournalEntry, new CreateJournalEntry() }
            };
            var options = new DialogOptions { MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true };

            var dialog = await DialogService.ShowAsync<JournalEntryDialog>("Add Journal Entry", parameters, options);
            var result = await dialog.Result;
            if (result is not null && !result.Canceled)
                await LoadEntries();
        }

        /// <summary>
        /// Fetches the full entry first because the list item lacks the detail the dialog needs.
        /// AutoMapper then converts the GetJournalEntry into an UpdateJournalEntry for the dialog
        /// in edit mode. If the fetch fails, no dialog opens and only an error toast shows.
        /// </summary>
        private async Task OpenEditDialog(JournalEntryListItem entry)
        {
            var response = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<GetJournalEntry>>($"api/journalentry/ViewJournalEntryDetail/{entry.Id}");
            if (response?.IsSuccess == true && response.Data != null)
            {
                // The mapping configuration lives outside this class; any field it does not map
                // reaches the dialog with its default value.
                var updateModel = Mapper.Map<UpdateJournalEntry>(response.Data);

                var parameters = new DialogParameters<JournalEntryDialog>
                {
                    { x => x.IsEdit, true },
                    { x => x.JournalEntry, updateModel }
                };

                var options = new DialogOptions
                {
                    MaxWidth = MaxWidth.ExtraExtraLarge,
                    FullWidth = true
                };

                var dialog = await DialogService.ShowAsync<JournalEntryDialog>("Edit Journal Entry", parameters, options);
                var result = await dialog.Result;

                if (result is not null && !result.Canceled)
                {
                    await LoadEntries();
                }
            }
            else
            {
                ShowError("Failed to load journal entry details", 2500);
            }
        }

        /// <summary>
        /// Loads the same detail as editing but passes the GetJournalEntry straight to a read-only
        /// dialog with a close button. The dialog result is not awaited and no reload follows, so
        /// the list stays as it was.
        /// </summary>
        private async Task ViewEntry(Guid id)
        {
            var response = await ApiService.GetAsync<MELNOVO.Common.Domain.APIs.ResponseModel<GetJournalEntry>>($"api/journalentry/ViewJournalEntryDetail/{id}");
            if (response?.IsSuccess == true && response.Data != null)
            {
                var parameters = new DialogParameters<JournalEntryViewDialog>
                {
                    { x => x.JournalEntry, response.Data }
                };

                var options = new DialogOptions
                {
                    MaxWidth = MaxWidth.ExtraExtraLarge,
                    FullWidth = true,
                    CloseButton = true
                };

                await DialogService.ShowAsync<JournalEntryViewDialog>("View Journal Entry", parameters, options);
            }
            else
            {
                ShowError("Failed to load journal entry details", 2500);
            }
        }

        /// <summary>
        /// Asks for confirmation first: ShowMessageBox gives true for Approve and false or null for
        /// cancel or dismissal, and only true goes on to the POST with an empty body. On success
        /// the current page reloads, so the entry's status badge and available actions update.
        /// </summary>
        private async Task ApproveEntry(Guid id)
        {
            bool? confirmed = await DialogService.ShowMessageBox(
                "Approve Journal Entry",
                "Are you sure you want to approve this journal entry?",
                yesText: "Approve", cancelText: "Cancel");

            if (confirmed == true)
            {
                await RunBusy(async () =>
                {
                    try
                    {
                        var response = await ApiService.PostAsync<MELNOVO.Common.Domain.APIs.ResponseModel<object>>($"api/journalentry/ApproveJournalEntry/{id}", null);
                        if (response?.IsSuccess == true)
                        {
                            ShowSuccess("Journal entry approved successfully", 1500);
                            await LoadEntries();
                        }
                        else
                        {
                            ShowError(response?.Message ?? "Failed to approve journal entry", 2500);
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowError($"Error approving journal entry: {ex.Message}", 2500);
                    }
                });
            }
        }

        /// <summary>
        /// The confirmation names the entry by its reference, or by its id when the reference is
        /// null. Like approval, only an explicit yes sends the DELETE, and success reloads the
        /// current page; if that page is now empty, the empty-state message shows.
        /// </summary>
        private async Task DeleteEntry(Guid id, string? reference)
        {
            bool? confirmed = await DialogService.ShowMessageBox(
                "Delete Journal Entry",
                $"Are you sure you want to delete journal entry '{reference ?? id.ToString()}'?",
                yesText: "Delete", cancelText: "Cancel");

            if (confirmed == true)
            {
                await RunBusy(async () =>
                {
                    try
                    {
                        var response = await ApiService.DeleteAsync<MELNOVO.Common.Domain.APIs.ResponseModel<object>>($"api/journalentry/DeleteJournalEntry/{id}");
                        if (response?.IsSuccess == true)
                        {
                            ShowSuccess("Journal entry deleted successfully", 1500);
                            await LoadEntries();
                        }
                        else
                        {
                            ShowError(response?.Message ?? "Failed to delete journal entry", 2500);
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowError($"Error deleting journal entry: {ex.Message}", 2500);
                    }
                });
            }
        }

        /// <summary>
        /// Formats with group separators and two decimals in the current culture, e.g. 1234.5
        /// becomes "1,234.50" under en-US.
        /// </summary>
        private string FormatAmount(decimal amount) => amount.ToString("N2");

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds markup by hand instead of from a .razor template. Top-level blocks use separate
        /// number ranges (helpers from 100, 200, 300 and 400, filters in regions 10 to 13) so
        /// sequence numbers stay fixed between renders and the diff can match frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Journal Entries")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card p-3 module-shell");
            // The header holds the Add button, so it opens as an element in a region of its own.
            builder.OpenRegion(5);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-between align-items-center mb-2 gap-2 flex-wrap");
            builder.AddMarkupContent(2, "<h6 class=\"mb-0 font-weight-medium\">Journal Entries</h6>\r\n        <span class=\"text-muted small\">Auto-generated from your transactions</span>");
            builder.OpenComponent<SecureButton>(3);
            builder.AddComponentParameter(4, "Permission", "JournalEntryFeature.Add");
            builder.AddComponentParameter(5, "ButtonClass", "btn btn-primary btn-sm mobile-fixed-button");
            builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddDialog));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(8, "<span class=\"material-symbols-outlined mobile-only\" style=\"font-size: 22px;\">add</span>");
                content.AddMarkupContent(9, "<span class=\"desktop-only\">Add Entry</span>");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();

            // Filter toolbar: two date inputs and two tri-state selects, each in its own region so
            // the shared helpers can number their frames from 0.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "sales-list-filter-toolbar mb-2");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row g-2 align-items-center");
            BuildDateFilter(builder, 10, _fromDate, OnFromDateInputChanged);
            BuildDateFilter(builder, 11, _toDate, OnToDateInputChanged);
            // The select is not bound to _selectedIsApproved, so it shows whatever option the user
            // last picked; the field only changes through the change handler.
            BuildSelectFilter(builder, 12, OnIsApprovedSelectChanged, "Approval Status", "Approved", "Pending");
            BuildSelectFilter(builder, 13, OnIsManualSelectChanged, "Entry Type", "Manual", "Auto");
            builder.CloseElement();
            builder.CloseElement();

            // A progress bar replaces the content while IsBusy is set, and the list below is
            // hidden until it clears.
            if (IsBusy)
            {
                builder.OpenComponent<MudProgressLinear>(20);
                builder.AddComponentParameter(21, "Color", Color.Primary);
                builder.AddComponentParameter(22, "Indeterminate", true);
                builder.AddComponentParameter(23, "Class", "my-2");
                builder.CloseComponent();
            }

            if (!IsBusy && _entries != null)
            {
                // Card list, table and pager are all emitted together; CSS decides which of card
                // list and table is visible, and the pager only appears when the page has rows.
                if (_entries.Items != null && _entries.Items.Any())
                {
                    BuildCardList(builder);
                    BuildTable(builder);
                    BuildPager(builder);
                }
                else
                {
                    builder.AddMarkupContent(400, "<div class=\"card p-4 text-center border-0\" style=\"min-height: 200px;\"><span class=\"material-symbols-outlined mb-2 text-secondary\" style=\"font-size: 48px;\">book</span>\r\n                <div class=\"text-muted\">No journal entries found</div>\r\n                <div class=\"text-muted mt-1 small\">Create your first journal entry to get started</div></div>");
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one date input whose displayed value comes from the field, so clearing a filter in
        /// code also clears the input on the next render. The region keeps the fixed 0 to 6
        /// numbering separate for each call.
        /// </summary>
        private void BuildDateFilter(RenderTreeBuilder builder, int region, DateTime? value, Func<ChangeEventArgs, Task> onChange)
        {
            builder.OpenRegion(region);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-6 col-md-3");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "date");
            builder.AddAttribute(4, "class", "form-control form-control-sm");
            builder.AddAttribute(5, "value", value?.ToString("yyyy-MM-dd"));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits a select with a placeholder and "true" and "false" options. The placeholder gets a
        /// bare value attribute, so picking it sends a value the parse switch turns into null.
        /// </summary>
        private void BuildSelectFilter(RenderTreeBuilder builder, int region, Func<ChangeEventArgs, Task> onChange, string placeholder, string trueText, string falseText)
        {
            builder.OpenRegion(region);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-6 col-md-3");
            builder.OpenElement(2, "select");
            builder.AddAttribute(3, "class", "form-select form-select-sm");
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value");
            builder.AddContent(7, placeholder);
            builder.CloseElement();
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value", "true");
            builder.AddContent(10, trueText);
            builder.CloseElement();
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", "false");
            builder.AddContent(13, falseText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Mobile layout: d-md-none hides it from the md breakpoint upward, and the table covers
        /// that range. _entries is non-null here because BuildRenderTree only calls this after
        /// checking.
        /// </summary>
        private void BuildCardList(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "d-md-none record-card-list mt-2");
            foreach (var entry in _entries!.Items)
            {
                // Title falls back from reference to narration to the fixed text "Journal entry".
                // Narration becomes the subtitle only when the reference is the title, so it never
                // appears twice.
                var hasReference = !string.IsNullOrWhiteSpace(entry.Reference);
                builder.OpenComponent<RmListRow>(102);
                builder.AddComponentParameter(103, "Title", hasReference ? entry.Reference : string.IsNullOrWhiteSpace(entry.Narration) ? "Journal entry" : entry.Narration);
                builder.AddComponentParameter(104, "Subtitle", hasReference ? entry.Narration : null);
                builder.AddComponentParameter(105, "Meta", $"{entry.EntryDate:dd MMM yyyy} · {(entry.IsManual ? "Manual" : "Auto")}");
                // The card shows only the debit total as its amount, with debit and credit
                // together in the AmountTitle.
                builder.AddComponentParameter(106, "Amount", FormatAmount(entry.TotalDebit));
                builder.AddComponentParameter(107, "AmountTitle", $"Debit {FormatAmount(entry.TotalDebit)} · Credit {FormatAmount(entry.TotalCredit)}");
                builder.AddComponentParameter(108, "Chip", entry.IsApproved ? "Approved" : "Pending");
                builder.AddComponentParameter(109, "ChipClass", entry.IsApproved ? "status-badge-paid" : "status-badge-unpaid");
                builder.AddComponentParameter(110, "Accent", entry.IsApproved ? "#2e7d32" : "#ed6c02");
                builder.AddComponentParameter(111, "ActionsTitle", "Entry actions");
                // Tapping the card opens the view dialog. Each foreach iteration has its own entry
                // variable, so every lambda targets its own row.
                builder.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create(this, () => ViewEntry(entry.Id)));
                builder.AddAttribute(113, "Actions", (RenderFragment)(actions => BuildCardActions(actions, entry)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private void BuildCardActions(RenderTreeBuilder builder, JournalEntryListItem entry)
        {
            AddMenuAction(builder, 0, "JournalEntryFeature.View", () => ViewEntry(entry.Id), "View", "primary", "visibility");
            if (!entry.IsApproved)
            {
                if (entry.IsManual)
                    AddMenuAction(builder, 1, "JournalEntryFeature.Edit", () => OpenEditDialog(entry), "Edit", "info", "edit");
                AddMenuAction(builder, 2, "JournalEntryFeature.Approve", () => ApproveEntry(entry.Id), "Approve", "success", "check_circle");
            }
            if (entry.IsManual && !entry.IsApproved)
                AddMenuAction(builder, 3, "JournalEntryFeature.Delete", () => DeleteEntry(entry.Id, entry.Reference), "Delete", "danger", "delete");
        }

        /// <summary>
        /// Wraps one overflow-menu action in a SecureButton, which receives the permission name as
        /// its Permission parameter. The region lets each action number its frames from 0, while
        /// the caller's region number tells the actions apart.
        /// </summary>
        private void AddMenuAction(RenderTreeBuilder builder, int region, string permission, Func<Task> onClick, string title, string iconVariant, string iconName)
        {
            builder.OpenRegion(region);
            builder.OpenComponent<SecureButton>(0);
            builder.AddComponentParameter(1, "Permission", permission);
            builder.AddComponentParameter(2, "ButtonClass", "rm-overflow-menu-action");
            builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddComponentParameter(4, "Title", title);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                // iconVariant and iconName are spliced into raw markup, so callers pass fixed
                // strings only.
                content.AddMarkupContent(6, $"<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--{iconVariant}\"><span class=\"material-symbols-outlined\">{iconName}</span></span>");
                content.AddMarkupContent(7, $"<span>{title}</span>");
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Desktop table, shown from the md breakpoint upward. The data-label attributes repeat
        /// each header on its cell.
        /// </summary>
        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "d-none d-md-block");
            builder.OpenElement(202, "table");
            builder.AddAttribute(203, "class", "table rm-table mt-2 mb-0");
            builder.AddMarkupContent(204, "<thead><tr><th>Date</th>\r\n                        <th>Reference</th>\r\n                        <th>Narration</th>\r\n                        <th>Type</th>\r\n                        <th class=\"text-end\">Debit</th>\r\n                        <th class=\"text-end\">Credit</th>\r\n                        <th>Status</th>\r\n                        <th>Actions</th></tr></thead>");
            builder.OpenElement(205, "tbody");
            foreach (var entry in _entries!.Items)
            {
                builder.OpenElement(206, "tr");

                builder.OpenElement(207, "td");
                builder.AddAttribute(208, "data-label", "Date");
                builder.AddAttribute(209, "class", "rm-cell-primary");
                builder.OpenElement(210, "div");
                builder.AddAttribute(211, "class", "rm-cell-title");
                builder.AddContent(212, entry.EntryDate.ToString("dd MMM yyyy"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(213, "td");
                builder.AddAttribute(214, "data-label", "Reference");
                builder.OpenElement(215, "span");
                builder.AddAttribute(216, "class", "rm-cell-subtitle");
                // A null reference shows "-", but an empty or blank one is rendered as is, unlike
                // narration below, which checks for null or empty.
                builder.AddContent(217, entry.Reference ?? "-");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(218, "td");
                builder.AddAttribute(219, "data-label", "Narration");
                builder.OpenElement(220, "span");
                builder.AddAttribute(221, "class", "rm-cell-subtitle");
                builder.AddAttribute(222, "title", entry.Narration);
                builder.AddContent(223, string.IsNullOrEmpty(entry.Narration) ? "-" : entry.Narration);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(224, "td");
                builder.AddAttribute(225, "data-label", "Type");
                builder.OpenElement(226, "span");
                builder.AddAttribute(227, "class", "status-badge status-badge-partial");
                builder.AddContent(228, entry.IsManual ? "Manual" : "Auto");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(229, "td");
                builder.AddAttribute(230, "data-label", "Debit");
                builder.AddAttribute(231, "class", "rm-cell-amount");
                builder.AddContent(232, FormatAmount(entry.TotalDebit));
                builder.CloseElement();

                builder.OpenElement(233, "td");
                builder.AddAttribute(234, "data-label", "Credit");
                builder.AddAttribute(235, "class", "rm-cell-amount");
                builder.AddContent(236, FormatAmount(entry.TotalCredit));
                builder.CloseElement();

                builder.OpenElement(237, "td");
                builder.AddAttribute(238, "data-label", "Status");
                builder.OpenElement(239, "span");
                builder.AddAttribute(240, "class", "status-badge " + (entry.IsApproved ? "status-badge-paid" : "status-badge-unpaid"));
                builder.AddContent(241, entry.IsApproved ? "Approved" : "Pending");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(242, "td");
                builder.AddAttribute(243, "data-label", "Actions");
                builder.AddAttribute(244, "class", "rm-cell-actions");
                builder.OpenElement(245, "div");
                builder.AddAttribute(246, "class", "d-flex gap-1");
                // View is always enabled. Edit and Approve are added only for unapproved entries,
                // and Edit is disabled for auto entries, so the table keeps the same rules as the
                // card menu while showing the buttons.
                AddIconButton(builder, 247, "JournalEntryFeature.View", ViewIcon, Color.Info, () => ViewEntry(entry.Id), "View");
                if (!entry.IsApproved)
                {
                    AddIconButton(builder, 248, "JournalEntryFeature.Edit", EditIcon, Color.Info, () => OpenEditDialog(entry), "Edit", !entry.IsManual);
                    AddIconButton(builder, 249, "JournalEntryFeature.Approve", ApproveIcon, Color.Success, () => ApproveEntry(entry.Id), "Approve");
                }
                // Delete is always drawn but disabled unless the entry is manual and unapproved,
                // the same condition that shows it in the card menu.
                AddIconButton(builder, 250, "JournalEntryFeature.Delete", DeleteIcon, Color.Error, () => DeleteEntry(entry.Id, entry.Reference), "Delete", !entry.IsManual || entry.IsApproved);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Passes Disabled only when the caller supplies a value, so the View and Approve buttons
        /// keep SecureIconButton's own default. Sequence 7 is skipped when it is absent, which the
        /// region allows because numbers only need to rise.
        /// </summary>
        private void AddIconButton(RenderTreeBuilder builder, int region, string permission, string icon, Color color, Func<Task> onClick, string title, bool? disabled = null)
        {
            builder.OpenRegion(region);
            builder.OpenComponent<SecureIconButton>(0);
            builder.AddComponentParameter(1, "Permission", permission);
            builder.AddComponentParameter(2, "Icon", icon);
            builder.AddComponentParameter(3, "Size", Size.Small);
            builder.AddComponentParameter(4, "Color", color);
            builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddComponentParameter(6, "Title", title);
            if (disabled.HasValue)
                builder.AddComponentParameter(7, "Disabled", disabled.Value);
            builder.AddComponentParameter(8, "Style", "padding: 4px;");
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Reads paging values from the response, not from local fields, so the summary and pager
        /// match what the server actually returned.
        /// </summary>
        private void BuildPager(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(300);
            builder.AddComponentParameter(301, "Row", true);
            builder.AddComponentParameter(302, "Justify", Justify.SpaceBetween);
            builder.AddComponentParameter(303, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(304, "Class", "mt-2");
            builder.AddComponentParameter(305, "Spacing", 2);
            builder.AddAttribute(306, "ChildContent", (RenderFragment)(content =>
            {
                var entries = _entries!;
                // For example, Page 3 with PageSize 20 and TotalCount 45 gives firstShown 41 and
                // lastShown 45, because 60 exceeds the total and is capped, so the summary shows
                // "Showing 41 - 45 of 45".
                var firstShown = (entries.Page - 1) * entries.PageSize + 1;
                var lastShown = entries.Page * entries.PageSize > entries.TotalCount ? entries.TotalCount : entries.Page * entries.PageSize;

                content.OpenElement(307, "span");
                content.AddAttribute(308, "class", "text-muted");
                content.AddAttribute(309, "style", "font-size: 0.75rem;");
                content.AddContent(310, $"Showing {firstShown} - {lastShown} of {entries.TotalCount}");
                content.CloseElement();

                content.OpenComponent<MudPagination>(311);
                // TotalPages from the server sets the pager length, and Selected marks the
                // returned page so the highlight matches the data shown.
                content.AddComponentParameter(312, "Count", entries.TotalPages);
                content.AddComponentParameter(313, "Selected", entries.Page);
                content.AddComponentParameter(314, "BoundaryCount", 1);
                content.AddComponentParameter(315, "Size", Size.Small);
                content.AddComponentParameter(316, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
