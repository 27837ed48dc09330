namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// The <see cref="CatalogItem.Segment"/> VALUES, and the store→segments
/// mapping the API overlay applies — DOMAIN, so there is one mapping for all consumers.
/// A segment's kinds live WHEREVER the exporter's StableKey placed them —
/// medical_services holds BOTH IVs (Clinic) and bandages (pharmacy profile), which is why a
/// store maps to SEVERAL segments.
/// </summary>
public static class CatalogSegments
{
    /// <summary>
    /// These strings are matched exactly (case-sensitive) by Label, Example and ForIndustry.
    /// Renaming one leaves stored rows labelled with their raw value.
    /// </summary>
    public const string Pharmacy = "pharmacy";
    public const string PersonalCare = "personal_care";
    public const string MedicalServices = "medical_services";
    public const string Grocery = "grocery";
    public const string Clothing = "clothing";
    public const string Electronics = "electronics";
    public const string Hardware = "hardware";
    public const string Furniture = "furniture";
    public const string Stationery = "stationery";

    /// <summary>One representative item kind per segment — the placeholder's example words.</summary>
    private static string? Example(string section) => section switch
    {
        Pharmacy => "dolo, paracetamol",
        PersonalCare => "soap",
        MedicalServices => "dressing",
        Grocery => "atta",
        Clothing => "shirt",
        Electronics => "charger",
        Furniture => "chair",
        Hardware => "cement",
        Stationery => "notebook",
        _ => null,
    };

    /// <summary>
    /// DYNAMIC search placeholder — built from what the store's catalog
    /// ACTUALLY holds. 1-3 segments → "Search by name, e.g. a, b" (at most two examples);
    /// 4+ (Other industry) or 0 → the plain generic text (naming examples from every
    /// segment adds noise).
    /// </summary>
    public static string SearchPlaceholder(IReadOnlyCollection<string> sections)
    {
        // More than three sections, or none, gives the generic text without looking up examples.
        if (sections.Count is > 3 or 0) return "Search by item name";
        // Null examples are dropped before Take(2), and order follows the input collection. E.g.
        // {Pharmacy, PersonalCare} gives "dolo, paracetamol, soap", because the pharmacy example
        // already holds two words.
        var examples = sections.Select(Example).Where(e => e is not null).Take(2).ToList();
        // When no section has a known example, the text falls back to the generic wording.
        return examples.Count > 0
            ? "Search by name, e.g. " + string.Join(", ", examples!)
            : "Search by item name";
    }

    /// <summary>A segment's DEVICE LABEL — the import flow's section chips ship
    /// exactly these words. Unknown segments are shown as they are.</summary>
    public static string Label(string segment) => segment switch
    {
        Pharmacy => "Medicines",
        PersonalCare => "Personal care & wellness",
        MedicalServices => "Clinic services",
        Grocery => "Grocery / Kirana",
        Clothing => "Clothing",
        Electronics => "Electronics",
        Hardware => "Hardware",
        Furniture => "Furniture",
        Stationery => "Stationery",
        _ => segment,
    };

    /// <summary>
    /// Canonical order across the product: dev sample seeds,
    /// dev/test prod-DB seeds (the optional hw-bulk volume), the device segment-chip strings, and the
    /// API overlay sections all follow it, so a store chooses the same pattern everywhere.
    /// </summary>
    public static readonly string[] All =
    {
        Pharmacy, PersonalCare, MedicalServices, Grocery,
        Clothing, Electronics, Furniture, Hardware, Stationery,
    };

    /// <summary>
    /// The store's catalog SECTIONS (device segment chips): selling RELATED B2C kinds —
    /// clinic → medicines + personal care + services, kirana → grocery + personal care,
    /// hardware → hardware. A missing or unknown industry gets every non-medical section.
    /// </summary>
    public static string[] ForIndustry(IndustryTypeEnum? industry) => industry switch
    {
        IndustryTypeEnum.Healthcare or IndustryTypeEnum.Pharmacy => new[] { Pharmacy, PersonalCare, MedicalServices },
        IndustryTypeEnum.Food => new[] { Grocery, PersonalCare },
        IndustryTypeEnum.Clothing => new[] { Clothing },
        IndustryTypeEnum.ElectronicsFurniture => new[] { Electronics, Furniture },
        IndustryTypeEnum.Hardware => new[] { Hardware },
        IndustryTypeEnum.Other => All,
        _ => new[] { Grocery, PersonalCare, Clothing, Electronics, Furniture, Hardware, Stationery },
    };
}
