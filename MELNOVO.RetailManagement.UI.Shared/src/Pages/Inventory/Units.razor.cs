/*
 * Renders an authorized, read-only table at /items/units listing every UOMEnum value except None.
 * For each unit, RenderUnitRow fills four cells: a name from UnitConversions.Name, a short symbol
 * from Symbol, a category from Kind, and a conversion line from StandardConversion, which searches
 * the other units for a suggested rate. Static markup constants supply the header, intro text and
 * table head, and no state is kept between renders.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory;

[Authorize]
[Route("/items/units")]
public class Units : BaseComponent
{
    // No None (0) — all real units.
    private static readonly UOMEnum[] AllUnits = Enum.GetValues<UOMEnum>().Where(u => u != UOMEnum.None).ToArray();

    /// <summary>
    /// Row source for BuildRenderTree. It returns the shared array unchanged, so rows appear in
    /// enum declaration order.
    /// </summary>
    private static IEnumerable<UOMEnum> UnitRows => AllUnits;

    private const string HeaderMarkup =
        "<div class=\"d-flex justify-content-between align-items-center mb-2 gap-2\"><h6 class=\"mb-0 fw-medium\">Units of Measurement</h6>" +
        "<a class=\"btn btn-outline-primary btn-sm\" href=\"/products\">Go to Items</a></div>";

    private const string IntroMarkup =
        "<p class=\"text-muted small mb-3\">These are the units available on every item. Set an item's <strong>Base Unit (Selling unit)</strong> " +
        "and, if you buy in a bigger pack, its <strong>Purchase Unit</strong> and conversion on the item " +
        "itself &mdash; that is what lets you buy in boxes and sell loose.</p>";

    private const string TableHeadMarkup =
        "<thead class=\"table-light\"><tr><th scope=\"col\">Unit</th><th scope=\"col\">Short</th>" +
        "<th scope=\"col\">Type</th><th scope=\"col\">Standard conversion</th></tr></thead>";

    /// <summary>Short symbol for a unit.</summary>
    private static string Symbol(UOMEnum unit) => unit switch
    {
        UOMEnum.Pieces => "PCS",
        UOMEnum.Kilogram => "KG", UOMEnum.Gram => "G",
        UOMEnum.Liter => "L", UOMEnum.Milliliter => "ML",
        UOMEnum.Meter => "M", UOMEnum.Centimeter => "CM", UOMEnum.Millimeter => "MM",
        UOMEnum.Foot => "FT", UOMEnum.Inches => "IN",
        UOMEnum.Dozen => "DOZ", UOMEnum.SquareFeet => "SQFT", UOMEnum.SquareMeter => "SQM",
        UOMEnum.Quintal => "QTL", UOMEnum.Ton => "TON",
        UOMEnum.Hours => "HR", UOMEnum.Days => "DAY",
        _ => unit.ToString().ToUpperInvariant()[..Math.Min(4, unit.ToString().Length)],
    };

    /// <summary>Category a unit belongs to (weight / volume / length / area / count / time / packing).</summary>
    private static string Kind(UOMEnum unit) => unit switch
    {
        UOMEnum.Kilogram or UOMEnum.Gram or UOMEnum.Quintal or UOMEnum.Ton => "Weight",
        UOMEnum.Liter or UOMEnum.Milliliter => "Volume",
        UOMEnum.Meter or UOMEnum.Centimeter or UOMEnum.Foot or UOMEnum.Inches or UOMEnum.Millimeter => "Length",
        UOMEnum.SquareFeet or UOMEnum.SquareMeter => "Area",
        UOMEnum.Hours or UOMEnum.Days => "Time",
        UOMEnum.Box or UOMEnum.Carton or UOMEnum.Carton or UOMEnum.Pallet or UOMEnum.Bag
            or UOMEnum.Packet or UOMEnum.Bundle or UOMEnum.Tray or UOMEnum.Drum
            => "Packing",
        _ => "Count",
    };

    /// <summary>A standard conversion that defines this unit, if any (e.g. "1 kg = 1,000 g").</summary>
    private static string StandardConversion(UOMEnum unit)
    {
        // Walks the units in enum order and returns at the first other unit whose
        // UnitConversions.Suggest(from, unit) result is above 1. When several units qualify, the
        // earliest one wins.
        foreach (var from in AllUnits)
        {
            // Skips the unit itself.
            if (from == unit) continue;
            var rate = UnitConversions.Suggest(from, unit);
            // A null result, or a rate of 1 or less, is passed over. The format keeps at most
            // three decimals and drops trailing zeros: a rate of 1000 prints as "1000" and 2.50
            // prints as "2.5".
            if (rate is decimal r && r > 1m)
                return $"1 {UnitConversions.Name(unit)} = {r:0.###} {UnitConversions.Name(from)}";
        }
        // An empty result tells RenderUnitRow to show the set-per-item note instead.
        return string.Empty;
    }

    /// <summary>
    /// Each row is wrapped in region 12, so RenderUnitRow's own numbers start at 0. Every loop pass
    /// reuses the same number, which the diff treats as repeated content at that position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Units of Measurement")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card p-3");
        builder.AddMarkupContent(4, HeaderMarkup);
        builder.AddMarkupContent(5, IntroMarkup);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "table-responsive");
        builder.OpenElement(8, "table");
        builder.AddAttribute(9, "class", "table table-sm align-middle mb-0");
        builder.AddMarkupContent(10, TableHeadMarkup);
        builder.OpenElement(11, "tbody");
        foreach (var unit in UnitRows)
        {
            builder.OpenRegion(12);
            RenderUnitRow(builder, unit);
            builder.CloseRegion();
        }
        // Closes tbody, then table, then the responsive wrapper, then the card.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The three text cells use sequences 1–3 through AddCell, each in its own region, and the
    /// conversion cell uses 4–9.
    /// </summary>
    private static void RenderUnitRow(RenderTreeBuilder builder, UOMEnum unit)
    {
        builder.OpenElement(0, "tr");
        AddCell(builder, 1, "fw-medium", UnitConversions.Name(unit));
        AddCell(builder, 2, "text-muted", Symbol(unit));
        AddCell(builder, 3, "text-muted small", Kind(unit));

        builder.OpenElement(4, "td");
        builder.AddAttribute(5, "class", "small");
        // StandardConversion scans AllUnits again for every row, so rendering the table makes one
        // full pass over the units per row.
        var conversion = StandardConversion(unit);
        if (string.IsNullOrEmpty(conversion))
        {
            builder.AddMarkupContent(6, "<span class=\"text-muted\">&mdash; set per item</span>");
        }
        else
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "text-success");
            builder.AddContent(9, conversion);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The region around the cell lets every call reuse inner numbers 0–2, while the caller's
    /// sequence argument keeps the cells apart.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string cssClass, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
