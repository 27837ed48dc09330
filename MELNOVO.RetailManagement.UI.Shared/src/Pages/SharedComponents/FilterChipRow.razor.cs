/*
 * Renders a div with the rm-chip-row class around the caller's chips. Scrolling and extra classes
 * are added to that one div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    // Horizontal filter chip row.
    public class FilterChipRow : BaseComponent
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        // optional extra CSS classes for the row container
        [Parameter] public string? Class { get; set; }
        // horizontally scrollable row
        [Parameter] public bool Scrollable { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The class string is built from pieces separated by spaces, so omitted parts only
            // leave extra spaces. A null ChildContent renders an empty row.
            builder.AddAttribute(1, "class",
                "rm-chip-row " + (Scrollable ? "rm-chip-row-scroll" : string.Empty) + " " + (Class ?? string.Empty));
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }
}
