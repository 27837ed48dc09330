/*
 * Wraps MudBlazor's MudDialog in a reusable shell whose title, body and Cancel/OK buttons are all
 * driven by parameters. BuildRenderTree passes three render fragments to MudDialog, and the
 * buttons send their clicks to OkClicked or CancelClicked. Those two handlers resolve the cascaded
 * dialog instance, so the caller awaiting the dialog receives its result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

public class AppDialog : BaseComponent
{
    /// <summary>
    /// MudBlazor's dialog service supplies this when the component is shown through it, and both
    /// click handlers rely on it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public bool ShowOk { get; set; } = true;
    [Parameter] public bool ShowCancel { get; set; } = true;
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Message { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool OkDisabled { get; set; }
    [Parameter] public string OkText { get; set; } = "Submit";
    [Parameter] public bool ShowLoading { get; set; }
    [Parameter] public bool FullWidth { get; set; }
    [Parameter] public MaxWidth MaxWidth { get; set; } = MaxWidth.Small;
    /// <summary>
    /// Any attribute passed to AppDialog that matches no parameter is collected here and forwarded
    /// unchanged onto the inner MudDialog.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? UserAttributes { get; set; }

    private void OkClicked()
    {
        // Closing with Ok(true) lets the caller tell a confirmed dialog from a cancelled one by
        // checking the result's Canceled flag.
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void CancelClicked()
    {
        MudDialog.Cancel();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddMultipleAttributes(1, UserAttributes!);

        builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
        {
            if (!string.IsNullOrEmpty(Title))
                title.AddContent(3, Title);
        }));

        builder.AddAttribute(4, "DialogContent", (RenderFragment)(content =>
        {
            // A non-empty Message takes precedence: it is shown as a paragraph and ChildContent is
            // skipped entirely.
            if (!string.IsNullOrEmpty(Message))
            {
                content.OpenElement(5, "p");
                content.AddContent(6, Message);
                content.CloseElement();
                return;
            }
            content.AddContent(7, ChildContent);
        }));

        builder.AddAttribute(8, "DialogActions", (RenderFragment)(actions =>
        {
            // Cancel is rendered before OK, so OK appears after it in the actions row.
            if (ShowCancel)
            {
                actions.OpenElement(9, "button");
                actions.AddAttribute(10, "type", "button");
                actions.AddAttribute(11, "class", "btn btn-outline-secondary btn-sm");
                actions.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                actions.AddContent(13, "Cancel");
                actions.CloseElement();
            }

            if (ShowOk)
            {
                actions.OpenElement(14, "button");
                actions.AddAttribute(15, "type", "button");
                actions.AddAttribute(16, "class", "btn btn-primary btn-sm");
                actions.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OkClicked));
                // The disabled state follows OkDisabled only; ShowLoading changes the label but
                // does not disable the button by itself.
                actions.AddAttribute(18, "disabled", OkDisabled);
                // While ShowLoading is true, a spinner and the text "Processing..." replace
                // OkText.
                if (ShowLoading)
                {
                    actions.AddMarkupContent(19, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span> ");
                    actions.AddMarkupContent(20, "<span>Processing...</span>");
                }
                else
                {
                    actions.AddContent(21, OkText);
                }
                actions.CloseElement();
            }
        }));

        builder.CloseComponent();
    }
}
