/*
 * Wraps CatalogPicker in a MudDialog titled "Add items from catalog", with a Done button that
 * closes the dialog. The opener's OnImported callback is passed unchanged to the picker, so import
 * results go straight to whoever opened the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class CatalogPickerDialog : BaseComponent
    {
        /// <summary>
        /// Cascaded by MudBlazor to content shown through its dialog service; Close depends on it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Parameter] public EventCallback<CatalogImportResult> OnImported { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "rm-catalog-dialog");
            builder.AddComponentParameter(2, "TitleContent", (RenderFragment)(title =>
            {
                title.AddMarkupContent(3, "<span class=\"fw-bold\">Add items from catalog</span>");
            }));
            builder.AddComponentParameter(4, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<CatalogPicker>(5);
                // The dialog does no handling of its own here; the same EventCallback reaches
                // CatalogPicker.
                content.AddComponentParameter(6, "OnImported", OnImported);
                content.CloseComponent();
            }));
            builder.AddComponentParameter(7, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenElement(8, "button");
                actions.AddAttribute(9, "type", "button");
                actions.AddAttribute(10, "class", "btn btn-outline-secondary btn-sm");
                actions.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                actions.AddContent(12, "Done");
                actions.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Closes the dialog without passing any data back; imported items have already gone out
        /// through OnImported.
        /// </summary>
        private void Close() => MudDialog.Close();
    }
}
