// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The item categories of the signed-in user's store (api/category): list with search and paging,
// add, edit, delete. Deleting a category leaves its items without one.
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class CategoryEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var category = app.MapGroup("api/category");

        category.MapGet("ViewCategoryList", (HttpContext context, Users users, Categories all, int? page, int? size,
            string? searchTerm) =>
        {
            IEnumerable<Category> rows = all.All(ProductEndpoints.StoreId(context, users));
            if (!string.IsNullOrWhiteSpace(searchTerm))
                rows = rows.Where(c => c.Name.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase)
                    || c.Description.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase));
            return Api.Ok(Paging.Page(rows.ToList(), page, size));
        });

        category.MapPost("AddCategory", (CreateCategory? body, HttpContext context, Users users, Categories all) =>
        {
            var storeId = ProductEndpoints.StoreId(context, users);
            if (Refusal(body, storeId, null, all) is { } refused) return refused;
            return Api.Ok(all.Add(storeId, body!.Name, body.Description), "Category added.");
        });

        category.MapPut("EditCategory", (UpdateCategory? body, HttpContext context, Users users, Categories all) =>
        {
            var storeId = ProductEndpoints.StoreId(context, users);
            var category = body is null ? null : all.Find(storeId, body.Id);
            if (category is null) return Api.NotFound("Category not found.");
            if (Refusal(body, storeId, category, all) is { } refused) return refused;
            category.Name = body!.Name.Trim();
            category.Description = body.Description?.Trim() ?? "";
            return Api.Ok(category, "Category updated.");
        });

        category.MapDelete("DeleteCategory/{id:guid}", (Guid id, HttpContext context, Users users, Categories all,
            Products products) =>
        {
            var storeId = ProductEndpoints.StoreId(context, users);
            if (!all.Delete(storeId, id)) return Api.NotFound("Category not found.");
            foreach (var product in products.All(storeId).Where(p => p.CategoryId == id))
                product.Category = null;
            return Api.Ok(null, "Category deleted.");
        });
    }

    private static IResult? Refusal(BaseCategoryDto? body, Guid storeId, Category? editing, Categories all)
    {
        if (body is null || string.IsNullOrWhiteSpace(body.Name))
            return Api.Invalid(new() { ["Name"] = ["Category name is required"] });
        if (all.FindByName(storeId, body.Name) is { } named && named != editing)
            return Api.Fail($"A category named {named.Name} already exists.");
        return null;
    }
}
