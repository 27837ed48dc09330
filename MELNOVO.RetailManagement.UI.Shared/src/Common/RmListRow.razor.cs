using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Common;

/// <summary>
/// Standard mobile-style list row used across RMS module list pages
/// (Sales / Purchase / Return / Ledger / Quotation / Party / Billing Parties).
///
/// Layout (left → right):
///   [Leading] [Avatar?] [Title/Subtitle/Meta (flex-grow)] [Amount + Chip on right] [Actions]
///
/// Every field except Title is optional, so the same component renders cleanly for
/// bills (Sales/Purchase/Return), ledgers (Customer/Supplier/Quotation), and directory
/// lists (Parties / BillingParties). Pass a fixed Accent color for type coding (e.g.
/// green for sales, red for purchase, orange for quotations).
/// </summary>
/// <example>
/// <![CDATA[
/// <RmListRow Title="@($"{Result.InvoiceNo} · {Result.PartyName}")"
///            Subtitle="@Result.ItemDetails"
///            Meta="@($"{Result.InvoiceDate:dd MMM yyyy} · ID: {id}")"
///            Amount="@($"₹{Result.NetAmount:0.00}")"
///            AmountClass="color-success"
///            Chip="@Result.Status"
///            ChipClass="@GetStatusBadgeClass(Result.Status)"
///            Accent="#2f9662"
///            AvatarText="@FirstLetter(Result.PartyName)"
///            AvatarColor="#2f9662"
///            Active="@(SelectedSales?.SalesGID == Result.SalesGID)"
///            OnClick="@(() => Sel(Result))"
///            ActionsTitle="Transaction actions">
///   <Actions>
///       <RmIconButton Icon="edit"       Variant="RmIconButtonVariant.Subtle" ShowLabel Label="Edit"   Title="Edit"   OnClick="@(() => Edit(Result))" />
///       <RmIconButton Icon="swap_horiz" Variant="RmIconButtonVariant.Subtle" ShowLabel Label="Status" Title="Status" OnClick="@(() => Show(Result))" />
///       <RmIconButton Icon="delete"     Variant="RmIconButtonVariant.Subtle" IconClass="color-danger" ShowLabel Label="Delete" Title="Delete" OnClick="@(() => Delete(Result))" />
///   </Actions>
/// </RmListRow>
/// ]]>
/// </example>
public class RmListRow : BaseComponent
{
    /// <summary>First strong line — typically the invoice number plus party/title.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    /// <summary>Second muted line — item summary, email, GSTIN state, etc.</summary>
    [Parameter] public string? Subtitle { get; set; }

    /// <summary>Third muted line — date, audit ID, tiny tag.</summary>
    [Parameter] public string? Meta { get; set; }

    /// <summary>Right-aligned bold amount (e.g. "₹1,234.00"). Leave null for ledger/party rows.</summary>
    [Parameter] public string? Amount { get; set; }

    /// <summary>Color class on Amount (color-success, color-danger, color-info, etc.).</summary>
    [Parameter] public string? AmountClass { get; set; }

    /// <summary>Hover-only tooltip text on Amount (e.g. "Tap Edit to load this sales").</summary>
    [Parameter] public string? AmountTitle { get; set; }

    /// <summary>Status text below the amount (Received, Due, Cancelled, …).</summary>
    [Parameter] public string? Chip { get; set; }

    /// <summary>Chip color class (status-badge status-badge-receipt / -due / -partial / -cancelled / -active).</summary>
    [Parameter] public string ChipClass { get; set; } = "status-badge-partial";

    /// <summary>One-or-two letter initials for a colored avatar. Null hides the avatar (ledgers).</summary>
    [Parameter] public string? AvatarText { get; set; }

    /// <summary>Avatar background hex color.</summary>
    [Parameter] public string AvatarColor { get; set; } = "#607d8b";

    /// <summary>Highlight the row as selected (adds the sales-list-item-active class).</summary>
    [Parameter] public bool Active { get; set; }

    /// <summary>Page-specific extra classes (added on top of list-item-card / rm-list-row).</summary>
    [Parameter] public string? CssClass { get; set; }

    /// <summary>Click handler (fires when the row body is clicked, NOT the Actions area).</summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>Optional element before the avatar (e.g. an ID number for the Quotation list).</summary>
    [Parameter] public RenderFragment? Leading { get; set; }

    /// <summary>Right-side action buttons. Automatically separated from OnClick by an event.stopPropagation wrapper.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>Type color for the bill-type accent stripe (green sales / red purchase / yellow return / ...).</summary>
    [Parameter] public string Accent { get; set; } = "#9e9e9e";

    /// <summary>Tooltip on the overflow actions menu (three-dot toggle). Defaults to "Actions".</summary>
    [Parameter] public string ActionsTitle { get; set; } = "Actions";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When Active is false the null adds nothing, and the extra spaces are harmless. For
        // example, Active with CssClass "x" gives "list-item-card rm-list-row
        // sales-list-item-active x".
        var rowClass = "list-item-card rm-list-row " + (Active ? "sales-list-item-active" : null) + " " + CssClass;
        // Accent goes into the style verbatim, so it must be a valid CSS colour. For example,
        // "#2f9662" with a handler gives "cursor: pointer; border-left: 4px solid #2f9662
        // !important;".
        var rowStyle = (OnClick.HasDelegate ? "cursor: pointer;" : null) + " border-left: 4px solid " + Accent + " !important;";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", rowClass);
        builder.AddAttribute(2, "style", rowStyle);
        // The handler is always attached, but HandleClick does nothing without a delegate. The
        // pointer cursor appears only when OnClick is set.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-content-between align-items-center gap-2");

        if (Leading != null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex-shrink-0");
            // Clicks inside Leading never select the row.
            builder.AddEventStopPropagationAttribute(8, "onclick", true);
            builder.AddContent(9, Leading);
            builder.CloseElement();
        }

        // A whitespace-only AvatarText hides the avatar, the same as null.
        if (!string.IsNullOrWhiteSpace(AvatarText))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "party-avatar flex-shrink-0");
            // AvatarColor is also inserted into the style unchecked.
            builder.AddAttribute(12, "style", "background:" + AvatarColor);
            builder.AddContent(13, AvatarText);
            builder.CloseElement();
        }

        // Call order sets the visual order: text, then amount and chip, then menu.
        RenderText(builder);
        RenderAmount(builder);
        RenderActions(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderText(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        // min-w-0 lets this flex child shrink below its content width, which text-truncate needs
        // to show an ellipsis.
        builder.AddAttribute(21, "class", "flex-grow-1 overflow-hidden min-w-0");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "list-item-title text-truncate fw-medium");
        builder.AddAttribute(24, "style", "font-size:0.875rem");
        builder.AddContent(25, Title);
        builder.CloseElement();

        // Whitespace-only Subtitle and Meta are skipped, so no empty muted lines appear.
        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "text-muted text-truncate list-item-subtitle");
            builder.AddAttribute(28, "style", "font-size:0.75rem");
            builder.AddContent(29, Subtitle);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Meta))
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "text-muted list-item-date");
            builder.AddAttribute(32, "style", "font-size:0.7rem");
            builder.AddContent(33, Meta);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderAmount(RenderTreeBuilder builder)
    {
        var hasAmount = !string.IsNullOrWhiteSpace(Amount);
        var hasChip = !string.IsNullOrWhiteSpace(Chip);
        // With neither amount nor chip, the right column is left out entirely and the text takes
        // the space.
        if (!hasAmount && !hasChip) return;

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "text-end flex-shrink-0");

        if (hasAmount)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "list-item-amount fw-medium " + AmountClass);
            builder.AddAttribute(44, "style", "font-size:0.875rem");
            // A null AmountTitle leaves the title attribute off.
            builder.AddAttribute(45, "title", AmountTitle);
            builder.AddContent(46, Amount);
            builder.CloseElement();
        }

        if (hasChip)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "status-badge " + ChipClass);
            builder.AddContent(49, Chip);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        // Without Actions no overflow menu is rendered at all.
        if (Actions == null) return;

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "flex-shrink-0 rm-list-row-menu");
        // Keeps menu clicks from also firing the row's OnClick.
        builder.AddEventStopPropagationAttribute(62, "onclick", true);
        builder.OpenComponent<OverflowActionMenu>(63);
        builder.AddComponentParameter(64, "Title", ActionsTitle);
        // Actions render inside the menu panel, so they exist only while the menu is open.
        builder.AddAttribute(65, "ChildContent", (RenderFragment)(menu => menu.AddContent(66, Actions)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private async Task HandleClick()
    {
        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync();
        }
    }
}
