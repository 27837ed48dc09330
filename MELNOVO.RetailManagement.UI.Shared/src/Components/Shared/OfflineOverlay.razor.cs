/*
 * Covers the whole screen with a white overlay, showing an offline icon, a message and a Retry
 * button, while the injected connectivity service reports no connection, and draws nothing while
 * online. The starting state is read from the service during initialization, and later changes
 * arrive through its ConnectivityChanged event, each of which triggers a re-render. Retry does a
 * full page reload. Dispose removes the event handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Components.Shared;

public class OfflineOverlay : BaseComponent, IDisposable
{
    /// <summary>
    /// Each edge is pinned to its env(safe-area-inset-*) value, falling back to 0px, so the overlay
    /// fills the screen while staying clear of device insets; z-index 5000 lifts it above content
    /// with a lower z-index.
    /// </summary>
    private const string OverlayStyle =
        "position: fixed; top: env(safe-area-inset-top, 0px); right: env(safe-area-inset-right, 0px); bottom: env(safe-area-inset-bottom, 0px); left: env(safe-area-inset-left, 0px); z-index: 5000; background: white; display: flex; flex-direction: column; align-items: center; justify-content: center; padding: 2rem;";

    private const string IconMarkup =
        "<span class=\"material-symbols-outlined\" style=\"font-size: 64px; color: #b91c1c; margin-bottom: 1rem;\">cloud_off</span>\r\n        ";

    private const string TitleMarkup =
        "<h2 style=\"margin: 0 0 0.5rem 0; font-size: 1.5rem; font-weight: 700; color: #000;\">You're offline</h2>\r\n        ";

    private const string HintMarkup =
        "<p style=\"margin: 0 0 2rem 0; color: #6b7280; text-align: center;\">Check your internet connection</p>\r\n        ";

    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IConnectivityService ConnectivityService { get; set; } = default!;

    /// <summary>
    /// Starts true so nothing is drawn before OnInitializedAsync reads the real state from the
    /// service.
    /// </summary>
    private bool _isOnline = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning early leaves the render tree empty, so while online the component adds no
        // markup at all.
        if (_isOnline)
            return;

        // Sequence numbers are fixed literals because Blazor diffs render trees by sequence
        // position, so they must stay the same on every render.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", OverlayStyle);
        builder.AddMarkupContent(2, IconMarkup);
        builder.AddMarkupContent(3, TitleMarkup);
        builder.AddMarkupContent(4, HintMarkup);

        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "btn btn-danger");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetryClicked));
        builder.AddContent(8, "Retry");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override Task OnInitializedAsync()
    {
        _isOnline = ConnectivityService.IsOnline;
        // The handler is attached here and detached in Dispose; without the detach, the service
        // would keep raising events into a disposed component.
        ConnectivityService.ConnectivityChanged += OnConnectivityChanged;
        return base.OnInitializedAsync();
    }

    private void OnConnectivityChanged(object? sender, bool isOnline)
    {
        _isOnline = isOnline;
        // InvokeAsync runs StateHasChanged on the component's dispatcher, because the event may be
        // raised from outside it; the returned task is discarded so the handler stays synchronous.
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnRetryClicked()
    {
        // Passing true forces a full reload from the server instead of client-side navigation to
        // the current address.
        NavigationManager.Refresh(true);
    }

    public void Dispose()
    {
        ConnectivityService.ConnectivityChanged -= OnConnectivityChanged;
    }
}
