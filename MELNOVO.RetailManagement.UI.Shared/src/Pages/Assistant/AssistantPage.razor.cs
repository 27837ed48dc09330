/*
 * Declares an authorized page at /assistant. It sets the browser title and renders AssistantHost
 * in full-page display mode inside a wrapper div that has a fixed height.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.AI.Assistant.Blazor.Components;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.Assistant;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Assistant
{
    [Authorize]
    [Route("/assistant")]
    public class AssistantPage : BaseComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "ValleRia Sahayak")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "assistant-page");
            builder.OpenComponent<AssistantHost>(5);
            builder.AddComponentParameter(6, "Mode", AssistantDisplayMode.FullPage);
            builder.CloseComponent();
            builder.CloseElement();

            // The inline style sizes the wrapper to the viewport height minus 120px. On a
            // 900px-tall window the assistant area is 780px, and it never shrinks below 400px.
            builder.AddMarkupContent(7, "<style>\r\n    .assistant-page {\r\n        height: calc(100vh - 120px);\r\n        min-height: 400px;\r\n    }\r\n</style>");
        }
    }
}
