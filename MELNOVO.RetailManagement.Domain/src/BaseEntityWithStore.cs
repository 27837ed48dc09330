using MELNOVO.RetailManagement.Entities.Models;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// An entity that belongs to one store of its tenant.
/// </summary>
public class BaseEntityWithStore : BaseEntityWithTenant
{
    public Guid StoreId { get; set; }
    public Stores? Store { get; set; }
}
