using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

public class AddPurchaseDetail
{
    /// <summary>
    /// product_id could be present
    /// or new item setup <NewItemSetup?> could be there
    /// </summary>
    public NewItemSetup? NewItem { get; set; }

    /// <summary>
    /// For existing products: the selected product's ID.
    /// </summary>
    public Guid ProductId { get; set; }

    /// <summary>
    /// The UOM the user picked when adding this row (e.g. 5 Boxes).
    /// Null when the row doesn't have unit context.
    /// </summary>
    public UOMEnum? EntryUnit { get; set; }

    /// <summary>
    /// Quantity converted to stocking units.
    /// </summary>
    public decimal BaseQuantity() => Quantity * (ConversionToBase <= 0 ? 1m : ConversionToBase);

    public string ProductName { get; set; } = string.Empty;

    /// <summary>
    /// BaseQuantity multiplies this by ConversionToBase and treats a zero or negative conversion as
    /// 1, e.g. 5 boxes at 50 per box gives 250.
    /// </summary>
    [Required]
    [Range(0.0001, double.MaxValue, ErrorMessage = "Quantity must be greater than zero")]
    public decimal Quantity { get; set; } = 1M;

    /// <summary>
    /// How many stocking units equal one purchase UOM (e.g. 50 if 1 box = 50 strips).
    /// Defaults to 1.
    /// </summary>
    public decimal ConversionToBase { get; set; } = 1M;

    [Required]
    public decimal UnitPrice { get; set; }

    public decimal TaxRate { get; set; } = 0.0M;

    public decimal DiscountPercentage { get; set; } = 0.0M;

    public List<PurchaseBatchEntry>? Batches { get; set; }

    public string BatchDisplay { get; set; } = string.Empty;

    #region Calculated Fields

    public decimal GetSubtotal() => UnitPrice * Quantity;

    public decimal GetDiscountAmount() => GetSubtotal() * DiscountPercentage / 100m;

    public decimal GetSubtotalAfterDiscount() => GetSubtotal() - GetDiscountAmount();

    /// <summary>
    /// GST is computed on the discounted subtotal including the
    /// additional discount.
    /// Pass the parent invoice's AdditionalDiscount percentage.
    /// </summary>
    public decimal GetTaxAmount(decimal additionalDiscountPercentage = 0M)
    {
        // Example: 2 × 100 less 10% is 180, a 5% additional discount brings it to 171, and 12% tax
        // on that is 20.52.
        decimal afterItemDiscount   = GetSubtotalAfterDiscount();
        decimal afterAdditionalDisc = afterItemDiscount * (1M - additionalDiscountPercentage / 100m);
        return afterAdditionalDisc * TaxRate / 100m;
    }

    public decimal GetLineTotal(decimal additionalDiscountPercentage = 0M)
    {
        // Keep this in step with GetTaxAmount. The result is the twice-discounted base plus that
        // same tax, e.g. 171 + 20.52 = 191.52.
        decimal afterItemDiscount   = GetSubtotalAfterDiscount();
        decimal afterAdditionalDisc = afterItemDiscount * (1M - additionalDiscountPercentage / 100m);
        decimal tax = afterAdditionalDisc * TaxRate / 100m;
        return afterAdditionalDisc + tax;
    }

    #endregion
}
