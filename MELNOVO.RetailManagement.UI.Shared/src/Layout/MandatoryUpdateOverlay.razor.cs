/*
 * Renders a full-screen card that blocks the app whenever the update service's current update is
 * of the Mandatory type, with no dismiss option. While the service reports the update as not yet
 * ready, it shows an indeterminate download bar and keeps the install button disabled. The
 * service's ready event triggers a re-render that enables the button. Clicking it runs the
 * service's installer, showing "Launching…" while this runs and an error notice if it throws.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

public class MandatoryUpdateOverlay : BaseComponent, IDisposable
{
    [Inject]
    private IAppUpdateService UpdateService { get; set; } = default!;

    private bool _isInstalling;
    private bool _installFailed;

    /// <summary>
    /// Read fresh from the service on each access, so every render reflects the service's current
    /// update.
    /// </summary>
    private AppUpdateInfo? _info => UpdateService.CurrentUpdate;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var info = _info;
        // A null update or a non-Mandatory type renders nothing, so optional updates are left to
        // the banner instead.
        if (info is not { Type: UpdateType.Mandatory })
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mandatory-update-overlay");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mandatory-update-card");
        builder.AddMarkupContent(4, "<img src=\"_content/MELNOVO.RetailManagement.UI.Shared/valleria-logo.png\" alt=\"ValleRia\" class=\"mandatory-update-logo\">\r\n\r\n            ");
        builder.AddMarkupContent(5, "<span class=\"material-symbols-outlined text-danger d-block mb-1\" style=\"font-size:40px;line-height:1;\">system_update</span>\r\n\r\n            ");
        builder.AddMarkupContent(6, "<h2 class=\"h5 fw-semibold mb-1\">Update Required</h2>\r\n            ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "text-muted mb-3");
        builder.AddAttribute(9, "style", "font-size:0.85rem;");
        builder.AddContent(10, "Version ");
        builder.AddContent(11, info.Version);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(info.ReleaseNotes))
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "text-muted mb-3");
            builder.AddAttribute(14, "style", "font-size:0.9rem;");
            builder.AddContent(15, info.ReleaseNotes);
            builder.CloseElement();
        }

        builder.AddMarkupContent(16, "<p class=\"mb-4\" style=\"font-size:0.9rem;\">\r\n                A required update must be installed to continue using the app.\r\n            </p>");

        if (!UpdateService.IsUpdateReady)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "mb-3 text-start");
            builder.AddMarkupContent(19, "<div class=\"text-muted mb-1\" style=\"font-size:0.8rem;\">Downloading update…</div>\r\n                    ");
            builder.OpenComponent<MudProgressLinear>(20);
            builder.AddComponentParameter(21, "Color", Color.Primary);
            builder.AddComponentParameter(22, "Indeterminate", true);
            builder.AddComponentParameter(23, "Class", "rounded");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_installFailed)
        {
            builder.AddMarkupContent(24, "<div class=\"alert alert-danger py-2 px-3 mb-3 text-start\" style=\"font-size:0.8rem;\"><span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;\">error</span>\r\n                    Could not launch installer. Please restart the app and try again.\r\n                </div>");
        }

        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "btn btn-danger fw-semibold px-5 py-2");
        // Stays disabled until the download is ready, and also while an install is running, which
        // blocks a second concurrent launch.
        builder.AddAttribute(28, "disabled", !UpdateService.IsUpdateReady || _isInstalling);
        builder.AddAttribute<MouseEventArgs>(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstallAsync));
        builder.AddContent(30, _isInstalling ? "Launching…" : "Install Now");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        UpdateService.OnUpdateReady += HandleUpdateReady;
    }

    private void HandleUpdateReady()
    {
        InvokeAsync(StateHasChanged);
    }

    private async Task InstallAsync()
    {
        _isInstalling = true;
        // Clears an earlier failure so the error notice goes away during a retry.
        _installFailed = false;
        try
        {
            await UpdateService.InstallUpdateAsync();
        }
        catch
        {
            // Any exception from the installer is caught and turned into the on-screen notice
            // rather than propagating.
            _installFailed = true;
        }
        finally
        {
            _isInstalling = false;
            // Re-render after both success and failure to restore the button label and show or
            // hide the error.
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        // Detach the ready handler so the service stops calling into this component after it is
        // disposed.
        UpdateService.OnUpdateReady -= HandleUpdateReady;
    }
}
