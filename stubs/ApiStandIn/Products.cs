// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The items of each store, kept in memory, with their stock, batches and stock history. The JSON of
// a Product is the UI's GetProduct, of a ProductBatch its GetItemBatch, of a StockEntry its
// StockHistory. Quantities and prices are per base unit. Sales and purchases move stock through
// Products.Move and Products.Receive.
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using MELNOVO.RetailManagement.Domain;

namespace ApiStandIn;

public sealed class Product
{
    public Guid Id { get; init; } = Guid.NewGuid();
    [JsonIgnore] public Guid StoreId { get; init; }
    public string ProductName { get; set; } = "";
    public ItemTypeEnum ItemType { get; set; }
    public bool EnableBatchTracking { get; set; }
    public string? Barcode { get; set; }
    public string? HSNCode { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal PricePerUnit { get; set; }
    public decimal MRP { get; set; }
    public GSTEnum GSTPercentage { get; set; }
    /// <summary>The base unit's UOMEnum name; SecondaryUOM the pack unit's, or empty.</summary>
    public string UOM { get; set; } = nameof(UOMEnum.Pieces);
    public string? SecondaryUOM { get; set; }
    public decimal SecondaryConversionFactor { get; set; }
    public UOMEnum BaseUnit => Enum.TryParse<UOMEnum>(UOM, out var unit) ? unit : UOMEnum.None;
    public UOMEnum? PackUnit => Enum.TryParse<UOMEnum>(SecondaryUOM, out var unit) ? unit : null;
    public decimal AvailableQuantity { get; set; }
    /// <summary>The minimum stock: at or below it the item is low on stock.</summary>
    public decimal ReservedStock { get; set; }
    public Category? Category { get; set; }
    public Guid? CategoryId => Category?.Id;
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
    public DateTime CreatedDate { get; init; } = DateTime.UtcNow;

    [JsonIgnore] public bool IsService => ItemType == ItemTypeEnum.Service;
    [JsonIgnore] public List<ProductBatch> Batches { get; } = new();
    [JsonIgnore] public List<StockEntry> History { get; } = new();
}

public sealed class ProductBatch
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string? BatchNo { get; set; }
    public DateTime? ManufacturingDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public decimal Quantity { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal SalePrice { get; set; }
    public decimal ConversionToBase { get; set; } = 1m;
    public bool IsExpired => ExpiryRules.IsExpired(ExpiryDate, BusinessClock.Today);
    public bool IsExpiringSoon => ExpiryRules.ExpiresSoon(ExpiryDate, BusinessClock.Today);
}

/// <summary>One movement of an item's stock; Quantity is positive in, negative out.</summary>
public sealed record StockEntry(DateTime Date, string TransactionType, string? Reference, decimal Quantity,
    string? BatchNo, decimal StockAfter, string? Reason);

public sealed class Products
{
    private readonly List<Product> _all = new();
    private readonly HashSet<string> _issuedCodes = new();

    public Product? Find(Guid storeId, Guid id)
    {
        lock (_all) return _all.FirstOrDefault(p => p.StoreId == storeId && p.Id == id);
    }

    public Product? FindByName(Guid storeId, string? name)
    {
        lock (_all)
            return _all.FirstOrDefault(p => p.StoreId == storeId
                && string.Equals(p.ProductName, name?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public Product? FindByBarcode(Guid storeId, string? barcode)
    {
        lock (_all)
            return _all.FirstOrDefault(p => p.StoreId == storeId && !string.IsNullOrEmpty(p.Barcode)
                && string.Equals(p.Barcode, barcode?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The store's items by name.</summary>
    public IReadOnlyList<Product> All(Guid storeId)
    {
        lock (_all)
            return _all.Where(p => p.StoreId == storeId)
                .OrderBy(p => p.ProductName, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Stores a new item. Its AvailableQuantity is its opening stock; with opening batches (batch
    /// tracked goods) the stock is their sum. Both are recorded as "Opening Stock".
    /// </summary>
    public Product Add(Product product, IEnumerable<ProductBatch>? openingBatches = null)
    {
        lock (_all)
        {
            var batches = product.IsService ? [] : openingBatches?.ToList() ?? [];
            if (product.IsService) product.AvailableQuantity = 0;
            if (batches.Count > 0) product.AvailableQuantity = 0;
            else if (product.AvailableQuantity != 0)
                Record(product, "Opening Stock", null, product.AvailableQuantity, null, null);
            foreach (var batch in batches)
            {
                product.Batches.Add(batch);
                product.AvailableQuantity += batch.Quantity;
                Record(product, "Opening Stock", null, batch.Quantity, batch.BatchNo, null);
            }
            _all.Add(product);
            return product;
        }
    }

    public bool Delete(Guid storeId, Guid id)
    {
        lock (_all) return _all.RemoveAll(p => p.StoreId == storeId && p.Id == id) > 0;
    }

    /// <summary>
    /// Moves an item's stock by <paramref name="quantity"/> base units (positive in, negative
    /// out) and records it in its stock history under <paramref name="transactionType"/> (e.g.
    /// "Sale", "Purchase", "Sale Return") with the document's <paramref name="reference"/>.
    /// With <paramref name="batchId"/> the move is that batch's too; without it, stock that leaves
    /// a batch-tracked item is drawn from its unexpired batches, earliest expiry first.
    /// A service has no stock: nothing moves. Answers null when moved, else why not.
    /// </summary>
    public string? Move(Guid storeId, Guid productId, decimal quantity, Guid? batchId,
        string transactionType, string? reference, string? reason = null)
    {
        lock (_all)
        {
            var product = Find(storeId, productId);
            if (product is null) return "The item was not found.";
            if (product.IsService || quantity == 0) return null;
            if (batchId is { } id)
            {
                var batch = product.Batches.FirstOrDefault(b => b.Id == id);
                if (batch is null) return $"The batch was not found for {product.ProductName}.";
                batch.Quantity += quantity;
                product.AvailableQuantity += quantity;
                Record(product, transactionType, reference, quantity, batch.BatchNo, reason);
                return null;
            }
            var left = quantity;
            if (quantity < 0 && product.EnableBatchTracking)
            {
                foreach (var batch in product.Batches.Where(b => b.Quantity > 0 && !b.IsExpired)
                             .OrderBy(b => b.ExpiryDate ?? DateTime.MaxValue).ToList())
                {
                    var take = Math.Min(batch.Quantity, -left);
                    if (take <= 0) break;
                    batch.Quantity -= take;
                    product.AvailableQuantity -= take;
                    left += take;
                    Record(product, transactionType, reference, -take, batch.BatchNo, reason);
                }
            }
            if (left != 0)
            {
                product.AvailableQuantity += left;
                Record(product, transactionType, reference, left, null, reason);
            }
            return null;
        }
    }

    /// <summary>
    /// Brings <paramref name="quantity"/> base units of a batch-tracked item into stock: into its
    /// batch of that number (whose dates and prices it takes) or a new batch. Records it as
    /// <paramref name="transactionType"/> with the document's reference. Answers the batch, or null
    /// when the item was not found.
    /// </summary>
    public ProductBatch? Receive(Guid storeId, Guid productId, string? batchNo, DateTime? manufacturingDate,
        DateTime? expiryDate, decimal quantity, decimal purchasePrice, decimal salePrice,
        string transactionType, string? reference)
    {
        lock (_all)
        {
            var product = Find(storeId, productId);
            if (product is null) return null;
            var batch = product.Batches.FirstOrDefault(b =>
                string.Equals(b.BatchNo, batchNo?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (batch is null)
            {
                batch = new ProductBatch { BatchNo = batchNo?.Trim() };
                product.Batches.Add(batch);
            }
            batch.ManufacturingDate = manufacturingDate ?? batch.ManufacturingDate;
            batch.ExpiryDate = expiryDate ?? batch.ExpiryDate;
            batch.PurchasePrice = purchasePrice;
            batch.SalePrice = salePrice;
            batch.Quantity += quantity;
            product.AvailableQuantity += quantity;
            Record(product, transactionType, reference, quantity, batch.BatchNo, null);
            return batch;
        }
    }

    /// <summary>Sets a batch's or an item's stock to a counted figure, recorded as an "Adjustment".</summary>
    public void Adjust(Product product, ProductBatch? batch, decimal newQuantity, string reason)
    {
        lock (_all)
        {
            var change = newQuantity - (batch?.Quantity ?? product.AvailableQuantity);
            if (change == 0) return;
            if (batch is not null) batch.Quantity = newQuantity;
            product.AvailableQuantity += change;
            Record(product, "Adjustment", null, change, batch?.BatchNo, reason);
        }
    }

    /// <summary>A 13-digit item code that no item of any store has and that was not given out before.</summary>
    public string NewBarcode()
    {
        lock (_all)
        {
            while (true)
            {
                var code = "20" + RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6")
                                + RandomNumberGenerator.GetInt32(0, 100_000).ToString("D5");
                if (_all.Any(p => p.Barcode == code) || !_issuedCodes.Add(code)) continue;
                return code;
            }
        }
    }

    private static void Record(Product product, string type, string? reference, decimal quantity,
        string? batchNo, string? reason) =>
        product.History.Add(new StockEntry(DateTime.UtcNow, type, reference, quantity, batchNo,
            product.AvailableQuantity, reason));
}
