using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Common;

/// <summary>
/// Standard single-row header for module list pages: title on the left, the page's
/// action buttons on the right. Keeps the Sales / Purchase / Return / Quotation / ... lists
/// visually identical to each other (and to how the other RMS pages are expected to look).
/// </summary>
public class ModuleHeaderActions : BaseComponent
{
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    /// <summary>The action buttons (RmIconButton, ReportDownload-*, stock-check, ...) rendered on the right.</summary>
    [Parameter] public RenderFragment? ActionsContent { get; set; }

    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class adds nothing. flex-wrap lets the actions drop below the title on narrow
        // widths.
        builder.AddAttribute(1, "class", "d-flex justify-content-between align-items-center mb-2 gap-2 flex-wrap " + (Class ?? string.Empty));

        builder.OpenElement(2, "h6");
        builder.AddAttribute(3, "class", "mb-0 fw-medium");
        builder.AddContent(4, Title);
        builder.CloseElement();

        // The actions wrapper is always emitted, even when ActionsContent is null, so the title
        // keeps its left position.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex align-items-center gap-2 flex-wrap");
        builder.AddContent(7, ActionsContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
