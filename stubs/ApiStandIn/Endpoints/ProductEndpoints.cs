// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The items of the signed-in user's store (api/products): list, detail, add, edit, delete, codes,
// batches, stock history, summary and low-stock alerts, all computed from what Products holds.
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public sealed record BulkAssignBarcodesRequest(Dictionary<Guid, string>? ProductBarcodes);

public static class ProductEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var products = app.MapGroup("api/products");

        products.MapGet("ViewProductList", (HttpContext context, Users users, Products all, int? page, int? size,
            string? searchTerm, Guid? category, bool? lowStock, bool? outOfStock, bool? isService) =>
        {
            IEnumerable<Product> rows = all.All(StoreId(context, users));
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                var term = searchTerm.Trim();
                rows = rows.Where(p => p.ProductName.Contains(term, StringComparison.OrdinalIgnoreCase)
                    || (p.Barcode?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (p.HSNCode?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false));
            }
            if (category is { } categoryId) rows = rows.Where(p => p.CategoryId == categoryId);
            if (lowStock == true) rows = rows.Where(IsLowStock);
            if (outOfStock == true) rows = rows.Where(IsOutOfStock);
            if (isService is { } service) rows = rows.Where(p => p.IsService == service);
            return Api.Ok(Paging.Page(rows.ToList(), page, size));
        });

        products.MapGet("ViewProductDetail/{id:guid}", (Guid id, HttpContext context, Users users, Products all) =>
            all.Find(StoreId(context, users), id) is { } product ? Api.Ok(product) : Api.NotFound("Item not found."));

        products.MapGet("ViewProductByBarcode", (string? barcode, HttpContext context, Users users, Products all) =>
            all.FindByBarcode(StoreId(context, users), barcode) is { } product
                ? Api.Ok(product)
                : Api.NotFound("No item has this code."));

        products.MapGet("ViewProductSummary", (HttpContext context, Users users, Products all) =>
        {
            var rows = all.All(StoreId(context, users));
            var batches = rows.Where(p => !p.IsService && p.EnableBatchTracking)
                .SelectMany(p => p.Batches).Where(b => b.Quantity > 0).ToList();
            return Api.Ok(new ProductSummary
            {
                TotalProducts = rows.Count,
                ServiceCount = rows.Count(p => p.IsService),
                LowStockCount = rows.Count(IsLowStock),
                OutOfStockCount = rows.Count(IsOutOfStock),
                TotalBatchProducts = rows.Count(p => !p.IsService && p.EnableBatchTracking),
                ExpiringBatchCount = batches.Count(b => b.IsExpiringSoon),
                ExpiredBatchCount = batches.Count(b => b.IsExpired),
            });
        });

        // Goods at or below the threshold: "Out of Stock" at none, "Critical" at half or less, else "Low".
        products.MapGet("ViewLowStockAlerts", (decimal? threshold, HttpContext context, Users users, Products all) =>
        {
            var limit = threshold ?? 10;
            return Api.Ok(all.All(StoreId(context, users))
                .Where(p => !p.IsService && p.AvailableQuantity <= limit)
                .OrderBy(p => p.AvailableQuantity)
                .Select(p => new LowStockAlert
                {
                    ProductId = p.Id,
                    ProductName = p.ProductName,
                    CurrentStock = p.AvailableQuantity,
                    AlertLevel = p.AvailableQuantity <= 0 ? "Out of Stock" : p.AvailableQuantity <= limit / 2 ? "Critical" : "Low",
                })
                .ToList());
        });

        products.MapGet("ViewStockHistory/{id:guid}", (Guid id, HttpContext context, Users users, Products all) =>
            all.Find(StoreId(context, users), id) is { } product
                ? Api.Ok(product.History.OrderByDescending(h => h.Date).ToList())
                : Api.NotFound("Item not found."));

        products.MapGet("ViewProductBatches/{id:guid}", (Guid id, bool? includeExpired, HttpContext context,
            Users users, Products all) =>
            all.Find(StoreId(context, users), id) is { } product
                ? Api.Ok(product.Batches.Where(b => includeExpired == true || !b.IsExpired)
                    .OrderBy(b => b.ExpiryDate ?? DateTime.MaxValue).ToList())
                : Api.NotFound("Item not found."));

        products.MapGet("GenerateBarcode", (Products all) => Api.Ok(all.NewBarcode()));

        products.MapPost("AddProduct", (CreateProduct? body, HttpContext context, Users users, Products all,
            Categories categories) =>
        {
            var storeId = StoreId(context, users);
            if (Refusal(body, storeId, null, all, categories) is { } refused) return refused;
            var product = new Product { StoreId = storeId, AvailableQuantity = body!.AvailableQuantity };
            Apply(body, product, categories);
            var openingBatches = body.EnableBatchTracking
                ? body.OpeningBatches?.Select(row => NewBatch(row)).ToList()
                : null;
            all.Add(product, openingBatches is { Count: > 0 } ? openingBatches : null);
            return Api.Ok(product, "Item added.");
        });

        products.MapPut("EditProduct", (UpdateProduct? body, HttpContext context, Users users, Products all,
            Categories categories) =>
        {
            var storeId = StoreId(context, users);
            var product = body is null ? null : all.Find(storeId, body.Id);
            if (product is null) return Api.NotFound("Item not found.");
            if (Refusal(body, storeId, product, all, categories) is { } refused) return refused;
            Apply(body!, product, categories);
            if (product.IsService) return Api.Ok(product, "Item updated.");
            if (product.EnableBatchTracking && body!.BatchRows is { } rows)
            {
                foreach (var row in rows)
                {
                    var batch = row.Id is { } batchId && batchId != Guid.Empty
                        ? product.Batches.FirstOrDefault(b => b.Id == batchId)
                        : null;
                    if (batch is null)
                    {
                        batch = NewBatch(row, quantity: 0);
                        product.Batches.Add(batch);
                    }
                    batch.BatchNo = row.BatchNo?.Trim();
                    batch.ManufacturingDate = row.ManufacturingDate;
                    batch.ExpiryDate = row.ExpiryDate;
                    batch.PurchasePrice = row.PurchasePrice;
                    batch.SalePrice = row.SalePrice;
                    batch.ConversionToBase = row.ConversionToBase;
                    all.Adjust(product, batch, row.Quantity, "Batch edited");
                }
            }
            else if (!product.EnableBatchTracking)
            {
                all.Adjust(product, null, body!.AvailableQuantity, "Item edited");
            }
            return Api.Ok(product, "Item updated.");
        });

        products.MapDelete("DeleteProduct/{id:guid}", (Guid id, HttpContext context, Users users, Products all) =>
            all.Delete(StoreId(context, users), id) ? Api.Ok(null, "Item deleted.") : Api.NotFound("Item not found."));

        products.MapPost("BulkAssignBarcodes", (BulkAssignBarcodesRequest? body, HttpContext context, Users users,
            Products all) =>
        {
            var storeId = StoreId(context, users);
            var changed = new List<Product>();
            foreach (var (id, code) in body?.ProductBarcodes ?? [])
            {
                var product = all.Find(storeId, id);
                if (product is null || string.IsNullOrWhiteSpace(code)) continue;
                if (all.FindByBarcode(storeId, code) is { } holder && holder.Id != id)
                    return Api.Fail($"The code {code} is already given to {holder.ProductName}.");
                product.Barcode = code.Trim();
                changed.Add(product);
            }
            return Api.Ok(changed, $"Codes given to {changed.Count} item(s).");
        });
    }

    public static Guid StoreId(HttpContext context, Users users) =>
        users.Current(context.User)?.StoreId ?? Guid.Empty;

    private static bool IsOutOfStock(Product p) => !p.IsService && p.AvailableQuantity <= 0;

    private static bool IsLowStock(Product p) =>
        !p.IsService && p.AvailableQuantity > 0 && p.AvailableQuantity <= p.ReservedStock;

    /// <summary>Why an item cannot be saved: no name, a name or code another item has, an unknown
    /// category, or a new batch with stock that has already expired.</summary>
    private static IResult? Refusal(BaseProductDto? body, Guid storeId, Product? editing, Products all,
        Categories categories)
    {
        if (body is null || string.IsNullOrWhiteSpace(body.ProductName))
            return Api.Invalid(new() { ["ProductName"] = ["Item name is required"] });
        if (all.FindByName(storeId, body.ProductName) is { } named && named != editing)
            return Api.Fail($"An item named {named.ProductName} already exists.");
        if (!string.IsNullOrWhiteSpace(body.Barcode)
            && all.FindByBarcode(storeId, body.Barcode) is { } coded && coded != editing)
            return Api.Fail($"The code {body.Barcode} is already given to {coded.ProductName}.");
        if (body.CategoryId is { } categoryId && categories.Find(storeId, categoryId) is null)
            return Api.Fail("The category was not found.");
        var rows = body switch
        {
            CreateProduct create => create.OpeningBatches,
            UpdateProduct update => update.BatchRows,
            _ => null,
        };
        if (body.EnableBatchTracking && body.ItemType != ItemTypeEnum.Service && rows is not null
            && rows.Any(r => (r.Id is null || r.Id == Guid.Empty) && r.Quantity > 0
                && ExpiryRules.IsExpired(r.ExpiryDate, BusinessClock.Today)))
            return Api.Fail("A new batch is already expired. Check its expiry date.");
        return null;
    }

    private static void Apply(BaseProductDto body, Product product, Categories categories)
    {
        product.ProductName = body.ProductName.Trim();
        product.ItemType = body.ItemType;
        product.EnableBatchTracking = body.EnableBatchTracking && body.ItemType != ItemTypeEnum.Service;
        product.Barcode = string.IsNullOrWhiteSpace(body.Barcode) ? null : body.Barcode.Trim();
        product.HSNCode = body.HSNCode;
        product.PurchasePrice = body.PurchasePrice;
        product.PricePerUnit = body.PricePerUnit;
        product.MRP = body.MRP;
        product.GSTPercentage = body.GSTPercentage;
        product.UOM = body.UOM;
        product.SecondaryUOM = body.SecondaryUOM;
        product.SecondaryConversionFactor = body.SecondaryConversionFactor;
        product.ReservedStock = body.ReservedStock;
        product.Category = body.CategoryId is { } id ? categories.Find(product.StoreId, id) : null;
        product.WholesalePrice = body.WholesalePrice;
        product.MinimumWholesaleQuantity = body.MinimumWholesaleQuantity;
        product.SerialNo = body.SerialNo;
        product.BatchNo = body.BatchNo;
        product.ExpDate = body.ExpDate;
        product.MfgDate = body.MfgDate;
        product.ModelNo = body.ModelNo;
        product.Size = body.Size;
        product.Description = body.Description;
        product.Location = body.Location;
    }

    private static ProductBatch NewBatch(ProductBatchUpsertDto row, decimal? quantity = null) => new()
    {
        BatchNo = row.BatchNo?.Trim(),
        ManufacturingDate = row.ManufacturingDate,
        ExpiryDate = row.ExpiryDate,
        Quantity = quantity ?? row.Quantity,
        PurchasePrice = row.PurchasePrice,
        SalePrice = row.SalePrice,
        ConversionToBase = row.ConversionToBase,
    };
}
