namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// An item of the store as the product endpoints return it.
/// </summary>
public class GetProduct
{
    public Guid Id { get; set; }
}
