/*
 * Shows one account's details in a read-only MudBlazor dialog, built in C# with RenderTreeBuilder
 * rather than Razor markup. BuildRenderTree fills the dialog's title, content and actions slots.
 * The content slot runs BuildDialogContent, which shows a fallback message when Account is null
 * and otherwise nests BuildDetailItems in a stack and grid. BuildDetailItems emits a labelled grid
 * cell per field through AddDetailItem, plus an optional description and a system-account notice.
 * The single Close button calls Cancel on the cascaded dialog instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    public class AccountViewDialog : BaseComponent
    {
        /// <summary>
        /// Supplied as a cascading value by the surrounding MudBlazor dialog; the default!
        /// initializer only satisfies nullable analysis and gives no real instance.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        /// <summary>
        /// Can still be null when rendering, which is why BuildDialogContent checks it before any
        /// member is read.
        /// </summary>
        [Parameter] public GetAccount Account { get; set; } = default!;

        /// <summary>
        /// Closes the dialog as canceled, so the caller receives no data back from this view.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Picks the chip colour for the Type field; any AccountType value not listed here falls
        /// back to Color.Default.
        /// </summary>
        private Color GetAccountTypeColor(AccountType type) => type switch
        {
            AccountType.Asset => Color.Success,
            AccountType.Liability => Color.Warning,
            AccountType.Equity => Color.Info,
            AccountType.Income => Color.Primary,
            AccountType.Expense => Color.Error,
            _ => Color.Default
        };

        /// <summary>
        /// "N2" adds group separators and keeps exactly two decimals in the current culture, e.g.
        /// 1234.5 becomes "1,234.50" under en-US.
        /// </summary>
        private string FormatAmount(decimal amount) => amount.ToString("N2");

        /// <summary>
        /// Each RenderFragment lambda gets its own builder, so the sequence numbers inside it start
        /// again at 0 without clashing with the outer frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(0);
                title.AddComponentParameter(1, "Typo", Typo.h6);
                title.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Account Details")));
                title.CloseComponent();
            }));
            // The method group is cast to RenderFragment, so the detail content is rebuilt from
            // the current Account every time the dialog renders.
            builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(0);
                // Creating the callback with this as receiver lets Blazor re-render this component
                // after the click is handled.
                actions.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Close")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            // Guards every later Account member access; in this case only the message is rendered
            // and the grid is skipped.
            if (Account == null)
            {
                builder.OpenComponent<MudText>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Account data not available.")));
                builder.CloseComponent();
                return;
            }

            // Sequence 2 is different from the message's 0, so the diff treats the two branches as
            // different frames when Account switches between null and set.
            builder.OpenComponent<MudStack>(2);
            builder.AddComponentParameter(3, "Spacing", 3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudGrid>(0);
                stack.AddComponentParameter(1, "Spacing", 2);
                stack.AddAttribute(2, "ChildContent", (RenderFragment)BuildDetailItems);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildDetailItems(RenderTreeBuilder builder)
        {
            // Base sequences are 10 apart because AddDetailItem uses base through base+3, so the
            // ranges never overlap. With sm set to 6, each item is full width on extra-small
            // screens and takes half a row from small screens up.
            AddDetailItem(builder, 0, 6, "Code", value =>
            {
                value.OpenComponent<MudText>(0);
                value.AddComponentParameter(1, "Typo", Typo.body1);
                value.AddComponentParameter(2, "Class", "font-weight-medium");
                value.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, Account.Code)));
                value.CloseComponent();
            });

            AddDetailItem(builder, 10, 6, "Name", value =>
            {
                value.OpenComponent<MudText>(0);
                value.AddComponentParameter(1, "Typo", Typo.body1);
                value.AddComponentParameter(2, "Class", "font-weight-medium");
                value.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, Account.Name)));
                value.CloseComponent();
            });

            AddDetailItem(builder, 20, 6, "Type", value =>
            {
                // The chip's type argument only types its value; the shown text comes from
                // TypeName and the colour from GetAccountTypeColor.
                value.OpenComponent<MudChip<AccountType>>(0);
                value.AddComponentParameter(1, "Size", (Size?)Size.Small);
                value.AddComponentParameter(2, "Color", (Color?)GetAccountTypeColor(Account.Type));
                value.AddComponentParameter(3, "Variant", (Variant?)Variant.Filled);
                value.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, Account.TypeName)));
                value.CloseComponent();
            });

            AddDetailItem(builder, 30, 6, "Parent Account", value =>
            {
                value.OpenComponent<MudText>(0);
                value.AddComponentParameter(1, "Typo", Typo.body1);
                // A null ParentName is shown as "None".
                value.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, Account.ParentName ?? "None")));
                value.CloseComponent();
            });

            AddDetailItem(builder, 40, 6, "Opening Balance", value =>
            {
                value.OpenComponent<MudText>(0);
                value.AddComponentParameter(1, "Typo", Typo.body1);
                value.AddComponentParameter(2, "Class", "font-weight-medium");
                // Writes the formatted amount followed by the balance type in parentheses, e.g.
                // 2500 becomes "2,500.00 (" + type + ")".
                value.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(0, FormatAmount(Account.OpeningBalance));
                    text.AddContent(1, " (");
                    text.AddContent(2, Account.OpeningBalanceType.ToString());
                    text.AddContent(3, ")");
                }));
                value.CloseComponent();
            });

            AddDetailItem(builder, 50, 6, "Status", value =>
            {
                value.OpenComponent<MudChip<bool>>(0);
                value.AddComponentParameter(1, "Size", (Size?)Size.Small);
                value.AddComponentParameter(2, "Color", (Color?)(Account.IsActive ? Color.Success : Color.Default));
                value.AddComponentParameter(3, "Variant", (Variant?)Variant.Filled);
                value.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, Account.IsActive ? "Active" : "Inactive")));
                value.CloseComponent();
            });

            // Both null and empty descriptions hide the row; passing a null sm makes it span the
            // full width at every breakpoint.
            if (!string.IsNullOrEmpty(Account.Description))
            {
                AddDetailItem(builder, 60, null, "Description", value =>
                {
                    value.OpenComponent<MudText>(0);
                    value.AddComponentParameter(1, "Typo", Typo.body1);
                    value.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, Account.Description)));
                    value.CloseComponent();
                });
            }

            if (Account.IsSystemAccount)
            {
                // Sequences 70 to 72 start after the description's range of 60 to 63, so they stay
                // unique whether or not the description is shown.
                builder.OpenComponent<MudItem>(70);
                builder.AddComponentParameter(71, "xs", 12);
                builder.AddAttribute(72, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudAlert>(0);
                    item.AddComponentParameter(1, "Severity", Severity.Info);
                    item.AddComponentParameter(2, "Variant", Variant.Text);
                    item.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(0, "This is a system account and cannot be modified or deleted.")));
                    item.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Writes a MudItem frame at the given sequence: xs at sequence+1, sm at sequence+2 only
        /// when given, and content at sequence+3. Callers must therefore space base sequences at
        /// least 4 apart.
        /// </summary>
        private static void AddDetailItem(RenderTreeBuilder builder, int sequence, int? sm, string label, RenderFragment value)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddComponentParameter(sequence + 1, "xs", 12);
            if (sm.HasValue)
            {
                builder.AddComponentParameter(sequence + 2, "sm", sm.Value);
            }
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudStack>(0);
                item.AddComponentParameter(1, "Spacing", 0);
                // The label and the caller's value fragment are stacked with zero spacing, so the
                // label sits directly above the value.
                item.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudText>(0);
                    stack.AddComponentParameter(1, "Typo", Typo.subtitle2);
                    stack.AddComponentParameter(2, "Class", "mud-text-secondary");
                    stack.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                    stack.CloseComponent();
                    // The caller's fragment is inserted as-is, after the label, at sequence 4
                    // inside this stack's builder.
                    stack.AddContent(4, value);
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
