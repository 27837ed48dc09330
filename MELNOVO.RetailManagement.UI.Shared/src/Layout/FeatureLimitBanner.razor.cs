/*
 * Shows a modal prompt when the injected banner service signals that a plan limit was hit for a
 * feature key, then offers add-on purchases for that feature or a move to the upgrade page. The
 * service event sets the feature and visibility flags and renders the modal, after which the
 * add-ons for the key are fetched from the subscription API while a spinner is shown. "Buy Now"
 * starts a purchase and leaves the app for the returned payment URL, "Upgrade Plan" navigates to
 * the upgrade route, and closing the modal clears both local state and the service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

public class FeatureLimitBanner : BaseComponent
{
    [Inject]
    private FeatureLimitBannerService FeatureLimitBannerService { get; set; } = default!;

    [Inject]
    private NavigationManager NavManager { get; set; } = default!;

    [Inject]
    private IAPIService ApiService { get; set; } = default!;

    /// <summary>
    /// The modal renders only while this flag is set and a feature name is present.
    /// </summary>
    private bool _showBanner = false;
    /// <summary>
    /// While set, the spinner replaces the add-on list, even if the list still holds items.
    /// </summary>
    private bool _isLoadingAddons = false;
    private string? _limitReachedFeature = null;
    /// <summary>
    /// Starts empty and is reset to a new empty list on every dismissal, so one feature's add-ons
    /// are not shown for the next. A failed fetch leaves it unchanged.
    /// </summary>
    private List<AddonDto> _addons = new();

    /// <summary>
    /// Raw string literal holding the modal's CSS, emitted as markup. The fixed backdrop with a
    /// high z-index covers the whole page, and the narrow-screen media query stacks each add-on row
    /// vertically.
    /// </summary>
    private const string BannerStyles = """
        <style>
            .flb-backdrop {
                position: fixed;
                inset: 0;
                background: rgba(0,0,0,0.45);
                z-index: 9000;
                display: flex;
                align-items: center;
                justify-content: center;
                padding: 16px;
            }

            .flb-modal {
                background: #fff;
                border-radius: 12px;
                box-shadow: 0 20px 60px rgba(0,0,0,0.25);
                width: 100%;
                max-width: 480px;
                max-height: 90vh;
                overflow-y: auto;
                display: flex;
                flex-direction: column;
            }

            .flb-header {
                display: flex;
                align-items: flex-start;
                justify-content: space-between;
                gap: 12px;
                padding: 20px 20px 16px;
                border-bottom: 1px solid #f0f0f0;
                background: #fff9ec;
                border-radius: 12px 12px 0 0;
            }

            .flb-title-row {
                display: flex;
                align-items: flex-start;
                gap: 12px;
            }

            .flb-icon {
                font-size: 28px;
                color: #f59e0b;
                flex-shrink: 0;
                margin-top: 2px;
            }

            .flb-title {
                font-size: 15px;
                font-weight: 700;
                color: #1a1a1a;
                margin-bottom: 4px;
            }

            .flb-subtitle {
                font-size: 13px;
                color: #6b7280;
            }

            .flb-close {
                background: none;
                border: none;
                cursor: pointer;
                color: #9ca3af;
                padding: 2px;
                flex-shrink: 0;
                line-height: 1;
                transition: color 0.15s;
            }

            .flb-close:hover { color: #374151; }

            .flb-loading {
                display: flex;
                align-items: center;
                gap: 10px;
                padding: 20px;
                color: #6b7280;
                font-size: 13px;
            }

            .flb-body {
                padding: 16px 20px;
                flex: 1;
            }

            .flb-section-label {
                font-size: 11px;
                font-weight: 700;
                text-transform: uppercase;
                letter-spacing: 0.6px;
                color: #9ca3af;
                margin-bottom: 10px;
            }

            .flb-addon-row {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 12px;
                padding: 12px;
                border: 1px solid #e5e7eb;
                border-left: 4px solid #f59e0b;
                border-radius: 8px;
                margin-bottom: 8px;
                background: #fafafa;
            }

            .flb-addon-row:last-child { margin-bottom: 0; }

            .flb-addon-info { flex: 1; min-width: 0; }

            .flb-addon-name {
                font-size: 13px;
                font-weight: 600;
                color: #111827;
                margin-bottom: 2px;
            }

            .flb-addon-desc {
                font-size: 12px;
                color: #6b7280;
                margin-bottom: 3px;
                white-space: nowrap;
                overflow: hidden;
                text-overflow: ellipsis;
            }

            .flb-addon-qty {
                font-size: 11px;
                color: #9ca3af;
            }

            .flb-addon-right {
                display: flex;
                flex-direction: column;
                align-items: flex-end;
                gap: 6px;
                flex-shrink: 0;
            }

            .flb-addon-price {
                font-size: 16px;
                font-weight: 700;
                color: #f59e0b;
            }

            .flb-footer {
                display: flex;
                justify-content: flex-end;
                gap: 8px;
                padding: 14px 20px;
                border-top: 1px solid #f0f0f0;
            }

            @media (max-width: 480px) {
                .flb-addon-row { flex-direction: column; align-items: flex-start; }
                .flb-addon-right { flex-direction: row; align-items: center; width: 100%; justify-content: space-between; }
            }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Both conditions are needed: the flag controls visibility and the feature name is printed
        // in the title.
        if (_showBanner && _limitReachedFeature != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flb-backdrop");
            // Clicking the dimmed backdrop outside the card closes the modal.
            builder.AddAttribute<MouseEventArgs>(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissBanner));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flb-modal");
            // Stops clicks inside the card from bubbling to the backdrop's handler, which would
            // otherwise close the modal on any click within it.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flb-header");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "flb-title-row");
            builder.AddMarkupContent(10, "<span class=\"flb-icon material-symbols-outlined\">warning</span>\r\n                    ");
            builder.OpenElement(11, "div");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flb-title");
            builder.AddContent(14, "Limit Reached: ");
            builder.AddContent(15, _limitReachedFeature);
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n                        ");
            builder.AddMarkupContent(17, "<div class=\"flb-subtitle\">You've reached your plan limit. Upgrade or buy an add-on to continue.</div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n                ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "flb-close");
            builder.AddAttribute<MouseEventArgs>(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissBanner));
            builder.AddAttribute(22, "aria-label", "Close");
            builder.AddMarkupContent(23, "<span class=\"material-symbols-outlined\">close</span>");
            builder.CloseElement();
            builder.CloseElement();

            // Three states follow: a spinner while loading, the add-on list when there is at least
            // one entry, and otherwise no body at all, leaving only the header and footer.
            if (_isLoadingAddons)
            {
                builder.AddMarkupContent(24, "<div class=\"flb-loading\"><div class=\"spinner-border spinner-border-sm text-warning\" role=\"status\"></div>\r\n                    <span>Loading options...</span></div>");
            }
            else if (_addons.Count > 0)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "flb-body");
                builder.AddMarkupContent(27, "<div class=\"flb-section-label\">Available Add-ons</div>");

                // Rows are sorted by DisplayOrder. OrderBy is stable, so entries with equal values
                // keep the API's order. Every row reuses the same sequence numbers, which the
                // renderer accepts for repeated content.
                foreach (var addon in _addons.OrderBy(a => a.DisplayOrder))
                {
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "flb-addon-row");

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "flb-addon-info");
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "flb-addon-name");
                    builder.AddContent(34, addon.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(35, "\r\n                                ");
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "flb-addon-desc");
                    builder.AddContent(38, addon.Description);
                    builder.CloseElement();
                    builder.AddMarkupContent(39, "\r\n                                ");
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "flb-addon-qty");
                    builder.AddContent(42, "+");
                    builder.AddContent(43, addon.Quantity);
                    builder.AddMarkupContent(44, " entries · ");
                    builder.AddContent(45, addon.ValidityText);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(46, "\r\n                            ");

                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "flb-addon-right");
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "flb-addon-price");
                    builder.AddMarkupContent(51, "₹");
                    // Price shown with no decimals: 499 stays "499" and 499.75 is rounded to
                    // "500".
                    builder.AddContent(52, addon.Price.ToString("F0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(53, "\r\n                                ");
                    builder.OpenElement(54, "button");
                    builder.AddAttribute(55, "class", "btn btn-sm btn-warning fw-semibold");
                    // The lambda captures this row's addon, so each button buys its own entry.
                    builder.AddAttribute<MouseEventArgs>(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PurchaseAddon(addon)));
                    builder.AddMarkupContent(57, "\r\n                                    Buy Now\r\n                                ");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "flb-footer");
            builder.OpenElement(60, "button");
            builder.AddAttribute(61, "class", "btn btn-outline-secondary btn-sm");
            builder.AddAttribute<MouseEventArgs>(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissBanner));
            builder.AddContent(63, "Maybe Later");
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n                ");
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "class", "btn btn-danger btn-sm fw-semibold");
            builder.AddAttribute<MouseEventArgs>(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedirectToUpgrade));
            builder.AddMarkupContent(68, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;\">rocket_launch</span>\r\n                    Upgrade Plan\r\n                ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // The style block is written outside the visibility check, so it stays in the page even
        // when the modal is hidden.
        builder.AddMarkupContent(69, BannerStyles);
    }

    protected override void OnInitialized()
    {
        // The handler is async. Awaiting it lets the add-on fetch finish within the event's own
        // call.
        FeatureLimitBannerService.OnFeatureLimitReached += HandleFeatureLimitReached;
    }

    private async Task HandleFeatureLimitReached(string featureKey)
    {
        _limitReachedFeature = featureKey;
        _showBanner = true;
        // Render the modal with its title first, before the add-on request, so the user sees the
        // prompt without waiting for the network.
        await InvokeAsync(StateHasChanged);
        await LoadAddons(featureKey);
    }

    /// <summary>
    /// Removes the service subscription on disposal. No other cleanup is awaited.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        FeatureLimitBannerService.OnFeatureLimitReached -= HandleFeatureLimitReached;
        await ValueTask.CompletedTask;
    }

    private async Task LoadAddons(string featureKey)
    {
        // Switch to the spinner before the request goes out.
        _isLoadingAddons = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // The feature key is placed directly into the query string.
            var response = await ApiService.GetAsync<ResponseModel<GetAddonsResponse>>(
                $"api/subscription/GetAddonsForFeature?featureKey={featureKey}");

            // The list is replaced only when the call succeeded and returned a non-null add-on
            // list. Otherwise the previous contents stay.
            if (response?.IsSuccess == true && response.Data?.AvailableAddons != null)
            {
                _addons = response.Data.AvailableAddons;
            }
        }
        finally
        {
            // Runs whether or not the request throws, so the spinner never stays on screen after
            // the call ends.
            _isLoadingAddons = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task PurchaseAddon(AddonDto addon)
    {
        // Always asks for a quantity of one of the chosen add-on.
        var response = await ApiService.PostAsync<ResponseModel<StartPurchaseResponseDto>>(
            "api/inapppurchase/PurchaseAddon",
            new { AddonId = addon.Id, Quantity = 1 });

        // A success flag alone is not enough: a payment URL that is empty or only whitespace falls
        // through to the error message.
        if (response?.IsSuccess == true && !string.IsNullOrWhiteSpace(response.Data?.PaymentUrl))
        {
            DismissBanner();
            // forceLoad does a full browser navigation, which is needed when the payment page is
            // outside this app's router.
            NavManager.NavigateTo(response.Data.PaymentUrl, forceLoad: true);
            return;
        }

        // Uses the server's message when there is a response, and the fixed text when the response
        // is null.
        ShowError(response?.Message ?? "Unable to start payment. Please try again.", 2500);
    }

    private void RedirectToUpgrade()
    {
        DismissBanner();
        // Closes the modal first so it is not left open on the upgrade page.
        NavManager.NavigateTo("/subscription/upgrade");
    }

    private void DismissBanner()
    {
        // No explicit re-render here. It relies on the click event callback re-rendering the
        // component after the handler returns.
        _showBanner = false;
        _addons = new();
        // Also clears the service's state, so the limit notice is not carried over.
        FeatureLimitBannerService.Clear();
    }
}
