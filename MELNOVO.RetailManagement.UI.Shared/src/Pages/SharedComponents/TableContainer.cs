/*
 * Wraps table content in a div that shows one of three states, checked in this order: a MudBlazor
 * indeterminate progress bar while IsLoading is true, otherwise an empty-state panel when
 * ShowEmptyState is true, otherwise ChildContent. Loading takes priority, so setting both flags
 * still shows only the progress bar.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class TableContainer: BaseComponent
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public bool IsLoading { get; set; }
        [Parameter] public bool ShowEmptyState { get; set; }
        [Parameter] public string EmptyTitle { get; set; } = "No records found";
        [Parameter] public string EmptySubtitle { get; set; }
        [Parameter] public string EmptyIcon { get; set; }
        [Parameter] public string Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Caller's Class follows the fixed class, and null becomes empty, so Class "mt-2"
            // gives "rm-table-container mt-2" while null leaves a trailing space.
            var containerClass = "rm-table-container " + (Class ?? string.Empty);

            // Sequence numbers are fixed per call site so Blazor's diff can match frames between
            // renders, whichever branch runs.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", containerClass);

            if (IsLoading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "rm-table-loading");
                builder.OpenComponent<MudProgressLinear>(4);
                builder.AddComponentParameter(5, nameof(MudProgressLinear.Color), Color.Primary);
                builder.AddComponentParameter(6, nameof(MudProgressLinear.Indeterminate), true);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (ShowEmptyState)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "rm-table-empty");

                // Icon and subtitle are skipped when null or whitespace, but the title is always
                // emitted, by default "No records found".
                if (!string.IsNullOrWhiteSpace(EmptyIcon))
                {
                    builder.OpenElement(9, "span");
                    builder.AddAttribute(10, "class", "material-symbols-outlined mb-1");
                    builder.AddAttribute(11, "style", "font-size: 32px;");
                    // EmptyIcon is added as text content inside the symbols span, not as markup.
                    builder.AddContent(12, EmptyIcon);
                    builder.CloseElement();
                }

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "fw-medium");
                builder.AddContent(15, EmptyTitle);
                builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(EmptySubtitle))
                {
                    builder.OpenElement(16, "small");
                    builder.AddContent(17, EmptySubtitle);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                // Reached only when neither flag is set, and a null ChildContent renders an empty
                // wrapper.
                builder.AddContent(18, ChildContent);
            }

            builder.CloseElement();
        }
    }
}
