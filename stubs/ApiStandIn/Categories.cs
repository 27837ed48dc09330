// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The item categories of each store, kept in memory; the JSON of a Category is the UI's GetCategory.
using System.Text.Json.Serialization;

namespace ApiStandIn;

public sealed class Category
{
    public Guid Id { get; init; } = Guid.NewGuid();
    [JsonIgnore] public Guid StoreId { get; init; }
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public DateTime? CreatedDate { get; init; } = DateTime.UtcNow;
}

public sealed class Categories
{
    private readonly List<Category> _all = new();

    public Category Add(Guid storeId, string name, string? description)
    {
        var category = new Category { StoreId = storeId, Name = name.Trim(), Description = description?.Trim() ?? "" };
        lock (_all) _all.Add(category);
        return category;
    }

    public Category? Find(Guid storeId, Guid id)
    {
        lock (_all) return _all.FirstOrDefault(c => c.StoreId == storeId && c.Id == id);
    }

    public Category? FindByName(Guid storeId, string? name)
    {
        lock (_all)
            return _all.FirstOrDefault(c => c.StoreId == storeId
                && string.Equals(c.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The store's categories by name.</summary>
    public IReadOnlyList<Category> All(Guid storeId)
    {
        lock (_all) return _all.Where(c => c.StoreId == storeId).OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public bool Delete(Guid storeId, Guid id)
    {
        lock (_all) return _all.RemoveAll(c => c.StoreId == storeId && c.Id == id) > 0;
    }
}
