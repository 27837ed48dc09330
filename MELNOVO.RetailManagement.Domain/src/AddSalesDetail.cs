using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace MELNOVO.RetailManagement.Domain;

public class AddSalesDetail
{
    public string? ProductName { get; set; }

    public string? HSNCode { get; set; }

    /// <summary>
    /// TaxAmount and LineTotal are stored values, separate from what GetTaxAmount and GetLineTotal
    /// compute.
    /// </summary>
    public decimal TaxAmount { get; set; }

    public decimal LineTotal { get; set; }

    /// <summary>
    /// product_id could be there
    /// and new item setup <NewItemSetup?> could be present
    /// </summary>
    public NewItemSetup? NewItem { get; set; }

    /// <summary>
    /// Optional batch number for a row flagged as an opening balance seed.
    /// </summary>
    public string? OpeningBatchNo { get; set; }

    /// <summary>
    /// Optional expiry date for the seed batch; null = non-expiring seed.
    /// </summary>
    public DateTime? OpeningBatchExpiry { get; set; }

    /// <summary>
    /// Stocked-unit quantity already consumed from the seed batch. Not serialized.
    /// </summary>
    [JsonIgnore]
    public decimal SeededBaseQty { get; set; }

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

    /// <summary>
    /// BaseQuantity multiplies this by ConversionToBase and treats a zero or negative conversion as
    /// 1, e.g. 3 boxes at 10 per box gives 30.
    /// </summary>
    [Required]
    [Range(0.0001, double.MaxValue, ErrorMessage = "Quantity must be greater than zero")]
    public decimal Quantity { get; set; } = 1M;

    /// <summary>
    /// How many stocking units equal one sales UOM (e.g. 10 if 1 box = 10 strips).
    /// Defaults to 1.
    /// </summary>
    public decimal ConversionToBase { get; set; } = 1M;

    /// <summary>
    /// Selling price per unit — the amount shown in the Unit Price field of the invoice.
    /// </summary>
    [Required]
    public decimal UnitPrice { get; set; }

    public decimal TaxRate { get; set; } = 0.0M;

    public decimal DiscountPercentage { get; set; } = 0.0M;

    /// <summary>
    /// The chosen batch/expiry row ID; null when no batch was chosen.
    /// </summary>
    public Guid? BatchId { get; set; }

    public string BatchDisplay { get; set; } = string.Empty;

    #region Calculated Fields

    public decimal GetSubtotal() => UnitPrice * Quantity;

    /// <summary>
    /// Percentage of this line's own gross, e.g. 2 × 100 at 10% gives 20.
    /// </summary>
    public decimal GetDiscountAmount() => GetSubtotal() * DiscountPercentage / 100m;

    public decimal GetSubtotalAfterDiscount() => GetSubtotal() - GetDiscountAmount();

    public decimal GetTaxAmount(decimal additionalDiscountPercentage = 0M)
    {
        // Example: 200 less 10% is 180, a 5% additional discount brings it to 171, and 12% tax on
        // that is 20.52.
        decimal afterItemDiscount   = GetSubtotalAfterDiscount();
        decimal afterAdditionalDisc = afterItemDiscount * (1M - additionalDiscountPercentage / 100m);
        return afterAdditionalDisc * TaxRate / 100m;
    }

    public decimal GetLineTotal(decimal additionalDiscountPercentage = 0M)
    {
        // Keep this in step with GetTaxAmount. Summed over all lines with the invoice's
        // AdditionalDiscount, it equals AmountBeforeRoundOff, e.g. 171 + 20.52 = 191.52.
        decimal afterItemDiscount   = GetSubtotalAfterDiscount();
        decimal afterAdditionalDisc = afterItemDiscount * (1M - additionalDiscountPercentage / 100m);
        decimal tax = afterAdditionalDisc * TaxRate / 100m;
        return afterAdditionalDisc + tax;
    }

    #endregion
}
