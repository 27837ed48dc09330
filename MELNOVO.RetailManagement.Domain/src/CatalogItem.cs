namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A product in the shared medicine catalog. Lives in the
/// shared catalog database as the read-only `catalog_item` table — seeded offline from a
/// CSV and served over HTTP. Unlike <see cref="Item"/> there's no
/// store isolation and no audit base: it's reference data that changes only when we republish.
///
/// Airtight-split rule (CatalogModuleScope): the CATALOG MODULE returns FLAT DTOs only;
/// 0.8.1's PRICE MEMORY is the sole adopter path that folds a catalog row into a tenant
/// <c>PriceMemory</c> fact at end-of-day.
/// </summary>
public class CatalogItem
{
    /// <summary>
    /// Not assigned here; it stays Guid.Empty until set.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>First token of StableKey — clinic | pharmacy | healthcare | grocery (etc.).</summary>
    public string Segment { get; set; } = string.Empty;

    /// <summary>
    /// Raw display name. Fuzzy matching uses NameKey instead.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Max 100 chars. Required; must be non-empty and not whitespace-only — open-text
    /// categories are a classification-confusion footgun.
    /// </summary>
    public string Category { get; set; } = string.Empty;

    /// <summary>
    /// Max 50 chars. Empty when not applicable.
    /// </summary>
    public string HSN { get; set; } = string.Empty;

    /// <summary>Must be &gt;= 0; zero means exempt.</summary>
    public int GstRate { get; set; }

    /// <summary>Maker-reported (tablet strength / bottle size) — can mismatch; prefer Composition for matching.</summary>
    public string Manufacturer { get; set; } = string.Empty;

    /// <summary>
    /// Clean search keyword: lowercase, joined by ", " in original token order. The API
    /// home-screen search queries THIS column.
    /// </summary>
    public string Composition { get; set; } = string.Empty;

    /// <summary>
    /// Base selling UOM — drawn from the closed <see cref="UOMEnum"/> set (Strip, Packet,
    /// Bottle, Tablet, Capsule...).
    /// </summary>
    public UOMEnum UOM { get; set; }

    /// <summary>Optional larger-container UOM (Box of Strips, Crate of Bottles...); <see cref="ConversionFactor"/> converts between the two.</summary>
    public UOMEnum? SecondaryUOM { get; set; }

    /// <summary>How many BASE (<see cref="UOM"/>) units one SECONDARY-UOM unit holds (e.g. 1 Box = 10 Strips). Null when no secondary UOM applies.</summary>
    public decimal? ConversionFactor { get; set; }

    /// <summary>Maximum retail price in rupees, straight from the exporter's MRP column. Null = unset.</summary>
    public decimal? Mrp { get; set; }

    /// <summary>True = non-inventory service (clinic consults); False = inventoried product (medicine, soap).</summary>
    public bool IsService { get; set; }

    /// <summary>
    /// "Common everywhere": when true the item applies to EVERY store,
    /// INDEPENDENT of its segment — the API overlay merges them into each store's catalog
    /// and the device's segment-chip filter never hides one. Flag on the ROW (not a
    /// segment) so NEW common kinds need no schema change. Set by the owner's catalog
    /// admin (POST/PUT /catalog/items).
    /// </summary>
    public bool IsCommon { get; set; }

    /// <summary>
    /// Segment is the first token of this key, so the two must stay consistent when either is
    /// republished.
    /// </summary>
    public string StableKey { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to true, so a row built without setting it counts as active.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Publisher-chosen integer. Opaque to devices — pure pull cursor. Never reused within a
    /// table's history on the publisher side.
    /// </summary>
    public int DataVersion { get; set; }

    /// <summary>
    /// Lowercased, whitespace-collapsed, punctuation-stripped form for fuzzy *activation*-time
    /// matching on the remote API (how a device's "create a custom item" attaches to a
    /// catalog row); deliberately NOT used for ranking. It is computed ONCE by the publisher
    /// and persisted, not derived per lookup on the device.
    /// </summary>
    public string NameKey { get; set; } = string.Empty;
}
