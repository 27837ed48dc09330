/*
 * Shows the outcome of a purchase identified by a "reference" value in the page's query string.
 * OnInitializedAsync reads the reference and runs PollAsync, which asks the purchase-status
 * endpoint every 5 seconds until the status is "completed" or "failed" or 36 attempts have passed.
 * The shared _state field decides which of four views BuildRenderTree emits, and each change to it
 * is followed by StateHasChanged. On completion the subscription state is reset and a new auth
 * token is fetched and stored. From the success view the invoice PDF can be downloaded through a
 * JavaScript module, and the retry buttons run the same polling loop again.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Subscription
{
    /// <summary>
    /// Only authenticated users can open the page, at /purchase/return, and the reference it checks
    /// is expected as ?reference=... in that URL.
    /// </summary>
    [Authorize]
    [Route("/purchase/return")]
    public class PurchaseReturn : BaseComponent
    {
        /// <summary>
        /// Used only after a completed status, to reset the subscription state before the token
        /// refresh.
        /// </summary>
        [Inject] private SubscriptionStateService SubscriptionState { get; set; } = null!;
        /// <summary>
        /// Checked at runtime for the custom provider type, so the new token can be pushed into the
        /// current authentication state without a reload.
        /// </summary>
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
        [Inject] private IStorageService StorageService { get; set; } = null!;
        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        /// <summary>
        /// Every server call here goes through this service: the status poll, the token refresh and
        /// the invoice download.
        /// </summary>
        [Inject] private IAPIService ApiService { get; set; } = null!;

        /// <summary>
        /// Pending is the first member, so its value is 0 and it is the default of _state. Until
        /// OnInitializedAsync sets something else, the page renders the pending view.
        /// </summary>
        private enum State { Pending, Completed, Failed, TimedOut }

        /// <summary>
        /// Written only by OnInitializedAsync and PollAsync. BuildRenderTree reads it to choose the
        /// view and the page title.
        /// </summary>
        private State _state;
        /// <summary>
        /// Raw query value, or null when the parameter is absent. It is escaped each time it is put
        /// into a request URL and is rendered as text in the success card.
        /// </summary>
        private string? _reference;
        /// <summary>
        /// True while DownloadInvoice runs. It disables the invoice button and swaps its icon for a
        /// spinner; the finally block clears it even on error.
        /// </summary>
        private bool _downloadBusy;

        // Poll every 5 s for up to 3 min (36 attempts)
        private const int MaxAttempts = 36;
        /// <summary>
        /// Passed to Task.Delay as milliseconds. The three minutes count only these waits, so time
        /// spent on each request adds to the real total.
        /// </summary>
        private const int IntervalMs = 5000;

        /// <summary>
        /// Hand-written render tree. Each sequence number must stay unique and fixed at its source
        /// position, because Blazor diffs renders by these numbers; reusing or renumbering them
        /// across branches can make the diff patch the wrong nodes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title text follows _state. It reads "Payment Successful" only in Completed;
            // Failed and TimedOut keep the processing title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddContent(2, _state == State.Completed ? "Payment Successful" : "Processing Payment")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pr-page");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "pr-card");

            // A four-way branch on _state. Exactly one section is written inside the pr-card div,
            // and the final else covers TimedOut, the only remaining value.
            if (_state == State.Pending)
            {
                // The pending view is one static markup block. Its step list and progress bar are
                // fixed CSS animations and do not reflect the real poll progress.
                builder.AddMarkupContent(8,
                    "<div class=\"pr-section pr-pending\"><div class=\"pr-pulse-ring\"><span class=\"material-symbols-outlined pr-icon-center\">payments</span></div>\r\n" +
                    "                <h2 class=\"pr-title\">Confirming your payment…</h2>\r\n" +
                    "                <p class=\"pr-desc\">Please wait while we verify your transaction. This usually takes a few seconds.</p>\r\n" +
                    "                <div class=\"pr-progress\"><div class=\"pr-progress-bar\"></div></div>\r\n" +
                    "                <div class=\"pr-steps\"><div class=\"pr-step done\"><span class=\"material-symbols-outlined\">check_circle</span> Payment captured</div>\r\n" +
                    "                    <div class=\"pr-step active\"><span class=\"material-symbols-outlined\">sync</span> Verifying with bank</div>\r\n" +
                    "                    <div class=\"pr-step\"><span class=\"material-symbols-outlined\">inventory</span> Activating plan</div></div></div>");
            }
            else if (_state == State.Completed)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "pr-section pr-success");
                builder.AddMarkupContent(11, "<div class=\"pr-icon-wrap pr-icon-success\"><span class=\"material-symbols-outlined\" style=\"font-size:48px;color:#16a34a\">check_circle</span></div>\r\n                ");
                builder.AddMarkupContent(12, "<h2 class=\"pr-title\" style=\"color:#111827\">Payment Successful!</h2>\r\n                ");
                builder.AddMarkupContent(13, "<p class=\"pr-desc\">Your subscription has been activated. You're all set to continue using ValleRia.</p>\r\n\r\n                ");

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "pr-success-card");
                builder.AddMarkupContent(16,
                    "<div class=\"pr-success-row\"><span class=\"material-symbols-outlined\" style=\"color:#16a34a;font-size:18px\">verified</span>\r\n" +
                    "                        <span>Subscription is <strong>Active</strong></span></div>");
                // The reference row is added only for a non-blank reference, so an empty query
                // value produces no empty "Reference:" line.
                if (!string.IsNullOrWhiteSpace(_reference))
                {
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "pr-success-row");
                    builder.AddMarkupContent(19, "<span class=\"material-symbols-outlined\" style=\"color:#6366f1;font-size:18px\">receipt_long</span>\r\n                            ");
                    builder.OpenElement(20, "span");
                    builder.AddContent(21, "Reference: ");
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "pr-ref");
                    // AddContent writes the query value as a text node, not as markup. Unlike the
                    // AddMarkupContent blocks, any angle brackets in the URL show up as literal
                    // characters.
                    builder.AddContent(24, _reference);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.AddMarkupContent(25,
                    "<div class=\"pr-success-row\"><span class=\"material-symbols-outlined\" style=\"color:#0ea5e9;font-size:18px\">mail</span>\r\n" +
                    "                        <span>GST invoice sent to your registered email</span></div>");
                builder.CloseElement();
                builder.AddMarkupContent(26, "\r\n\r\n                ");

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "pr-actions");

                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "btn pr-btn-invoice");
                // Creating the callback with this as receiver makes Blazor re-render the component
                // after DownloadInvoice. Because the handler is async, a render also happens at
                // its first incomplete await, so the busy state shows during the request.
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadInvoice));
                // Blazor leaves out a boolean attribute whose value is false, so the button is
                // disabled only while _downloadBusy is true.
                builder.AddAttribute(32, "disabled", _downloadBusy);
                // Spinner and download icon use different sequence numbers (33 and 34), so the
                // diff sees them as distinct nodes when the busy flag flips.
                if (_downloadBusy)
                    builder.AddMarkupContent(33, "<span class=\"spinner-border spinner-border-sm me-1\"></span>");
                else
                    builder.AddMarkupContent(34, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;margin-right:4px\">download</span>");
                builder.AddMarkupContent(35, "                        Download Invoice\r\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n                    ");

                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "class", "btn pr-btn-continue");
                // Continue and both Back to App buttons share GoHome, which reloads the whole app
                // at the root.
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoHome));
                builder.AddMarkupContent(40,
                    "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;margin-right:4px\">arrow_forward</span>\r\n" +
                    "                        Continue to App\r\n                    ");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_state == State.Failed)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "pr-section pr-failed");
                builder.AddMarkupContent(43, "<div class=\"pr-icon-wrap pr-icon-failed\"><span class=\"material-symbols-outlined\" style=\"font-size:48px;color:#e8272f\">cancel</span></div>\r\n                ");
                builder.AddMarkupContent(44, "<h2 class=\"pr-title\" style=\"color:#111827\">Payment Not Confirmed</h2>\r\n                ");
                // Failed is reached either when the server returns "failed" or when
                // OnInitializedAsync finds no reference, so this text covers both cases.
                builder.AddMarkupContent(45, "<p class=\"pr-desc\">We could not verify your payment at this time. If you were charged, your plan will be activated automatically within a few minutes.</p>\r\n\r\n                ");
                builder.AddMarkupContent(46,
                    "<div class=\"pr-info-card pr-info-warning\"><span class=\"material-symbols-outlined\" style=\"color:#d97706;font-size:18px;flex-shrink:0\">info</span>\r\n" +
                    "                    <span>If money was deducted from your account, please wait 5–10 minutes and refresh. If the issue persists, contact our support team with your payment reference.</span></div>\r\n\r\n                ");

                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "pr-actions");

                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "class", "btn pr-btn-retry");
                // Check Again restarts polling from attempt zero. PollAsync sets Pending and
                // renders right away, which removes these buttons while the new loop runs.
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryPoll));
                builder.AddMarkupContent(52,
                    "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;margin-right:4px\">refresh</span>\r\n" +
                    "                        Check Again\r\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(53, "\r\n                    ");

                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "class", "btn pr-btn-outline");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoHome));
                builder.AddContent(57, "Back to App");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // TimedOut is set only after PollAsync uses up all attempts without a "completed"
                // or "failed" status.
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "pr-section pr-timedout");
                builder.AddMarkupContent(60, "<div class=\"pr-icon-wrap pr-icon-warning\"><span class=\"material-symbols-outlined\" style=\"font-size:48px;color:#d97706\">hourglass_top</span></div>\r\n                ");
                builder.AddMarkupContent(61, "<h2 class=\"pr-title\" style=\"color:#111827\">Still Processing…</h2>\r\n                ");
                builder.AddMarkupContent(62, "<p class=\"pr-desc\">Your payment is taking longer than expected. It will be applied automatically once the bank confirms.</p>\r\n\r\n                ");
                builder.AddMarkupContent(63,
                    "<div class=\"pr-info-card pr-info-info\"><span class=\"material-symbols-outlined\" style=\"color:#0ea5e9;font-size:18px;flex-shrink:0\">schedule</span>\r\n" +
                    "                    <span>This can occasionally take up to 10 minutes depending on your bank. You'll see the update reflected in your subscription dashboard.</span></div>\r\n\r\n                ");

                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "pr-actions");

                builder.OpenElement(66, "button");
                builder.AddAttribute(67, "class", "btn pr-btn-retry");
                // Same handler as in the failed view: another full cycle of up to 36 attempts.
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryPoll));
                builder.AddMarkupContent(69,
                    "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;margin-right:4px\">refresh</span>\r\n" +
                    "                        Check Again\r\n                    ");
                builder.CloseElement();
                builder.AddMarkupContent(70, "\r\n                    ");

                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "class", "btn pr-btn-outline");
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoHome));
                builder.AddContent(74, "Back to App");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(75, "\r\n\r\n    ");
            // The logo is loaded from the shared library's static assets under the _content path,
            // so it resolves wherever this library is referenced.
            builder.AddMarkupContent(76, "<div class=\"pr-footer\"><img src=\"_content/MELNOVO.RetailManagement.UI.Shared/valleria-logo.png\" alt=\"ValleRia\" style=\"height:28px;opacity:.6\"></div>");
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n\r\n");

            // The stylesheet is a raw string literal written into the component output on every
            // render. Its pr- class names match the markup above, and the max-width 480px rule
            // stacks the action buttons on narrow screens.
            builder.AddMarkupContent(78, """
                <style>
                    .pr-page {
                        background: linear-gradient(135deg, #fafafa 0%, #f3f4f6 100%);
                        display: flex;
                        flex-direction: column;
                        align-items: center;
                        justify-content: center;
                        padding:14px 14px;
                    }

                    .pr-card {
                        background: #fff;
                        border-radius: 20px;
                        box-shadow: 0 8px 40px rgba(0,0,0,0.1);
                        width: 100%;
                        max-width: 520px;
                        overflow: hidden;
                    }

                    .pr-section {
                        padding: 40px 32px 32px;
                        text-align: center;
                    }

                    /* Pending — pulse animation */
                    .pr-pulse-ring {
                        width: 80px;
                        height: 80px;
                        border-radius: 50%;
                        background: #fff5f5;
                        border: 3px solid #e8272f;
                        display: flex;
                        align-items: center;
                        justify-content: center;
                        margin: 0 auto 24px;
                        animation: pr-pulse 1.6s ease-in-out infinite;
                    }

                    .pr-icon-center {
                        font-size: 36px;
                        color: #e8272f;
                    }

                    @keyframes pr-pulse {
                        0%, 100% { transform: scale(1); opacity: 1; }
                        50% { transform: scale(1.08); opacity: 0.8; }
                    }

                    .pr-progress {
                        height: 4px;
                        background: #f3f4f6;
                        border-radius: 2px;
                        margin: 20px 0 16px;
                        overflow: hidden;
                    }

                    .pr-progress-bar {
                        height: 100%;
                        width: 40%;
                        background: linear-gradient(90deg, #e8272f, #f87171);
                        border-radius: 2px;
                        animation: pr-slide 1.8s ease-in-out infinite;
                    }

                    @keyframes pr-slide {
                        0% { transform: translateX(-100%); }
                        100% { transform: translateX(350%); }
                    }

                    .pr-steps {
                        display: flex;
                        flex-direction: column;
                        gap: 6px;
                        text-align: left;
                        margin-top: 4px;
                    }

                    .pr-step {
                        display: flex;
                        align-items: center;
                        gap: 8px;
                        font-size: 13px;
                        color: #9ca3af;
                        padding: 6px 12px;
                        border-radius: 8px;
                    }

                    .pr-step .material-symbols-outlined { font-size: 16px; }

                    .pr-step.done {
                        color: #16a34a;
                        background: #f0fdf4;
                    }

                    .pr-step.done .material-symbols-outlined { color: #16a34a; }

                    .pr-step.active {
                        color: #e8272f;
                        background: #fff5f5;
                        font-weight: 600;
                    }

                    .pr-step.active .material-symbols-outlined {
                        color: #e8272f;
                        animation: pr-spin 1s linear infinite;
                    }

                    @keyframes pr-spin { to { transform: rotate(360deg); } }

                    /* Icon wrappers */
                    .pr-icon-wrap {
                        width: 80px;
                        height: 80px;
                        border-radius: 50%;
                        display: flex;
                        align-items: center;
                        justify-content: center;
                        margin: 0 auto 24px;
                    }

                    .pr-icon-success { background: #f0fdf4; }
                    .pr-icon-failed { background: #fff1f2; }
                    .pr-icon-warning { background: #fffbeb; }

                    /* Typography */
                    .pr-title {
                        font-size: 22px;
                        font-weight: 800;
                        margin-bottom: 10px;
                        color: #111827;
                    }

                    .pr-desc {
                        font-size: 14px;
                        color: #6b7280;
                        line-height: 1.6;
                        margin-bottom: 24px;
                    }

                    /* Success card */
                    .pr-success-card {
                        background: #f0fdf4;
                        border: 1.5px solid #bbf7d0;
                        border-radius: 12px;
                        padding: 16px;
                        text-align: left;
                        margin-bottom: 24px;
                        display: flex;
                        flex-direction: column;
                        gap: 10px;
                    }

                    .pr-success-row {
                        display: flex;
                        align-items: center;
                        gap: 10px;
                        font-size: 13px;
                        color: #374151;
                    }

                    .pr-ref {
                        font-family: monospace;
                        font-size: 12px;
                        background: #e5e7eb;
                        padding: 1px 6px;
                        border-radius: 4px;
                        color: #111827;
                    }

                    /* Info cards */
                    .pr-info-card {
                        border-radius: 10px;
                        padding: 14px;
                        text-align: left;
                        display: flex;
                        align-items: flex-start;
                        gap: 10px;
                        font-size: 13px;
                        color: #374151;
                        line-height: 1.5;
                        margin-bottom: 24px;
                    }

                    .pr-info-warning { background: #fffbeb; border: 1.5px solid #fde68a; }
                    .pr-info-info { background: #f0f9ff; border: 1.5px solid #bae6fd; }

                    /* Action buttons */
                    .pr-actions {
                        display: flex;
                        gap: 10px;
                        justify-content: center;
                        flex-wrap: wrap;
                    }

                    .pr-btn-invoice {
                        background: #fff;
                        color: #374151;
                        border: 1.5px solid #d1d5db;
                        border-radius: 10px;
                        font-size: 13px;
                        font-weight: 600;
                        padding: 10px 20px;
                        display: flex;
                        align-items: center;
                        transition: all 0.15s;
                    }

                    .pr-btn-invoice:hover { border-color: #9ca3af; background: #f9fafb; }

                    .pr-btn-continue {
                        background: #e8272f;
                        color: #fff;
                        border: none;
                        border-radius: 10px;
                        font-size: 13px;
                        font-weight: 700;
                        padding: 10px 24px;
                        display: flex;
                        align-items: center;
                        transition: background 0.15s;
                    }

                    .pr-btn-continue:hover { background: #c0202a; }

                    .pr-btn-retry {
                        background: #6366f1;
                        color: #fff;
                        border: none;
                        border-radius: 10px;
                        font-size: 13px;
                        font-weight: 700;
                        padding: 10px 20px;
                        display: flex;
                        align-items: center;
                        transition: background 0.15s;
                    }

                    .pr-btn-retry:hover { background: #4f46e5; }

                    .pr-btn-outline {
                        background: #fff;
                        color: #6b7280;
                        border: 1.5px solid #d1d5db;
                        border-radius: 10px;
                        font-size: 13px;
                        font-weight: 600;
                        padding: 10px 20px;
                        transition: all 0.15s;
                    }

                    .pr-btn-outline:hover { border-color: #9ca3af; color: #374151; }

                    /* Footer */
                    .pr-footer {
                        display: flex;
                        align-items: center;
                        justify-content: center;
                        gap: 10px;
                        margin-top: 20px;
                        font-size: 11px;
                        color: #9ca3af;
                    }

                    @media (max-width: 480px) {
                        .pr-section { padding: 28px 20px 24px; }
                        .pr-title { font-size: 19px; }
                        .pr-actions { flex-direction: column; align-items: stretch; }
                        .pr-btn-invoice, .pr-btn-continue, .pr-btn-retry, .pr-btn-outline {
                            justify-content: center;
                        }
                    }
                </style>
                """);
        }

        /// <summary>
        /// Runs once when the component is created. Because it awaits PollAsync, initialization can
        /// last up to about three minutes, and the page updates in the meantime through the
        /// StateHasChanged calls inside the loop.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Converts the current URI into a Uri object so its Query part can be parsed.
            var uri = Navigation.ToAbsoluteUri(Navigation.Uri);
            // ParseQuery handles the leading "?" and URL-decoding and returns a dictionary of
            // StringValues keyed by parameter name.
            var query = QueryHelpers.ParseQuery(uri.Query);

            // StringValues.ToString joins repeated keys with commas. For example,
            // "?reference=a&reference=b" gives "a,b", and that whole string is then sent as the
            // reference.
            if (query.TryGetValue("reference", out var refVal))
                _reference = refVal.ToString();

            // No reference at all → cannot verify
            if (string.IsNullOrWhiteSpace(_reference))
            {
                // Without a reference there is nothing to ask the server about. The page goes
                // straight to the failed view, and no request is made.
                _state = State.Failed;
                return;
            }

            // Reached only with a non-blank reference, which PollAsync needs for its request URL.
            await PollAsync();
        }

        /// <summary>
        /// Requests the status up to MaxAttempts times. It returns early on "completed" or "failed"
        /// and otherwise ends in TimedOut. Both OnInitializedAsync and RetryPoll use it.
        /// </summary>
        private async Task PollAsync()
        {
            // Resetting to Pending matters on retry, when _state is still Failed or TimedOut. The
            // immediate StateHasChanged shows the spinner before the first request.
            _state = State.Pending;
            StateHasChanged();

            // Every pass counts toward the limit, including passes where the request threw, so 36
            // network errors in a row also end in TimedOut.
            for (int attempt = 0; attempt < MaxAttempts; attempt++)
            {
                try
                {
                    // EscapeDataString percent-encodes the reference for the URL. For example, "ab
                    // c&d" becomes "ab%20c%26d", which keeps the & from splitting off a new
                    // parameter.
                    var response = await ApiService.GetAsync<ResponseModel<PurchaseStatusResponseDto>>(
                        $"api/inapppurchase/PurchaseStatus?reference={Uri.EscapeDataString(_reference!)}");

                    // A null response or null Data gives a null status. That matches neither check
                    // below, so the loop keeps polling.
                    var status = response?.Data?.Status;

                    // The comparison is ordinal and case-sensitive, so "Completed" or "COMPLETED"
                    // would be treated like pending.
                    if (status == "completed")
                    {
                        SubscriptionState.ResetExpired();
                        // The token refresh is awaited before the state switch, so the success
                        // view appears only after the refresh has finished or failed silently.
                        await RefreshPlanTokenAsync();
                        _state = State.Completed;
                        StateHasChanged();
                        return;
                    }

                    // A "failed" status ends polling at once, without the subscription reset or
                    // token refresh.
                    if (status == "failed")
                    {
                        _state = State.Failed;
                        StateHasChanged();
                        return;
                    }
                    // "pending" → keep polling
                }
                catch
                {
                    // network hiccup — keep polling
                }

                // The wait follows every attempt that did not return, including the last one. So
                // after the 36th request there is one more 5000 ms pause before the timed-out view
                // appears.
                await Task.Delay(IntervalMs);
            }

            // Reached only when no attempt returned "completed" or "failed".
            _state = State.TimedOut;
            StateHasChanged();
        }

        /// <summary>
        /// Awaits the whole polling loop, so the click handler stays active until polling ends.
        /// </summary>
        private async Task RetryPoll() => await PollAsync();

        /// <summary>
        /// Gets a new token after a completed purchase so that later requests carry the updated
        /// plan. Any failure is swallowed, so the success view still appears.
        /// </summary>
        private async Task RefreshPlanTokenAsync()
        {
            try
            {
                // The request body is an empty anonymous object, serialized as {}.
                var response = await ApiService.PostAsync<APIResponseDTO<string>>(
                    "api/auth/RefreshToken", new { });

                // The token is stored only when the response is marked successful and its Data is
                // non-blank. A failed or empty response leaves the current token untouched.
                if (response?.IsSuccess == true && !string.IsNullOrWhiteSpace(response.Data))
                {
                    // The token is saved before notifying the provider, so storage holds it by the
                    // time the authentication state changes.
                    await StorageService.SaveTokenAsync(response.Data);
                    // Only the custom provider type is notified. With any other provider the token
                    // is stored but the current authentication state is not told about it.
                    if (AuthStateProvider is CustomAuthenticationStateProvider custom)
                        custom.NotifyUserAuthentication(response.Data);
                }
            }
            catch
            {
                // Non-fatal.
            }
        }

        /// <summary>
        /// forceLoad bypasses client-side routing and loads the root from the server, so the app
        /// starts fresh with the stored token.
        /// </summary>
        private void GoHome() => Navigation.NavigateTo("/", forceLoad: true);

        /// <summary>
        /// Fetches the invoice PDF for the current reference and passes it to a JavaScript helper
        /// as base64. Every outcome is reported through ShowError or the download itself.
        /// </summary>
        private async Task DownloadInvoice()
        {
            // With no reference the method returns silently: no request, no error, and the busy
            // flag stays false.
            if (string.IsNullOrWhiteSpace(_reference)) return;
            _downloadBusy = true;
            try
            {
                var pdfBytes = await ApiService.GetBytesAsync(
                    $"api/inapppurchase/DownloadInvoice?reference={Uri.EscapeDataString(_reference)}");

                // A null or empty byte array is taken as "not generated yet" rather than as an
                // error, and gets its own message.
                if (pdfBytes is null || pdfBytes.Length == 0)
                {
                    ShowError("Invoice is not available yet. Please try again shortly.", 2500);
                    return;
                }

                // The module is loaded with a dynamic JavaScript import from the shared library's
                // static assets, once per click.
                var module = await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/MELNOVO.RetailManagement.UI.Shared/js/fileDownload.js");
                // The bytes are sent as a base64 string together with a fixed file name, which the
                // helper uses for the saved file.
                await module.InvokeVoidAsync("downloadPdfFromBase64",
                    Convert.ToBase64String(pdfBytes), "ValleRia-Invoice.pdf");
            }
            catch (Exception ex)
            {
                // Any failure is shown with the exception text appended, covering the request, the
                // module import and the JavaScript call.
                ShowError("Could not download invoice: " + ex.Message, 2500);
            }
            finally
            {
                // Runs on every path, including the early return for an empty PDF, so the button
                // is always re-enabled when the handler ends.
                _downloadBusy = false;
            }
        }
    }
}
