// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The catalog of ready-made items: reference data of the API server, shipped here as the small
// data file catalog.json (a few items in two segments), built into the assembly and read once.
using System.Text.Json;

namespace ApiStandIn;

public sealed class CatalogEntry
{
    public Guid Id { get; set; }
    /// <summary>A CatalogSegments key (grocery, personal_care ...).</summary>
    public string Segment { get; set; } = "";
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public string HSN { get; set; } = "";
    public int GstRate { get; set; }
    public string Manufacturer { get; set; } = "";
    public string Composition { get; set; } = "";
    /// <summary>UOMEnum names; the factor is base units per pack.</summary>
    public string Uom { get; set; } = "";
    public string? SecondaryUom { get; set; }
    public decimal? ConversionFactor { get; set; }
    /// <summary>An everyday item that every store may sell.</summary>
    public bool IsCommon { get; set; }
}

public sealed class Catalog
{
    public IReadOnlyList<CatalogEntry> Items { get; }

    public Catalog()
    {
        using var stream = typeof(Catalog).Assembly.GetManifestResourceStream("ApiStandIn.catalog.json")
            ?? throw new InvalidOperationException("catalog.json is not built into the stand-in.");
        Items = JsonSerializer.Deserialize<List<CatalogEntry>>(stream, JsonSerializerOptions.Web) ?? [];
    }

    public CatalogEntry? Find(Guid id) => Items.FirstOrDefault(i => i.Id == id);
}
