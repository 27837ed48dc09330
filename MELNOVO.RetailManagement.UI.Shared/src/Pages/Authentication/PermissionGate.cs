/*
 * Wraps child content in an AuthorizeView whose policy is the Feature name, so the content renders
 * only when the current user satisfies that authorization policy. When the check fails, the
 * component renders nothing if ShowUpgradeOption is false. Otherwise it renders a bordered
 * MudBlazor panel with an access-denied heading, a message and a button linking to the
 * subscription upgrade page. The component keeps no state beyond its three parameters, which are
 * read on each render.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

public class PermissionGate : BaseComponent
{
    /// <summary>
    /// Passed unchanged as the AuthorizeView policy name, so it is expected to name an
    /// authorization policy the app registers.
    /// </summary>
    [Parameter] public string Feature { get; set; } = string.Empty;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>
    /// When false, users who fail the policy see nothing in place of the child content, with no
    /// message.
    /// </summary>
    [Parameter] public bool ShowUpgradeOption { get; set; } = true; // Show upgrade option when access denied

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The numeric first arguments are sequence numbers that Blazor's diffing uses to match
        // frames between renders. They must stay fixed and ascending within this method, so new
        // content needs new numbers rather than reused ones.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(0);
        __builder.AddComponentParameter(1, "Policy", (object)Feature);
        // The authorized branch ignores the AuthenticationState argument and renders ChildContent
        // as given; a null ChildContent renders nothing.
        __builder.AddAttribute(2, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
            __builder2.AddContent(3, this.ChildContent);
        }
        )));
        __builder.AddAttribute(4, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((Microsoft.AspNetCore.Components.Authorization.AuthenticationState context) => (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
            // Checked each time the not-authorized fragment renders, so changing the parameter
            // takes effect on the next render.
            if (this.ShowUpgradeOption)
            {
                // The panel combines MudBlazor spacing classes with inline border, radius and
                // background styles; Elevation 1 adds a light shadow.
                __builder2.OpenComponent<global::MudBlazor.MudPaper>(5);
                __builder2.AddComponentParameter(6, "Class", (object)"pa-4 mt-4");
                __builder2.AddComponentParameter(7, "Elevation", (object)1);
                __builder2.AddComponentParameter(8, "Style", (object)"border: 1px solid #ccc; border-radius: 8px; background-color: #f9f9f9;");
                __builder2.AddAttribute(9, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                    __builder3.OpenComponent<global::MudBlazor.MudText>(10);
                    __builder3.AddComponentParameter(11, "Typo", (object)MudBlazor.Typo.h6);
                    __builder3.AddComponentParameter(12, "Class", (object)"mb-2");
                    __builder3.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                        __builder4.AddContent(14, "Access Denied");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(15, "\r\n                ");
                    __builder3.OpenComponent<global::MudBlazor.MudText>(16);
                    __builder3.AddComponentParameter(17, "Typo", (object)MudBlazor.Typo.body1);
                    __builder3.AddComponentParameter(18, "Class", (object)"mb-4");
                    __builder3.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                        __builder4.AddMarkupContent(20, "\r\n                    You do not have access to this feature. Please contact your administrator to request access or consider upgrading your plan for additional features.\r\n                ");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(21, "\r\n                ");
                    __builder3.OpenComponent<global::MudBlazor.MudButton>(22);
                    __builder3.AddComponentParameter(23, "Variant", (object)MudBlazor.Variant.Filled);
                    __builder3.AddComponentParameter(24, "Color", (object)MudBlazor.Color.Secondary);
                    // The relative Href resolves against the page's base URI, and Target _blank
                    // opens the upgrade page in a new tab or window.
                    __builder3.AddComponentParameter(25, "Href", (object)"subscription/upgrade");
                    __builder3.AddComponentParameter(26, "Target", (object)"_blank");
                    // StartIcon takes raw SVG markup, which the button draws before its label
                    // text.
                    __builder3.AddComponentParameter(27, "StartIcon", (object)"<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M16,18v2H8v-2H16z M11,7.99V16h2V7.99h3L12,4L8,7.99H11z\"/></g>");
                    __builder3.AddAttribute(28, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                        __builder4.AddMarkupContent(29, "\r\n                    Upgrade Plan\r\n                ");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
        }
        )));
        // Closes the AuthorizeView opened first; each Open call needs a matching Close or the
        // render tree is malformed.
        __builder.CloseComponent();
    }
}
