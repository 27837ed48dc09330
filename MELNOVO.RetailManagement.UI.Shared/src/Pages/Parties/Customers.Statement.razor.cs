/*
 * Builds the customer statement block of the Customers page in code with RenderTreeBuilder rather
 * than Razor markup. Two date pickers write straight into _statementFromDate and _statementToDate,
 * and a button calls LoadStatement. Everything below the inputs depends on _partyStatement: when
 * it is set, a summary of balances appears, followed by either a transaction table or a message
 * saying there are none. Each of the three helpers wraps its output in a region, so a caller
 * passes one outer sequence number and the helper numbers its own frames from zero. FormatAmount
 * and BuildClosingBalance are members of the partial class that this file calls but does not
 * define.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties
{
    public partial class Customers : BaseComponent, IDisposable
    {
        // Outstanding Tab - Statement Generation
        private void BuildStatementSection(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff can match frames between
            // renders. Each child-content lambda starts its own numbering, which is why the same
            // small numbers can appear again inside nested fragments.
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 2);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
            {
                // Each lambda assigns the picked value, possibly null, back to its field. The next
                // statement load reads these fields, not the pickers.
                AddStatementDateItem(grid, 3, "From Date", _statementFromDate, value => _statementFromDate = value);
                AddStatementDateItem(grid, 4, "To Date", _statementToDate, value => _statementToDate = value);

                grid.OpenComponent<MudItem>(5);
                grid.AddComponentParameter(6, "xs", 12);
                grid.AddComponentParameter(7, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(8);
                    item.AddComponentParameter(9, "Variant", Variant.Filled);
                    item.AddComponentParameter(10, "Color", Color.Secondary);
                    item.AddComponentParameter(11, "Size", Size.Small);
                    // LoadStatement is wrapped as Func<Task> so the event system awaits the
                    // asynchronous load. Because this component is the receiver, its event
                    // handling runs once the click completes.
                    item.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(LoadStatement)));
                    item.AddComponentParameter(13, "StartIcon", Icons.Material.Filled.Search);
                    item.AddComponentParameter(14, "ChildContent", (RenderFragment)(button => button.AddContent(15, "Generate Statement")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            // While no statement is loaded, only the date inputs and the button are drawn.
            if (_partyStatement != null)
            {
                builder.OpenComponent<MudPaper>(16);
                builder.AddComponentParameter(17, "Elevation", 0);
                builder.AddComponentParameter(18, "Class", "pa-3 bg-light mt-3");
                builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudStack>(20);
                    paper.AddComponentParameter(21, "Spacing", 2);
                    paper.AddComponentParameter(22, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudText>(23);
                        stack.AddComponentParameter(24, "Typo", Typo.body2);
                        stack.AddComponentParameter(25, "Class", "font-weight-medium");
                        stack.AddComponentParameter(26, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(27, "Statement Period: ");
                            // Both period dates use the pattern "dd MMM yyyy". The month
                            // abbreviation comes from the current culture.
                            text.AddContent(28, _partyStatement.FromDate.ToString("dd MMM yyyy"));
                            text.AddContent(29, " - ");
                            text.AddContent(30, _partyStatement.ToDate.ToString("dd MMM yyyy"));
                        }));
                        stack.CloseComponent();

                        stack.OpenComponent<MudGrid>(31);
                        stack.AddComponentParameter(32, "Spacing", 2);
                        stack.AddComponentParameter(33, "ChildContent", (RenderFragment)(grid =>
                        {
                            AddStatementAmountItem(grid, 34, "Opening Balance", FormatAmount(_partyStatement.OpeningBalance), null);
                            // Debit figures are styled red and credit figures green, the same
                            // colours the table rows use.
                            AddStatementAmountItem(grid, 35, "Total Debits", FormatAmount(_partyStatement.TotalDebits), "color: #d32f2f;");
                            AddStatementAmountItem(grid, 36, "Total Credits", FormatAmount(_partyStatement.TotalCredits), "color: #2e7d32;");

                            grid.OpenComponent<MudItem>(37);
                            grid.AddComponentParameter(38, "xs", 12);
                            grid.AddComponentParameter(39, "sm", 6);
                            // The closing balance cell is not built inline. The
                            // BuildClosingBalance method group is cast to a RenderFragment and
                            // rendered as this item's content.
                            grid.AddComponentParameter(40, "ChildContent", (RenderFragment)BuildClosingBalance);
                            grid.CloseComponent();
                        }));
                        stack.CloseComponent();
                    }));
                    paper.CloseComponent();
                }));
                builder.CloseComponent();

                // The table is drawn only when Transactions is non-null and holds at least one
                // entry. Otherwise control falls through to the no-transactions message.
                if (_partyStatement.Transactions != null && _partyStatement.Transactions.Any())
                {
                    builder.OpenComponent<MudTable<StatementTransaction>>(41);
                    builder.AddComponentParameter(42, "Items", _partyStatement.Transactions);
                    builder.AddComponentParameter(43, "Dense", true);
                    builder.AddComponentParameter(44, "Hover", false);
                    builder.AddComponentParameter(45, "Class", "mt-3");
                    builder.AddComponentParameter(46, "HeaderContent", (RenderFragment)(header =>
                    {
                        // One header cell is emitted per title, in the same order as the row cells
                        // below. The loop repeats sequence numbers 47 to 50 for sibling frames, as
                        // Blazor expects for loops, and each iteration captures its own title.
                        foreach (var title in new[] { "Date", "Reference", "Description", "Debit", "Credit", "Balance" })
                        {
                            header.OpenComponent<MudTh>(47);
                            header.AddComponentParameter(48, "Style", "padding: 8px;");
                            header.AddComponentParameter(49, "ChildContent", (RenderFragment)(th => th.AddContent(50, title)));
                            header.CloseComponent();
                        }
                    }));
                    // The curried lambda takes a transaction and returns the fragment that draws
                    // its row. MudTable calls it once for each item.
                    builder.AddComponentParameter(51, "RowTemplate", (RenderFragment<StatementTransaction>)(context => row =>
                    {
                        // A null Date renders as "-" instead of an empty cell.
                        AddStatementCell(row, 52, "Date", "font-size: 0.875rem;",
                            context.Date?.ToString("dd MMM yyyy") ?? "-");
                        AddStatementCell(row, 53, "Reference", "font-size: 0.875rem;",
                            string.IsNullOrEmpty(context.Reference) ? "-" : context.Reference);
                        AddStatementCell(row, 54, "Description", "font-size: 0.875rem;",
                            string.IsNullOrEmpty(context.Description) ? "-" : context.Description);
                        // Only positive amounts are shown. A zero or negative Debit or Credit
                        // renders as "-".
                        AddStatementCell(row, 55, "Debit", "font-size: 0.875rem; color: #d32f2f;",
                            context.Debit > 0 ? FormatAmount(context.Debit) : "-");
                        AddStatementCell(row, 56, "Credit", "font-size: 0.875rem; color: #2e7d32;",
                            context.Credit > 0 ? FormatAmount(context.Credit) : "-");

                        row.OpenComponent<MudTd>(57);
                        row.AddComponentParameter(58, "DataLabel", "Balance");
                        row.AddComponentParameter(59, "Style", "padding: 8px;");
                        row.AddComponentParameter(60, "ChildContent", (RenderFragment)(cell =>
                        {
                            // The sign of the balance selects the colour: positive is red,
                            // negative is green with an " Adv" suffix, and zero inherits the
                            // surrounding colour. For example, a balance of -250 is drawn as
                            // FormatAmount(250) followed by " Adv" in green.
                            string balanceColor = context.Balance == 0 ? "inherit" : context.Balance > 0 ? "#d32f2f" : "#2e7d32";
                            string rowSuffix = context.Balance < 0 ? " Adv" : "";
                            cell.OpenComponent<MudText>(61);
                            cell.AddComponentParameter(62, "Typo", Typo.body2);
                            cell.AddComponentParameter(63, "Class", "font-weight-medium");
                            cell.AddComponentParameter(64, "Style", "color:" + balanceColor);
                            cell.AddComponentParameter(65, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(66, FormatAmount(Math.Abs(context.Balance)));
                                text.AddContent(67, rowSuffix);
                            }));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    builder.CloseComponent();
                    // The return prevents the no-transactions message from also rendering under
                    // the table.
                    return;
                }

                // This is reached only when a statement is loaded but its Transactions list is
                // null or empty.
                builder.OpenComponent<MudText>(68);
                builder.AddComponentParameter(69, "Typo", Typo.body2);
                builder.AddComponentParameter(70, "Class", "mud-text-secondary mt-2");
                builder.AddComponentParameter(71, "ChildContent", (RenderFragment)(text => text.AddContent(72, "No transactions found for the selected period.")));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// The helper emits one half-width grid item (full width on extra-small screens) holding a
        /// date picker. OpenRegion lets the caller pass a single distinct sequence number while the
        /// inner frames keep their own numbering from zero.
        /// </summary>
        private void AddStatementDateItem(RenderTreeBuilder builder, int sequence, string label, DateTime? date, Action<DateTime?> dateChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "sm", 6);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDatePicker>(4);
                item.AddComponentParameter(5, "Label", label);
                item.AddComponentParameter(6, "Variant", Variant.Outlined);
                item.AddComponentParameter(7, "Date", date);
                // The caller's setter is wrapped in an EventCallback. A change in the picker
                // therefore updates the caller's field and runs this component's event handling.
                item.AddComponentParameter(8, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, dateChanged));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The helper draws a grey caption above a medium-weight amount inside a half-width grid
        /// item. The amount arrives already formatted as text, so formatting happens before this
        /// call.
        /// </summary>
        private void AddStatementAmountItem(RenderTreeBuilder builder, int sequence, string caption, string amount, string? amountStyle)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "sm", 6);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudText>(4);
                item.AddComponentParameter(5, "Typo", Typo.caption);
                item.AddComponentParameter(6, "Class", "mud-text-secondary");
                item.AddComponentParameter(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, caption)));
                item.CloseComponent();

                item.OpenComponent<MudText>(9);
                item.AddComponentParameter(10, "Typo", Typo.body2);
                item.AddComponentParameter(11, "Class", "font-weight-medium");
                // When amountStyle is null, the Style parameter is left out entirely, so the text
                // keeps its default colour.
                if (amountStyle != null)
                {
                    item.AddComponentParameter(12, "Style", amountStyle);
                }
                item.AddComponentParameter(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, amount)));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The method is static because it uses only its arguments. Each call adds exactly one
        /// table cell, labelled for MudTable's small-screen layout, containing one styled text.
        /// </summary>
        private static void AddStatementCell(RenderTreeBuilder builder, int sequence, string label, string textStyle, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", label);
            builder.AddComponentParameter(2, "Style", "padding: 8px;");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudText>(4);
                cell.AddComponentParameter(5, "Typo", Typo.body2);
                cell.AddComponentParameter(6, "Style", textStyle);
                cell.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, text)));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
