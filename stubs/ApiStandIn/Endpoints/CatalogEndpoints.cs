// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The catalog of ready-made items (api/Catalog): segments, categories, search with paging, the
// import of chosen items into the signed-in user's store and their export as an .xlsx sheet.
// Everyday (common) items belong to every segment.
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class CatalogEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var catalog = app.MapGroup("api/Catalog");

        catalog.MapGet("ViewSegments", (Catalog all) =>
            Api.Ok(all.Items.GroupBy(i => i.Segment)
                .OrderBy(g => Array.IndexOf(CatalogSegments.All, g.Key))
                .Select(g => new CatalogSegmentInfo { Key = g.Key, Label = CatalogSegments.Label(g.Key), Count = g.Count() })
                .ToList()));

        catalog.MapGet("ViewCategories", (bool? commonOnly, string? segment, Catalog all) =>
            Api.Ok(Filter(all, null, segment, null, commonOnly == true)
                .GroupBy(i => i.Category)
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => new CatalogCategoryCount { Category = g.Key, Count = g.Count() })
                .ToList()));

        catalog.MapGet("Search", (bool? commonOnly, int? page, int? size, string? term, string? segment,
            string? category, HttpContext context, Users users, Catalog all, Products products) =>
        {
            var storeId = ProductEndpoints.StoreId(context, users);
            var rows = Filter(all, term, segment, category, commonOnly == true)
                .OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase)
                .Select(i => new CatalogItemDto
                {
                    Id = i.Id,
                    Name = i.Name,
                    Category = i.Category,
                    Manufacturer = i.Manufacturer,
                    Composition = i.Composition,
                    GstRate = i.GstRate,
                    HSN = i.HSN,
                    Uom = i.Uom,
                    SecondaryUom = i.SecondaryUom,
                    ConversionFactor = i.ConversionFactor,
                    AlreadyAdded = products.FindByName(storeId, i.Name) is not null,
                })
                .ToList();
            return Api.Ok(Paging.Page(rows, page, size));
        });

        // Each chosen item becomes an item of the store (its category found or added by name);
        // one the store already has by name is counted, not added again.
        catalog.MapPost("ImportItems", (ImportFromCatalogRequest? body, HttpContext context, Users users,
            Catalog all, Products products, Categories categories) =>
        {
            var storeId = ProductEndpoints.StoreId(context, users);
            var result = new CatalogImportResult();
            foreach (var id in body?.Ids.Distinct() ?? [])
            {
                var entry = all.Find(id);
                if (entry is null)
                {
                    result.Failed++;
                    result.Messages.Add($"Catalog item {id} was not found.");
                    continue;
                }
                if (products.FindByName(storeId, entry.Name) is { } existing)
                {
                    result.AlreadyExisted++;
                    result.Products.Add(new CatalogImportedProduct { ProductId = existing.Id });
                    continue;
                }
                var product = products.Add(new Product
                {
                    StoreId = storeId,
                    ProductName = entry.Name,
                    HSNCode = entry.HSN,
                    GSTPercentage = Enum.IsDefined(typeof(GSTEnum), entry.GstRate) ? (GSTEnum)entry.GstRate : GSTEnum.None,
                    UOM = entry.Uom,
                    SecondaryUOM = entry.SecondaryUom,
                    SecondaryConversionFactor = entry.ConversionFactor ?? 0,
                    Category = categories.FindByName(storeId, entry.Category)
                        ?? categories.Add(storeId, entry.Category, null),
                });
                result.Imported++;
                result.Products.Add(new CatalogImportedProduct { ProductId = product.Id });
            }
            return Api.Ok(result, $"{result.Imported} item(s) added.");
        });

        // The chosen items, in the order chosen, as a sheet of the products' import format whose
        // price cells (yellow) are left for the owner to fill before uploading it.
        catalog.MapPost("ExportSelected", (ImportFromCatalogRequest? body, Catalog all) =>
        {
            var rows = (body?.Ids ?? []).Distinct().Select(all.Find).OfType<CatalogEntry>()
                .Select(i => (IReadOnlyList<object?>)
                [
                    i.Name, nameof(ItemTypeEnum.Product), null, i.HSN, i.Category, i.Uom, null, null, null,
                    i.GstRate, null, null, i.Composition,
                ])
                .ToList();
            if (rows.Count == 0) return Api.Fail("Choose the items to export.");
            return Results.File(Xlsx.Table("Products", ProductEndpoints.ImportHeaders, rows, PriceHeaders),
                Xlsx.ContentType, "catalog-items.xlsx");
        });
    }

    private static readonly string[] PriceHeaders = ["Purchase Price", "Sale Price", "MRP"];

    private static IEnumerable<CatalogEntry> Filter(Catalog all, string? term, string? segment, string? category,
        bool commonOnly) =>
        all.Items.Where(i =>
            (!commonOnly || i.IsCommon)
            && (string.IsNullOrWhiteSpace(segment) || i.Segment == segment || i.IsCommon)
            && (string.IsNullOrWhiteSpace(category) || string.Equals(i.Category, category, StringComparison.OrdinalIgnoreCase))
            && (string.IsNullOrWhiteSpace(term)
                || i.Name.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase)
                || i.Composition.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase)
                || i.Category.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase)));
}
