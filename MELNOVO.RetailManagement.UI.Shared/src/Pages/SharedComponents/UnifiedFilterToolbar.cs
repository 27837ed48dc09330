/*
 * Renders a toolbar div with two child slots, search first and actions second. Both slots are
 * always emitted, so the actions div still appears when ActionsContent is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class UnifiedFilterToolbar : BaseComponent
    {
        [Parameter, EditorRequired]
        public RenderFragment SearchContent { get; set; }

        [Parameter]
        public RenderFragment ActionsContent { get; set; }

        [Parameter]
        public string Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Same class merge as the table container: Class "compact" gives "rm-table-toolbar
            // compact", and null leaves a trailing space.
            var toolbarClass = "rm-table-toolbar " + (Class ?? string.Empty);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", toolbarClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rm-toolbar-search");
            builder.AddContent(4, SearchContent);
            builder.CloseElement();

            // Inserts a literal newline and indent between the two slot divs as raw markup.
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "rm-toolbar-actions");
            builder.AddContent(8, ActionsContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
