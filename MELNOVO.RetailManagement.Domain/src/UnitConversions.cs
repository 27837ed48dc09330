namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// Secondary (purchase) units built on a base unit: how clinics and pharmacies
/// buy in strips/boxes/cartons/bags and sell in tablets/capsules/packets.
///
/// The conversion factor comes from the clinic itself - the person setting up
/// the item knows "10 tablets per strip" and "50 strips per carton". For a few
/// well-known unit pairs a factor can be suggested.
/// </summary>
public static class UnitConversions
{
    /// <summary>
    /// Which units a clinic may pick from while entering an item, by the industry
    /// they set up at install. Clinics and pharmacies get just the units they
    /// actually use: Strip, Tablet, Pieces, Bottle, Box.
    ///
    /// Every other industry gets every unit except Other.
    ///
    /// A store with no industry set (installed before this existed) still gets
    /// the full list rather than being guessed into one it never chose.
    /// </summary>
    public static IReadOnlyList<UOMEnum> UnitsForIndustry(IndustryTypeEnum? industry)
        => industry is IndustryTypeEnum.Healthcare or IndustryTypeEnum.Pharmacy
            ? PharmacyUnits
            : Enum.GetValues<UOMEnum>().Where(u => u != UOMEnum.Other).ToArray();

    // Factors a clinic would have to type every time across many products are
    // stated once here instead.
    public static decimal? Suggest(UOMEnum? baseUnit, UOMEnum? largerUnit)
    {
        // If either unit is missing, there is nothing to suggest.
        if (baseUnit is null || largerUnit is null) return null;

        // A unit against itself is always 1:1, even when the unit is absent from Known.
        if (baseUnit == largerUnit) return 1m;

        // Only the stored direction matches: (Gram, Kilogram) gives 1000, but (Kilogram, Gram)
        // gives null. Pairs are not chained, so Gram to Ton is null.
        return Known.TryGetValue((baseUnit.Value, largerUnit.Value), out var factor)
            ? factor
            : (decimal?)null;
    }

    /// <summary>
    /// A stock figure in the units a clinic actually thinks in: 645 tablets with a
    /// strip of 10 reads as "64 Strip 5 Tablet", not "645 Tablets". Anything that
    /// needs whole larger units takes the division; the remainder stays in base
    /// units, so nothing is rounded away.
    /// </summary>
    public static string Describe(decimal baseQuantity, UOMEnum baseUnit,
        UOMEnum? secondaryUnit, decimal factor)
    {
        var baseName = Name(baseUnit);

        // With no secondary unit, a non-positive factor or a zero quantity, the plain base figure
        // is printed, e.g. "645 Tablet".
        if (secondaryUnit is null || factor <= 0 || baseQuantity == 0)
            return $"{Trim(baseQuantity)} {baseName}";

        // The sign is removed and added back once, so -645 reads "-64 Strip 5 Tablet" rather than
        // putting a minus on each part.
        var sign = baseQuantity < 0 ? "-" : string.Empty;
        var absolute = Math.Abs(baseQuantity);

        // Example: 645 with factor 10 gives larger 64 and remainder 5. A fractional quantity
        // leaves a fractional remainder: 64.5 gives 6 and 4.5.
        var larger = decimal.Truncate(absolute / factor);
        var remainder = absolute - larger * factor;

        if (larger == 0) return $"{sign}{Trim(remainder)} {baseName}";
        if (remainder == 0) return $"{sign}{Trim(larger)} {Name(secondaryUnit.Value)}";

        return $"{sign}{Trim(larger)} {Name(secondaryUnit.Value)} {Trim(remainder)} {baseName}";
    }

    /// <summary>
    /// Which unit a line is entered in, and the factor that rebases it to the
    /// item's base unit. Entering a base unit always direct 1:1; entering the
    /// item's PurchaseUnit requires that its conversion factor be set.
    /// Centralised so invoice posting, batch allocation and PO receiving all
    /// reject a bad entry-unit identically.
    /// </summary>
    public static (bool ok, decimal factor, string error) ResolveEntryFactor(Products product, UOMEnum? entryUnit)
    {
        if (entryUnit is null || entryUnit == product.UOM)
            return (true, 1m, string.Empty);

        // A purchase unit without a positive factor is refused here, rather than being treated as
        // 1:1 the way SafeFactor would.
        if (product.SecondaryUOM is not null &&
            entryUnit == product.SecondaryUOM &&
            product.SecondaryConversionFactor > 0)
            return (true, product.SecondaryConversionFactor, string.Empty);

        // The factor is 0 on failure, so callers must check ok first. Passing that 0 through
        // SafeFactor would turn it into 1:1.
        return (false, 0m,
            $"'{product.ProductName}' is not set up to be sold in {Name(entryUnit.Value)}. " +
            $"Set a purchase unit and conversion on the item, or use {Name(product.UOM)}.");
    }

    /// <summary>
    /// Guards every call site that divides by a conversion factor - a clinic with
    /// no factor set on an item must see it treated as 1:1 rather than crashing.
    /// </summary>
    public static decimal SafeFactor(decimal factor) => factor <= 0 ? 1m : factor;

    // ── Conversions ─────────────────────────────────────────────────────────
    // One rule everywhere, held here so no call site redoes the arithmetic:
    // stock and costs are carried in the item's base unit.

    public static decimal QuantityToBase(decimal enteredQuantity, decimal factor) =>
        enteredQuantity * SafeFactor(factor);

    /// <summary>
    /// Can return a fraction: 25 base units with factor 10 gives 2.5.
    /// </summary>
    public static decimal QuantityFromBase(decimal baseQuantity, decimal factor) =>
        baseQuantity / SafeFactor(factor);

    /// <summary>
    /// Rates move opposite to quantities, so quantity times rate is unchanged. For example, 3
    /// strips at 50 with factor 10 become 30 base units at 5, still 150.
    /// </summary>
    public static decimal RateToBase(decimal enteredRate, decimal factor) =>
        enteredRate / SafeFactor(factor);

    public static decimal RateFromBase(decimal baseRate, decimal factor) =>
        baseRate * SafeFactor(factor);

    /// <summary>
    /// Two-word display names. "SquareFeet" and "SquareMeter" read as one
    /// unreadable word on an invoice, so the printed name is spelled out
    /// here rather than borrowing the C# identifier. Everything else
    /// prints exactly as it is defined.
    /// </summary>
    public static string Name(UOMEnum unit) => unit switch
    {
        UOMEnum.SquareFeet => "Square Feet",
        UOMEnum.SquareMeter => "Square Meter",
        _ => unit.ToString()
    };

    // Whole numbers print without a decimal point ("64"), fractional ones do not
    // lose theirs ("64.2").
    private static string Trim(decimal value)
    {
        // Rounds to three places first, so 64.0004 prints "64". Math.Round rounds midpoints to
        // even by default, and both ToString calls follow the current culture.
        var rounded = Math.Round(value, 3);
        return rounded == decimal.Truncate(rounded)
            ? decimal.Truncate(rounded).ToString()
            : rounded.ToString("0.###");
    }

    /// <summary>
    /// (base unit, larger unit) -> how many base units one larger unit holds
    /// (1 kg = 1000 g, 1 quintal = 100 kg).
    /// </summary>
    private static readonly Dictionary<(UOMEnum, UOMEnum), decimal> Known = new()
    {
        { (UOMEnum.Gram, UOMEnum.Kilogram), 1000 },
        { (UOMEnum.Kilogram, UOMEnum.Quintal), 100 },   // 1 quintal = 100 kg
        { (UOMEnum.Kilogram, UOMEnum.Ton), 1000 },
        { (UOMEnum.Gram, UOMEnum.Quintal), 100_000 },
        { (UOMEnum.Milliliter, UOMEnum.Liter), 1000 },
        { (UOMEnum.Millimeter, UOMEnum.Centimeter), 10 },
        { (UOMEnum.Millimeter, UOMEnum.Meter), 1000 },
        { (UOMEnum.Centimeter, UOMEnum.Meter), 100 },
        { (UOMEnum.Inches, UOMEnum.Foot), 12 },
        { (UOMEnum.Pieces, UOMEnum.Dozen), 12 },
        { (UOMEnum.Pieces, UOMEnum.Pair), 2 }
    };

    // Units a pharmacy or clinic actually enters stock and bills in - small
    // enough, and countable enough, that picking one is never a trap.
    private static readonly UOMEnum[] PharmacyUnits =
        { UOMEnum.Strip, UOMEnum.Tablet, UOMEnum.Pieces, UOMEnum.Bottle, UOMEnum.Box };
}
