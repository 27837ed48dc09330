/*
 * Describes one line of a purchase bill as plain properties with no behaviour: the owning bill's
 * id, the product, the taxable, tax and total amounts, the line's discount share, and per-line
 * CGST, SGST, IGST and cess figures.
 */
namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// One line of a purchase bill, with its frozen tax split.
/// </summary>
public class PurchaseDetails : BaseEntityWithStore
{
    public Guid PurchaseId { get; set; }
    public Products? Product { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal LineTotal { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal AdditionalDiscountShare { get; set; }
    public decimal CGSTRate { get; set; }
    public decimal SGSTRate { get; set; }
    public decimal IGSTRate { get; set; }
    public decimal CGSTAmount { get; set; }
    public decimal SGSTAmount { get; set; }
    public decimal IGSTAmount { get; set; }
    public decimal CessAmount { get; set; }
}
