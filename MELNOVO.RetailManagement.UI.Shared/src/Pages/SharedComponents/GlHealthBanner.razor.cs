/*
 * Loads an accounting health summary from api/accountingreport/ViewGlHealth on initialisation and
 * shows a warning banner only when that summary exists and reports IsHealthy false. The headline
 * and a one-line summary are built from the problem counts, and a Details button toggles a list of
 * individual items. When retryable problems exist, "Retry now" posts to RetryGlPostings, reports
 * how many repairs began, waits, reloads the summary and raises OnRetried. A parent holding a
 * reference can call RefreshAsync to reload the banner on demand. Failures while loading simply
 * hide the banner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    // Warns when accounting entries need attention.
    // Hidden entirely when there is nothing to report.
    public class GlHealthBanner : BaseComponent
    {
        [Inject] private IAPIService ApiService { get; set; } = null!;
        /// <summary>
        /// Raised only after a successful retry, once the banner has reloaded its own summary.
        /// </summary>
        [Parameter] public EventCallback OnRetried { get; set; }

        /// <summary>
        /// Null after a failed or unsuccessful load as well as before the first one; in every such
        /// case the banner renders nothing.
        /// </summary>
        private GlHealthSummary? _health;
        private bool _expanded;
        /// <summary>
        /// While true, the Retry button is disabled and reads "Retrying…".
        /// </summary>
        private bool _retrying;

        /// <summary>
        /// NeedsReviewCount is left out, so a banner with only items needing review offers Details
        /// but no Retry.
        /// </summary>
        private bool CanRetry => _health != null
            && (_health.QueuedCount + _health.MissingCount + _health.DuplicateCount
                + _health.StaleCount + _health.OrphanCount) > 0;

        private string Headline
        {
            get
            {
                // Headline and Summary assume _health is set; they are read only after
                // BuildRenderTree's early return has ruled out null. The wording switches to
                // singular when TotalProblems is exactly 1.
                if (_health!.TotalProblems == 1) return "1 accounting entry needs attention";
                return $"{_health.TotalProblems} accounting entries need attention";
            }
        }

        // "42 waiting to be posted · 3 with no accounting entry"
        private string Summary
        {
            get
            {
                // Parts follow a fixed order and appear only for positive counts. For example,
                // Queued 42 and Missing 3 give "42 waiting to be posted (retried automatically) ·
                // 3 with no accounting entry. Figures below may be incomplete until these are
                // fixed."
                var parts = new List<string>();
                if (_health!.QueuedCount > 0)
                    parts.Add($"{_health.QueuedCount} waiting to be posted (retried automatically)");
                if (_health.NeedsReviewCount > 0) parts.Add($"{_health.NeedsReviewCount} need your review");
                if (_health.MissingCount > 0) parts.Add($"{_health.MissingCount} with no accounting entry");
                if (_health.DuplicateCount > 0) parts.Add($"{_health.DuplicateCount} counted twice");
                if (_health.StaleCount > 0) parts.Add($"{_health.StaleCount} cancelled but still counted");
                if (_health.OrphanCount > 0) parts.Add($"{_health.OrphanCount} for deleted records");
                return string.Join(" · ", parts) + ". Figures below may be incomplete until these are fixed.";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The pattern fails both for null and for a healthy summary, so either case renders
            // nothing at all.
            if (_health is not { IsHealthy: false })
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-warning gl-health-banner mb-2 py-2 px-3");
            // role="status" lets assistive technology announce the banner politely when it
            // appears.
            builder.AddAttribute(2, "role", "status");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-wrap align-items-center gap-2");
            builder.AddMarkupContent(5, "<span class=\"material-symbols-outlined flex-shrink-0\" aria-hidden=\"true\">rule</span>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex-grow-1 min-w-0");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "fw-semibold");
            builder.AddContent(10, Headline);
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "small");
            builder.AddContent(13, Summary);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex gap-1 flex-shrink-0");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "btn btn-sm btn-outline-secondary");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDetails));
            builder.AddContent(20, _expanded ? "Hide" : "Details");
            builder.CloseElement();
            if (CanRetry)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "class", "btn btn-sm btn-warning");
                // The button is disabled while a request runs, so a second click cannot start
                // another one.
                builder.AddAttribute(24, "disabled", _retrying);
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                builder.AddContent(26, _retrying ? "Retrying…" : "Retry now");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            if (_expanded)
            {
                builder.OpenElement(27, "ul");
                builder.AddAttribute(28, "class", "list-unstyled small mt-2 mb-0 gl-health-list");
                // Items may hold fewer entries than TotalProblems; the note after the list covers
                // that case.
                foreach (var item in _health.Items)
                {
                    builder.OpenElement(29, "li");
                    builder.AddAttribute(30, "class", "d-flex justify-content-between gap-2 py-1 border-top");

                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "min-w-0 text-truncate");
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "fw-medium");
                    builder.AddContent(35, SourceLabel(item.SourceType));
                    builder.CloseElement();
                    // The reference is added after a non-breaking space only when it is not blank.
                    if (!string.IsNullOrWhiteSpace(item.Reference))
                    {
                        builder.OpenElement(36, "span");
                        builder.AddContent(37, "\u00A0");
                        builder.AddContent(38, item.Reference);
                        builder.CloseElement();
                    }
                    if (item.DocumentDate.HasValue)
                    {
                        builder.OpenElement(39, "span");
                        builder.AddAttribute(40, "class", "text-muted");
                        builder.AddMarkupContent(41, " · ");
                        // Uses the current culture's month abbreviation, since no culture is
                        // passed.
                        builder.AddContent(42, item.DocumentDate.Value.ToString("dd MMM yyyy"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "text-end flex-shrink-0");
                    // A zero amount is left out; only the problem badge shows.
                    if (item.Amount != 0)
                    {
                        builder.OpenElement(45, "span");
                        builder.AddAttribute(46, "class", "me-2");
                        builder.AddContent(47, FormatAmount(item.Amount));
                        builder.CloseElement();
                    }
                    builder.OpenElement(48, "span");
                    builder.AddAttribute(49, "class", "badge text-bg-light border");
                    builder.AddContent(50, ProblemLabel(item.Problem));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                // For example, 120 problems with 50 items loaded shows "Showing the first 50 of
                // 120."
                if (_health.TotalProblems > _health.Items.Count)
                {
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "small text-muted mt-1");
                    builder.AddContent(53, "Showing the first ");
                    builder.AddContent(54, _health.Items.Count);
                    builder.AddContent(55, " of ");
                    builder.AddContent(56, _health.TotalProblems);
                    builder.AddContent(57, ".");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The summary loads once here; after that it changes only through RefreshAsync or a retry.
        /// </summary>
        protected override async Task OnInitializedAsync() => await LoadAsync();

        public async Task RefreshAsync()
        {
            await LoadAsync();
            // Called from outside Blazor's event handling, the component would not re-render by
            // itself, so it asks explicitly.
            StateHasChanged();
        }

        private async Task LoadAsync()
        {
            try
            {
                var response = await ApiService.GetAsync<ResponseModel<GlHealthSummary>>(
                    "api/accountingreport/ViewGlHealth");
                // An unsuccessful response hides the banner rather than showing an error.
                _health = response?.IsSuccess == true ? response.Data : null;
            }
            catch
            {
                _health = null;
            }
        }

        /// <summary>
        /// Only shows or hides items already loaded; no request is made.
        /// </summary>
        private void ToggleDetails() => _expanded = !_expanded;

        private async Task RetryAsync()
        {
            _retrying = true;
            try
            {
                var response = await ApiService.PostAsync<ResponseModel<GlRepairQueueResult>>(
                    "api/accountingreport/RetryGlPostings", new { });

                if (response?.IsSuccess == true)
                {
                    // Sums repairs newly queued and those already waiting, counting null Data as
                    // 0. A total of zero points the user to Details instead.
                    var started = (response.Data?.Queued ?? 0) + (response.Data?.AlreadyWaiting ?? 0);
                    ShowSuccess(started > 0
                        ? $"{started} repair(s) started — the books update within a minute."
                        : "Nothing could be repaired automatically — see Details.", 3000);

                    // After a 2.5 second pause the summary is re-read, and only then is OnRetried
                    // raised, so the banner is already updated when the parent hears of it.
                    await Task.Delay(2500);
                    await LoadAsync();
                    await OnRetried.InvokeAsync();
                }
                else
                {
                    ShowError(response?.Message ?? "Could not start the repair.", 2500);
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to the message shown to the user.
                ShowError("Could not start the repair: " + ex.Message, 2500);
            }
            finally
            {
                // Resets on every path, so the button becomes usable again even after a failure.
                _retrying = false;
            }
        }

        /// <summary>
        /// Unknown source types are shown as the raw string.
        /// </summary>
        private static string SourceLabel(string type) => type switch
        {
            "Sales" => "Sale",
            "Purchase" => "Purchase",
            "Expense" => "Expense",
            "SalesPayment" => "Customer payment",
            "PurchasePayment" => "Supplier payment",
            _ => type,
        };

        /// <summary>
        /// Unknown problem codes pass through unchanged, so new server codes still display.
        /// </summary>
        private static string ProblemLabel(string problem) => problem switch
        {
            "Queued" => "Waiting to be posted",
            "NeedsReview" => "Needs review",
            "MissingEntry" => "No accounting entry",
            "DuplicateEntry" => "Counted twice",
            "StaleEntry" => "Cancelled but counted",
            "OrphanEntry" => "Record deleted",
            _ => problem,
        };
    }
}
