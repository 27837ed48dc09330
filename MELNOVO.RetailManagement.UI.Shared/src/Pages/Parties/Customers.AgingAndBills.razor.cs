/*
 * Hand-built RenderTreeBuilder code for parts of the Customers page: an aging breakdown of the
 * outstanding balance, plus the row layouts for the purchase-bill and sales-invoice tables.
 * BuildAgingAnalysisItems reads the shared _agingAnalysis field and emits a full-width total line
 * followed by four bucket tiles. The two row-template methods each turn one DTO into a
 * RenderFragment of four MudTd cells (number, date, amount, status) that a MudTable calls once per
 * row. Every amount passes through FormatAmount, so amount display is decided in one method.
 * Nested RenderFragments run later, when the MudBlazor component receiving them renders, so they
 * read the values current at that render. The class attributes require a signed-in user who also
 * passes the PartyFeature.View policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using System.Net.Http.Json;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Parties;

[Authorize]
[Authorize(Policy = "PartyFeature.View")]
public partial class Customers : BaseComponent, IDisposable
{
    /// <summary>
    /// Emits MudItem siblings straight into the caller's builder, so it must be called inside an
    /// open grid container frame. It closes every frame it opens, leaving the builder at the depth
    /// it found it. _agingAnalysis must be non-null whenever these items render, since every tile
    /// dereferences it.
    /// </summary>
    private void BuildAgingAnalysisItems(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that Blazor's diff uses to match frames between
        // renders. They rise in code order and are unique here, so a new tile needs fresh numbers
        // placed in order rather than reused or computed ones.
        builder.OpenComponent<MudItem>(620);
        // xs 12 spans all twelve grid columns, so the total always sits on its own line above the
        // tiles.
        builder.AddComponentParameter(621, "xs", 12);
        // ChildContent is passed as an attribute holding a RenderFragment. MudItem invokes it with
        // its own builder, which is why the inner calls use the lambda parameter and not builder.
        builder.AddAttribute(622, "ChildContent", new RenderFragment(item =>
        {
            item.OpenComponent<MudText>(623);
            item.AddComponentParameter(624, "Typo", Typo.body2);
            item.AddComponentParameter(625, "Class", "mb-2 font-weight-medium");
            item.AddAttribute(626, "ChildContent", new RenderFragment(text =>
            {
                // The label and the value are two adjacent text frames inside one MudText, so they
                // render as a single line with the formatted total right after the caption.
                text.AddContent(627, "Outstanding Amount: ");
                text.AddContent(628, FormatAmount(_agingAnalysis.TotalOutstanding));
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        // Markup frames only carry the whitespace a markup template would leave between siblings;
        // they affect DOM spacing, not the grid layout.
        builder.AddMarkupContent(629, "\r\n                                            ");

        builder.OpenComponent<MudItem>(630);
        builder.AddComponentParameter(631, "xs", 12);
        // With sm 6 each tile takes half the row from the small breakpoint up. The four buckets
        // therefore form a two-by-two block there and stack one per row on extra-small screens.
        builder.AddComponentParameter(632, "sm", 6);
        builder.AddAttribute(633, "ChildContent", new RenderFragment(item =>
        {
            // Each tile is a MudPaper with a caption-sized bucket label above the amount. All four
            // tiles share the same padding and background classes and differ only in label, value
            // and value colour.
            item.OpenComponent<MudPaper>(634);
            item.AddComponentParameter(635, "Elevation", 0);
            item.AddComponentParameter(636, "Class", "pa-2 bg-light shadow-sm");
            item.AddAttribute(637, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(638);
                paper.AddComponentParameter(639, "Typo", Typo.caption);
                paper.AddComponentParameter(640, "Class", "mud-text-secondary");
                paper.AddAttribute(641, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(642, "0-30 Days");
                }));
                paper.CloseComponent();
                paper.AddMarkupContent(643, "\r\n                                                    ");
                paper.OpenComponent<MudText>(644);
                paper.AddComponentParameter(645, "Typo", Typo.body2);
                paper.AddComponentParameter(646, "Class", "font-weight-medium");
                paper.AddAttribute(647, "ChildContent", new RenderFragment(text =>
                {
                    // The current bucket keeps the default text colour; only the overdue buckets
                    // below get an inline colour.
                    text.AddContent(648, FormatAmount(_agingAnalysis.Current0To30));
                }));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(649, "\r\n                                            ");

        builder.OpenComponent<MudItem>(650);
        builder.AddComponentParameter(651, "xs", 12);
        builder.AddComponentParameter(652, "sm", 6);
        builder.AddAttribute(653, "ChildContent", new RenderFragment(item =>
        {
            item.OpenComponent<MudPaper>(654);
            item.AddComponentParameter(655, "Elevation", 0);
            item.AddComponentParameter(656, "Class", "pa-2 bg-light shadow-sm");
            item.AddAttribute(657, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(658);
                paper.AddComponentParameter(659, "Typo", Typo.caption);
                paper.AddComponentParameter(660, "Class", "mud-text-secondary");
                paper.AddAttribute(661, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(662, "31-60 Days");
                }));
                paper.CloseComponent();
                paper.AddMarkupContent(663, "\r\n                                                    ");
                paper.OpenComponent<MudText>(664);
                paper.AddComponentParameter(665, "Typo", Typo.body2);
                paper.AddComponentParameter(666, "Class", "font-weight-medium");
                // Colour is set through inline Style, so it wins over class-based colours on this
                // MudText. The 31-60 and 61-90 buckets share orange, while 90+ is red.
                paper.AddComponentParameter(667, "Style", "color: orange;");
                paper.AddAttribute(668, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(669, FormatAmount(_agingAnalysis.Overdue31To60));
                }));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(670, "\r\n                                            ");

        builder.OpenComponent<MudItem>(671);
        builder.AddComponentParameter(672, "xs", 12);
        builder.AddComponentParameter(673, "sm", 6);
        builder.AddAttribute(674, "ChildContent", new RenderFragment(item =>
        {
            item.OpenComponent<MudPaper>(675);
            item.AddComponentParameter(676, "Elevation", 0);
            item.AddComponentParameter(677, "Class", "pa-2 bg-light shadow-sm");
            item.AddAttribute(678, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(679);
                paper.AddComponentParameter(680, "Typo", Typo.caption);
                paper.AddComponentParameter(681, "Class", "mud-text-secondary");
                paper.AddAttribute(682, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(683, "61-90 Days");
                }));
                paper.CloseComponent();
                paper.AddMarkupContent(684, "\r\n                                                    ");
                paper.OpenComponent<MudText>(685);
                paper.AddComponentParameter(686, "Typo", Typo.body2);
                paper.AddComponentParameter(687, "Class", "font-weight-medium");
                paper.AddComponentParameter(688, "Style", "color: orange;");
                paper.AddAttribute(689, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(690, FormatAmount(_agingAnalysis.Overdue61To90));
                }));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(691, "\r\n                                            ");

        builder.OpenComponent<MudItem>(692);
        builder.AddComponentParameter(693, "xs", 12);
        builder.AddComponentParameter(694, "sm", 6);
        builder.AddAttribute(695, "ChildContent", new RenderFragment(item =>
        {
            item.OpenComponent<MudPaper>(696);
            item.AddComponentParameter(697, "Elevation", 0);
            item.AddComponentParameter(698, "Class", "pa-2 bg-light shadow-sm");
            item.AddAttribute(699, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(700);
                paper.AddComponentParameter(701, "Typo", Typo.caption);
                paper.AddComponentParameter(702, "Class", "mud-text-secondary");
                paper.AddAttribute(703, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(704, "90+ Days");
                }));
                paper.CloseComponent();
                paper.AddMarkupContent(705, "\r\n                                                    ");
                paper.OpenComponent<MudText>(706);
                paper.AddComponentParameter(707, "Typo", Typo.body2);
                paper.AddComponentParameter(708, "Class", "font-weight-medium");
                // The range captions are literal strings, and nothing here ties them to the bucket
                // fields. Changing how buckets are split means editing these captions as well.
                paper.AddComponentParameter(709, "Style", "color: red;");
                paper.AddAttribute(710, "ChildContent", new RenderFragment(text =>
                {
                    // Overdue90Plus is read when MudText renders this fragment. If _agingAnalysis
                    // is replaced and the component re-renders, the new object's value appears.
                    text.AddContent(711, FormatAmount(_agingAnalysis.Overdue90Plus));
                }));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns a new RenderFragment closing over context, for use as a purchase-bill MudTable row
    /// template. Each call describes the four cells of one bill, and the frames go into whatever
    /// builder the table passes in.
    /// </summary>
    private RenderFragment PurchaseRowTemplate(GetPurchase context)
    {
        return row =>
        {
            row.OpenComponent<MudTd>(743);
            // DataLabel is the caption MudTable shows beside the value when rows collapse into its
            // stacked small-screen layout.
            row.AddComponentParameter(744, "DataLabel", "Bill No");
            row.AddComponentParameter(745, "Style", "padding: 8px;");
            row.AddAttribute(746, "ChildContent", new RenderFragment(cell =>
            {
                cell.OpenComponent<MudText>(747);
                cell.AddComponentParameter(748, "Typo", Typo.body2);
                cell.AddComponentParameter(749, "Class", "font-weight-medium");
                cell.AddAttribute(750, "ChildContent", new RenderFragment(text =>
                {
                    // Purchases and sales expose the same field names used here (InvoiceNo,
                    // GrandTotal, StatusBadgeClass, StatusLabel); only the column captions differ.
                    text.AddContent(751, context.InvoiceNo);
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
            row.AddMarkupContent(752, "\r\n                                                ");

            row.OpenComponent<MudTd>(753);
            row.AddComponentParameter(754, "DataLabel", "Date");
            row.AddComponentParameter(755, "Style", "padding: 8px;");
            row.AddAttribute(756, "ChildContent", new RenderFragment(cell =>
            {
                cell.OpenComponent<MudText>(757);
                cell.AddComponentParameter(758, "Typo", Typo.body2);
                cell.AddComponentParameter(759, "Style", "font-size: 0.875rem;");
                cell.AddAttribute(760, "ChildContent", new RenderFragment(text =>
                {
                    // The cast reads InvoiceDate as declared on BasePurchaseDto, which matters if
                    // GetPurchase declares its own member of that name. The format gives a
                    // two-digit day, a current-culture abbreviated month and a four-digit year.
                    // Unlike the sales row, there is no fallback for an unset date.
                    text.AddContent(761, ((BasePurchaseDto)context).InvoiceDate.ToString("dd MMM yyyy"));
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
            row.AddMarkupContent(762, "\r\n                                                ");

            row.OpenComponent<MudTd>(763);
            row.AddComponentParameter(764, "DataLabel", "Amount");
            row.AddComponentParameter(765, "Style", "padding: 8px;");
            row.AddAttribute(766, "ChildContent", new RenderFragment(cell =>
            {
                cell.OpenComponent<MudText>(767);
                cell.AddComponentParameter(768, "Typo", Typo.body2);
                cell.AddComponentParameter(769, "Class", "font-weight-medium");
                cell.AddAttribute(770, "ChildContent", new RenderFragment(text =>
                {
                    // GrandTotal is the only amount shown per bill, formatted by the same
                    // FormatAmount as the aging tiles.
                    text.AddContent(771, FormatAmount(context.GrandTotal));
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
            row.AddMarkupContent(772, "\r\n                                                ");

            row.OpenComponent<MudTd>(773);
            row.AddComponentParameter(774, "DataLabel", "Status");
            row.AddComponentParameter(775, "Style", "padding: 8px;");
            row.AddAttribute(776, "ChildContent", new RenderFragment(cell =>
            {
                // Status is a plain span rather than a MudBlazor component, so its appearance
                // comes entirely from the status-badge CSS class plus the per-row modifier.
                cell.OpenElement(777, "span");
                // If StatusBadgeClass is null, string concatenation treats it as empty, and the
                // span gets only the base class with a trailing space.
                cell.AddAttribute(778, "class", "status-badge " + context.StatusBadgeClass);
                cell.AddContent(779, context.StatusLabel);
                cell.CloseElement();
            }));
            row.CloseComponent();
        };
    }

    /// <summary>
    /// Same shape as PurchaseRowTemplate but for the sales-invoice table, with its own sequence
    /// range. The only behavioural difference is the fallback in the date cell.
    /// </summary>
    private RenderFragment SalesRowTemplate(GetSales context)
    {
        return row =>
        {
            row.OpenComponent<MudTd>(811);
            row.AddComponentParameter(812, "DataLabel", "Invoice No");
            row.AddComponentParameter(813, "Style", "padding: 8px;");
            row.AddAttribute(814, "ChildContent", new RenderFragment(cell =>
            {
                cell.OpenComponent<MudText>(815);
                cell.AddComponentParameter(816, "Typo", Typo.body2);
                cell.AddComponentParameter(817, "Class", "font-weight-medium");
                cell.AddAttribute(818, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(819, context.InvoiceNo);
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
            row.AddMarkupContent(820, "\r\n                                                ");

            row.OpenComponent<MudTd>(821);
            row.AddComponentParameter(822, "DataLabel", "Date");
            row.AddComponentParameter(823, "Style", "padding: 8px;");
            row.AddAttribute(824, "ChildContent", new RenderFragment(cell =>
            {
                cell.OpenComponent<MudText>(825);
                cell.AddComponentParameter(826, "Typo", Typo.body2);
                cell.AddComponentParameter(827, "Style", "font-size: 0.875rem;");
                cell.AddAttribute(828, "ChildContent", new RenderFragment(text =>
                {
                    // As in the purchase row, the cast reads the InvoiceDate member declared on
                    // the base DTO.
                    var invoiceDate = ((BaseSalesDto)context).InvoiceDate;
                    // An invoice date equal to its type's default counts as unset and falls back
                    // to CreatedDate. For example, a DateTime left at MinValue shows the creation
                    // date instead.
                    DateTime? shownDate = invoiceDate != default ? invoiceDate : context.CreatedDate;
                    // If the fallback is also null, the cell shows a hyphen rather than staying
                    // empty.
                    text.AddContent(829, shownDate?.ToString("dd MMM yyyy") ?? "-");
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
            row.AddMarkupContent(830, "\r\n                                                ");

            row.OpenComponent<MudTd>(831);
            row.AddComponentParameter(832, "DataLabel", "Amount");
            row.AddComponentParameter(833, "Style", "padding: 8px;");
            row.AddAttribute(834, "ChildContent", new RenderFragment(cell =>
            {
                cell.OpenComponent<MudText>(835);
                cell.AddComponentParameter(836, "Typo", Typo.body2);
                cell.AddComponentParameter(837, "Class", "font-weight-medium");
                cell.AddAttribute(838, "ChildContent", new RenderFragment(text =>
                {
                    text.AddContent(839, FormatAmount(context.GrandTotal));
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
            row.AddMarkupContent(840, "\r\n                                                ");

            row.OpenComponent<MudTd>(841);
            row.AddComponentParameter(842, "DataLabel", "Status");
            row.AddComponentParameter(843, "Style", "padding: 8px;");
            row.AddAttribute(844, "ChildContent", new RenderFragment(cell =>
            {
                cell.OpenElement(845, "span");
                // The badge rule matches the purchase row: the class list is the base class plus
                // StatusBadgeClass.
                cell.AddAttribute(846, "class", "status-badge " + context.StatusBadgeClass);
                cell.AddContent(847, context.StatusLabel);
                cell.CloseElement();
            }));
            row.CloseComponent();
        };
    }
}
