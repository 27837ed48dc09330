/*
 * Read-side purchase line adding stored tax, total and GST split amounts to the entry fields of
 * AddPurchaseDetail.
 */
namespace MELNOVO.RetailManagement.Domain;

public class GetPurchaseDetail : AddPurchaseDetail
{
    /// <summary>
    /// Hides the inherited non-nullable ProductName, so code typed as AddPurchaseDetail sees a
    /// separate value; TaxAmount and LineTotal are stored, unlike the base methods that recompute
    /// them.
    /// </summary>
    public string? ProductName { get; set; }
    public string? HSNCode { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal LineTotal { get; set; }

    public decimal TaxableAmount            { get; set; }
    public decimal AdditionalDiscountShare  { get; set; }
    public decimal CGSTRate                 { get; set; }
    public decimal SGSTRate                 { get; set; }
    public decimal IGSTRate                 { get; set; }
    public decimal CGSTAmount               { get; set; }
    public decimal SGSTAmount               { get; set; }
    public decimal IGSTAmount               { get; set; }
    public decimal CessAmount               { get; set; }
}
