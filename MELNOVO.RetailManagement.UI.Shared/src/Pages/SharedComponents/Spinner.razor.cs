/*
 * Shows an indeterminate MudProgressCircular while Visible is true. It appears either centered in
 * a fixed overlay card with an optional message, or, when Overlay is false, inline on its own with
 * no message. Size and Color apply the same way in both layouts, with Color written as an inline
 * CSS color value. The style block that defines the overlay, card and text classes is emitted on
 * every render, even when nothing is visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class Spinner : BaseComponent
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public bool Overlay { get; set; } = true;
        [Parameter] public string Message { get; set; }
        [Parameter] public MudBlazor.Size Size { get; set; } = MudBlazor.Size.Large;
        /// <summary>
        /// Written into an inline style as "color:" plus this value, so any CSS color string works;
        /// the default produces "color:#ff4081".
        /// </summary>
        [Parameter] public string Color { get; set; } = "#ff4081";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Visible)
            {
                if (Overlay)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "spinner-overlay");
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "spinner-card");

                    builder.OpenComponent<MudProgressCircular>(4);
                    builder.AddComponentParameter(5, "Indeterminate", true);
                    builder.AddComponentParameter(6, "Size", Size);
                    builder.AddComponentParameter(7, "Style", "color:" + Color);
                    builder.CloseComponent();

                    // The message is shown only in overlay mode; the inline branch below ignores
                    // it.
                    if (!string.IsNullOrWhiteSpace(Message))
                    {
                        builder.OpenElement(8, "div");
                        builder.AddAttribute(9, "class", "spinner-text");
                        builder.AddContent(10, Message);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    // Sequence numbers separate from the overlay branch let the diff tell the two
                    // layouts apart when Overlay changes.
                    builder.OpenComponent<MudProgressCircular>(11);
                    builder.AddComponentParameter(12, "Indeterminate", true);
                    builder.AddComponentParameter(13, "Size", Size);
                    builder.AddComponentParameter(14, "Style", "color:" + Color);
                    builder.CloseComponent();
                }
            }

            // The overlay is fixed to the viewport with a 64px top inset, which leaves that top
            // strip uncovered, and it sits at z-index 1000 over the page.
            builder.AddMarkupContent(15, "<style>\r\n    .spinner-overlay { position: fixed; inset: 64px 0 0 0; display:flex; align-items:center; justify-content:center; background: rgba(255,255,255,0.75); z-index: 1000; }\r\n    .spinner-card { background: rgba(255,255,255,0.95); border: 1px solid rgba(0,0,0,0.06); border-radius: 14px; padding: 14px 16px; box-shadow: 0 8px 24px rgba(0,0,0,0.12); text-align:center; }\r\n    .spinner-text { margin-top: 8px; font-size: .875rem; color: #555; }\r\n</style>");
        }
    }
}
