/*
 * Store name and string identifier shown alongside a purchase in GetPurchase.
 */
namespace MELNOVO.RetailManagement.Domain;

public class StoreData
{
    public string? StoreName { get; set; }
    public string? Id { get; set; }
}
