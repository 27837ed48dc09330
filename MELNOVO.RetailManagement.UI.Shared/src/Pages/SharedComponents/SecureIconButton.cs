/*
 * Renders a MudIconButton only for users who pass the named authorization policy and, when
 * Condition is given, only while it returns true; both checks happen inside the Authorized
 * fragment of AuthorizeView. Every appearance parameter is passed straight through to
 * MudIconButton, and captured unmatched attributes are added after them. Unlike SecureButton it
 * keeps no running state, so it neither blocks repeated clicks nor shows a busy indicator.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class SecureIconButton : BaseComponent
    {
        [Parameter] public string Permission { get; set; }
        [Parameter] public string Icon { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public Func<bool> Condition { get; set; } = null;
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public MudBlazor.Color Color { get; set; } = MudBlazor.Color.Default;
        [Parameter] public MudBlazor.Size Size { get; set; } = MudBlazor.Size.Medium;
        [Parameter] public string Title { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Style { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", Permission);
            builder.AddComponentParameter(2, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                // A null Condition counts as true, so the button shows for every user who passes
                // the policy.
                if (!(Condition?.Invoke() ?? true)) return;

                content.OpenComponent<MudIconButton>(3);
                content.AddComponentParameter(4, "Icon", Icon);
                // Forwards the parent's OnClick callback to MudIconButton, with this component as
                // the receiver.
                content.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
                content.AddComponentParameter(6, "Disabled", Disabled);
                content.AddComponentParameter(7, "Color", Color);
                content.AddComponentParameter(8, "Size", Size);
                content.AddComponentParameter(9, "Title", Title);
                content.AddComponentParameter(10, "Class", Class);
                content.AddComponentParameter(11, "Style", Style);
                // Captured unmatched attributes are handed on to MudIconButton after the named
                // parameters above.
                content.AddMultipleAttributes(12, AdditionalAttributes);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
