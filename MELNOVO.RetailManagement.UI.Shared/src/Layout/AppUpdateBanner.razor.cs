/*
 * Shows a compact alert offering an optional app update, but only once the injected update service
 * reports the download is ready, the current update is of the Optional type, and the service has
 * not recorded a dismissal. The component subscribes to the service's ready event when it
 * initializes, so a ready signal that arrives later triggers a re-render, and it unsubscribes on
 * disposal. "Install Now" hands straight off to the service's installer, while "Later" records the
 * dismissal in the service and re-renders, which hides the banner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

public class AppUpdateBanner : BaseComponent, IDisposable
{
    [Inject]
    private IAppUpdateService UpdateService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!UpdateService.IsUpdateReady)
            return;

        var update = UpdateService.CurrentUpdate;
        // A null update or any type other than Optional fails this pattern and renders nothing.
        // The dismissed flag is read from the service rather than kept in this component.
        if (update is not { Type: UpdateType.Optional } || UpdateService.IsDismissed)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "alert d-flex align-items-center gap-2 mb-2 py-2 px-3 rounded-2 border-0");
        builder.AddAttribute(2, "style", "background:#e8f4fd;font-size:0.875rem;");
        builder.AddAttribute(3, "role", "alert");
        builder.AddMarkupContent(4, "<span class=\"material-symbols-outlined text-primary\" style=\"font-size:20px\">system_update</span>\r\n        ");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex-grow-1");
        builder.AddMarkupContent(7, "<strong>Update Available</strong> — v");
        builder.AddContent(8, update.Version);
        if (!string.IsNullOrEmpty(update.ReleaseNotes))
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "text-muted ms-1");
            builder.AddAttribute(11, "style", "font-size:0.8rem;");
            builder.AddContent(12, update.ReleaseNotes);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n        ");

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "btn btn-sm btn-primary py-0 px-2");
        builder.AddAttribute(16, "style", "font-size:0.8rem;");
        builder.AddAttribute<MouseEventArgs>(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstallAsync));
        builder.AddMarkupContent(18, "\r\n            Install Now\r\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n        ");

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "btn btn-sm btn-link p-0 text-muted");
        builder.AddAttribute<MouseEventArgs>(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
        builder.AddAttribute(23, "aria-label", "Dismiss update");
        builder.AddMarkupContent(24, "\r\n            Later\r\n        ");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        UpdateService.OnUpdateReady += HandleUpdateReady;
    }

    private void HandleUpdateReady()
    {
        // The ready event can be raised outside the renderer's context, so the re-render is routed
        // through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private async Task InstallAsync()
    {
        await UpdateService.InstallUpdateAsync();
    }

    private void Dismiss()
    {
        UpdateService.Dismiss();
        // Re-render at once so the dismissed check above hides the banner.
        StateHasChanged();
    }

    public void Dispose()
    {
        // Detach the handler so the service stops calling into this component once it leaves the
        // page.
        UpdateService.OnUpdateReady -= HandleUpdateReady;
    }
}
