/*
 * Shows the signed-in user's current subscription and billing history, and lets them download
 * invoice PDFs. On initialisation it fetches subscription details and the history list at the same
 * time, keeping each only when its response reports success. BuildRenderTree then draws a header,
 * a busy bar, a plan card from _subscriptionDetails and a table from _history. A row's download
 * button calls DownloadInvoice, which fetches the PDF bytes and passes them base64-encoded to a
 * JavaScript module that saves the file. The handler and the table share _downloadingRef, so the
 * clicked row's button renders disabled during the request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Account;

/// <summary>
/// Authorize restricts the /profile/billing route to authenticated users.
/// </summary>
[Authorize]
[Route("/profile/billing")]
public class BillingHistory : BaseComponent
{
    [Inject] private IAPIService ApiService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ILogger<BillingHistory> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Starts as an empty list, so the table shows its "No billing history found" row before
    /// loading finishes, or when loading fails or returns no data.
    /// </summary>
    private List<BillingHistoryItemDto> _history = [];
    /// <summary>
    /// Stays null until a details response succeeds; RenderPlanCard reads null as "no active plan"
    /// throughout.
    /// </summary>
    private SubscriptionDetailsResponse? _subscriptionDetails;
    /// <summary>
    /// Holds a single reference, so only one row at a time is marked as downloading; null means
    /// none.
    /// </summary>
    private string? _downloadingRef;

    protected override async Task OnInitializedAsync()
    {
        await RunBusy(async () =>
        {
            try
            {
                // Both requests are started before either is awaited, so they run concurrently
                // instead of one after the other.
                var detailsTask  = ApiService.GetAsync<ResponseModel<SubscriptionDetailsResponse>>("api/subscription/GetSubscriptionDetails");
                var historyTask  = ApiService.GetAsync<ResponseModel<List<BillingHistoryItemDto>>>("api/inapppurchase/GetBillingHistory");

                // WhenAll throws if either task faults, so one failed request jumps to the catch
                // before either field is assigned, and both keep their defaults; the awaits below
                // only unwrap tasks that have already finished.
                await Task.WhenAll(detailsTask, historyTask);

                var detailsResult = await detailsTask;
                // Comparing with true treats a null response and an unsuccessful one alike and
                // leaves the field unchanged.
                if (detailsResult?.IsSuccess == true)
                    _subscriptionDetails = detailsResult.Data;

                var historyResult = await historyTask;
                // The Data check keeps _history from ever becoming null, which the table's Any()
                // call relies on.
                if (historyResult?.IsSuccess == true && historyResult.Data != null)
                    _history = historyResult.Data;
            }
            catch (Exception ex)
            {
                // The exception is logged, and the user only sees a short generic message.
                Logger.LogWarning(ex, "Failed to load billing history.");
                ShowError("Unable to load billing history right now.", 2500);
            }
        });
    }

    /// <summary>
    /// Gives a two-digit day, the current culture's abbreviated month name and a four-digit year; a
    /// missing date renders as "-".
    /// </summary>
    private string FormatDate(DateTime? value)
        => value.HasValue ? value.Value.ToString("dd MMM yyyy") : "-";

    /// <summary>
    /// Lowercasing makes the match case-insensitive, so "Grace" gives "bg-warning text-dark"; a
    /// null status skips every pattern and gets "bg-secondary".
    /// </summary>
    private string GetStatusBadgeClass(string? status)
        => status?.ToLowerInvariant() switch
        {
            "active"  => "bg-success",
            "grace"   => "bg-warning text-dark",
            "expired" => "bg-danger",
            _         => "bg-secondary"
        };

    /// <summary>
    /// "expired", an unknown label and null all get the same "bg-secondary" class.
    /// </summary>
    private string GetHistoryStatusBadgeClass(string? statusLabel)
        => statusLabel?.ToLowerInvariant() switch
        {
            "active"    => "bg-success",
            "scheduled" => "bg-info text-dark",
            "expired"   => "bg-secondary",
            _ => "bg-secondary"
        };

    /// <summary>
    /// Marks the row as busy, fetches the PDF bytes, and hands them to a browser-side script that
    /// saves them under a file name built from the reference.
    /// </summary>
    private async Task DownloadInvoice(string reference)
    {
        // A blank reference returns before any state changes, so no button is disabled for it.
        if (string.IsNullOrWhiteSpace(reference)) return;
        // Set before the first await, so the re-render that happens during the request already
        // shows the button as disabled.
        _downloadingRef = reference;
        try
        {
            // EscapeDataString keeps characters such as '&' or spaces in the reference from
            // breaking the query string.
            var pdfBytes = await ApiService.GetBytesAsync(
                $"api/inapppurchase/DownloadInvoice?reference={Uri.EscapeDataString(reference)}");

            // A null or zero-length body counts as "no invoice" rather than an error, so nothing
            // is logged.
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                ShowError("Invoice is not available for this entry.", 2500);
                return;
            }

            // The module is imported again on each download, and the path points at this library's
            // static web assets.
            var mod = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/MELNOVO.RetailManagement.UI.Shared/js/fileDownload.js");

            // The bytes cross the JS interop boundary as a base64 string; the file name uses the
            // raw, unescaped reference.
            await mod.InvokeVoidAsync("downloadPdfFromBase64",
                Convert.ToBase64String(pdfBytes),
                $"VALLARELBook-Invoice-{reference}.pdf");
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to download invoice for {Reference}", reference);
            ShowError("Could not download the invoice. Please try again.", 2500);
        }
        finally
        {
            // The finally block clears the marker on success, on failure and on the empty-body
            // return, so the button is enabled again.
            _downloadingRef = null;
        }
    }

    private void BackToProfile() => Navigation.NavigateTo("/profile");

    /// <summary>
    /// Sequence numbers are fixed constants that identify source positions for Blazor's diffing.
    /// The helpers use separate ranges, 20–91 and 100–141, so they never collide with these. Inside
    /// loops the same numbers repeat on every iteration, which is expected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle receives its text as a ChildContent fragment and sets the browser tab title.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Billing History")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid py-3");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-wrap justify-content-between align-items-center gap-2 mb-3");
        builder.AddMarkupContent(7, "<div><h5 class=\"mb-1\">Billing & Subscription History</h5><p class=\"text-muted mb-0\">Latest subscription activity first.</p></div>");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToProfile));
        builder.AddContent(12, "Back to Profile");
        builder.CloseElement();
        builder.CloseElement();

        // The thin animated bar is shown only while IsBusy is true.
        if (IsBusy)
        {
            builder.AddMarkupContent(13, "<div class=\"progress mb-3\" style=\"height:4px;\"><div class=\"progress-bar progress-bar-striped progress-bar-animated w-100\"></div></div>");
        }

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "row g-3");
        // Both helpers write into this Bootstrap row, where the plan card takes 4 of 12 columns on
        // large screens and the table takes 8.
        RenderPlanCard(builder);
        RenderHistoryTable(builder);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderPlanCard(RenderTreeBuilder builder)
    {
        var details = _subscriptionDetails;
        // With no details, hasExpiry is false, so the card shows "No Expiry" and "Unlimited"
        // instead of dates.
        var hasExpiry = details?.ExpiryDate != null;

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-12 col-lg-4");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "card border-0 shadow-sm h-100");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "card-body");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "d-flex justify-content-between align-items-start mb-3");
        builder.OpenElement(28, "div");
        builder.AddMarkupContent(29, "<div class=\"text-muted small text-uppercase\">Current Plan</div>");
        builder.OpenElement(30, "h6");
        builder.AddAttribute(31, "class", "mb-1");
        builder.AddContent(32, details?.PlanName ?? "No active plan");
        builder.CloseElement();
        builder.CloseElement();
        // The status badge is left out completely when details are missing, instead of being shown
        // as "unknown".
        if (details != null)
        {
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "badge " + GetStatusBadgeClass(details.Status));
            builder.AddContent(35, details.Status ?? "unknown");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "small mb-2");
        builder.AddMarkupContent(38, "<span class=\"text-muted\">Start Date:</span> ");
        builder.OpenElement(39, "strong");
        builder.AddContent(40, FormatDate(details?.StartDate));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "small mb-2");
        builder.AddMarkupContent(43, "<span class=\"text-muted\">Expiry Date:</span> ");
        builder.OpenElement(44, "strong");
        builder.AddContent(45, hasExpiry ? FormatDate(details!.ExpiryDate) : "No Expiry");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "small mb-2");
        builder.AddMarkupContent(48, "<span class=\"text-muted\">Days Remaining:</span> ");
        builder.OpenElement(49, "strong");
        // A negative count is clamped for display: DaysRemaining -3 shows "0", while 12 shows
        // "12".
        builder.AddContent(50, hasExpiry
            ? (details!.DaysRemaining > 0 ? details.DaysRemaining.ToString() : "0")
            : "Unlimited");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "small mb-2");
        builder.AddMarkupContent(53, "<span class=\"text-muted\">Active Licenses:</span> ");
        builder.OpenElement(54, "strong");
        // When details are null the whole expression is null, and the ?? turns that into "0".
        builder.AddContent(55, details?.ActiveLicenses.ToString() ?? "0");
        builder.CloseElement();
        builder.CloseElement();

        // A scheduled plan replaces the upgrade button, so the button appears only when there are
        // no details or the scheduled name is blank.
        if (details != null && !string.IsNullOrWhiteSpace(details.ScheduledPlanName))
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "alert alert-info py-2 px-3 small mb-0 mt-2 d-flex align-items-start gap-2");
            builder.AddMarkupContent(58, "<span class=\"material-symbols-outlined\" style=\"font-size:18px\">event_upcoming</span>");
            builder.OpenElement(59, "div");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "fw-semibold");
            builder.AddContent(62, details.ScheduledPlanName);
            builder.AddContent(63, " — scheduled");
            builder.CloseElement();
            builder.OpenElement(64, "div");
            builder.AddContent(65, "Starts on ");
            builder.OpenElement(66, "strong");
            builder.AddContent(67, FormatDate(details.ScheduledStartDate));
            builder.CloseElement();
            // The price suffix is added only when the scheduled price has a value; otherwise
            // nothing follows the start date.
            builder.AddContent(68, details.ScheduledPlanPrice.HasValue
                ? $" · {FormatAmount(details.ScheduledPlanPrice.Value)}"
                : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(69, "<a href=\"/purchase/renew-or-upgrade\" class=\"btn btn-primary btn-sm w-100 mt-2\">Upgrade / Renew Plan</a>");
        }

        builder.AddMarkupContent(70, "<hr>");
        builder.AddMarkupContent(71, "<div class=\"small text-muted mb-2\">Recent invoices</div>");

        // This check covers both a null list and an empty one, and either case shows the "No
        // recent invoices available" line.
        if (details?.RecentInvoices?.Any() == true)
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "list-group list-group-flush");
            foreach (var inv in details.RecentInvoices)
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "list-group-item px-0 d-flex justify-content-between align-items-start");

                builder.OpenElement(76, "div");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "fw-semibold");
                builder.AddContent(79, inv.InvoiceNumber);
                builder.CloseElement();
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "text-muted small");
                builder.AddContent(82, inv.PlanName);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "text-end");
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "fw-semibold");
                builder.AddContent(87, FormatAmount(inv.Amount));
                builder.CloseElement();
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "text-muted small");
                builder.AddContent(90, FormatDate(inv.IssuedAt));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(91, "<div class=\"text-muted small\">No recent invoices available.</div>");
        }

        // These three closes end card-body, card and the column div opened at the top of this
        // method, in reverse order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the history table one row per item, in the order the service returned them, with no
    /// sorting done here.
    /// </summary>
    private void RenderHistoryTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "col-12 col-lg-8");
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "card border-0 shadow-sm");
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "card-body p-0");
        builder.AddMarkupContent(106, "<div class=\"d-flex justify-content-between align-items-center px-3 pt-3 pb-2\"><h6 class=\"mb-0\">Billing History</h6><span class=\"text-muted small\">Newest first</span></div>");

        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "table-responsive");
        builder.OpenElement(109, "table");
        builder.AddAttribute(110, "class", "table table-sm align-middle mb-0");
        builder.AddMarkupContent(111, "<thead class=\"table-light\"><tr><th>Date</th><th>Type</th><th>Description</th><th>Period</th><th>Status</th><th class=\"text-end\">Amount</th><th class=\"text-end\">Invoice</th></tr></thead>");

        builder.OpenElement(112, "tbody");
        // Items are emitted without keys, so Blazor matches rows by position when the list
        // changes.
        if (_history.Any())
        {
            foreach (var item in _history)
            {
                builder.OpenElement(113, "tr");

                builder.OpenElement(114, "td");
                builder.AddContent(115, FormatDate(item.Date));
                builder.CloseElement();

                builder.OpenElement(116, "td");
                builder.OpenElement(117, "span");
                // The comparison is exact and case-sensitive: only "Add-on" gets the info colour,
                // and every other type, including null, gets "bg-primary".
                builder.AddAttribute(118, "class", "badge " + (item.Type == "Add-on" ? "bg-info text-dark" : "bg-primary"));
                builder.AddContent(119, item.Type);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(120, "td");
                builder.AddAttribute(121, "class", "fw-semibold");
                builder.AddContent(122, item.Description);
                builder.CloseElement();

                builder.OpenElement(123, "td");
                builder.AddAttribute(124, "class", "text-muted small");
                builder.AddContent(125, item.PeriodText);
                builder.CloseElement();

                builder.OpenElement(126, "td");
                builder.OpenElement(127, "span");
                builder.AddAttribute(128, "class", "badge " + GetHistoryStatusBadgeClass(item.StatusLabel));
                // A blank StatusLabel is replaced by text derived from IsActive, but the badge
                // class above is still computed from the label.
                builder.AddContent(129, string.IsNullOrWhiteSpace(item.StatusLabel)
                    ? (item.IsActive ? "Active" : "Expired")
                    : item.StatusLabel);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(130, "td");
                builder.AddAttribute(131, "class", "text-end");
                builder.AddContent(132, FormatAmount(item.Amount));
                builder.CloseElement();

                builder.OpenElement(133, "td");
                builder.AddAttribute(134, "class", "text-end");
                // Rows that don't allow downloading show a dash instead of a button.
                if (item.CanDownloadInvoice)
                {
                    builder.OpenElement(135, "button");
                    builder.AddAttribute(136, "class", "btn btn-sm btn-outline-danger py-0 px-2");
                    // Blazor leaves out a boolean attribute when its value is false, so only the
                    // row whose reference matches _downloadingRef is disabled.
                    builder.AddAttribute(137, "disabled", _downloadingRef == item.PaymentReferenceId);
                    // Each lambda captures its own loop item, so each button downloads its own
                    // row's reference.
                    builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadInvoice(item.PaymentReferenceId)));
                    builder.AddMarkupContent(139, "<span class=\"material-symbols-outlined\" style=\"font-size:15px;vertical-align:middle\">download</span>");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(140, "<span class=\"text-muted small\">—</span>");
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }
        else
        {
            // colspan 7 matches the seven header cells, so the message spans the full table width.
            builder.AddMarkupContent(141, "<tr><td colspan=\"7\" class=\"text-center text-muted py-4\">No billing history found.</td></tr>");
        }
        builder.CloseElement();

        // After tbody, these closes end table, table-responsive, card-body, card and the column
        // div, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
