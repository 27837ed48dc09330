/*
 * A MudBlazor dialog, built in code through BuildRenderTree rather than markup, that lets the user
 * pick customers from a supplied list and returns their Ids. On start it seeds the selection from
 * PreSelectedCustomerIds by matching them against Customers. The search box writes _search, which
 * FilteredCustomers reads on each render to narrow the table, and the table's selection callback
 * replaces _selectedCustomers. Apply closes the dialog with an Ok result holding a List<Guid>, and
 * Cancel closes it as cancelled, both through the cascaded MudDialog instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp;

public class SelectCustomersPopup : BaseComponent
{
    [CascadingParameter]
    public IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter]
    public List<GetParty> Customers { get; set; } = new();

    [Parameter]
    public List<Guid>? PreSelectedCustomerIds { get; set; }

    private string _search = string.Empty;
    /// <summary>
    /// Holds GetParty objects, so membership uses GetParty's own Equals and GetHashCode; the
    /// seeding below takes objects out of Customers itself so that they are the same items the
    /// table shows.
    /// </summary>
    private HashSet<GetParty> _selectedCustomers = new();

    protected override void OnInitialized()
    {
        // Seeding happens only when both lists are non-empty. Ids that match no customer are
        // dropped and repeated ids collapse, e.g. pre-selected [A, B, X] against customers A, B, C
        // selects {A, B}.
        if (PreSelectedCustomerIds?.Count > 0)
        {
            if (Customers?.Count > 0)
            {
                // A Guid set keeps each Contains check constant-time while scanning Customers.
                var pre = new HashSet<Guid>(PreSelectedCustomerIds);
                _selectedCustomers = Customers.Where(c => pre.Contains(c.Id)).ToHashSet();
            }
        }
    }

    /// <summary>
    /// Recomputed on every read, so each render sees the current _search. The match is a
    /// case-insensitive substring test on Name, Mobile or Email, skipping blank fields; e.g. "  98
    /// " trims to "98" and matches Mobile "9876543210". The country code shown in the Mobile column
    /// is not searched.
    /// </summary>
    private IEnumerable<GetParty> FilteredCustomers
    {
        get
        {
            if (Customers == null)
            {
                // Covers Customers being passed in as null, which would otherwise throw inside
                // Where.
                return Array.Empty<GetParty>();
            }
            var q = _search?.Trim();
            if (string.IsNullOrWhiteSpace(q))
            {
                // An empty or whitespace-only search shows the whole list.
                return Customers;
            }
            // Lazy query; it is enumerated only when the table iterates its Items.
            return Customers.Where(c =>
                (!string.IsNullOrWhiteSpace(c.Name) && c.Name.Contains(q, StringComparison.OrdinalIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(c.Mobile) && c.Mobile.Contains(q, StringComparison.OrdinalIgnoreCase)) ||
                (!string.IsNullOrWhiteSpace(c.Email) && c.Email.Contains(q, StringComparison.OrdinalIgnoreCase)));
        }
    }

    private void Apply()
    {
        // Distinct guards against two selected objects sharing one Id, so the returned list can be
        // shorter than the "Selected" count shown.
        var ids = _selectedCustomers.Select(x => x.Id).Distinct().ToList();
        // The result's Data is a List<Guid>, which the caller has to cast back.
        MudDialog.Close(DialogResult.Ok(ids));
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Sequence numbers are fixed literals for each position within a builder, which lets Blazor's
    /// diffing match nodes across renders; renumbering one part must keep them constant.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", new RenderFragment(RenderDialogContent));
        builder.AddAttribute(2, "DialogActions", new RenderFragment(RenderDialogActions));
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(0);
            content.AddAttribute(1, "Row", true);
            content.AddAttribute(2, "AlignItems", (AlignItems?)AlignItems.Center);
            content.AddAttribute(3, "Spacing", 1);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudIcon>(0);
                title.AddAttribute(1, "Icon", Icons.Material.Filled.People);
                title.AddAttribute(2, "Color", Color.Primary);
                title.CloseComponent();

                title.OpenComponent<MudText>(3);
                title.AddAttribute(4, "Typo", Typo.subtitle1);
                title.AddAttribute(5, "Class", "font-weight-medium mb-0");
                title.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Select Customers")));
                title.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<MudText>(5);
            content.AddAttribute(6, "Typo", Typo.caption);
            content.AddAttribute(7, "Class", "mud-text-secondary");
            content.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(0,
                "Select one or more customers. Only customers with a valid mobile number should be used for WhatsApp marketing.")));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(9);
            content.AddAttribute(10, "Placeholder", "Search by name / mobile / email...");
            content.AddAttribute(11, "Variant", Variant.Outlined);
            content.AddAttribute(12, "Margin", Margin.Dense);
            content.AddAttribute(13, "Adornment", Adornment.Start);
            content.AddAttribute(14, "AdornmentIcon", Icons.Material.Filled.Search);
            // Immediate makes ValueChanged fire on each keystroke, and because the callback is
            // created on this component it triggers a re-render that re-reads FilteredCustomers.
            content.AddAttribute(15, "Immediate", true);
            content.AddAttribute(16, "Value", _search);
            content.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
            content.CloseComponent();

            // Turns each customer into a row fragment that hands off to RenderCustomerRow.
            RenderFragment<GetParty> rowTemplate = customer => row => RenderCustomerRow(row, customer);

            content.OpenComponent<MudTable<GetParty>>(18);
            content.AddAttribute(19, "Items", FilteredCustomers);
            content.AddAttribute(20, "MultiSelection", true);
            content.AddAttribute(21, "Hover", true);
            content.AddAttribute(22, "Dense", true);
            content.AddAttribute(23, "Bordered", false);
            content.AddAttribute(24, "Striped", true);
            content.AddAttribute(25, "FixedHeader", true);
            content.AddAttribute(26, "Height", "420px");
            // Two-way binding of the selection: the table reports a new set and the component
            // swaps its field, and the resulting re-render refreshes the count alert and the Apply
            // button's Disabled state.
            content.AddAttribute(27, "SelectedItems", _selectedCustomers);
            content.AddAttribute(28, "SelectedItemsChanged",
                EventCallback.Factory.Create<HashSet<GetParty>>(this, value => _selectedCustomers = value));
            content.AddAttribute(29, "HeaderContent", new RenderFragment(RenderTableHeader));
            content.AddAttribute(30, "RowTemplate", rowTemplate);
            content.CloseComponent();

            content.OpenComponent<MudAlert>(31);
            content.AddAttribute(32, "Severity", Severity.Info);
            content.AddAttribute(33, "Dense", true);
            content.AddAttribute(34, "Variant", Variant.Outlined);
            content.AddAttribute(35, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddMarkupContent(0, "Selected: ");
                alert.OpenElement(1, "strong");
                // Counts selected objects, not distinct Ids.
                alert.AddContent(2, _selectedCustomers.Count);
                alert.CloseElement();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The three header cells must stay in the same order as the three MudTd cells in
    /// RenderCustomerRow.
    /// </summary>
    private void RenderTableHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Name")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Mobile")));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(4);
        builder.AddAttribute(5, "align", "right");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Balance")));
        builder.CloseComponent();
    }

    /// <summary>
    /// DataLabel gives each cell its caption when MudTable switches to its stacked small-screen
    /// layout.
    /// </summary>
    private void RenderCustomerRow(RenderTreeBuilder builder, GetParty customer)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "DataLabel", "Name");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudStack>(0);
            cell.AddAttribute(1, "Spacing", 0);
            cell.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(0);
                stack.AddAttribute(1, "Typo", Typo.body2);
                stack.AddAttribute(2, "Class", "font-weight-medium");
                // Name on top with Email as a secondary caption line below it.
                stack.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, customer.Name)));
                stack.CloseComponent();

                stack.OpenComponent<MudText>(4);
                stack.AddAttribute(5, "Typo", Typo.caption);
                stack.AddAttribute(6, "Class", "mud-text-secondary");
                stack.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, customer.Email)));
                stack.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(3);
        builder.AddAttribute(4, "DataLabel", "Mobile");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudText>(0);
            cell.AddAttribute(1, "Typo", Typo.body2);
            // String concatenation treats a null part as empty, so a missing country code shows
            // only the mobile number.
            cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, customer.CountryCode + customer.Mobile)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(6);
        builder.AddAttribute(7, "DataLabel", "Balance");
        builder.AddAttribute(8, "align", "right");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudText>(0);
            cell.AddAttribute(1, "Typo", Typo.body2);
            // Balance goes through FormatAmount, a member of the base component, and is
            // right-aligned to sit under the right-aligned header.
            cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, FormatAmount(customer.Balance))));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "Variant", Variant.Text);
        // Cancel closes the dialog as cancelled, so the caller receives no Id list.
        builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddAttribute(5, "Variant", Variant.Filled);
        builder.AddAttribute(6, "Color", Color.Primary);
        builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
        // Disabled while nothing is selected, so this button never returns an empty list.
        builder.AddAttribute(8, "Disabled", _selectedCustomers.Count == 0);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Use Selected")));
        builder.CloseComponent();
    }
}
