/*
 * A MudBlazor dialog that asks for a reason before an invoice is cancelled. Typing in the text
 * field updates Reason through the two-way Value/ValueChanged binding, and each update re-renders
 * the dialog so the confirm button's Disabled state follows the text. "Go Back" dismisses the
 * dialog with a cancel result. "Cancel Invoice" closes it with an Ok result that carries the
 * trimmed reason. The caller decides what to do with that reason.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public class CancelInvoiceDialog : BaseComponent
    {
        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog host; Cancel and Submit both depend on it
        /// being set.
        /// </summary>
        [CascadingParameter] MudBlazor.IMudDialogInstance MudDialog { get; set; } = default!;
        /// <summary>
        /// Starts empty, so the confirm button is rendered disabled until the user types something
        /// other than whitespace.
        /// </summary>
        public string Reason { get; set; } = string.Empty;

        private void Cancel() => MudDialog.Cancel();
        /// <summary>
        /// A whitespace-only reason leaves the dialog open and does nothing, even if the button
        /// were somehow clicked; for example "  damaged  " closes the dialog with "damaged".
        /// </summary>
        private void Submit()
        {
            if (!string.IsNullOrWhiteSpace(Reason))
                MudDialog.Close(MudBlazor.DialogResult.Ok(Reason.Trim()));
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::MudBlazor.MudDialog>(0);
            __builder.AddAttribute(1, "TitleContent", (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(2, "<h6 class=\"mb-0\">Cancel Invoice</h6>");
            }
            ));
            __builder.AddAttribute(3, "DialogContent", (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(4, "<p class=\"text-muted mb-3\" style=\"font-size:0.875rem;\">\r\n            This action cannot be undone. The invoice will be marked as cancelled and stock will be restored.\r\n        </p>\r\n        ");
                __builder2.OpenComponent<MudTextField<string>>(5);
                __builder2.AddComponentParameter(6, "Label", "Reason for cancellation");
                __builder2.AddComponentParameter(7, "Variant", global::MudBlazor.Variant.Outlined);
                __builder2.AddComponentParameter(8, "Lines", 3);
                __builder2.AddComponentParameter(9, "MaxLength", 500);
                __builder2.AddComponentParameter(10, "Placeholder", "Enter reason...");
                // Immediate makes ValueChanged fire on every keystroke rather than on blur, so the
                // submit button enables as soon as text appears.
                __builder2.AddComponentParameter(11, "Immediate", true);
                __builder2.AddComponentParameter(12, "RequiredError", "Reason is required");
                __builder2.AddComponentParameter(13, "Required", true);
                __builder2.AddComponentParameter(14, "Value", Reason);
                // The callback is bound to this component, so assigning Reason also triggers a
                // re-render of the dialog, which recomputes the Disabled flag below.
                __builder2.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => Reason = __value));
                __builder2.CloseComponent();
            }
            ));
            __builder.AddAttribute(16, "DialogActions", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::MudBlazor.MudButton>(17);
                __builder2.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                __builder2.AddComponentParameter(19, "Variant", global::MudBlazor.Variant.Text);
                __builder2.AddAttribute(20, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddContent(21, "Go Back");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(22, "\r\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(23);
                __builder2.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                __builder2.AddComponentParameter(25, "Variant", global::MudBlazor.Variant.Filled);
                __builder2.AddComponentParameter(26, "Color", global::MudBlazor.Color.Error);
                // Evaluated on every render from the current Reason, matching the guard inside
                // Submit.
                __builder2.AddComponentParameter(27, "Disabled", string.IsNullOrWhiteSpace(Reason));
                __builder2.AddAttribute(28, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(29, "\r\n            Cancel Invoice\r\n        ");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
