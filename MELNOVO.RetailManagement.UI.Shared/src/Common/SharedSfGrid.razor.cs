/*
 * Renders nothing, because its render tree override adds no frames or markup.
 */
using Microsoft.AspNetCore.Components;

namespace MELNOVO.RetailManagement.UI.Shared.Common;

public class SharedSfGrid : BaseComponent
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
}
