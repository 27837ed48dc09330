namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// An item of the store as the product endpoints return it. Quantities and prices are per base
/// unit; UOM and SecondaryUOM carry the UOMEnum names, BaseUnit and PackUnit the same as enums.
/// </summary>
public class GetProduct
{
    public Guid Id { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public ItemTypeEnum ItemType { get; set; }
    public bool EnableBatchTracking { get; set; }
    public string? Barcode { get; set; }
    public string? HSNCode { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal PricePerUnit { get; set; }
    public decimal MRP { get; set; }
    public GSTEnum GSTPercentage { get; set; }
    public string UOM { get; set; } = string.Empty;
    public string? SecondaryUOM { get; set; }
    public decimal SecondaryConversionFactor { get; set; }
    public UOMEnum BaseUnit { get; set; }
    public UOMEnum? PackUnit { get; set; }
    public decimal AvailableQuantity { get; set; }

    /// <summary>The minimum stock: at or below it the item counts as low on stock.</summary>
    public decimal ReservedStock { get; set; }
    public Guid? CategoryId { get; set; }
    public GetCategory? Category { get; set; }

    /// <summary>The stock in packs and base units, e.g. "64 Strip 5 Tablet".</summary>
    public string? StockDisplay { get; set; }

    /// <summary>The unit the prices are per, e.g. "/ Tablet".</summary>
    public string? PriceUnitSuffix { get; set; }
    public decimal WholesalePrice { get; set; }
    public decimal MinimumWholesaleQuantity { get; set; }
    public string? SerialNo { get; set; }
    public string? BatchNo { get; set; }
    public DateTime? ExpDate { get; set; }
    public DateTime? MfgDate { get; set; }
    public string? ModelNo { get; set; }
    public string? Size { get; set; }
    public string? Description { get; set; }
    public string? Location { get; set; }
}
