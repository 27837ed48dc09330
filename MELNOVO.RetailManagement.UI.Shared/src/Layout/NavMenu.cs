/*
 * Builds the sidebar in code rather than markup: a nav element with one NavLink for each entry of
 * the static Links table. Each link shows a Material Symbols icon and, unless Collapsed, its
 * label. The label also goes into the title attribute, so hovering shows it even when only icons
 * are visible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

/// <summary>
/// The desktop sidebar: one link per section. Collapsed shows the icons alone.
/// </summary>
public class NavMenu : ComponentBase
{
    [Parameter] public bool Collapsed { get; set; }

    /// <summary>
    /// Each entry is label, route and icon name; the order here is the order on screen. Reports
    /// opens the "Sale" report route directly.
    /// </summary>
    private static readonly (string Label, string Route, string Icon)[] Links =
    [
        ("Dashboard", "/", "dashboard"),
        ("Sales", "/sales", "receipt_long"),
        ("Purchases", "/purchases", "shopping_cart"),
        ("Parties", "/customers", "groups"),
        ("Items", "/products", "inventory_2"),
        ("Expenses", "/expenses", "payments"),
        ("Accounts", "/accounts", "account_balance_wallet"),
        ("Reports", "/reports/Sale", "insights"),
        ("Stores", "/stores", "store"),
        ("Users", "/admin/users", "manage_accounts"),
        ("Settings", "/settings", "settings"),
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "nav flex-column p-2");
        foreach (var (label, route, icon) in Links)
        {
            // Sequence numbers 2 to 7 repeat on every pass of the loop; each pass adds a sibling
            // built the same way, which Blazor's diffing handles.
            builder.OpenComponent<NavLink>(2);
            builder.AddComponentParameter(3, "class", "nav-link d-flex align-items-center gap-2");
            builder.AddComponentParameter(4, "href", route);
            // Only the root matches exactly: with prefix matching "/" would mark Dashboard active
            // on every page, while "/sales" stays active on deeper paths under it.
            builder.AddComponentParameter(5, "Match", route == "/" ? NavLinkMatch.All : NavLinkMatch.Prefix);
            builder.AddComponentParameter(6, "title", label);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(0, $"<span class=\"material-symbols-outlined\">{icon}</span>");
                if (!Collapsed) b.AddMarkupContent(1, $"<span>{label}</span>");
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
