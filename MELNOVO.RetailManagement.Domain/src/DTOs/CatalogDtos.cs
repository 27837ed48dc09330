namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A ready-made catalogue item that a store can add to its own items.
/// </summary>
public class CatalogItemDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? Manufacturer { get; set; }
    public string? Composition { get; set; }
    public int GstRate { get; set; }
    public string? HSN { get; set; }

    /// <summary>The base unit and the optional pack unit, as UOMEnum names.</summary>
    public string? Uom { get; set; }
    public string? SecondaryUom { get; set; }

    /// <summary>Base units in one pack unit; null when the item has no pack.</summary>
    public decimal? ConversionFactor { get; set; }

    /// <summary>True when the store already has an item of this name.</summary>
    public bool AlreadyAdded { get; set; }
}

/// <summary>
/// A catalogue segment (a line of trade) with how many items it holds.
/// </summary>
public class CatalogSegmentInfo
{
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public int Count { get; set; }
}

/// <summary>
/// A category of a segment with how many items it holds.
/// </summary>
public class CatalogCategoryCount
{
    public string Category { get; set; } = string.Empty;
    public int Count { get; set; }
}

/// <summary>
/// The catalogue items to add to the store, or to export.
/// </summary>
public class ImportFromCatalogRequest
{
    public List<Guid> Ids { get; set; } = new();
}

/// <summary>
/// What an import from the catalogue did.
/// </summary>
public class CatalogImportResult
{
    public int Imported { get; set; }
    public int AlreadyExisted { get; set; }
    public int Failed { get; set; }
    public List<CatalogImportedProduct> Products { get; set; } = new();
    public List<string> Messages { get; set; } = new();
}

/// <summary>
/// A store item that an import from the catalogue made (the sales and purchase forms add it to
/// the bill by its id).
/// </summary>
public class CatalogImportedProduct
{
    public Guid ProductId { get; set; }
}
