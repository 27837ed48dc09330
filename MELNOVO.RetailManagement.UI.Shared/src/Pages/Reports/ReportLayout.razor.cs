/*
 * A Blazor reports page, reached at /reports or /reports/{ReportType}, shows a header with the
 * active period, four summary cards, a row of report tabs and the component for the selected
 * report. The card totals come from either the sales-summary or the purchase-summary API, chosen
 * by _selectedReport, with the shared filter service's dates added as query parameters. A change
 * of route parameter (OnParametersSetAsync) or the filter service's OnChanged event triggers a new
 * fetch. The event handler is attached in OnInitializedAsync and detached in DisposeAsync, and the
 * markup is built by hand in BuildRenderTree with helper methods wrapped in regions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Reports;

/// <summary>
/// Both routes map to this one component, so a tab click keeps the same instance and only updates
/// ReportType.
/// </summary>
[Authorize]
[Route("/reports")]
[Route("/reports/{ReportType}")]
public class ReportLayout : BaseComponent
{
    /// <summary>
    /// Drives the summary endpoint, the card labels, the active tab and the child report. Its
    /// "Sale" default matches the null fallback in OnParametersSetAsync, so a null ReportType
    /// causes no second fetch.
    /// </summary>
    private string _selectedReport = "Sale";
    /// <summary>
    /// These summary fields are shared by the sales and purchase loaders; a failed or empty
    /// response leaves the previous values on screen.
    /// </summary>
    private decimal _summaryTotalSales;
    private decimal _summaryReceived;
    private decimal _summaryBalance;
    /// <summary>
    /// Only the two loaders write this, and both set it to 0, so the invoice card shows the period
    /// caption rather than a percentage.
    /// </summary>
    private decimal _summaryPercentageChange;
    private int _summaryDocumentCount;

    [Parameter]
    public string ReportType { get; set; }

    [Inject] private IAPIService ApiService { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    /// <summary>
    /// The shared filter state: Period and FromDate/ToDate are read here, and its OnChanged event
    /// triggers a reload of the totals.
    /// </summary>
    [Inject] private Services.ReportFilterService ReportFilters { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await LoadStoreSettingsAsync(ApiService);

        // The subscription is removed in DisposeAsync; without that, the service would keep
        // calling a disposed component.
        ReportFilters.OnChanged += HandleFilterChanged;

        // Handle the default route "/reports" (no ReportType parameter)
        if (string.IsNullOrEmpty(ReportType))
        {
            // With replace: true the bare /reports entry leaves the history, so Back does not land
            // on it and redirect again.
            Navigation.NavigateTo("/reports/Sale", forceLoad: false, replace: true);
            // The same instance then gets ReportType "Sale", which is no change, so load it here.
            await ReloadSummaryAsync();
            return;
        }

        // ReportType is copied before the first load so that OnParametersSetAsync, which runs
        // after this method, sees no change and does not fetch a second time.
        _selectedReport = ReportType;
        await ReloadSummaryAsync();
    }

    // Reloads the summary only when the selected report tab actually changes,
    // not on every parameter update.
    protected override async Task OnParametersSetAsync()
    {
        // A null ReportType counts as "Sale", so the redirect from /reports does not look like a
        // tab change.
        var newReport = ReportType ?? "Sale";
        if (newReport != _selectedReport)
        {
            _selectedReport = newReport;
            // Uses the same mapping as ReloadSummaryAsync: DayBook, PartyStatement, GSTReport and
            // unknown names all load the sales summary.
            switch (_selectedReport)
            {
                case "Sale":
                case "AllTransactions":
                    await LoadSalesSummary();
                    break;
                case "Purchase":
                    await LoadPurchaseSummary();
                    break;
                default:
                    await LoadSalesSummary();
                    break;
            }
        }
    }

    /// <summary>
    /// The event can be raised outside the renderer's context, so InvokeAsync moves the work onto
    /// it. StateHasChanged is needed because a service event does not re-render the component
    /// automatically.
    /// </summary>
    private void HandleFilterChanged()
    {
        InvokeAsync(async () =>
        {
            await ReloadSummaryAsync();
            StateHasChanged();
        });
    }

    public override ValueTask DisposeAsync()
    {
        // Detached before base disposal so that no filter change can reach this instance
        // afterwards.
        ReportFilters.OnChanged -= HandleFilterChanged;
        return base.DisposeAsync();
    }

    /// <summary>Human-readable caption for the active period filter.</summary>
    private string PeriodCaption => ReportFilters.Period switch
    {
        "ThisMonth" => "This month",
        "LastMonth" => "Last month",
        "ThisYear" => "This year",
        "LastYear" => "Last year",
        "Custom" when ReportFilters.FromDate.HasValue && ReportFilters.ToDate.HasValue
            => $"{ReportFilters.FromDate:dd MMM yyyy} – {ReportFilters.ToDate:dd MMM yyyy}",
        _ => "All periods"
    };

    /// <summary>Builds the querystring fragment (with leading '?' when needed) for the shared report filters.</summary>
    private string SummaryQuery()
    {
        // Only the dates are sent, not Period. With only ToDate set the result is "?toDate=" plus
        // the date in yyyy-MM-dd form; with neither set it is empty and the endpoint is called
        // bare.
        var qs = new System.Collections.Generic.List<string>();
        if (ReportFilters.FromDate.HasValue) qs.Add($"fromDate={ReportFilters.FromDate:yyyy-MM-dd}");
        if (ReportFilters.ToDate.HasValue) qs.Add($"toDate={ReportFilters.ToDate:yyyy-MM-dd}");
        return qs.Count > 0 ? "?" + string.Join("&", qs) : string.Empty;
    }

    private async Task LoadSalesSummary()
    {
        var summary = await ApiService.GetAsync<ResponseModel<SalesSummary>>($"api/sales/ViewSalesSummary{SummaryQuery()}");
        // Fields update only when IsSuccess is true and Data is present; otherwise the earlier
        // totals stay.
        if (summary?.IsSuccess == true && summary.Data != null)
        {
            _summaryTotalSales = summary.Data.TotalSales;
            _summaryReceived = summary.Data.TotalPaid;
            _summaryBalance = summary.Data.TotalOutstanding;
            _summaryDocumentCount = summary.Data.TotalInvoices;
            _summaryPercentageChange = 0;
        }
    }

    private async Task LoadPurchaseSummary()
    {
        var summary = await ApiService.GetAsync<ResponseModel<PurchaseSummary>>($"api/purchase/ViewPurchaseSummary{SummaryQuery()}");
        if (summary?.IsSuccess == true && summary.Data != null)
        {
            // Purchase totals go into the same fields the sales cards read, and BuildRenderTree
            // swaps the labels to match.
            _summaryTotalSales = summary.Data.TotalPurchases;
            _summaryReceived = summary.Data.TotalPaid;
            _summaryBalance = summary.Data.TotalOutstanding;
            _summaryDocumentCount = summary.Data.TotalBills;
            _summaryPercentageChange = 0;
        }
    }

    /// <summary>
    /// Picks the summary for the current tab: "Purchase" uses the purchase API, and every other
    /// value uses the sales API.
    /// </summary>
    private async Task ReloadSummaryAsync()
    {
        switch (_selectedReport)
        {
            case "Sale":
            case "AllTransactions":
                await LoadSalesSummary();
                break;
            case "Purchase":
                await LoadPurchaseSummary();
                break;
            default:
                await LoadSalesSummary();
                break;
        }
    }

    private void NavigateToNewSale()
    {
        Navigation.NavigateTo("/sales/new");
    }

    private string GetPercentageChangeStyle()
    {
        // Greater than zero gives green and anything else red; the caller only uses it when the
        // value is not zero.
        return _summaryPercentageChange > 0 ? "color: #2e7d32;" : "color: #d32f2f;";
    }

    private string GetPercentageChangeIcon()
    {
        return _summaryPercentageChange > 0 
            ? "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 12l1.41 1.41L11 7.83V20h2V7.83l5.58 5.59L20 12l-8-8-8 8z\"/>" 
            : "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 12l-1.41-1.41L13 16.17V4h-2v12.17l-5.58-5.59L4 12l8 8 8-8z\"/>";
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the diff can match elements between renders. The
    /// regions at 14–16 and 42–47 give each helper call its own numbering, which lets the helpers
    /// start again from 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle takes its text as a ChildContent fragment, not as a plain string.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Reports")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "p-1");

        // Header with the active period
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-content-between align-items-center mb-2 gap-2 flex-wrap");
        builder.AddMarkupContent(6, "<h6 class=\"mb-0 font-weight-medium\">Reports</h6>");
        builder.OpenElement(7, "small");
        builder.AddAttribute(8, "class", "text-muted");
        builder.AddContent(9, "Totals for: ");
        builder.OpenElement(10, "strong");
        // Worked out on each render, so the caption follows filter changes once
        // HandleFilterChanged calls StateHasChanged.
        builder.AddContent(11, PeriodCaption);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Summary cards
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "row g-2 mb-2 dashboard-stat-scroll sales-list-summary");

        builder.OpenRegion(14);
        // Label choice: "Purchase" gives "Total Purchase", "AllTransactions" gives "Total
        // Transactions", and any other tab, DayBook included, gives "Total Sales".
        RenderAmountCard(builder,
            _selectedReport == "Purchase" ? "Total Purchase" : _selectedReport == "AllTransactions" ? "Total Transactions" : "Total Sales",
            "font-size: 1.4em;", _summaryTotalSales, "Net value", "primary", "query_stats");
        builder.CloseRegion();

        builder.OpenRegion(15);
        RenderAmountCard(builder,
            _selectedReport == "Purchase" ? "Paid Out" : _selectedReport == "AllTransactions" ? "Settled" : "Received",
            "font-size: 1.4em; color:#2e7d32;", _summaryReceived, "Settled amount", "success", "payments");
        builder.CloseRegion();

        builder.OpenRegion(16);
        RenderAmountCard(builder, "Balance",
            "font-size: 1.4em; color:#d32f2f;", _summaryBalance, "Outstanding amount", "warning", "account_balance_wallet");
        builder.CloseRegion();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-12 col-sm-6 col-md-3 dashboard-stat-col");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "card stat-card dashboard-stat-card h-100 sales-list-stat-card");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "d-flex justify-content-between align-items-start");
        builder.OpenElement(23, "div");
        builder.OpenElement(24, "p");
        builder.AddAttribute(25, "class", "stat-card-label mb-1");
        // The count card is written inline rather than through RenderAmountCard, because it shows
        // a plain integer and has the percentage-or-caption line below it.
        builder.AddContent(26, _selectedReport == "Purchase" ? "Bills" : _selectedReport == "AllTransactions" ? "Documents" : "Invoices");
        builder.CloseElement();
        builder.OpenElement(27, "h5");
        builder.AddAttribute(28, "class", "stat-card-value mb-1");
        builder.AddAttribute(29, "style", "font-size: 1.4em;");
        builder.AddContent(30, _summaryDocumentCount);
        builder.CloseElement();
        // A non-zero change shows a signed percentage; zero falls back to the period caption.
        if (_summaryPercentageChange != 0)
        {
            builder.OpenElement(31, "small");
            builder.AddAttribute(32, "style", GetPercentageChangeStyle());
            builder.AddContent(33, _summaryPercentageChange > 0 ? "+" : "");
            // The "0.0" format rounds to one decimal, so 12.34 shows as "+12.3". Negative values
            // carry their own minus sign, which is why only "+" is added.
            builder.AddContent(34, _summaryPercentageChange.ToString("0.0"));
            builder.AddContent(35, "% vs last month");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(36, "small");
            builder.AddAttribute(37, "class", "text-muted");
            builder.AddContent(38, PeriodCaption);
            builder.CloseElement();
        }
        builder.CloseElement();
        // Fixed markup for the document icon, kept in line with the icon span that
        // RenderAmountCard writes.
        builder.AddMarkupContent(39, "<span class=\"dashboard-stat-icon dashboard-stat-icon-info\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">description</span></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Report tabs
        builder.OpenElement(40, "ul");
        builder.AddAttribute(41, "class", "nav detail-tabs mb-2");
        builder.OpenRegion(42);
        RenderTab(builder, "Sale", "Sale");
        builder.CloseRegion();
        builder.OpenRegion(43);
        RenderTab(builder, "Purchase", "Purchase");
        builder.CloseRegion();
        builder.OpenRegion(44);
        RenderTab(builder, "AllTransactions", "All Transactions");
        builder.CloseRegion();
        builder.OpenRegion(45);
        RenderTab(builder, "DayBook", "Day Book");
        builder.CloseRegion();
        builder.OpenRegion(46);
        RenderTab(builder, "PartyStatement", "Party Statement");
        builder.CloseRegion();
        builder.OpenRegion(47);
        RenderTab(builder, "GSTReport", "GST Report");
        builder.CloseRegion();
        builder.CloseElement();

        // Active report
        builder.OpenElement(48, "div");
        // DayBook and any unknown name fall to the placeholder card. GSTReport is the only child
        // component that gets no CurrencyCode.
        switch (_selectedReport)
        {
            case "Sale":
                builder.OpenComponent<SalesReport>(49);
                builder.AddComponentParameter(50, "CurrencyCode", CurrencyCode);
                builder.CloseComponent();
                break;
            case "Purchase":
                builder.OpenComponent<PurchaseReport>(51);
                builder.AddComponentParameter(52, "CurrencyCode", CurrencyCode);
                builder.CloseComponent();
                break;
            case "AllTransactions":
                builder.OpenComponent<AllTransactionsReport>(53);
                builder.AddComponentParameter(54, "CurrencyCode", CurrencyCode);
                builder.CloseComponent();
                break;
            case "PartyStatement":
                builder.OpenComponent<PartyStatement>(55);
                builder.AddComponentParameter(56, "CurrencyCode", CurrencyCode);
                builder.CloseComponent();
                break;
            case "GSTReport":
                builder.OpenComponent<GSTReport>(57);
                builder.CloseComponent();
                break;
            default:
                // Raw markup written as one frame, with the embedded line break kept as it stands.
                builder.AddMarkupContent(58, "<div class=\"card border-0 p-4 text-center\"><span class=\"material-symbols-outlined text-secondary mb-2\" style=\"font-size:40px;\">insights</span>\r\n                    <div class=\"text-muted\">This report tab will load its dedicated component.</div></div>");
                break;
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one amount card: the visible value is FormatCompactAmount and the title tooltip
    /// holds the full FormatAmount. note, iconVariant and icon go into raw markup, not encoded
    /// text, and the shown callers pass literals only.
    /// </summary>
    private void RenderAmountCard(RenderTreeBuilder builder, string label, string valueStyle, decimal amount, string note, string iconVariant, string icon)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 col-sm-6 col-md-3 dashboard-stat-col");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card stat-card dashboard-stat-card h-100 sales-list-stat-card");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-content-between align-items-start");
        builder.OpenElement(6, "div");
        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "stat-card-label mb-1");
        builder.AddContent(9, label);
        builder.CloseElement();
        builder.OpenElement(10, "h5");
        builder.AddAttribute(11, "class", "stat-card-value stat-card-value-fit mb-1");
        builder.AddAttribute(12, "style", valueStyle);
        builder.AddAttribute(13, "title", FormatAmount(amount));
        builder.AddContent(14, FormatCompactAmount(amount));
        builder.CloseElement();
        // The note is written through AddMarkupContent, so any HTML in it is rendered rather than
        // shown as text.
        builder.AddMarkupContent(15, $"<small class=\"text-muted mb-0\">{note}</small>");
        builder.CloseElement();
        builder.AddMarkupContent(16, $"<span class=\"dashboard-stat-icon dashboard-stat-icon-{iconVariant}\" aria-hidden=\"true\"><span class=\"material-symbols-outlined\">{icon}</span></span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Each tab is a plain link to /reports/{report}. Following it changes the route parameter,
    /// which OnParametersSetAsync picks up. The tab gets "active" when its name equals
    /// _selectedReport.
    /// </summary>
    private void RenderTab(RenderTreeBuilder builder, string report, string title)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item");
        builder.OpenElement(2, "a");
        // When inactive the class keeps a trailing space after "nav-link", which the browser
        // ignores.
        builder.AddAttribute(3, "class", "nav-link " + (_selectedReport == report ? "active" : ""));
        builder.AddAttribute(4, "href", "/reports/" + report);
        builder.AddContent(5, title);
        builder.CloseElement();
        builder.CloseElement();
    }
}
