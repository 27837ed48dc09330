/*
 * Renders a MudBlazor dialog titled "Item Settings" by writing its render tree by hand instead of
 * using Razor markup. The dialog shows a short note, two labelled switches and a Close button.
 * Each region is a RenderFragment lambda passed to the MudDialog as TitleContent, DialogContent
 * and DialogActions. The Close button calls Cancel, which closes the dialog through the instance
 * MudBlazor cascades in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory
{
    public class ItemSettingsDialog : BaseComponent
    {
        /// <summary>
        /// MudBlazor's dialog service cascades this value when it opens the component as a dialog;
        /// rendered any other way it stays null and Cancel would throw.
        /// </summary>
        [CascadingParameter]
        IMudDialogInstance MudDialog { get; set; } = null!;

        /// <summary>
        /// The Close button in DialogActions is the only caller here.
        /// </summary>
        void Cancel() => MudDialog.Close();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the diff can match frames between renders;
            // they rise in source order and gaps such as 17 or 28 are allowed.
            builder.OpenComponent<MudDialog>(0);
            // Fills the dialog's title slot with a medium-weight body1 text.
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(2);
                title.AddAttribute(3, "Typo", Typo.body1);
                title.AddAttribute(4, "Class", "font-weight-medium");
                title.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, "Item Settings")));
                title.CloseComponent();
            }));
            // Content is a padded stack holding a secondary note above an inner stack of two
            // switch rows.
            builder.AddAttribute(7, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(8);
                content.AddAttribute(9, "Spacing", 3);
                content.AddAttribute(10, "Class", "pa-2");
                content.AddAttribute(11, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudText>(12);
                    stack.AddAttribute(13, "Typo", Typo.body2);
                    stack.AddAttribute(14, "Class", "mud-text-secondary");
                    // AddMarkupContent inserts the string as raw markup rather than encoded text;
                    // this string has no tags, so it shows as plain text.
                    stack.AddAttribute(15, "ChildContent", (RenderFragment)(text =>
                        text.AddMarkupContent(16, "Additional item settings and options will be configured here.")));
                    stack.CloseComponent();

                    stack.OpenComponent<MudStack>(18);
                    stack.AddAttribute(19, "Spacing", 2);
                    stack.AddAttribute(20, "ChildContent", (RenderFragment)(options =>
                    {
                        // Each row is a horizontal, vertically centred stack pairing a switch with
                        // its label.
                        options.OpenComponent<MudStack>(21);
                        options.AddAttribute(22, "Row", true);
                        options.AddAttribute(23, "AlignItems", (AlignItems?)AlignItems.Center);
                        options.AddAttribute(24, "Spacing", 2);
                        options.AddAttribute(25, "ChildContent", (RenderFragment)(row =>
                        {
                            // No Value is passed, so this switch starts at the bool default,
                            // false.
                            row.OpenComponent<MudSwitch<bool>>(26);
                            row.AddAttribute(27, "Color", Color.Primary);
                            row.CloseComponent();
                            row.OpenComponent<MudText>(29);
                            row.AddAttribute(30, "Typo", Typo.body2);
                            row.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, "Enable Barcode Scanning")));
                            row.CloseComponent();
                        }));
                        options.CloseComponent();

                        options.OpenComponent<MudStack>(34);
                        options.AddAttribute(35, "Row", true);
                        options.AddAttribute(36, "AlignItems", (AlignItems?)AlignItems.Center);
                        options.AddAttribute(37, "Spacing", 2);
                        options.AddAttribute(38, "ChildContent", (RenderFragment)(row =>
                        {
                            row.OpenComponent<MudSwitch<bool>>(39);
                            row.AddAttribute(40, "Color", Color.Primary);
                            // Value is a constant true, so every render passes true to this switch
                            // again.
                            row.AddAttribute(41, "Value", true);
                            row.CloseComponent();
                            row.OpenComponent<MudText>(43);
                            row.AddAttribute(44, "Typo", Typo.body2);
                            row.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, "Show Item Category")));
                            row.CloseComponent();
                        }));
                        options.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                content.CloseComponent();
            }));
            // The actions slot holds a single small Close button.
            builder.AddAttribute(47, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(48);
                // The callback is created with this component as receiver, so the click is
                // dispatched through it before Cancel runs.
                actions.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(50, "Size", Size.Small);
                actions.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, "Close")));
                actions.CloseComponent();
            }));
            // Ends the MudDialog opened at sequence 0; every OpenComponent needs a matching
            // CloseComponent or the frame tree is malformed.
            builder.CloseComponent();
        }
    }
}
