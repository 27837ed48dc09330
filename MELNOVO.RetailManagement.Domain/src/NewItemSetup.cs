namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// Unit and price details sent with a line whose item does not exist yet, so the server can
/// create it.
/// </summary>
public class NewItemSetup
{
    /// <summary>
    /// The smaller unit the item is sold in; null when it is sold in the entry unit.
    /// </summary>
    public UOMEnum? SoldUnit { get; set; }

    /// <summary>
    /// How many sold units one entry unit holds; 0 without a smaller unit.
    /// </summary>
    public decimal PackSize { get; set; }

    public decimal SellingPrice { get; set; }
}
