/*
 * Shows a paged, filterable list of expenses at /expenses, with summary cards, a filter toolbar
 * and row actions for viewing bills, history, editing and deleting. The page state lives in
 * private fields: the search text, category, payment mode, date range, preset period and current
 * page. Each filter handler updates its fields, moves back to page 1 and calls LoadExpenses, which
 * turns the fields into a query string and fetches both the current page and the filter-aware
 * totals. Rendering is written by hand in BuildRenderTree and split into Render* helpers, each
 * with its own block of sequence numbers. Both a phone card list and a desktop table are emitted,
 * and CSS breakpoint classes decide which one is visible.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.Sales;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Expenses;

/// <summary>
/// Both attributes apply together: the user must be signed in and must also pass the
/// "ExpenseFeature.View" policy before the route renders.
/// </summary>
[Authorize]
[Authorize(Policy = "ExpenseFeature.View")]
[Route("/expenses")]
public class Expenses : BaseComponent
{
    /// <summary>
    /// Starts as an empty result rather than null. The first render happens while
    /// OnInitializedAsync is still awaiting, and RenderCountCard reads TotalCount from it with no
    /// null check.
    /// </summary>
    private PagedResult<List<GetExpense>> _expenses = new();
    /// <summary>
    /// An empty string means no search, so LoadExpenses adds the searchTerm parameter only when
    /// this is non-empty.
    /// </summary>
    private string _searchTerm = string.Empty;
    /// <summary>
    /// Null means "All Categories". The select's empty option is turned into null by
    /// OnCategorySelectChanged, so an empty string is not stored here from the toolbar.
    /// </summary>
    private string? _selectedCategory;
    /// <summary>
    /// Null means all payment modes. The "All Modes" chip passes null, and the Cash and Online
    /// chips pass their enum value.
    /// </summary>
    private PaymentMode? _selectedPaymentMode;
    /// <summary>
    /// Date bounds are sent to the API as yyyy-MM-dd, so any time part is dropped from the query. A
    /// null bound leaves that side of the range open.
    /// </summary>
    private DateTime? _fromDate;
    private DateTime? _toDate;
    /// <summary>
    /// Holds the name of the chosen preset, such as "ThisMonth" or "Custom", or an empty string
    /// when none is chosen. UpdateDateFilterSummary checks it first, and it is passed into
    /// FilterDialog so the dialog can reopen on the same preset.
    /// </summary>
    private string _selectedPeriod = string.Empty;
    /// <summary>
    /// One-based page number sent as the page parameter. Filter changes reset it to 1; only
    /// OnPageChanged sets any other value.
    /// </summary>
    private int _currentPage = 1;
    private const int PageSize = 20;
    /// <summary>
    /// Null makes RenderFilterSummary fall back to "Showing all period".
    /// </summary>
    private string? _dateFilterSummary;

    // Aggregates across all pages, computed by the API per filter set.
    private ExpenseSummary _summary = new();
    /// <summary>
    /// The three card totals are read live from _summary. They change only when a summary request
    /// succeeds, so after a failed summary call the cards keep their previous values.
    /// </summary>
    private decimal _totalExpenses => _summary.AllTimeTotal;
    private decimal _thisMonthExpenses => _summary.ThisMonthTotal;
    private decimal _todayExpenses => _summary.TodayTotal;
    /// <summary>
    /// Generic list used until OnInitializedAsync replaces it with the list for the store's
    /// industry.
    /// </summary>
    private List<string> _categories = ExpenseCategoryConstants.GetCommonCategories();
    /// <summary>
    /// Debounce timer for typing in the search box. At most one is pending, because each keystroke
    /// disposes the old timer before creating a new one.
    /// </summary>
    private System.Threading.Timer? _searchTimer;

    [Inject] private IAPIService ApiService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Store settings and the industry type are loaded before the first expense fetch, so the
    /// category dropdown already holds the industry list when the data arrives. With no dates or
    /// preset set yet, the final UpdateDateFilterSummary call leaves the summary text null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);
        var industryType = await StoreIndustryLoader.LoadAsync(ApiService, (await AuthStateTask).User);
        _categories = ExpenseCategoryConstants.ForIndustry(industryType);
        await LoadExpenses();
        UpdateDateFilterSummary();
    }

    /// <summary>
    /// The work runs through RunBusy, and BuildRenderTree shows a spinner instead of the list while
    /// IsBusy is true. Two requests are made in order: the paged list first, then the summary for
    /// the same filters.
    /// </summary>
    private async Task LoadExpenses()
    {
        await RunBusy(async () =>
        {
            // Page and size must stay the first two parameters, because filterOnly below removes
            // everything up to the first '&'.
            var queryParams = $"page={_currentPage}&size={PageSize}";

            // Free text is escaped before it goes into the URL, so spaces or '&' in a search
            // cannot split the query. For example, "tea & snacks" becomes "tea%20%26%20snacks".
            if (!string.IsNullOrEmpty(_searchTerm))
                queryParams += $"&searchTerm={Uri.EscapeDataString(_searchTerm)}";

            if (!string.IsNullOrEmpty(_selectedCategory))
                queryParams += $"&category={Uri.EscapeDataString(_selectedCategory)}";

            // The enum value is written by name, for example paymentMode=Cash.
            if (_selectedPaymentMode.HasValue)
                queryParams += $"&paymentMode={_selectedPaymentMode.Value}";

            // The format keeps the date only. The Today preset's end time of one second before
            // midnight is therefore sent as the same calendar day as its start.
            if (_fromDate.HasValue)
                queryParams += $"&fromDate={_fromDate.Value:yyyy-MM-dd}";

            if (_toDate.HasValue)
                queryParams += $"&toDate={_toDate.Value:yyyy-MM-dd}";

            // Same filter set without the page number — drives the filter-aware totals.
            var filterOnly = queryParams[(queryParams.IndexOf('&') + 1)..];
            // filterOnly removes only "page=N&", so size stays in the summary query. For example,
            // "page=2&size=20&category=Rent" becomes "size=20&category=Rent". The summary totals
            // are then the same whatever page is shown.
            var response =
                await ApiService.GetAsync<ResponseModel<PagedResult<List<GetExpense>>>>($"api/expense/ViewExpenseList?{queryParams}");
            var summaryResponse =
                await ApiService.GetAsync<ResponseModel<ExpenseSummary>>($"api/expense/ViewExpenseSummary?{filterOnly}");
            // A failed or empty summary response is ignored without a message, and the previous
            // totals stay in place.
            if (summaryResponse?.IsSuccess == true && summaryResponse.Data is not null)
                _summary = summaryResponse.Data;

            // On success the whole paged result is replaced, including Page, PageSize and
            // TotalCount, which the pager and the count card read.
            if (response?.IsSuccess == true && response.Data is not null)
            {
                _expenses = response.Data;
            }
            else
            {
                // A failed list load leaves an empty Items list rather than null. BuildRenderTree
                // then shows the empty state instead of the table, and the API message is shown if
                // there is one.
                _expenses = new PagedResult<List<GetExpense>> { Items = new List<GetExpense>() };
                ShowError(response?.Message ?? "Failed to load expenses");
            }
        });
    }
    /// <summary>
    /// Uses the trimmed notes as the title when they contain text, and otherwise the category. For
    /// example, notes "  Shop rent  " give "Shop rent", and blank notes give the category.
    /// </summary>
    private static string ExpenseTitle(GetExpense e) =>
        string.IsNullOrWhiteSpace(e.Notes) ? e.Category : e.Notes!.Trim();

    /// <summary>
    /// Builds the secondary line from up to three parts. A TemplateId shows "Auto" and takes
    /// precedence over the recurring flag. An attachment adds the bill marker. The category is
    /// added only when the notes took the title, so it is never lost. For example, a recurring
    /// expense with a bill and notes gives the frequency, the bill marker and the category, joined
    /// by " · ". With no parts, it returns null.
    /// </summary>
    private static string? ExpenseSubtitle(GetExpense e)
    {
        var parts = new List<string>();
        if (e.TemplateId.HasValue) parts.Add("🔁 Auto");
        else if (e.IsRecurring) parts.Add("🔁 " + e.RecurrenceFrequency);
        if (!string.IsNullOrWhiteSpace(e.AttachmentPath)) parts.Add("📎 Bill");
        if (!string.IsNullOrWhiteSpace(e.Notes)) parts.Add(e.Category);
        return parts.Count > 0 ? string.Join(" · ", parts) : null;
    }

    /// <summary>
    /// Cash gets green and every other mode gets blue. This is used as the accent colour of the
    /// mobile card.
    /// </summary>
    private static string ModeAccent(PaymentMode mode) =>
        mode == PaymentMode.Cash ? "#2e7d32" : "#1976d2";

    /// <summary>
    /// Opens ExpenseForm with a null Id, while EditExpense passes the row's id. After a save, the
    /// list reloads on the current page with the current filters.
    /// </summary>
    private async Task OpenAddDialog()
    {
        var parameters = new DialogParameters<ExpenseForm>
        {
            { x => x.Id, (Guid?)null }
        };

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<ExpenseForm>("Add Expense", parameters, options);
        var result = await dialog.Result;

        // The reload runs only when the dialog closes without cancelling; closing it with the X
        // button or cancelling skips it.
        if (result is not null && !result.Canceled)
        {
            await LoadExpenses();
        }
    }

    private static bool HasBill(GetExpense e) => !string.IsNullOrWhiteSpace(e.AttachmentPath);

    /// <summary>
    /// Passes the id by parameter name rather than through a typed expression. The dialog result is
    /// not awaited for a reload, because viewing a bill changes no data.
    /// </summary>
    private async Task ViewBill(Guid id)
    {
        var parameters = new DialogParameters { ["ExpenseId"] = id };
        var options = new DialogOptions { MaxWidth = MaxWidth.ExtraLarge, FullWidth = true, CloseButton = true };
        await DialogService.ShowAsync<ExpenseBillDialog>("Bill", parameters, options);
    }

    /// <summary>
    /// Same dialog and options as OpenAddDialog, but with the row's id and an "Edit Expense" title.
    /// A successful close reloads the current page.
    /// </summary>
    private async Task EditExpense(Guid id)
    {
        var parameters = new DialogParameters<ExpenseForm>
        {
            { x => x.Id, id }
        };

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<ExpenseForm>("Edit Expense", parameters, options);
        var result = await dialog.Result;

        if (result is not null && !result.Canceled)
        {
            await LoadExpenses();
        }
    }

    /// <summary>
    /// ShowMessageBox returns true for Delete, false for Cancel and null when the box is dismissed.
    /// Only true goes on to the API call. After a successful delete, the list reloads on the
    /// current page without resetting it.
    /// </summary>
    private async Task DeleteExpense(Guid id)
    {
        var confirmed = await DialogService.ShowMessageBox(
            "Delete Expense",
            "Are you sure you want to delete this expense?",
            yesText: "Delete", cancelText: "Cancel");

        if (confirmed == true)
        {
            await RunBusy(async () =>
            {
                var response = await ApiService.DeleteAsync<ResponseModel<object>>($"api/expense/DeleteExpense/{id}");
                if (response?.IsSuccess == true)
                {
                    ShowSuccess("Expense deleted successfully");
                    await LoadExpenses();
                }
                else
                {
                    ShowError(response?.Message ?? "Failed to delete expense");
                }
            });
        }
    }

    /// <summary>
    /// A null value is stored as an empty string so the IsNullOrEmpty checks elsewhere keep
    /// working.
    /// </summary>
    private void OnSearchValueChanged(string value)
    {
        _searchTerm = value ?? string.Empty;
    }

    /// <summary>
    /// Runs on every input event and only stores the text. The reload is triggered from the keydown
    /// handler below, not here.
    /// </summary>
    private void OnSearchInputChanged(ChangeEventArgs args)
    {
        _searchTerm = args.Value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Enter cancels any pending timer and searches at once. Any other key, including arrows or
    /// Shift, restarts a one-shot 500 ms timer. Browsers fire keydown before the input event, so
    /// the text may not be updated when this handler runs. By the time the timer fires,
    /// OnSearchInputChanged has already stored the new text.
    /// </summary>
    private async Task OnSearchChanged(KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
        {
            _searchTimer?.Dispose();
            _currentPage = 1;
            await LoadExpenses();
        }
        else
        {
            _searchTimer?.Dispose();
            // The due time is 500 ms and the period is Timeout.Infinite, so the timer fires once.
            // Its callback runs on a thread-pool thread, and InvokeAsync moves the reload back
            // onto the component's dispatcher before any state is touched.
            _searchTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(async () =>
                {
                    _currentPage = 1;
                    await LoadExpenses();
                });
            }, null, 500, Timeout.Infinite);
        }
    }

    /// <summary>
    /// Any category value, including null for all categories, is applied and fetched from page 1.
    /// </summary>
    private async Task OnCategoryChanged(string? category)
    {
        _selectedCategory = category;
        _currentPage = 1;
        await LoadExpenses();
    }

    private async Task OnPaymentModeChanged(PaymentMode? mode)
    {
        _selectedPaymentMode = mode;
        _currentPage = 1;
        await LoadExpenses();
    }

    /// <summary>
    /// The "All Categories" option has an empty value, and this maps it, like any blank value, to
    /// null.
    /// </summary>
    private async Task OnCategorySelectChanged(ChangeEventArgs e)
    {
        var raw = e.Value?.ToString();
        await OnCategoryChanged(string.IsNullOrWhiteSpace(raw) ? null : raw);
    }

    /// <summary>
    /// Only the exact strings "Cash" and "Online" map to a mode. Anything else, including an empty
    /// value, clears the mode filter.
    /// </summary>
    private async Task OnPaymentModeSelectChanged(ChangeEventArgs e)
    {
        var raw = e.Value?.ToString();
        var mode = raw switch
        {
            "Cash" => (PaymentMode?)PaymentMode.Cash,
            "Online" => (PaymentMode?)PaymentMode.Online,
            _ => null
        };
        await OnPaymentModeChanged(mode);
    }

    /// <summary>Summary cards: clear category and payment filters, then apply the this month / today date presets.</summary>
    private async Task OnCardFilterChanged(string period)
    {
        // The category and payment mode are cleared, but the search text is kept. The preset name
        // is stored so the summary badge can show the preset's label.
        _selectedCategory = null;
        _selectedPaymentMode = null;
        _selectedPeriod = period;

        // Periods other than these two leave the dates unchanged and only change _selectedPeriod.
        switch (period)
        {
            case "ThisMonth":
                // The range runs from the first of the current month to today. For example, on the
                // 15th it covers the 1st to the 15th of that month.
                _fromDate = new DateTime(BusinessClock.Today.Year, BusinessClock.Today.Month, 1);
                _toDate = BusinessClock.Today;
                break;
            case "Today":
                _fromDate = BusinessClock.Today;
                // The end is one second before the next midnight. Since dates are sent without a
                // time, both bounds go to the API as today's date.
                _toDate = BusinessClock.Today.AddDays(1).AddSeconds(-1);
                break;
        }

        // The badge text is recomputed before the fetch, so it shows the new range while the
        // spinner is visible.
        UpdateDateFilterSummary();
        _currentPage = 1;
        await LoadExpenses();
    }

    /// <summary>
    /// _selectedPeriod is not cleared here. If a preset is still set, UpdateDateFilterSummary keeps
    /// showing the preset's label rather than the typed date.
    /// </summary>
    private async Task OnFromDateChanged(DateTime? date)
    {
        _fromDate = date;
        UpdateDateFilterSummary();
        _currentPage = 1;
        await LoadExpenses();
    }

    private async Task OnToDateChanged(DateTime? date)
    {
        _toDate = date;
        UpdateDateFilterSummary();
        _currentPage = 1;
        await LoadExpenses();
    }

    /// <summary>
    /// A preset name on its own does not count; only the dates it set do. The search text counts as
    /// soon as it is typed, even before the debounced reload has run. The result decides whether
    /// the clear button and the "(filtered)" suffix appear.
    /// </summary>
    private bool HasActiveFilters()
    {
        return !string.IsNullOrEmpty(_searchTerm)
            || !string.IsNullOrEmpty(_selectedCategory)
            || _selectedPaymentMode.HasValue
            || _fromDate.HasValue
            || _toDate.HasValue;
    }

    /// <summary>
    /// Seeds the dialog with the current preset and dates. Only those three values come back from
    /// it, so the search, category and mode filters are left as they are.
    /// </summary>
    private async Task OpenFilterDialog()
    {
        var parameters = new DialogParameters<FilterDialog>
        {
            { x => x.SelectedPeriod, _selectedPeriod },
            { x => x.FromDate, _fromDate },
            { x => x.ToDate, _toDate }
        };

        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<FilterDialog>("Date Range & Presets", parameters, options);
        var result = await dialog.Result;

        if (result is not null && !result.Canceled)
        {
            // A confirmed dialog whose Data is not a FilterDialogResult changes nothing and does
            // not reload.
            var filterResult = result.Data as FilterDialog.FilterDialogResult;
            if (filterResult is not null)
            {
                // A null preset from the dialog is stored as an empty string, because
                // UpdateDateFilterSummary treats only a non-empty value as a preset.
                _selectedPeriod = filterResult.SelectedPeriod ?? string.Empty;
                _fromDate = filterResult.FromDate;
                _toDate = filterResult.ToDate;
                UpdateDateFilterSummary();
                _currentPage = 1;
                await LoadExpenses();
            }
        }
    }

    /// <summary>
    /// Resets every filter field, and the summary text directly, then reloads from page 1. The
    /// "Total Expenses" card also calls this, so clicking it shows everything.
    /// </summary>
    private async Task ClearFilters()
    {
        _searchTerm = string.Empty;
        _selectedCategory = null;
        _selectedPaymentMode = null;
        _selectedPeriod = string.Empty;
        _fromDate = null;
        _toDate = null;
        _dateFilterSummary = null;
        _currentPage = 1;
        await LoadExpenses();
    }

    /// <summary>
    /// Keeps every filter and changes only the page. MudPagination passes the one-based page number
    /// it selected.
    /// </summary>
    private async Task OnPageChanged(int page)
    {
        _currentPage = page;
        await LoadExpenses();
    }

    /// <summary>
    /// A preset takes precedence. Its fixed label is used, and "Custom" instead describes whichever
    /// dates are set. An unknown preset, or "Custom" with no dates, gives null and so "Showing all
    /// period". Without a preset, the dates decide: both give "Showing dd MMM yyyy - dd MMM yyyy",
    /// one gives a "from" or "until" phrase, and none gives null.
    /// </summary>
    private void UpdateDateFilterSummary()
    {
        if (!string.IsNullOrEmpty(_selectedPeriod))
        {
            _dateFilterSummary = _selectedPeriod switch
            {
                "ThisMonth" => "Showing current month",
                "Today" => "Showing today",
                "LastMonth" => "Showing last month",
                "Last3Months" => "Showing last 3 months",
                "ThisYear" => "Showing current year",
                "LastYear" => "Showing last year",
                "Custom" when _fromDate.HasValue && _toDate.HasValue => $"Showing {_fromDate.Value:dd MMM yyyy} - {_toDate.Value:dd MMM yyyy}",
                "Custom" when _fromDate.HasValue => $"Showing from {_fromDate.Value:dd MMM yyyy}",
                "Custom" when _toDate.HasValue => $"Showing until {_toDate.Value:dd MMM yyyy}",
                _ => null
            };
        }
        else if (_fromDate.HasValue && _toDate.HasValue)
        {
            _dateFilterSummary = $"Showing {_fromDate.Value:dd MMM yyyy} - {_toDate.Value:dd MMM yyyy}";
        }
        else if (_fromDate.HasValue)
        {
            _dateFilterSummary = $"Showing from {_fromDate.Value:dd MMM yyyy}";
        }
        else if (_toDate.HasValue)
        {
            _dateFilterSummary = $"Showing until {_toDate.Value:dd MMM yyyy}";
        }
        else
        {
            _dateFilterSummary = null;
        }
    }

    /// <summary>
    /// Each helper uses its own block of sequence numbers (10s, 40s, 100s, 170s, 200s, 220, 230s,
    /// 300s, 400s, 430s) so the diff can match elements across renders. The header, cards, toolbar
    /// and badges stay visible while loading; only the list area switches between spinner, list and
    /// empty state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Expenses")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "module-shell card p-3");

        RenderHeader(builder);
        RenderStatCards(builder);
        RenderFilterToolbar(builder);
        RenderFilterSummary(builder);

        // The totals line appears only when the current page has rows. Its figures come from the
        // summary and cover every page that matches the filters.
        if (!IsBusy && _expenses?.Items != null && _expenses.Items.Count > 0)
            RenderListTotals(builder);

        if (IsBusy)
            builder.AddMarkupContent(220, "<div class=\"d-flex justify-content-center py-4\"><div class=\"spinner-border text-primary\" role=\"status\" aria-label=\"Loading\"></div></div>");

        // After a failed load, Items is an empty list, so this branch shows the empty state rather
        // than nothing.
        if (!IsBusy && _expenses != null)
        {
            if (_expenses.Items != null && _expenses.Items.Count > 0)
            {
                // The card list and the table are both rendered with the same rows. Their CSS
                // classes show only one of them at a given screen width.
                RenderCardList(builder);
                RenderTable(builder);
                RenderPager(builder);
            }
            else
            {
                RenderEmptyState(builder);
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the title row with two SecureButtons, each given a permission name. The owner-money
    /// button uses the journal-entry view permission and navigates away; the add button opens the
    /// add dialog.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex justify-content-between align-items-center mb-3 gap-2 flex-wrap");
        builder.AddMarkupContent(12, "<h6 class=\"mb-0 font-weight-medium\">Expenses</h6>");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "d-flex align-items-center gap-2");

        builder.OpenComponent<SecureButton>(15);
        builder.AddComponentParameter(16, "Permission", "JournalEntryFeature.View");
        builder.AddComponentParameter(17, "ButtonClass", "btn btn-outline-secondary btn-sm");
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/owner-money")));
        builder.AddComponentParameter(19, "Title", "Money you put in or took out");
        builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(21, "<span>Owner money</span>")));
        builder.CloseComponent();

        builder.OpenComponent<SecureButton>(22);
        builder.AddComponentParameter(23, "Permission", "ExpenseFeature.Add");
        builder.AddComponentParameter(24, "ButtonClass", "btn btn-primary btn-sm d-flex align-items-center");
        builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddDialog));
        builder.AddComponentParameter(26, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(27, "<span class=\"material-symbols-outlined\" style=\"font-size: 18px; line-height: 1; margin-right: 4px;\">add</span>");
            content.AddMarkupContent(28, "<span>Add Expense</span>");
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The three amount cards show the summary totals. Clicking them either clears all filters or
    /// applies the month or today preset. The count card shows TotalCount from the list response,
    /// so it reflects the current filters.
    /// </summary>
    private void RenderStatCards(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "row g-2 mb-2 dashboard-stat-scroll sales-list-summary");

        RenderAmountCard(builder, "Total Expenses", "font-size: 1.4em; color: #d32f2f;", _totalExpenses,
            "All records", "warning", "money_off", ClearFilters);
        RenderAmountCard(builder, "This Month", "font-size: 1.4em; color: #1976d2;", _thisMonthExpenses,
            "Month-to-date", "primary", "calendar_month", () => OnCardFilterChanged("ThisMonth"));
        RenderAmountCard(builder, "Today", "font-size: 1.4em; color: #2e7d32;", _todayExpenses,
            "Daily spend", "success", "today", () => OnCardFilterChanged("Today"));
        RenderCountCard(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// Called three times with the same sequence numbers, much like a loop body. The heading shows
    /// the compact amount, and its tooltip holds the full formatted amount. The whole card is the
    /// click target, and the handler passed in is wrapped as an EventCallback so the page
    /// re-renders after it.
    /// </summary>
    private void RenderAmountCard(RenderTreeBuilder builder, string label, string valueStyle, decimal amount,
        string caption, string iconVariant, string icon, Func<Task> onClick)
    {
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "col-12 col-sm-6 col-md-3 dashboard-stat-col");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "card stat-card dashboard-stat-card h-100 sales-list-stat-card");
        builder.AddAttribute(46, "role", "button");
        builder.AddAttribute(47, "tabindex", "0");
        builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "d-flex justify-content-between align-items-start");
        builder.OpenElement(51, "div");
        builder.AddMarkupContent(52, $"<p class=\"stat-card-label mb-1\">{label}</p>");
        builder.OpenElement(53, "h5");
        builder.AddAttribute(54, "class", "stat-card-value stat-card-value-fit mb-1");
        builder.AddAttribute(55, "style", valueStyle);
        builder.AddAttribute(56, "title", FormatAmount(amount));
        builder.AddContent(57, FormatCompactAmount(amount));
        builder.CloseElement();
        builder.AddMarkupContent(58, $"<small class=\"text-muted mb-0\">{caption}</small>");
        builder.CloseElement();
        builder.AddMarkupContent(59, $"<span class=\"dashboard-stat-icon dashboard-stat-icon-{iconVariant}\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">{icon}</span></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Same layout as RenderAmountCard but not clickable. It shows the list's TotalCount as a plain
    /// number.
    /// </summary>
    private void RenderCountCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "col-12 col-sm-6 col-md-3 dashboard-stat-col");
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "card stat-card dashboard-stat-card h-100 sales-list-stat-card");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "d-flex justify-content-between align-items-start");
        builder.OpenElement(66, "div");
        builder.AddMarkupContent(67, "<p class=\"stat-card-label mb-1\">Count</p>");
        builder.OpenElement(68, "h5");
        builder.AddAttribute(69, "class", "stat-card-value mb-1");
        builder.AddAttribute(70, "style", "font-size: 1.4em;");
        builder.AddContent(71, _expenses.TotalCount);
        builder.CloseElement();
        builder.AddMarkupContent(72, "<small class=\"text-muted mb-0\">Entries in list</small>");
        builder.CloseElement();
        builder.AddMarkupContent(73, "<span class=\"dashboard-stat-icon dashboard-stat-icon-info\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">list_alt</span></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out three columns: the search box with the date-range button, the category select, and
    /// the payment-mode chips with an optional clear button. The search input is bound one way: its
    /// value comes from _searchTerm, and changes come back through oninput and onkeydown.
    /// </summary>
    private void RenderFilterToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "sales-list-filter-toolbar mb-2");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "row g-2 align-items-center");

        // Search box with the date-range button beside it
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "col-12 col-md-5 col-lg-4");
        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "d-flex gap-1 align-items-stretch");
        builder.OpenElement(108, "input");
        builder.AddAttribute(109, "value", _searchTerm);
        builder.AddAttribute(110, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInputChanged));
        builder.AddAttribute(111, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchChanged));
        builder.AddAttribute(112, "placeholder", "Search expenses...");
        builder.AddAttribute(113, "class", "form-control form-control-sm flex-grow-1 min-w-0");
        builder.CloseElement();
        builder.OpenElement(114, "button");
        builder.AddAttribute(115, "type", "button");
        builder.AddAttribute(116, "class", "btn btn-outline-secondary btn-sm sales-list-date-filter-btn d-flex align-items-center justify-content-center flex-shrink-0");
        builder.AddAttribute(117, "title", "Date range &amp; filters");
        builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFilterDialog));
        builder.AddMarkupContent(119, "<span class=\"material-symbols-outlined\" style=\"font-size: 20px;\">calendar_month</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Category select
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "col-12 col-md-3 col-lg-3");
        builder.OpenElement(123, "select");
        builder.AddAttribute(124, "class", "form-select form-select-sm rm-filter-select-compact w-100");
        // A null category selects the empty "All Categories" option, keeping the select in step
        // after ClearFilters or a card click.
        builder.AddAttribute(125, "value", _selectedCategory ?? string.Empty);
        builder.AddAttribute(126, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCategorySelectChanged));
        builder.OpenElement(127, "option");
        builder.AddAttribute(128, "value", string.Empty);
        builder.AddContent(129, "All Categories");
        builder.CloseElement();
        // Each option reuses sequence numbers 130–132 on every pass, which is the normal pattern
        // for loop bodies in a render tree.
        foreach (var category in _categories)
        {
            builder.OpenElement(130, "option");
            builder.AddAttribute(131, "value", category);
            builder.AddContent(132, category);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Payment mode chips
        builder.OpenElement(133, "div");
        builder.AddAttribute(134, "class", "col-12 col-md min-w-0");
        builder.OpenElement(135, "div");
        builder.AddAttribute(136, "class", "d-flex align-items-center justify-content-md-end h-100");
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "status-filter-scroll sales-list-payment-chips sales-list-payment-chips--row w-100");
        builder.OpenElement(139, "ul");
        builder.AddAttribute(140, "class", "nav filter-tabs d-flex mb-0 align-items-center flex-md-nowrap flex-wrap");

        // Exactly one chip is active at a time: "All Modes" when no mode is set, otherwise the
        // chip matching the stored mode.
        RenderModeChip(builder, "All Modes", !_selectedPaymentMode.HasValue, null);
        RenderModeChip(builder, "Cash", _selectedPaymentMode == PaymentMode.Cash, PaymentMode.Cash);
        RenderModeChip(builder, "Online", _selectedPaymentMode == PaymentMode.Online, PaymentMode.Online);

        // The clear button is added only while HasActiveFilters is true, so it disappears once
        // ClearFilters runs.
        if (HasActiveFilters())
        {
            builder.OpenElement(150, "li");
            builder.AddAttribute(151, "class", "nav-item ms-1 d-flex align-items-center flex-shrink-0");
            builder.OpenElement(152, "button");
            builder.AddAttribute(153, "type", "button");
            builder.AddAttribute(154, "class", "btn btn-link p-1 sales-list-clear-all");
            builder.AddAttribute(155, "title", "Clear all filters");
            builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
            builder.AddMarkupContent(157, "<span class=\"material-symbols-outlined\" style=\"font-size: 20px; line-height: 1;\">close</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The click lambda captures this chip's mode, so clicking an already active chip still reloads
    /// from page 1.
    /// </summary>
    private void RenderModeChip(RenderTreeBuilder builder, string label, bool isActive, PaymentMode? mode)
    {
        builder.OpenElement(141, "li");
        builder.AddAttribute(142, "class", "nav-item");
        builder.OpenElement(143, "button");
        builder.AddAttribute(144, "type", "button");
        builder.AddAttribute(145, "class", "nav-link " + (isActive ? "active" : ""));
        builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPaymentModeChanged(mode)));
        builder.AddContent(147, label);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Always shows the date badge, then one badge for the category and one for the payment mode
    /// when those filters are set. The search text gets no badge.
    /// </summary>
    private void RenderFilterSummary(RenderTreeBuilder builder)
    {
        const string badgeClass = "badge rounded-pill text-bg-light border text-muted rm-filter-summary-badge";

        builder.OpenElement(170, "div");
        builder.AddAttribute(171, "class", "rm-filter-summary-row mb-2");
        builder.OpenElement(172, "div");
        builder.AddAttribute(173, "class", "d-flex flex-wrap align-items-center gap-1");

        builder.OpenElement(174, "span");
        builder.AddAttribute(175, "class", badgeClass);
        builder.AddContent(176, _dateFilterSummary ?? "Showing all period");
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(_selectedCategory))
        {
            builder.OpenElement(177, "span");
            builder.AddAttribute(178, "class", badgeClass);
            builder.AddContent(179, "Category: ");
            builder.AddContent(180, _selectedCategory);
            builder.CloseElement();
        }

        if (_selectedPaymentMode.HasValue)
        {
            builder.OpenElement(181, "span");
            builder.AddAttribute(182, "class", badgeClass);
            builder.AddContent(183, "Mode: ");
            builder.AddContent(184, _selectedPaymentMode.Value.ToString());
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Count and total come from the summary, not from the rows on this page. For example, 45
    /// matches over three pages show "45 expenses" whichever page is open. A count of exactly 1
    /// switches the noun to "expense".
    /// </summary>
    private void RenderListTotals(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "d-flex justify-content-between align-items-baseline px-1 mb-1");

        builder.OpenElement(202, "span");
        builder.AddAttribute(203, "class", "text-muted small");
        builder.AddContent(204, _summary.FilteredCount);
        builder.AddContent(205, " ");
        builder.AddContent(206, _summary.FilteredCount == 1 ? "expense" : "expenses");
        builder.AddContent(207, HasActiveFilters() ? " (filtered)" : string.Empty);
        builder.CloseElement();

        builder.OpenElement(208, "span");
        builder.AddAttribute(209, "class", "fw-semibold");
        builder.AddAttribute(210, "title", FormatAmount(_summary.FilteredTotal));
        builder.AddContent(211, "Total ");
        builder.AddContent(212, FormatCompactAmount(_summary.FilteredTotal));
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Phone-only list (d-md-none). Each expense becomes one RmListRow with its title, subtitle,
    /// date, amount, mode chip and accent. The actions fragment captures the loop's expense, so
    /// each row's buttons act on their own id.
    /// </summary>
    private void RenderCardList(RenderTreeBuilder builder)
    {
        builder.OpenElement(230, "div");
        builder.AddAttribute(231, "class", "d-md-none record-card-list");

        foreach (var expense in _expenses.Items)
        {
            builder.OpenComponent<RmListRow>(232);
            builder.AddComponentParameter(233, "Title", ExpenseTitle(expense));
            builder.AddComponentParameter(234, "Subtitle", ExpenseSubtitle(expense));
            builder.AddComponentParameter(235, "Meta", expense.ExpenseDate.ToString("dd MMM yyyy"));
            builder.AddComponentParameter(236, "Amount", FormatAmount(expense.Amount));
            builder.AddComponentParameter(237, "Chip", expense.PaymentMode.ToString());
            // Cash uses the partial-status badge style and any other mode uses the paid style,
            // while ModeAccent picks the matching accent colour.
            builder.AddComponentParameter(238, "ChipClass", expense.PaymentMode == PaymentMode.Cash ? "status-badge-partial" : "status-badge-paid");
            builder.AddComponentParameter(239, "Accent", ModeAccent(expense.PaymentMode));
            builder.AddComponentParameter(240, "ActionsTitle", "Expense actions");
            builder.AddComponentParameter(241, "Actions", (RenderFragment)(actions => RenderCardActions(actions, expense)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the overflow menu for one card. The bill entry appears only when there is an
    /// attachment. History is wrapped in AuthorizeView for the three admin roles. Edit and delete
    /// are handed their feature permissions.
    /// </summary>
    private void RenderCardActions(RenderTreeBuilder builder, GetExpense expense)
    {
        if (HasBill(expense))
        {
            builder.OpenComponent<SecureButton>(250);
            builder.AddComponentParameter(251, "Permission", "ExpenseFeature.View");
            builder.AddComponentParameter(252, "ButtonClass", "rm-overflow-menu-action");
            builder.AddComponentParameter(253, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewBill(expense.Id)));
            builder.AddComponentParameter(254, "Title", "View bill");
            builder.AddComponentParameter(255, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(256, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--info\"><span class=\"material-symbols-outlined\">attach_file</span></span>");
                content.AddMarkupContent(257, "<span>View bill</span>");
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<AuthorizeView>(260);
        builder.AddComponentParameter(261, "Roles", "TenantAdmin,StoreAdmin,SuperAdmin");
        // The AuthenticationState context is not used; the fragment only needs AuthorizeView's
        // role check to decide whether the button is rendered.
        builder.AddComponentParameter(262, "ChildContent", (RenderFragment<AuthenticationState>)(_ => history =>
        {
            history.OpenElement(263, "button");
            history.AddAttribute(264, "type", "button");
            history.AddAttribute(265, "class", "rm-overflow-menu-action");
            history.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => AuditHistoryDialog.ShowAsync(DialogService, "Expense", expense.Id, "Expense history")));
            history.AddMarkupContent(267, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--info\"><span class=\"material-symbols-outlined\">history</span></span>");
            history.AddMarkupContent(268, "<span>History</span>");
            history.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SecureButton>(270);
        builder.AddComponentParameter(271, "Permission", "ExpenseFeature.Edit");
        builder.AddComponentParameter(272, "ButtonClass", "rm-overflow-menu-action");
        builder.AddComponentParameter(273, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditExpense(expense.Id)));
        builder.AddComponentParameter(274, "Title", "Edit expense");
        builder.AddComponentParameter(275, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(276, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--info\"><span class=\"material-symbols-outlined\">edit</span></span>");
            content.AddMarkupContent(277, "<span>Edit</span>");
        }));
        builder.CloseComponent();

        builder.OpenComponent<SecureButton>(280);
        builder.AddComponentParameter(281, "Permission", "ExpenseFeature.Delete");
        builder.AddComponentParameter(282, "ButtonClass", "rm-overflow-menu-action");
        builder.AddComponentParameter(283, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteExpense(expense.Id)));
        builder.AddComponentParameter(284, "Title", "Delete expense");
        builder.AddComponentParameter(285, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(286, "<span class=\"rm-overflow-menu-action-icon rm-overflow-menu-action-icon--danger\"><span class=\"material-symbols-outlined\">delete</span></span>");
            content.AddMarkupContent(287, "<span>Delete</span>");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Desktop-only table (d-none d-md-block). TableContainer is told it is neither loading nor
    /// empty, because BuildRenderTree already handles the spinner and the empty state.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "d-none d-md-block");
        builder.OpenComponent<TableContainer>(302);
        builder.AddComponentParameter(303, "IsLoading", false);
        builder.AddComponentParameter(304, "ShowEmptyState", false);
        builder.AddComponentParameter(305, "Class", "border-0");
        builder.AddComponentParameter(306, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(307, "table");
            table.AddAttribute(308, "class", "table rm-table mb-0");
            table.AddMarkupContent(309, "<thead><tr><th>Date</th><th>Category</th><th class=\"text-end\">Amount</th><th>Payment</th><th>Notes</th><th>Actions</th></tr></thead>");
            table.OpenElement(310, "tbody");
            foreach (var expense in _expenses.Items)
            {
                RenderTableRow(table, expense);
            }
            table.CloseElement();
            table.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds one row with six cells matching the header: date, category with its badge, amount,
    /// payment mode, notes with an optional bill button, and actions.
    /// </summary>
    private void RenderTableRow(RenderTreeBuilder builder, GetExpense expense)
    {
        builder.OpenElement(320, "tr");

        builder.OpenElement(321, "td");
        builder.AddAttribute(322, "data-label", "Date");
        builder.AddAttribute(323, "class", "rm-cell-primary");
        builder.OpenElement(324, "div");
        builder.AddAttribute(325, "class", "rm-cell-title");
        builder.AddContent(326, expense.ExpenseDate.ToString("dd MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(327, "td");
        builder.AddAttribute(328, "data-label", "Category");
        builder.OpenElement(329, "span");
        builder.AddAttribute(330, "class", "rm-cell-muted");
        builder.AddContent(331, expense.Category);
        builder.CloseElement();
        // As in ExpenseSubtitle, a TemplateId shows "Auto" and hides the recurring badge, even if
        // IsRecurring is also set.
        if (expense.TemplateId.HasValue)
        {
            builder.AddMarkupContent(332, "<span class=\"badge bg-info-subtle text-info-emphasis border ms-1\" title=\"Added automatically from a repeating expense\">Auto</span>");
        }
        else if (expense.IsRecurring)
        {
            builder.OpenElement(333, "span");
            builder.AddAttribute(334, "class", "badge bg-light text-secondary border ms-1");
            builder.AddAttribute(335, "title", "Repeats " + expense.RecurrenceFrequency.ToLower());
            builder.AddMarkupContent(336, "🔁 ");
            builder.AddContent(337, expense.RecurrenceFrequency);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(338, "td");
        builder.AddAttribute(339, "data-label", "Amount");
        builder.AddAttribute(340, "class", "rm-cell-amount");
        builder.AddContent(341, FormatAmount(expense.Amount));
        builder.CloseElement();

        builder.OpenElement(342, "td");
        builder.AddAttribute(343, "data-label", "Payment");
        builder.AddAttribute(344, "class", "rm-cell-status");
        builder.OpenElement(345, "span");
        builder.AddAttribute(346, "class", "status-badge status-badge-partial");
        builder.AddContent(347, expense.PaymentMode.ToString());
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(348, "td");
        builder.AddAttribute(349, "data-label", "Notes");
        // The clip button appears only when HasBill is true, and it opens the same bill dialog as
        // the card menu.
        if (HasBill(expense))
        {
            builder.OpenElement(350, "button");
            builder.AddAttribute(351, "type", "button");
            builder.AddAttribute(352, "class", "btn btn-sm btn-link p-0 me-1");
            builder.AddAttribute(353, "title", "View bill");
            builder.AddAttribute(354, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewBill(expense.Id)));
            builder.AddMarkupContent(355, "📎");
            builder.CloseElement();
        }
        builder.OpenElement(356, "span");
        builder.AddAttribute(357, "class", "rm-cell-subtitle");
        // Empty notes show "-". Notes longer than 50 characters are cut to 50 and followed by
        // "...". For example, a 60-character note shows its first 50 characters and then "...".
        builder.AddContent(358, string.IsNullOrEmpty(expense.Notes)
            ? "-"
            : expense.Notes.Length > 50 ? expense.Notes[..50] + "..." : expense.Notes);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(359, "td");
        builder.AddAttribute(360, "data-label", "Actions");
        builder.AddAttribute(361, "class", "rm-cell-actions");
        builder.OpenElement(362, "div");
        builder.AddAttribute(363, "class", "d-flex gap-1");

        // The history button is shown only to the roles named here, the same check the card menu
        // uses.
        builder.OpenComponent<AuthorizeView>(364);
        builder.AddComponentParameter(365, "Roles", "TenantAdmin,StoreAdmin,SuperAdmin");
        builder.AddComponentParameter(366, "ChildContent", (RenderFragment<AuthenticationState>)(_ => history =>
        {
            history.OpenElement(367, "button");
            history.AddAttribute(368, "type", "button");
            history.AddAttribute(369, "class", "btn btn-sm btn-link p-0");
            history.AddAttribute(370, "title", "History");
            history.AddAttribute(371, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => AuditHistoryDialog.ShowAsync(DialogService, "Expense", expense.Id, "Expense history")));
            history.AddMarkupContent(372, "<span class=\"material-symbols-outlined\" style=\"font-size:18px;\">history</span>");
            history.CloseElement();
        }));
        builder.CloseComponent();

        // The edit and delete icon buttons receive raw SVG path markup and their feature
        // permissions, and call the same EditExpense and DeleteExpense handlers as the card menu.
        builder.OpenComponent<SecureIconButton>(373);
        builder.AddComponentParameter(374, "Permission", "ExpenseFeature.Edit");
        builder.AddComponentParameter(375, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
        builder.AddComponentParameter(376, "Size", Size.Small);
        builder.AddComponentParameter(377, "Color", Color.Primary);
        builder.AddComponentParameter(378, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditExpense(expense.Id)));
        builder.CloseComponent();

        builder.OpenComponent<SecureIconButton>(379);
        builder.AddComponentParameter(380, "Permission", "ExpenseFeature.Delete");
        builder.AddComponentParameter(381, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
        builder.AddComponentParameter(382, "Size", Size.Small);
        builder.AddComponentParameter(383, "Color", Color.Error);
        builder.AddComponentParameter(384, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteExpense(expense.Id)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The range caption uses Page and PageSize from the API response. For example, page 3 of 45
    /// rows at 20 per page gives first = 2·20+1 = 41 and last = min(60, 45) = 45, so it reads
    /// "Showing 41 - 45 of 45".
    /// </summary>
    private void RenderPager(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(400);
        builder.AddComponentParameter(401, "Row", true);
        builder.AddComponentParameter(402, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddComponentParameter(403, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddComponentParameter(404, "Class", "mt-2");
        builder.AddComponentParameter(405, "Spacing", 2);
        builder.AddComponentParameter(406, "ChildContent", (RenderFragment)(stack =>
        {
            var firstShown = (_expenses.Page - 1) * _expenses.PageSize + 1;
            var lastShown = _expenses.Page * _expenses.PageSize > _expenses.TotalCount
                ? _expenses.TotalCount
                : _expenses.Page * _expenses.PageSize;

            stack.OpenComponent<MudText>(407);
            stack.AddComponentParameter(408, "Typo", Typo.caption);
            stack.AddComponentParameter(409, "Class", "mud-text-secondary");
            stack.AddComponentParameter(410, "Style", "font-size: 0.75rem;");
            stack.AddComponentParameter(411, "ChildContent", (RenderFragment)(text =>
                text.AddContent(412, $"Showing {firstShown} - {lastShown} of {_expenses.TotalCount}")));
            stack.CloseComponent();

            stack.OpenComponent<MudPagination>(413);
            stack.AddComponentParameter(414, "Count", _expenses.TotalPages);
            stack.AddComponentParameter(415, "Selected", _expenses.Page);
            stack.AddComponentParameter(416, "BoundaryCount", 1);
            stack.AddComponentParameter(417, "Size", Size.Small);
            // Selecting a page goes through OnPageChanged, which keeps every filter and fetches
            // only that page.
            stack.AddComponentParameter(418, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPageChanged));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The heading mentions the search only when search text is present. The add button is handed
    /// the same permission as the header's add button and opens the same dialog.
    /// </summary>
    private void RenderEmptyState(RenderTreeBuilder builder)
    {
        builder.OpenElement(430, "div");
        builder.AddAttribute(431, "class", "card p-5 text-center border-0");
        builder.AddMarkupContent(432, "<span class=\"material-symbols-outlined text-info mb-2\" style=\"font-size: 64px;\">money_off</span>");
        builder.OpenElement(433, "h6");
        builder.AddAttribute(434, "class", "mb-2");
        builder.AddContent(435, !string.IsNullOrWhiteSpace(_searchTerm) ? "No expense found with this search criteria" : "No expenses found");
        builder.CloseElement();
        builder.AddMarkupContent(436, "<div class=\"text-muted mb-3\">Try changing the search text or filters.</div>");
        builder.OpenComponent<SecureButton>(437);
        builder.AddComponentParameter(438, "Permission", "ExpenseFeature.Add");
        builder.AddComponentParameter(439, "ButtonClass", "btn btn-primary btn-sm");
        builder.AddComponentParameter(440, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddDialog));
        builder.AddComponentParameter(441, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(442, "Add Expense")));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
