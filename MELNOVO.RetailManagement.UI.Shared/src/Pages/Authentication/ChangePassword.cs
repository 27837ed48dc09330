/*
 * Declares a component deriving from BaseComponent whose render tree builder adds nothing, so it
 * shows no markup.
 */
using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

public class ChangePassword : BaseComponent
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
}
