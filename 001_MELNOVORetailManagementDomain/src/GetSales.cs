namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A sales invoice as the API returns it.
/// </summary>
public class GetSales : BaseSalesDto
{
    public Guid PartyId { get; set; }
    public string PartyGSTIN { get; set; } = string.Empty;
    public PartyData? Party { get; set; }
    public StoreData? Store { get; set; }
    public string StoreGSTIN { get; set; } = string.Empty;
    public string StoreDrugLicenseNo { get; set; } = string.Empty;
    public string SupplyType { get; set; } = string.Empty;
    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
}
