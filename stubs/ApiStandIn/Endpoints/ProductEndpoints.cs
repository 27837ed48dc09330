// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The items of the signed-in user's store (api/products): list, detail, add, edit, delete, codes,
// batches, stock history, summary and low-stock alerts, all computed from what Products holds;
// the import template and the bulk import of an .xlsx sheet.
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public sealed record BulkAssignBarcodesRequest(Dictionary<Guid, string>? ProductBarcodes);

public static class ProductEndpoints
{
    /// <summary>The import sheet's columns, in the template's order. Unit is a UOMEnum name.</summary>
    public static readonly string[] ImportHeaders =
    [
        "Item Name", "Item Type", "Barcode", "HSN Code", "Category", "Unit", "Purchase Price", "Sale Price",
        "MRP", "GST %", "Opening Stock", "Min Stock", "Description",
    ];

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

        products.MapGet("GetImportTemplate", () =>
            Results.File(Xlsx.Template("Products", ImportHeaders), Xlsx.ContentType, "ProductImportTemplate.xlsx"));

        products.MapPost("BulkImportProducts", (IFormFile? file, DuplicateProductNameAction? duplicateNameAction,
            HttpContext context, Users users, Products all, Categories categories) =>
            BulkImport(file, duplicateNameAction ?? DuplicateProductNameAction.Skip, StoreId(context, users), all,
                categories)).DisableAntiforgery();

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

    /// <summary>
    /// BulkImportResult: each valid row becomes an item (its category found or added by name). A row
    /// whose name an item already has is skipped and reported (Skip), or replaces that item's
    /// details and stock (Replace). A refused row is reported by row number, field and message.
    /// </summary>
    private static IResult BulkImport(IFormFile? file, DuplicateProductNameAction duplicateNameAction, Guid storeId,
        Products all, Categories categories)
    {
        if (file is null || file.Length == 0) return Api.Fail("Choose an .xlsx file to upload.");
        List<XlsxRow> rows;
        try
        {
            using var stream = file.OpenReadStream();
            rows = Xlsx.ReadRows(stream);
        }
        catch (Exception)
        {
            return Api.Fail("The file is not a readable .xlsx workbook. Use the template.");
        }

        var result = new BulkImportResult { TotalRows = rows.Count };
        foreach (var row in rows)
        {
            var errors = new List<BulkImportError>();
            void Refuse(string field, string message) =>
                errors.Add(new() { RowNumber = row.Number, Field = field, Message = message });
            decimal Number(string header)
            {
                if (row[header].Length == 0) return 0;
                if (decimal.TryParse(row[header], out var value) && value >= 0) return value;
                Refuse(header, $"{header} must be a number, 0 or more.");
                return 0;
            }

            var name = row["Item Name"];
            if (name.Length == 0) Refuse("Item Name", "Item Name is required.");
            var type = ItemTypeEnum.Product;
            if (row["Item Type"].Length > 0 && !(Enum.TryParse(row["Item Type"], true, out type) && Enum.IsDefined(type)))
                Refuse("Item Type", "Item Type must be Product or Service.");
            var unit = UOMEnum.Pieces;
            if (row["Unit"].Length > 0 && !(Enum.TryParse(row["Unit"], true, out unit) && Enum.IsDefined(unit)))
                Refuse("Unit", $"{row["Unit"]} is not a known unit.");
            var gst = GSTEnum.None;
            if (row["GST %"].Length > 0 && !(int.TryParse(row["GST %"], out var rate) && Enum.IsDefined(gst = (GSTEnum)rate)))
                Refuse("GST %", "GST % must be 0, 5, 12, 18 or 28.");
            var purchasePrice = Number("Purchase Price");
            var salePrice = Number("Sale Price");
            var mrp = Number("MRP");
            var openingStock = Number("Opening Stock");
            var minStock = Number("Min Stock");
            var existing = name.Length > 0 ? all.FindByName(storeId, name) : null;
            if (existing is not null && duplicateNameAction == DuplicateProductNameAction.Skip)
                Refuse("Item Name", $"An item named {existing.ProductName} already exists; the row was skipped.");
            if (row["Barcode"].Length > 0 && all.FindByBarcode(storeId, row["Barcode"]) is { } coded && coded != existing)
                Refuse("Barcode", $"The code {row["Barcode"]} is already given to {coded.ProductName}.");

            if (errors.Count > 0)
            {
                result.Errors.AddRange(errors);
                result.FailureCount++;
                continue;
            }
            var product = existing ?? new Product { StoreId = storeId };
            product.ProductName = name;
            product.ItemType = type;
            product.Barcode = row["Barcode"].Length > 0 ? row["Barcode"] : product.Barcode;
            product.HSNCode = row["HSN Code"];
            product.Category = row["Category"].Length == 0
                ? null
                : categories.FindByName(storeId, row["Category"]) ?? categories.Add(storeId, row["Category"], null);
            product.UOM = type == ItemTypeEnum.Service && row["Unit"].Length == 0 ? nameof(UOMEnum.None) : unit.ToString();
            product.PurchasePrice = purchasePrice;
            product.PricePerUnit = salePrice;
            product.MRP = mrp;
            product.GSTPercentage = gst;
            product.ReservedStock = minStock;
            product.Description = row["Description"];
            if (existing is null)
            {
                product.AvailableQuantity = openingStock;
                all.Add(product);
            }
            else if (!product.IsService && !product.EnableBatchTracking)
            {
                all.Adjust(product, null, openingStock, "Replaced by import");
            }
            result.SuccessCount++;
        }
        return Api.Ok(result, $"{result.SuccessCount} of {result.TotalRows} rows imported.");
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
