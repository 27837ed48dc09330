/*
 * Sends a visitor to /login as soon as it initializes, carrying the current page as a URL-escaped
 * returnUrl query value.
 */
using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

public class RedirectToLogin : BaseComponent
{
    [Inject] private NavigationManager Nav { get; set; } = null!;

    protected override void OnInitialized()
    {
        // This is the path relative to the base URI: with base .../app/ and current page
        // .../app/orders?id=5 it is orders?id=5. At the base itself it is empty, so / is used.
        var returnUrl = Nav.ToBaseRelativePath(Nav.Uri);
        if (string.IsNullOrWhiteSpace(returnUrl))
        {
            returnUrl = "/";
        }

        var encoded = Uri.EscapeDataString(returnUrl);
        // With replace set to true, the current history entry is overwritten, so Back skips this
        // redirecting page.
        Nav.NavigateTo($"/login?returnUrl={encoded}", forceLoad: false, replace: true);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // no markup – component should never render for long
    }
}
