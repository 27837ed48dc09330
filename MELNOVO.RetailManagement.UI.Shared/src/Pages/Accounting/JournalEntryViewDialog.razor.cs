/*
 * Renders a read-only dialog for one journal entry by calling the render-tree builder directly
 * instead of using Razor markup. BuildRenderTree opens a MudDialog and fills its title, content
 * and action slots with fragments. The content shows a placeholder when no entry is supplied;
 * otherwise it shows a grid of header fields, a table of lines and the debit, credit and balance
 * totals. Small static helpers build each field, total row and header cell inside their own
 * region, so sequence numbers inside a helper can restart at zero. The only state read is the
 * JournalEntry parameter and the cascaded dialog instance, which the Close button uses to cancel
 * the dialog.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting;

public class JournalEntryViewDialog : BaseComponent
{
    /// <summary>
    /// Supplied by cascade when this component runs inside a MudBlazor dialog; Cancel calls through
    /// it, so it has to be present before Close is clicked.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
    /// <summary>
    /// May be null; BuildDialogContent checks for that and shows a message instead of reading any
    /// member.
    /// </summary>
    [Parameter] public GetJournalEntry JournalEntry { get; set; }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// "N2" gives two decimals with the current culture's group separator, e.g. 1234.5 becomes
    /// "1,234.50" under en-US.
    /// </summary>
    private string FormatAmount(decimal amount) => amount.ToString("N2");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so the renderer can match frames between
        // renders; each nested lambda gets its own builder, so numbering restarts inside it.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "Journal Entry Details")));
            title.CloseComponent();
        }));
        builder.AddAttribute(6, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(7, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        // Guards every later dereference of JournalEntry, since BuildEntryDetails reads its
        // members without checks.
        if (JournalEntry != null)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Spacing", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildEntryDetails);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudText>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "Journal entry data not available.")));
            builder.CloseComponent();
        }
    }

    private void BuildEntryDetails(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            // The region arguments 0 to 4 scope the numbers used inside AddField, so the five
            // calls can reuse the same inner sequence numbers without clashing.
            AddField(grid, 0, 6, null, "Entry Date",
                ValueText(JournalEntry.EntryDate.ToString("dd MMM yyyy"), "font-weight-medium"));
            // Only null maps to "N/A" here, so an empty reference renders blank. Narration below
            // uses IsNullOrEmpty, so both null and empty show "N/A".
            AddField(grid, 1, 6, null, "Reference",
                ValueText(JournalEntry.Reference ?? "N/A", null));
            // Passing no sm value leaves only xs 12, so the narration takes the full row at every
            // width.
            AddField(grid, 2, null, null, "Narration",
                ValueText(string.IsNullOrEmpty(JournalEntry.Narration) ? "N/A" : JournalEntry.Narration, null));
            // Only the two chip fields pass Start alignment to their stack; the text fields keep
            // the stack's default.
            AddField(grid, 3, 6, AlignItems.Start, "Type",
                StatusChip(JournalEntry.IsManual ? Color.Info : Color.Default, JournalEntry.IsManual ? "Manual" : "Auto"));
            AddField(grid, 4, 6, AlignItems.Start, "Status",
                StatusChip(JournalEntry.IsApproved ? Color.Success : Color.Warning, JournalEntry.IsApproved ? "Approved" : "Pending"));
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(3);
        builder.AddComponentParameter(4, "Class", "my-3");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.h6);
        builder.AddComponentParameter(7, "Class", "mb-2");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Entry Lines")));
        builder.CloseComponent();

        // A null or empty Lines collection skips the table and all three totals and shows a
        // message instead.
        if (JournalEntry.Lines != null && JournalEntry.Lines.Any())
        {
            // The Breakpoint parameter sets where MudTable switches to its narrow-screen layout.
            builder.OpenComponent<MudTable<JournalEntryLineDto>>(10);
            builder.AddComponentParameter(11, "Items", JournalEntry.Lines);
            builder.AddComponentParameter(12, "Elevation", 0);
            builder.AddComponentParameter(13, "Dense", true);
            builder.AddComponentParameter(14, "Hover", false);
            builder.AddComponentParameter(15, "Breakpoint", Breakpoint.Sm);
            builder.AddAttribute(16, "HeaderContent", (RenderFragment)BuildTableHeader);
            builder.AddAttribute(17, "RowTemplate", (RenderFragment<JournalEntryLineDto>)BuildTableRow);
            builder.CloseComponent();

            // Both totals come from TotalDebit and TotalCredit on the DTO, not from summing Lines
            // here, so they show whatever values the DTO carries.
            AddTotalRow(builder, 18, "mt-3", Typo.subtitle1, "font-weight-medium", "Total Debit:", null,
                total => total.AddContent(0, FormatAmount(JournalEntry.TotalDebit)));
            AddTotalRow(builder, 19, null, Typo.subtitle1, "font-weight-medium", "Total Credit:", null,
                total => total.AddContent(0, FormatAmount(JournalEntry.TotalCredit)));

            builder.OpenComponent<MudDivider>(20);
            builder.AddComponentParameter(21, "Class", "my-2");
            builder.CloseComponent();

            // Success color only when the totals are exactly equal. The amount is the absolute
            // difference, labelled "(Dr)" when debit is larger and "(Cr)" otherwise, including the
            // equal case. For example, debit 150 and credit 100 render "50.00 (Dr)" in the Error
            // color, while 100 and 100 render "0.00 (Cr)" in Success.
            AddTotalRow(builder, 22, null, Typo.h6, "font-weight-bold", "Balance:",
                JournalEntry.TotalDebit == JournalEntry.TotalCredit ? Color.Success : Color.Error,
                balance =>
                {
                    balance.AddContent(0, FormatAmount(Math.Abs(JournalEntry.TotalDebit - JournalEntry.TotalCredit)));
                    balance.AddContent(1, " ");
                    balance.AddContent(2, JournalEntry.TotalDebit > JournalEntry.TotalCredit ? "(Dr)" : "(Cr)");
                });
        }
        else
        {
            builder.OpenComponent<MudText>(23);
            builder.AddComponentParameter(24, "Typo", Typo.body2);
            builder.AddComponentParameter(25, "Class", "mud-text-secondary");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, "No entry lines found.")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Each field takes the full width at xs 12; when sm is given, such as 6, the field takes half
    /// of the 12-column grid from that breakpoint up. The secondary-styled label is stacked above
    /// the supplied value fragment.
    /// </summary>
    private static void AddField(RenderTreeBuilder builder, int region, int? sm, AlignItems? alignItems, string label, RenderFragment value)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (sm.HasValue)
        {
            builder.AddComponentParameter(2, "sm", sm.Value);
        }
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudStack>(0);
            item.AddComponentParameter(1, "Spacing", 0);
            if (alignItems.HasValue)
            {
                item.AddComponentParameter(2, "AlignItems", alignItems);
            }
            item.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(0);
                stack.AddComponentParameter(1, "Typo", Typo.subtitle2);
                stack.AddComponentParameter(2, "Class", "mud-text-secondary");
                stack.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                stack.CloseComponent();
                // Inserts the caller's fragment in place, so the value can be plain text or a
                // chip.
                stack.AddContent(4, value);
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Returns a deferred fragment that captures value and cssClass, and runs only when AddField
    /// inserts it. A null cssClass omits the Class parameter entirely.
    /// </summary>
    private static RenderFragment ValueText(string value, string cssClass) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body1);
        if (cssClass != null)
        {
            builder.AddComponentParameter(2, "Class", cssClass);
        }
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
        builder.CloseComponent();
    };

    private static RenderFragment StatusChip(Color color, string value) => builder =>
    {
        // The chip is display-only: no value or click handler is set, so the bool type argument
        // carries nothing.
        builder.OpenComponent<MudChip<bool>>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "Variant", Variant.Filled);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, value)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Lays out a label on the left and a value on the right of one row, using SpaceBetween. Both
    /// texts share the same typography and class, and the color applies only to the value when one
    /// is given.
    /// </summary>
    private static void AddTotalRow(RenderTreeBuilder builder, int region, string rowClass, Typo typo, string textClass,
        string label, Color? valueColor, RenderFragment value)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Justify", Justify.SpaceBetween);
        builder.AddComponentParameter(3, "AlignItems", AlignItems.Center);
        if (rowClass != null)
        {
            builder.AddComponentParameter(4, "Class", rowClass);
        }
        builder.AddComponentParameter(5, "Spacing", 2);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudText>(0);
            row.AddComponentParameter(1, "Typo", typo);
            row.AddComponentParameter(2, "Class", textClass);
            row.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
            row.CloseComponent();

            row.OpenComponent<MudText>(4);
            row.AddComponentParameter(5, "Typo", typo);
            row.AddComponentParameter(6, "Class", textClass);
            if (valueColor.HasValue)
            {
                row.AddComponentParameter(7, "Color", valueColor.Value);
            }
            // The value is passed as a fragment so the balance row can add several content pieces.
            row.AddAttribute(8, "ChildContent", value);
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The four header cells are in a fixed order that has to match the four MudTd cells built in
    /// BuildTableRow; reordering one without the other misaligns the columns.
    /// </summary>
    private static void BuildTableHeader(RenderTreeBuilder builder)
    {
        AddHeaderCell(builder, 0, "Account");
        AddHeaderCell(builder, 1, "Debit");
        AddHeaderCell(builder, 2, "Credit");
        AddHeaderCell(builder, 3, "Description");
    }

    private static void AddHeaderCell(RenderTreeBuilder builder, int region, string title)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, title)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Called by MudTable once per line through the RowTemplate slot, with the current
    /// JournalEntryLineDto as context.
    /// </summary>
    private RenderFragment BuildTableRow(JournalEntryLineDto context) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, context.AccountName)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(2);
        builder.AddAttribute(3, "ChildContent", AmountCell(context.DebitAmount));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(4);
        builder.AddAttribute(5, "ChildContent", AmountCell(context.CreditAmount));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(6);
        builder.AddAttribute(7, "ChildContent", SecondaryText("-"));
        builder.CloseComponent();
    };

    /// <summary>
    /// Only amounts above zero are shown, in bold and formatted; zero or negative amounts render a
    /// muted dash. For example, debit 0 and credit 250 show "-" and "250.00".
    /// </summary>
    private RenderFragment AmountCell(decimal amount)
    {
        if (amount > 0)
        {
            return builder =>
            {
                builder.OpenComponent<MudText>(0);
                builder.AddComponentParameter(1, "Typo", Typo.body2);
                builder.AddComponentParameter(2, "Class", "font-weight-medium");
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, FormatAmount(amount))));
                builder.CloseComponent();
            };
        }

        return SecondaryText("-");
    }

    /// <summary>
    /// Shared muted body2 text used for dashes in empty cells.
    /// </summary>
    private static RenderFragment SecondaryText(string value) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Class", "mud-text-secondary");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
        builder.CloseComponent();
    };

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Creating the callback with this as receiver ties it to this component, so the component
        // re-renders after the click; Cancel then closes the dialog as cancelled.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Close")));
        builder.CloseComponent();
    }
}
