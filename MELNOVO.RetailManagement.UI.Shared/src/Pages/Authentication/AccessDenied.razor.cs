/*
 * Renders a static access-denied page at /accessdenied inside the login layout, showing an image,
 * an explanation and a link back to /login. It takes no parameters and keeps no state, so every
 * render emits the same single markup block.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Layout;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

/// <summary>
/// Anonymous access is needed because visitors sent here lack permission; otherwise reaching this
/// page would itself require authorization.
/// </summary>
[AllowAnonymous]
[Layout(typeof(LoginLayout))]
[Route("/accessdenied")]
public class AccessDenied : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0,
            "<div style=\"min-height:100vh;display:flex;flex-direction:column;align-items:center;justify-content:center;background:#f1f5f9;padding:24px;\">" +
            "<div class=\"text-center\" style=\"max-width:380px;\">" +
            "<img src=\"assets/images/noaccess.png\" width=\"180\" height=\"180\" alt=\"Access denied\">\n" +
            "        <h5 style=\"margin-top:16px;color:#1e293b;\">Access Denied</h5>\n" +
            "        <p style=\"color:#64748b;margin-bottom:24px;\">You don't have permission to view this page. Contact your administrator if you believe this is a mistake.</p>\n" +
            "        <a href=\"/login\" class=\"btn btn-primary btn-sm\">Back to Login</a></div></div>");
    }
}
