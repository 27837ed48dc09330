/*
 * Shows a date-ranged GST return screen with two tabs: a GSTR-1 view of outward supplies, and a
 * GSTR-3B view of output tax, input credit and net payable. Picking a period or typing custom
 * dates sets _fromDate/_toDate and calls LoadReports. LoadReports fetches both returns in parallel
 * and stores them in _gstr1/_gstr3b. A version counter drops any result that a newer request has
 * replaced. BuildRenderTree draws everything by hand: the filter bar first, then a spinner, an
 * error, or the tabbed tables. Small static helpers (Cell, StatCard, the card open/close pairs,
 * the row builders) each claim a fixed block of sequence numbers, so callers space their seq
 * arguments to leave room.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Reports;

/// <summary>
/// Builds its markup in code through BuildRenderTree rather than a template, so every element
/// carries a hand-chosen sequence number.
/// </summary>
public class GSTReport : BaseComponent
{
    /// <summary>
    /// Used only by LoadReports, for the two GET calls.
    /// </summary>
    [Inject] private IAPIService ApiService { get; set; } = null!;

    /// <summary>
    /// Both reports are cleared to null at the start of each load and stay null if their request
    /// fails, so null means "not available" for rendering and for the download button.
    /// </summary>
    private Gstr1Report? _gstr1;
    private Gstr3bReport? _gstr3b;
    /// <summary>
    /// Holds "GSTR1" or "GSTR3B" and only controls which report is drawn and downloaded; switching
    /// tabs never refetches, because both reports are loaded together.
    /// </summary>
    private string _selectedTab = "GSTR1";

    /// <summary>
    /// Matches one Value in PeriodOptions; SetDateRangeFromPeriod switches on these exact strings,
    /// so renaming an option means changing both places.
    /// </summary>
    private string _selectedPeriod = "ThisMonth";
    // Taxpayers file by calendar month, so a month is the natural default.
    private DateTime _fromDate = new(BusinessClock.Today.Year, BusinessClock.Today.Month, 1);
    private DateTime _toDate = BusinessClock.Today;
    private bool _isLoading;
    private string? _errorMessage;
    /// <summary>
    /// Bumped by every LoadReports call; a request compares its captured copy against this field to
    /// learn whether a newer request has superseded it.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// Each Value is both the select's option value and a case label in SetDateRangeFromPeriod;
    /// Text is only what the user sees.
    /// </summary>
    private static readonly (string Value, string Text)[] PeriodOptions =
    {
        ("ThisMonth", "This Month"),
        ("LastMonth", "Last Month"),
        ("ThisQuarter", "This Quarter"),
        ("ThisYear", "This Year"),
        ("Custom", "Custom Range")
    };

    /// <summary>
    /// Recomputes the range from _selectedPeriod, which for the default "ThisMonth" gives the same
    /// range as the field initialisers, then does the first load.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        SetDateRangeFromPeriod();
        await LoadReports();
    }

    /// <summary>
    /// Clears old data and shows the spinner first, then awaits both API calls. Results are applied
    /// only if this call is still the latest one. Example: a period change starts version 1, and a
    /// quick second change starts version 2. When version 1's responses arrive, 1 != 2, so they are
    /// ignored and only version 2 fills the page.
    /// </summary>
    private async Task LoadReports()
    {
        // Captured before any await, so later calls that increment _loadVersion make this copy
        // stale.
        var version = ++_loadVersion;
        _isLoading = true;
        _errorMessage = null;
        // Nulling both reports up front means a failed or superseded load never leaves the
        // previous period's figures on screen.
        _gstr1 = null;
        _gstr3b = null;
        // Pushes the spinner to the UI before the awaits begin; without it the cleared state would
        // not show until the calls finish.
        StateHasChanged();

        try
        {
            var from = _fromDate.ToString("yyyy-MM-dd");
            var to = _toDate.ToString("yyyy-MM-dd");

            // Both requests are started before either is awaited, so they run concurrently; the
            // dates travel as yyyy-MM-dd query values.
            var gstr1Task = ApiService.GetAsync<ResponseModel<Gstr1Report>>($"api/reports/ViewGSTR1?fromDate={from}&toDate={to}");
            var gstr3bTask = ApiService.GetAsync<ResponseModel<Gstr3bReport>>($"api/reports/ViewGSTR3B?fromDate={from}&toDate={to}");
            // Waits for both tasks; if either throws, the await throws and control goes to the
            // catch, so neither report is stored.
            await Task.WhenAll(gstr1Task, gstr3bTask);

            var gstr1 = await gstr1Task;
            var gstr3b = await gstr3bTask;
            // Stale-response guard: a newer LoadReports has started, so this result is dropped and
            // that call's state is left alone.
            if (version != _loadVersion) return;

            // Each report is stored on its own, so when one call succeeds and the other fails, the
            // successful one is still kept.
            if (gstr1?.IsSuccess == true) _gstr1 = gstr1.Data;
            if (gstr3b?.IsSuccess == true) _gstr3b = gstr3b.Data;
            // Any failure sets _errorMessage, and BuildRenderTree then shows only the error; a
            // kept report can still enable its download button. The message falls back from
            // GSTR-1's text to GSTR-3B's text to a fixed sentence.
            if (gstr1?.IsSuccess != true || gstr3b?.IsSuccess != true)
                _errorMessage = gstr1?.Message ?? gstr3b?.Message ?? "Failed to load GST report.";
        }
        catch (Exception)
        {
            // The exception itself is not shown; a stale request that throws changes nothing.
            if (version == _loadVersion) _errorMessage = "An error occurred while loading the GST report.";
        }
        finally
        {
            // Only the latest request clears the spinner, so an older call finishing early cannot
            // hide the loading state of a newer one.
            if (version == _loadVersion) _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Maps _selectedPeriod to a from/to range ending today, or to the whole of last month. Unknown
    /// values and "Custom" leave the current dates as they are.
    /// </summary>
    private void SetDateRangeFromPeriod()
    {
        // The business's date, not the browser's clock (see BusinessClock) — a taxpayer files by their own calendar.
        var today = BusinessClock.Today;
        switch (_selectedPeriod)
        {
            case "ThisMonth":
                _fromDate = new DateTime(today.Year, today.Month, 1);
                _toDate = today;
                break;
            case "LastMonth":
                // AddMonths handles the year boundary: in January this gives December of the
                // previous year, so the range stays within that earlier year.
                var lastMonth = today.AddMonths(-1);
                _fromDate = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                // The last day comes from DaysInMonth, so last month's range always covers the
                // full month (28 to 31 days) rather than ending on today's day number.
                _toDate = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                break;
            case "ThisQuarter":
                // Integer division finds the quarter's first month: for month 8, (7 / 3) * 3 + 1 =
                // 2 * 3 + 1 = 7, so the range starts on the first of July; months 1–3 give 1,
                // months 10–12 give 10.
                int quarterStartMonth = ((today.Month - 1) / 3) * 3 + 1;
                _fromDate = new DateTime(today.Year, quarterStartMonth, 1);
                _toDate = today;
                break;
            case "ThisYear":
                _fromDate = new DateTime(today.Year, 1, 1);
                _toDate = today;
                break;
            // Custom keeps whatever range was active, so choosing it shows the date inputs
            // pre-filled with the previous period.
            case "Custom":
                break;
        }
    }

    /// <summary>
    /// Changing the period always reloads, even to "Custom" with unchanged dates.
    /// </summary>
    private async Task OnPeriodChanged(ChangeEventArgs e)
    {
        // A null select value falls back to "ThisMonth".
        _selectedPeriod = e.Value?.ToString() ?? "ThisMonth";
        SetDateRangeFromPeriod();
        await LoadReports();
    }

    /// <summary>
    /// A cleared or unparseable date input fails TryParse, leaving _fromDate unchanged and skipping
    /// the reload; the To handler below works the same way.
    /// </summary>
    private async Task OnFromDateChanged(ChangeEventArgs e)
    {
        // No check is made that from is on or before to; the range is sent to the API as entered.
        if (DateTime.TryParse(e.Value?.ToString(), out var date))
        {
            _fromDate = date;
            await LoadReports();
        }
    }

    private async Task OnToDateChanged(ChangeEventArgs e)
    {
        if (DateTime.TryParse(e.Value?.ToString(), out var date))
        {
            _toDate = date;
            await LoadReports();
        }
    }

    /// <summary>
    /// Follows the active tab, so the download buttons always fetch the return the user is looking
    /// at; any tab value other than "GSTR3B" means GSTR-1.
    /// </summary>
    private string DownloadEndpoint => _selectedTab == "GSTR3B"
        ? "api/reports/DownloadGSTR3B"
        : "api/reports/DownloadGSTR1";

    /// <summary>
    /// Uses the same yyyy-MM-dd date format as LoadReports, so downloads cover the same range as
    /// the view.
    /// </summary>
    private string DownloadQuery => $"fromDate={_fromDate:yyyy-MM-dd}&toDate={_toDate:yyyy-MM-dd}";

    /// <summary>
    /// N2 formats with group separators and two decimals in the current culture; for example,
    /// 1234.5 gives "1,234.50" under a culture that groups in threes with a comma.
    /// </summary>
    private string FormatAmount(decimal value) => value.ToString("N2");

    private string FormatDate(DateTime d) => d.ToString("dd/MM/yyyy");

    /// <summary>
    /// Prefixes the rupee sign onto FormatAmount's text, so every currency cell shares one number
    /// style.
    /// </summary>
    private string Rupees(decimal value) => "₹" + FormatAmount(value);

    /// <summary>
    /// Draws the filter bar, then exactly one of: the spinner, the error alert, or the tabs plus
    /// the selected report.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The filter bar is drawn before the early returns, so the period controls stay usable
        // while loading or after an error.
        RenderFilterBar(builder);

        // Returning here hides the tabs and both reports until loading ends.
        if (_isLoading)
        {
            builder.AddMarkupContent(100, "<div class=\"d-flex justify-content-center py-4\"><div class=\"spinner-border text-primary\" role=\"status\" aria-label=\"Loading\"></div></div>");
            return;
        }

        // An error hides both reports, including one that did load.
        if (_errorMessage != null)
        {
            Cell(builder, 101, "div", _errorMessage, "alert alert-danger py-2");
            return;
        }

        // Tab blocks start at 112 and 120 because RenderTab uses seq through seq+7.
        builder.OpenElement(110, "ul");
        builder.AddAttribute(111, "class", "nav detail-tabs mb-2");
        RenderTab(builder, 112, "GSTR1", "GSTR-1");
        RenderTab(builder, 120, "GSTR3B", "GSTR-3B");
        builder.CloseElement();

        // A report that is null draws nothing under its tab, leaving just the tab strip.
        if (_selectedTab == "GSTR1" && _gstr1 != null)
            RenderGstr1(builder, _gstr1);

        if (_selectedTab == "GSTR3B" && _gstr3b != null)
            RenderGstr3b(builder, _gstr3b);
    }

    /// <summary>
    /// Sequence numbers 0–52 are used here: the period select, the optional date inputs at 20–27
    /// and 30–37, and the summary badge with download buttons from 40 on.
    /// </summary>
    private void RenderFilterBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rm-report-filter-shell mb-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row g-2 align-items-end");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col-12 col-md-3 col-lg-2");
        builder.AddMarkupContent(6, "<label class=\"form-label form-label-sm mb-1\">Period</label>");
        builder.OpenElement(7, "select");
        builder.AddAttribute(8, "class", "form-select form-select-sm");
        // Binding value keeps the select on _selectedPeriod after each re-render.
        builder.AddAttribute(9, "value", _selectedPeriod);
        // The EventCallback targets this component, so after OnPeriodChanged completes Blazor
        // re-renders it as well.
        builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPeriodChanged));
        foreach (var (value, text) in PeriodOptions)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", value);
            builder.AddContent(13, text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Date inputs exist only for "Custom"; the preset periods are shown just through the range
        // badge below.
        if (_selectedPeriod == "Custom")
        {
            RenderDateInput(builder, 20, "From", _fromDate, OnFromDateChanged);
            RenderDateInput(builder, 30, "To", _toDate, OnToDateChanged);
        }
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "rm-filter-summary-row mt-2 d-flex justify-content-between align-items-center flex-wrap gap-2");
        Cell(builder, 42, "span", $"{_fromDate:dd MMM yyyy} – {_toDate:dd MMM yyyy}", "badge rounded-pill text-bg-light border text-muted rm-filter-summary-badge");
        // The button component gets the tab-dependent endpoint, the date query and the display
        // name, so it needs no state of its own about the report.
        builder.OpenComponent<ReportDownloadButtons>(46);
        builder.AddComponentParameter(47, "Endpoint", DownloadEndpoint);
        builder.AddComponentParameter(48, "Query", DownloadQuery);
        builder.AddComponentParameter(49, "ReportName", _selectedTab == "GSTR3B" ? "GSTR-3B" : "GSTR-1");
        // Disabled while loading, or when the selected tab's report is null because it failed or
        // was cleared.
        builder.AddComponentParameter(50, "Disabled", _isLoading || (_selectedTab == "GSTR3B" ? _gstr3b == null : _gstr1 == null));
        builder.AddComponentParameter(51, "ExcelTitle", "Download in GST offline-utility format — hand this to your CA");
        builder.AddComponentParameter(52, "PdfTitle", "Download a printable copy of this return");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Claims seq through seq+7, which is why the two calls use 20 and 30.
    /// </summary>
    private void RenderDateInput(RenderTreeBuilder builder, int seq, string label, DateTime value, Func<ChangeEventArgs, Task> handler)
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "col-6 col-md-2");
        builder.AddMarkupContent(seq + 2, $"<label class=\"form-label form-label-sm mb-1\">{label}</label>");
        builder.OpenElement(seq + 3, "input");
        builder.AddAttribute(seq + 4, "type", "date");
        builder.AddAttribute(seq + 5, "class", "form-control form-control-sm");
        // HTML date inputs take their value as yyyy-MM-dd, so this format is required rather than
        // cosmetic.
        builder.AddAttribute(seq + 6, "value", value.ToString("yyyy-MM-dd"));
        builder.AddAttribute(seq + 7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, handler));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The active tab gets the "active" class by comparing against _selectedTab on each render.
    /// </summary>
    private void RenderTab(RenderTreeBuilder builder, int seq, string tab, string label)
    {
        builder.OpenElement(seq, "li");
        builder.AddAttribute(seq + 1, "class", "nav-item");
        builder.OpenElement(seq + 2, "a");
        builder.AddAttribute(seq + 3, "class", "nav-link " + (_selectedTab == tab ? "active" : ""));
        builder.AddAttribute(seq + 4, "href", "#");
        // Stops the href="#" link from navigating, so a click only switches tabs.
        builder.AddEventPreventDefaultAttribute(seq + 5, "onclick", true);
        // The callback only sets the field; Blazor's EventCallback re-renders the component
        // afterwards, which redraws the tab content.
        builder.AddAttribute(seq + 6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _selectedTab = tab; }));
        builder.AddContent(seq + 7, label);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the seller header, four summary cards, then one table card per non-empty section of
    /// the report, each with its own block of sequence numbers (1200s, 1300s and so on), and
    /// finally either an empty-state notice or a scope note.
    /// </summary>
    private void RenderGstr1(RenderTreeBuilder builder, Gstr1Report report)
    {
        // A blank or whitespace GSTIN switches the header to a warning pointing to store settings.
        if (string.IsNullOrWhiteSpace(report.SellerGSTIN))
        {
            builder.AddMarkupContent(1000, "<div class=\"alert alert-warning py-2 small d-flex align-items-start gap-2\"><span class=\"material-symbols-outlined\" style=\"font-size:18px;\">warning</span><span>No GSTIN is set on this store, so the return cannot be filed as-is. Add it under <a href=\"/stores\">Manage Stores</a> &rarr; edit this store, then download again.</span></div>");
        }
        else
        {
            builder.OpenElement(1001, "div");
            builder.AddAttribute(1002, "class", "d-flex flex-wrap align-items-center gap-2 mb-2 small text-muted");
            LabelledBadge(builder, 1003, "GSTIN ", report.SellerGSTIN);
            if (!string.IsNullOrWhiteSpace(report.SellerLegalName))
                Cell(builder, 1010, "span", report.SellerLegalName, "badge rounded-pill text-bg-light border");
            LabelledBadge(builder, 1014, "Period ", report.Period);
            builder.CloseElement();
        }

        builder.OpenElement(1030, "div");
        builder.AddAttribute(1031, "class", "row g-2 mb-3 sales-list-summary");
        // StatCard uses seq through seq+12, so the four cards are spaced 20 apart.
        StatCard(builder, 1040, "Taxable Value", Rupees(report.TotalTaxableValue), $"{report.TotalInvoices} invoices");
        StatCard(builder, 1060, "Total GST", Rupees(report.TotalTax),
            $"CGST {FormatAmount(report.TotalCGST)} · SGST {FormatAmount(report.TotalSGST)} · IGST {FormatAmount(report.TotalIGST)}");
        // Credit notes are shown with a leading minus and in red because they are subtracted to
        // reach the net figures.
        StatCard(builder, 1080, "Credit Notes", "−" + Rupees(report.CreditNoteTaxableValue),
            $"{report.CreditNoteCount} note(s), −{Rupees(report.CreditNoteTax)} tax", "color:#d32f2f;");
        StatCard(builder, 1100, "Net Taxable / Tax", Rupees(report.NetTaxableValue), $"Net tax {Rupees(report.NetTax)}");
        builder.CloseElement();

        // A section with no lines draws no table at all, rather than an empty one.
        if (report.B2BLines.Any())
        {
            // The header row is raw markup and must match the number and order of Cell columns in
            // the loop below, eleven here.
            OpenTableCard(builder, 1200, "Table 4A — B2B Supplies (GST-registered buyers)",
                "One row per invoice per tax rate. Invoice value repeats across a bill's rate rows.",
                "<th>Buyer GSTIN</th><th>Buyer Name</th><th>Invoice No</th><th>Date</th><th>Place of Supply</th><th class=\"text-end\">Rate</th><th class=\"text-end\">Taxable</th><th class=\"text-end\">CGST</th><th class=\"text-end\">SGST</th><th class=\"text-end\">IGST</th><th class=\"text-end\">Invoice Value</th>");
            builder.OpenElement(1210, "tbody");
            foreach (var line in report.B2BLines)
            {
                builder.OpenElement(1211, "tr");
                Cell(builder, 1212, "td", line.BuyerGSTIN);
                Cell(builder, 1216, "td", line.BuyerName);
                Cell(builder, 1220, "td", line.InvoiceNo);
                Cell(builder, 1224, "td", FormatDate(line.InvoiceDate));
                Cell(builder, 1228, "td", line.PlaceOfSupply);
                Cell(builder, 1232, "td", $"{line.TaxRate}%", "text-end");
                Cell(builder, 1236, "td", FormatAmount(line.TaxableValue), "text-end");
                Cell(builder, 1240, "td", FormatAmount(line.CGSTAmount), "text-end");
                Cell(builder, 1244, "td", FormatAmount(line.SGSTAmount), "text-end");
                Cell(builder, 1248, "td", FormatAmount(line.IGSTAmount), "text-end");
                Cell(builder, 1252, "td", FormatAmount(line.InvoiceValue), "text-end");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(1260, "tfoot");
            builder.AddAttribute(1261, "class", "table-light");
            builder.OpenElement(1262, "tr");
            // The Total label spans the first six columns (GSTIN through Rate), so the four sums
            // line up under Taxable, CGST, SGST and IGST.
            builder.AddMarkupContent(1263, "<th colspan=\"6\" class=\"text-end\">Total</th>");
            Cell(builder, 1264, "th", FormatAmount(report.B2BLines.Sum(l => l.TaxableValue)), "text-end");
            Cell(builder, 1268, "th", FormatAmount(report.B2BLines.Sum(l => l.CGSTAmount)), "text-end");
            Cell(builder, 1272, "th", FormatAmount(report.B2BLines.Sum(l => l.SGSTAmount)), "text-end");
            Cell(builder, 1276, "th", FormatAmount(report.B2BLines.Sum(l => l.IGSTAmount)), "text-end");
            // The invoice value column stays blank in the footer; per the note above, that value
            // repeats across a bill's rate rows, so summing it would count bills more than once.
            builder.AddMarkupContent(1280, "<th></th>");
            builder.CloseElement();
            builder.CloseElement();
            CloseTableCard(builder);
        }

        // This section has a body but no footer row of totals.
        if (report.B2CLargeLines.Any())
        {
            OpenTableCard(builder, 1300, "Table 5A — B2C Large (inter-state, unregistered)",
                "Listed invoice-wise because each bill exceeds the B2C-large threshold.",
                "<th>Invoice No</th><th>Date</th><th>Buyer</th><th>Place of Supply</th><th class=\"text-end\">Rate</th><th class=\"text-end\">Taxable</th><th class=\"text-end\">IGST</th><th class=\"text-end\">Invoice Value</th>");
            builder.OpenElement(1310, "tbody");
            foreach (var line in report.B2CLargeLines)
            {
                builder.OpenElement(1311, "tr");
                Cell(builder, 1312, "td", line.InvoiceNo);
                Cell(builder, 1316, "td", FormatDate(line.InvoiceDate));
                Cell(builder, 1320, "td", line.BuyerName);
                Cell(builder, 1324, "td", line.PlaceOfSupply);
                Cell(builder, 1328, "td", $"{line.TaxRate}%", "text-end");
                Cell(builder, 1332, "td", FormatAmount(line.TaxableValue), "text-end");
                Cell(builder, 1336, "td", FormatAmount(line.IGSTAmount), "text-end");
                Cell(builder, 1340, "td", FormatAmount(line.InvoiceValue), "text-end");
                builder.CloseElement();
            }
            builder.CloseElement();
            CloseTableCard(builder);
        }

        // Rows here are consolidated, so InvoiceCount is a count per place of supply and rate, not
        // one invoice.
        if (report.B2CSmallLines.Any())
        {
            OpenTableCard(builder, 1400, "Table 7 — B2C Others (consolidated)",
                "Counter sales to customers without a GSTIN, consolidated by place of supply and rate.",
                "<th>Place of Supply</th><th class=\"text-end\">Rate</th><th class=\"text-end\">Taxable</th><th class=\"text-end\">CGST</th><th class=\"text-end\">SGST</th><th class=\"text-end\">IGST</th><th class=\"text-end\">Invoices</th>");
            builder.OpenElement(1410, "tbody");
            foreach (var line in report.B2CSmallLines)
            {
                builder.OpenElement(1411, "tr");
                Cell(builder, 1412, "td", line.PlaceOfSupply);
                Cell(builder, 1416, "td", $"{line.TaxRate}%", "text-end");
                Cell(builder, 1420, "td", FormatAmount(line.TaxableValue), "text-end");
                Cell(builder, 1424, "td", FormatAmount(line.CGSTAmount), "text-end");
                Cell(builder, 1428, "td", FormatAmount(line.SGSTAmount), "text-end");
                Cell(builder, 1432, "td", FormatAmount(line.IGSTAmount), "text-end");
                // Cell accepts object content, so the integer count is rendered as-is, without the
                // amount format.
                Cell(builder, 1436, "td", line.InvoiceCount, "text-end");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(1450, "tfoot");
            builder.AddAttribute(1451, "class", "table-light");
            builder.OpenElement(1452, "tr");
            // Spans Place of Supply and Rate so the sums fall under the amount columns; the last
            // footer cell adds up the invoice counts.
            builder.AddMarkupContent(1453, "<th colspan=\"2\" class=\"text-end\">Total</th>");
            Cell(builder, 1454, "th", FormatAmount(report.B2CSmallLines.Sum(l => l.TaxableValue)), "text-end");
            Cell(builder, 1458, "th", FormatAmount(report.B2CSmallLines.Sum(l => l.CGSTAmount)), "text-end");
            Cell(builder, 1462, "th", FormatAmount(report.B2CSmallLines.Sum(l => l.SGSTAmount)), "text-end");
            Cell(builder, 1466, "th", FormatAmount(report.B2CSmallLines.Sum(l => l.IGSTAmount)), "text-end");
            Cell(builder, 1470, "th", report.B2CSmallLines.Sum(l => l.InvoiceCount), "text-end");
            builder.CloseElement();
            builder.CloseElement();
            CloseTableCard(builder);
        }

        // Each note shows its GST table code: cdnr for a registered buyer, cdnur otherwise, taken
        // from IsRegisteredBuyer.
        if (report.CreditNoteLines.Any())
        {
            OpenTableCard(builder, 1500, "Table 9B — Credit Notes",
                "These reduce the outward supply. Registered buyers file under cdnr, others under cdnur.",
                "<th>Note No</th><th>Date</th><th>Buyer</th><th>Against Invoice</th><th>Table</th><th class=\"text-end\">Rate</th><th class=\"text-end\">Taxable</th><th class=\"text-end\">Tax</th><th class=\"text-end\">Note Value</th>");
            builder.OpenElement(1510, "tbody");
            foreach (var note in report.CreditNoteLines)
            {
                builder.OpenElement(1511, "tr");
                Cell(builder, 1512, "td", note.NoteNo);
                Cell(builder, 1516, "td", FormatDate(note.NoteDate));
                Cell(builder, 1520, "td", note.BuyerName);
                // A blank original invoice number shows as a dash rather than an empty cell.
                Cell(builder, 1524, "td", string.IsNullOrWhiteSpace(note.OriginalInvoiceNo) ? "—" : note.OriginalInvoiceNo);
                builder.OpenElement(1528, "td");
                // The badge is nested in its own td, so the td is opened and closed here around
                // the Cell call.
                Cell(builder, 1529, "span", note.IsRegisteredBuyer ? "cdnr" : "cdnur", "badge text-bg-light border", "font-size:0.7rem;");
                builder.CloseElement();
                Cell(builder, 1533, "td", $"{note.TaxRate}%", "text-end");
                Cell(builder, 1537, "td", FormatAmount(note.TaxableValue), "text-end");
                // The Tax column is the sum of the three heads, for example 9 CGST + 9 SGST + 0
                // IGST shows 18.00.
                Cell(builder, 1541, "td", FormatAmount(note.CGSTAmount + note.SGSTAmount + note.IGSTAmount), "text-end");
                Cell(builder, 1545, "td", FormatAmount(note.NoteValue), "text-end");
                builder.CloseElement();
            }
            builder.CloseElement();
            CloseTableCard(builder);
        }

        // Rows follow the report's order; nothing is sorted or grouped here.
        if (report.HsnLines.Any())
        {
            OpenTableCard(builder, 1600, "Table 12 — HSN-wise Summary",
                "Grouped by HSN, unit and rate. Quantities are in each item's base unit and are net of credit notes.",
                "<th>HSN</th><th>Description</th><th>UQC</th><th class=\"text-end\">Rate</th><th class=\"text-end\">Qty</th><th class=\"text-end\">Total Value</th><th class=\"text-end\">Taxable Value</th><th class=\"text-end\">CGST</th><th class=\"text-end\">SGST</th><th class=\"text-end\">IGST</th>");
            builder.OpenElement(1610, "tbody");
            foreach (var hsn in report.HsnLines)
            {
                builder.OpenElement(1611, "tr");
                builder.OpenElement(1612, "td");
                // A blank HSN code gets a warning badge instead of an empty cell, with a tooltip
                // saying the portal rejects Table 12 until every item has one.
                if (string.IsNullOrWhiteSpace(hsn.HSNCode))
                    builder.AddMarkupContent(1613, "<span class=\"badge text-bg-warning\" style=\"font-size:0.7rem;\" title=\"The portal rejects Table 12 until every item has an HSN code.\">HSN missing</span>");
                else
                    builder.AddContent(1614, hsn.HSNCode);
                builder.CloseElement();
                Cell(builder, 1615, "td", hsn.Description);
                builder.OpenElement(1619, "td");
                Cell(builder, 1620, "span", hsn.UQC, "text-muted");
                builder.CloseElement();
                Cell(builder, 1624, "td", $"{hsn.TaxRate}%", "text-end");
                // "0.###" keeps up to three decimals and drops trailing zeros: 3 shows "3", 2.50
                // shows "2.5", 1.23456 shows "1.235".
                Cell(builder, 1628, "td", hsn.TotalQuantity.ToString("0.###"), "text-end");
                Cell(builder, 1632, "td", FormatAmount(hsn.TotalValue), "text-end");
                Cell(builder, 1636, "td", FormatAmount(hsn.TaxableValue), "text-end");
                Cell(builder, 1640, "td", FormatAmount(hsn.CGSTAmount), "text-end");
                Cell(builder, 1644, "td", FormatAmount(hsn.SGSTAmount), "text-end");
                Cell(builder, 1648, "td", FormatAmount(hsn.IGSTAmount), "text-end");
                builder.CloseElement();
            }
            builder.CloseElement();
            CloseTableCard(builder);
        }

        if (report.DocumentLines.Any())
        {
            // Passes null for the note, so no subtitle is drawn, and a non-hover table class for
            // this section.
            OpenTableCard(builder, 1700, "Table 13 — Documents Issued", null,
                "<th>Nature of Document</th><th>From</th><th>To</th><th class=\"text-end\">Total</th><th class=\"text-end\">Cancelled</th><th class=\"text-end\">Net Issued</th>",
                "table table-sm mb-0");
            builder.OpenElement(1710, "tbody");
            foreach (var document in report.DocumentLines)
            {
                builder.OpenElement(1711, "tr");
                Cell(builder, 1712, "td", document.NatureOfDocument);
                Cell(builder, 1716, "td", document.SerialFrom);
                Cell(builder, 1720, "td", document.SerialTo);
                Cell(builder, 1724, "td", document.TotalNumber, "text-end");
                Cell(builder, 1728, "td", document.Cancelled, "text-end");
                Cell(builder, 1732, "td", document.NetIssued, "text-end fw-medium");
                builder.CloseElement();
            }
            builder.CloseElement();
            CloseTableCard(builder);
        }

        // The empty-state check covers the five invoice and note sections; a period with lines in
        // any of them gets the scope caveat instead.
        if (!report.B2BLines.Any() && !report.B2CSmallLines.Any() && !report.B2CLargeLines.Any()
            && !report.CreditNoteLines.Any() && !report.HsnLines.Any())
        {
            builder.AddMarkupContent(1800, "<div class=\"d-flex flex-column align-items-center justify-content-center py-5\"><span class=\"material-symbols-outlined text-secondary mb-2\" style=\"font-size:38px;\">receipt_long</span><h6 class=\"mb-1\">Nothing to report for this period</h6><small class=\"text-muted\">Tax invoices and credit notes are included; proforma invoices are quotes and never appear here.</small></div>");
        }
        else
        {
            builder.AddMarkupContent(1801, "<div class=\"alert alert-light border py-2 small\"><span class=\"material-symbols-outlined align-middle me-1\" style=\"font-size:16px;\">info</span> Zero-rated, nil-rated and exempt supplies are not separated out, and exports, SEZ and reverse-charge supplies are not produced. The downloaded file lists every such caveat on its first sheet — read it before filing.</div>");
        }
    }

    /// <summary>
    /// Lays out three summary cards in one row: outward supplies, input credit, and a per-head
    /// payable table. If the period had no sales or purchase invoices, a notice follows.
    /// </summary>
    private void RenderGstr3b(RenderTreeBuilder builder, Gstr3bReport report)
    {
        builder.OpenElement(3000, "div");
        builder.AddAttribute(3001, "class", "row g-3");

        OpenSummaryCard(builder, 3010, "col-12 col-md-6", "Table 3.1 — Outward Supplies (Sales)");
        AmountRow(builder, 3030, "Taxable Value", Rupees(report.OutwardTaxableValue), "ps-3 text-muted", "text-end pe-3 fw-medium");
        AmountRow(builder, 3040, "CGST", Rupees(report.OutwardCGST), "ps-3 text-muted", "text-end pe-3");
        AmountRow(builder, 3050, "SGST", Rupees(report.OutwardSGST), "ps-3 text-muted", "text-end pe-3");
        AmountRow(builder, 3060, "IGST", Rupees(report.OutwardIGST), "ps-3 text-muted", "text-end pe-3");
        AmountRow(builder, 3070, "Total Output Tax", Rupees(report.OutwardTotalTax), "ps-3 fw-semibold", "text-end pe-3 fw-semibold", "table-light");
        AmountRow(builder, 3080, "Invoices", report.OutwardInvoiceCount, "ps-3 text-muted", "text-end pe-3");
        // The credit-note row is shown only when at least one note exists, and reports both the
        // taxable and the tax reduction.
        if (report.CreditNoteCount > 0)
        {
            builder.OpenElement(3090, "tr");
            Cell(builder, 3091, "td", $"Less: credit notes ({report.CreditNoteCount})", "ps-3 text-muted");
            Cell(builder, 3095, "td", $"−{Rupees(report.CreditNoteTaxableValue)} taxable · −{Rupees(report.CreditNoteTax)} tax", "text-end pe-3", "color:#d32f2f;");
            builder.CloseElement();
        }
        // Shown only when the value is non-zero.
        if (report.InterStateUnregisteredTaxableValue != 0)
        {
            AmountRow(builder, 3100, "Table 3.2 — inter-state to unregistered", Rupees(report.InterStateUnregisteredTaxableValue), "ps-3 text-muted", "text-end pe-3");
        }
        CloseSummaryCard(builder);

        OpenSummaryCard(builder, 3110, "col-12 col-md-6", "Table 4 — Input Tax Credit (Purchases)");
        AmountRow(builder, 3130, "ITC CGST", Rupees(report.ItcCGST), "ps-3 text-muted", "text-end pe-3");
        AmountRow(builder, 3140, "ITC SGST", Rupees(report.ItcSGST), "ps-3 text-muted", "text-end pe-3");
        AmountRow(builder, 3150, "ITC IGST", Rupees(report.ItcIGST), "ps-3 text-muted", "text-end pe-3");
        AmountRow(builder, 3160, "Total ITC", Rupees(report.ItcTotal), "ps-3 fw-semibold", "text-end pe-3 fw-semibold", "table-light");
        AmountRow(builder, 3170, "Purchase Invoices", report.InwardInvoiceCount, "ps-3 text-muted", "text-end pe-3");
        CloseSummaryCard(builder);

        // Only this card passes a header row and a style, giving it the four-column Output / ITC /
        // Net Payable layout.
        OpenSummaryCard(builder, 3200, "col-12", "Tax Payable (each head against its own credit)",
            "border-left: 3px solid #d32f2f !important;",
            "<th class=\"ps-3\">Tax Head</th><th class=\"text-end\">Output</th><th class=\"text-end\">ITC</th><th class=\"text-end pe-3\">Net Payable</th>");
        PayableRow(builder, 3220, "CGST", "ps-3", Rupees(report.OutwardCGST), Rupees(report.ItcCGST), Rupees(report.NetCGSTPayable), "text-end", "text-end pe-3 fw-medium");
        PayableRow(builder, 3240, "SGST", "ps-3", Rupees(report.OutwardSGST), Rupees(report.ItcSGST), Rupees(report.NetSGSTPayable), "text-end", "text-end pe-3 fw-medium");
        PayableRow(builder, 3260, "IGST", "ps-3", Rupees(report.OutwardIGST), Rupees(report.ItcIGST), Rupees(report.NetIGSTPayable), "text-end", "text-end pe-3 fw-medium");
        PayableRow(builder, 3280, "Total", "ps-3 fw-bold", Rupees(report.OutwardTotalTax), Rupees(report.ItcTotal), Rupees(report.NetTaxPayable),
            "text-end fw-semibold", "text-end pe-3 fw-bold", "table-warning", "color:#d32f2f;");
        // Shown only when the three unused credits add up to more than zero.
        if (report.UnutilisedCGSTCredit + report.UnutilisedSGSTCredit + report.UnutilisedIGSTCredit > 0)
        {
            // This row reuses the three amount columns for the three heads, so under Output, ITC
            // and Net it shows the CGST, SGST and IGST carried-forward credit in that order.
            PayableRow(builder, 3300, "Surplus credit carried forward", "ps-3 text-muted",
                Rupees(report.UnutilisedCGSTCredit), Rupees(report.UnutilisedSGSTCredit), Rupees(report.UnutilisedIGSTCredit), "text-end", "text-end pe-3");
        }
        CloseSummaryCard(builder);

        builder.CloseElement();

        // Both counts must be zero; a period with only purchases or only sales still counts as
        // having data.
        if (report.OutwardInvoiceCount == 0 && report.InwardInvoiceCount == 0)
        {
            builder.AddMarkupContent(3400, "<div class=\"alert alert-info py-2 mt-3 small\"><span class=\"material-symbols-outlined align-middle me-1\" style=\"font-size:16px;\">info</span> Nothing to report for this period. Tax invoices, credit notes and purchase bills are all included; proforma invoices are quotes and never appear here.</div>");
        }
    }

    /// <summary>
    /// Claims seq through seq+3 whether or not class and style are given, which is why callers
    /// space consecutive cells four apart. AddContent renders the object's text, so numbers and
    /// strings both work.
    /// </summary>
    private static void Cell(RenderTreeBuilder builder, int seq, string tag, object? content, string? cssClass = null, string? style = null)
    {
        builder.OpenElement(seq, tag);
        // Optional attributes are skipped rather than written as empty strings.
        if (cssClass != null) builder.AddAttribute(seq + 1, "class", cssClass);
        if (style != null) builder.AddAttribute(seq + 2, "style", style);
        builder.AddContent(seq + 3, content);
        builder.CloseElement();
    }

    /// <summary>
    /// Uses seq through seq+6, the last four through the nested Cell for the bold value.
    /// </summary>
    private static void LabelledBadge(RenderTreeBuilder builder, int seq, string label, object? value)
    {
        builder.OpenElement(seq, "span");
        builder.AddAttribute(seq + 1, "class", "badge rounded-pill text-bg-light border");
        builder.AddContent(seq + 2, label);
        Cell(builder, seq + 3, "strong", value, "ms-1");
        builder.CloseElement();
    }

    /// <summary>
    /// Uses seq through seq+12 because the note's Cell starts at seq+9; the label goes in as raw
    /// markup.
    /// </summary>
    private static void StatCard(RenderTreeBuilder builder, int seq, string label, string value, string note, string? valueStyle = null)
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "col-6 col-md-3");
        builder.OpenElement(seq + 2, "div");
        builder.AddAttribute(seq + 3, "class", "card stat-card h-100 sales-list-stat-card");
        builder.AddMarkupContent(seq + 4, $"<p class=\"stat-card-label mb-1\">{label}</p>");
        // valueStyle lets a caller colour just the figure, as the credit-notes card does in red.
        Cell(builder, seq + 5, "h5", value, "stat-card-value mb-0", valueStyle);
        Cell(builder, seq + 9, "small", note, "text-muted");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Leaves three elements open (card div, table-responsive div, table) and writes the thead. The
    /// caller then adds tbody/tfoot at seq+10 or above and must finish with CloseTableCard.
    /// </summary>
    private static void OpenTableCard(RenderTreeBuilder builder, int seq, string title, string? note, string headerRow, string tableClass = "table table-sm table-hover mb-0")
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "card border-0 mb-3");
        // The title and optional note are placed into the header markup as given.
        var header = $"<div class=\"card-header bg-transparent border-bottom py-2 px-3\"><span class=\"fw-medium\" style=\"font-size:0.85rem;\">{title}</span>";
        if (note != null)
            header += $"<small class=\"text-muted d-block\" style=\"font-size:0.72rem;\">{note}</small>";
        builder.AddMarkupContent(seq + 2, header + "</div>");
        builder.OpenElement(seq + 3, "div");
        builder.AddAttribute(seq + 4, "class", "table-responsive");
        builder.OpenElement(seq + 5, "table");
        builder.AddAttribute(seq + 6, "class", tableClass);
        builder.AddAttribute(seq + 7, "style", "font-size:0.8rem;");
        builder.AddMarkupContent(seq + 8, $"<thead class=\"table-light\"><tr>{headerRow}</tr></thead>");
    }

    /// <summary>
    /// Closes the table, the responsive wrapper and the card, in that order, matching
    /// OpenTableCard; the caller must have already closed its tbody or tfoot.
    /// </summary>
    private static void CloseTableCard(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Leaves five elements open: column div, card, card-body, table and tbody. Rows are added
    /// straight into the tbody, and CloseSummaryCard must follow.
    /// </summary>
    private static void OpenSummaryCard(RenderTreeBuilder builder, int seq, string columnClass, string title, string? cardStyle = null, string? headerRow = null)
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", columnClass);
        builder.OpenElement(seq + 2, "div");
        builder.AddAttribute(seq + 3, "class", "card border-0");
        if (cardStyle != null) builder.AddAttribute(seq + 4, "style", cardStyle);
        builder.AddMarkupContent(seq + 5, $"<div class=\"card-header bg-transparent border-bottom py-2 px-3\"><span class=\"fw-medium\" style=\"font-size:0.85rem;\">{title}</span></div>");
        builder.OpenElement(seq + 6, "div");
        builder.AddAttribute(seq + 7, "class", "card-body p-0");
        builder.OpenElement(seq + 8, "table");
        builder.AddAttribute(seq + 9, "class", "table table-sm mb-0");
        builder.AddAttribute(seq + 10, "style", "font-size:0.82rem;");
        if (headerRow != null)
            builder.AddMarkupContent(seq + 11, $"<thead class=\"table-light\"><tr>{headerRow}</tr></thead>");
        // The tbody is opened here, unlike OpenTableCard, so callers add rows directly.
        builder.OpenElement(seq + 12, "tbody");
    }

    /// <summary>
    /// Five closes match the five elements OpenSummaryCard left open; a change to the open side
    /// must change this count too.
    /// </summary>
    private static void CloseSummaryCard(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses seq through seq+6, so rows are spaced ten apart; value is an object so counts and rupee
    /// strings share one helper.
    /// </summary>
    private static void AmountRow(RenderTreeBuilder builder, int seq, string label, object value, string labelClass, string valueClass, string? rowClass = null)
    {
        builder.OpenElement(seq, "tr");
        if (rowClass != null) builder.AddAttribute(seq + 1, "class", rowClass);
        // The label cell is written as raw markup with its class placed inside, so only the value
        // goes through Cell.
        builder.AddMarkupContent(seq + 2, $"<td class=\"{labelClass}\">{label}</td>");
        Cell(builder, seq + 3, "td", value, valueClass);
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a head cell and three amount cells, using seq through seq+14 because the net cell's
    /// Cell starts at seq+11; callers space rows 20 apart.
    /// </summary>
    private static void PayableRow(RenderTreeBuilder builder, int seq, string head, string headClass, string output, string itc, string net,
        string amountClass, string netClass, string? rowClass = null, string? netStyle = null)
    {
        builder.OpenElement(seq, "tr");
        if (rowClass != null) builder.AddAttribute(seq + 1, "class", rowClass);
        builder.AddMarkupContent(seq + 2, $"<td class=\"{headClass}\">{head}</td>");
        Cell(builder, seq + 3, "td", output, amountClass);
        Cell(builder, seq + 7, "td", itc, amountClass);
        Cell(builder, seq + 11, "td", net, netClass, netStyle);
        builder.CloseElement();
    }
}
