namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// An item of the store's catalogue, with its base unit and optional purchase unit.
/// </summary>
public class Products : BaseEntityWithStore
{
    public string ProductName { get; set; } = string.Empty;
    public UOMEnum UOM { get; set; }
    public UOMEnum? SecondaryUOM { get; set; }
    public decimal SecondaryConversionFactor { get; set; }
}
