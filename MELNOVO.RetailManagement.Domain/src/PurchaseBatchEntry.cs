/*
 * One batch received on a purchase line, listed in AddPurchaseDetail.Batches; validation needs a
 * batch number of up to 100 characters, a quantity above zero and a non-negative sale price, while
 * both dates are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

public class PurchaseBatchEntry
{
    [Required(ErrorMessage = "Batch number is required")]
    [MaxLength(100)]
    public string BatchNo { get; set; } = string.Empty;

    public DateTime? ManufacturingDate { get; set; }

    public DateTime? ExpiryDate { get; set; }

    [Range(0.0001, double.MaxValue, ErrorMessage = "Batch quantity must be greater than zero")]
    public decimal Quantity { get; set; } = 1M;

    [Range(0, double.MaxValue, ErrorMessage = "Sale price must be non-negative")]
    public decimal SalePrice { get; set; } = 0M;
}
