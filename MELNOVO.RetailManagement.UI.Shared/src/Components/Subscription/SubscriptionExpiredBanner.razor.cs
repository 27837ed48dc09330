/*
 * Shows a banner with a Renew button and a close button when the cascaded "SubscriptionExpired"
 * value is true. Renew navigates client-side to the renewal route. Close only sets a local flag
 * that hides the banner, and OnParametersSet clears that flag whenever parameters are set while
 * the subscription is still expired, so the banner comes back. The banner's CSS is emitted as an
 * inline style block after it, so those rules exist in the page only while the banner is shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Layout;

namespace MELNOVO.RetailManagement.UI.Shared.Components.Subscription;

public class SubscriptionExpiredBanner : BaseComponent
{
    private const string IconMarkup =
        "<div class=\"sub-exp-icon\"><span class=\"material-symbols-outlined\">lock</span></div>\r\n    ";

    private const string BodyMarkup =
        "<div class=\"sub-exp-body\"><div class=\"sub-exp-title\">Subscription Expired</div>\r\n        <div class=\"sub-exp-desc\">Your plan has ended. Renew to unlock full access and keep your data safe.</div></div>\r\n    ";

    private const string RenewButtonContent =
        "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;margin-right:4px\">rocket_launch</span>\r\n            Renew Now\r\n        ";

    private const string DismissButtonContent =
        "<span class=\"material-symbols-outlined\" style=\"font-size:18px\">close</span>";

    /// <summary>
    /// Under 480px the banner wraps and the actions take a full-width row aligned to the right.
    /// </summary>
    private const string BannerStyles =
        "<style>\r\n    .sub-exp-banner {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 12px;\r\n        background: #fff1f2;\r\n        border: 1.5px solid #fecdd3;\r\n        border-radius: 12px;\r\n        padding: 14px 16px;\r\n        margin-bottom: 12px;\r\n    }\r\n\r\n    .sub-exp-icon {\r\n        width: 40px;\r\n        height: 40px;\r\n        border-radius: 50%;\r\n        background: #ffe4e6;\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    .sub-exp-icon .material-symbols-outlined {\r\n        font-size: 20px;\r\n        color: #e8272f;\r\n    }\r\n\r\n    .sub-exp-body {\r\n        flex: 1;\r\n        min-width: 0;\r\n    }\r\n\r\n    .sub-exp-title {\r\n        font-weight: 700;\r\n        font-size: 14px;\r\n        color: #991b1b;\r\n        line-height: 1.3;\r\n    }\r\n\r\n    .sub-exp-desc {\r\n        font-size: 12px;\r\n        color: #7f1d1d;\r\n        margin-top: 2px;\r\n        line-height: 1.4;\r\n    }\r\n\r\n    .sub-exp-actions {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 6px;\r\n        flex-shrink: 0;\r\n    }\r\n\r\n    .sub-exp-renew {\r\n        background: #e8272f;\r\n        color: #fff;\r\n        font-weight: 700;\r\n        font-size: 13px;\r\n        padding: 8px 16px;\r\n        border-radius: 8px;\r\n        border: none;\r\n        white-space: nowrap;\r\n        display: flex;\r\n        align-items: center;\r\n        transition: background 0.15s;\r\n    }\r\n\r\n    .sub-exp-renew:hover { background: #c0202a; }\r\n\r\n    .sub-exp-dismiss {\r\n        background: transparent;\r\n        border: none;\r\n        color: #9ca3af;\r\n        padding: 4px;\r\n        display: flex;\r\n        align-items: center;\r\n        transition: color 0.15s;\r\n    }\r\n\r\n    .sub-exp-dismiss:hover { color: #374151; }\r\n\r\n    @media (max-width: 480px) {\r\n        .sub-exp-banner { flex-wrap: wrap; }\r\n        .sub-exp-actions { width: 100%; justify-content: flex-end; }\r\n    }\r\n</style>";

    /// <summary>
    /// Matched by name, so an ancestor must cascade a bool under exactly "SubscriptionExpired";
    /// with no such value it stays false and nothing renders.
    /// </summary>
    [CascadingParameter(Name = "SubscriptionExpired")]
    private bool SubscriptionExpired { get; set; }

    [CascadingParameter(Name = "AppShellRef")]
    private AppShell? AppShellRef { get; set; }

    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Kept only in this component instance; a new instance starts undismissed.
    /// </summary>
    private bool _dismissed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Example: with expired true and _dismissed false the banner renders; after a close click,
        // _dismissed is true and the tree is empty until OnParametersSet clears it.
        if (!SubscriptionExpired || _dismissed)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sub-exp-banner");
        builder.AddMarkupContent(2, IconMarkup);
        builder.AddMarkupContent(3, BodyMarkup);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sub-exp-actions");

        // Both buttons use EventCallback, so Blazor re-renders this component after each handler
        // runs; that re-render is how Dismiss takes effect.
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "btn sub-exp-renew");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Renew));
        builder.AddMarkupContent(9, RenewButtonContent);
        builder.CloseElement();

        // Whitespace markup between the two buttons, matching the spacing of the surrounding
        // markup strings.
        builder.AddMarkupContent(10, "\r\n        ");

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "btn sub-exp-dismiss");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        // The tooltip describes the reset done in OnParametersSet: a dismissal lasts only until
        // parameters are set again.
        builder.AddAttribute(14, "title", "Dismiss (will reappear if you try an action)");
        builder.AddMarkupContent(15, DismissButtonContent);
        builder.CloseElement();

        // The first close ends the actions container and the second ends the banner div, so the
        // style block that follows is a sibling of the banner.
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "\r\n\r\n");
        builder.AddMarkupContent(17, BannerStyles);
    }

    protected override void OnParametersSet()
    {
        // Runs each time Blazor sets this component's parameters, including when the cascaded
        // value is delivered again; while still expired it clears any earlier dismissal, and when
        // not expired the flag is left as is.
        if (SubscriptionExpired)
            _dismissed = false;
    }

    private void Renew()
    {
        // Client-side navigation within the app to the renewal route, with no page reload.
        Navigation.NavigateTo("/purchase/renew-or-upgrade");
    }

    /// <summary>
    /// Only hides the banner; no state outside this component is changed.
    /// </summary>
    private void Dismiss() => _dismissed = true;
}
