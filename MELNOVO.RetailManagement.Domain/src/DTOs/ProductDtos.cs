using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// The editable fields of an item, as the product form sends them. Quantities and prices are per
/// base unit.
/// </summary>
public class BaseProductDto
{
    [Required(ErrorMessage = "Item name is required")]
    public string ProductName { get; set; } = string.Empty;
    public ItemTypeEnum ItemType { get; set; }
    public bool EnableBatchTracking { get; set; }
    public string? Barcode { get; set; }
    public string? HSNCode { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal PricePerUnit { get; set; }
    public decimal MRP { get; set; }
    public GSTEnum GSTPercentage { get; set; }
    [Required]
    public string UOM { get; set; } = string.Empty;
    public string? SecondaryUOM { get; set; }
    public decimal SecondaryConversionFactor { get; set; }
    public decimal AvailableQuantity { get; set; }
    public decimal ReservedStock { get; set; }
    public Guid? CategoryId { get; set; }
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

/// <summary>A new item, with its opening batches when batch tracking is on.</summary>
public class CreateProduct : BaseProductDto
{
    public List<ProductBatchUpsertDto>? OpeningBatches { get; set; }
}

/// <summary>An edited item, with its batch rows when batch tracking is on.</summary>
public class UpdateProduct : BaseProductDto
{
    public Guid Id { get; set; }
    public List<ProductBatchUpsertDto>? BatchRows { get; set; }
}

/// <summary>
/// A batch row of the product form: a new batch without Id, or a stored one with its Id.
/// Quantity and prices are per base unit; ConversionToBase is the factor of the unit they were
/// entered in.
/// </summary>
public class ProductBatchUpsertDto
{
    public Guid? Id { get; set; }
    public string? BatchNo { get; set; }
    public DateTime? ManufacturingDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public decimal Quantity { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal SalePrice { get; set; }
    public decimal ConversionToBase { get; set; }
}

/// <summary>A stored batch of an item.</summary>
public class GetItemBatch
{
    public Guid Id { get; set; }
    public string? BatchNo { get; set; }
    public DateTime? ManufacturingDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public decimal Quantity { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal SalePrice { get; set; }
    public decimal ConversionToBase { get; set; }
    public bool IsExpired { get; set; }
    public bool IsExpiringSoon { get; set; }
}

/// <summary>The figures of the products page's stat cards.</summary>
public class ProductSummary
{
    public int TotalProducts { get; set; }
    public int ServiceCount { get; set; }
    public int LowStockCount { get; set; }
    public int OutOfStockCount { get; set; }
    public int TotalBatchProducts { get; set; }
    public int ExpiringBatchCount { get; set; }
    public int ExpiredBatchCount { get; set; }
}

/// <summary>One movement of an item's stock.</summary>
public class StockHistory
{
    public DateTime? Date { get; set; }
    public string TransactionType { get; set; } = string.Empty;
    public string? Reference { get; set; }
    public decimal Quantity { get; set; }
    public string? BatchNo { get; set; }
    public decimal StockAfter { get; set; }
    public string? Reason { get; set; }
}
