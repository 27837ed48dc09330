namespace MELNOVO.RetailManagement.Entities.Models;

/// <summary>
/// Key, tenant and audit dates shared by every stored entity.
/// </summary>
public class BaseEntityWithTenant
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public DateTime? CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
}
