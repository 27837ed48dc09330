using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// Totals are recomputed from PurchaseDetails and PaymentHistory on every call and nothing is
/// cached, so edits to the lines show up on the next call.
/// </summary>
public class BasePurchaseDto
{
    #region Header Fields

    /// <summary>
    /// Invoice date - stored in UTC
    /// </summary>
    [Required]
    public DateTime InvoiceDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Notes for the purchase invoice
    /// </summary>
    [MaxLength(500, ErrorMessage = "Notes cannot exceed 500 characters")]
    public string Notes { get; set; } = string.Empty;

    /// <summary>
    /// Place of supply for GST compliance
    /// </summary>
    [MaxLength(100)]
    public string PlaceOfSupply { get; set; } = string.Empty;

    /// <summary>
    /// Additional Discount - applied on (Subtotal - ItemDiscount)
    /// </summary>
    [Range(0, 100, ErrorMessage = "Additional discount must be between 0 and 100")]
    public decimal AdditionalDiscount { get; set; } = 0.0M;

    /// <summary>
    /// If true, Grand Total is rounded to nearest whole number.
    /// </summary>
    public bool ApplyRoundOff { get; set; } = true;

    #endregion

    #region Detail Fields

    /// <summary>
    /// List of purchase detail items
    /// </summary>
    [Required(ErrorMessage = "At least one product must be added")]
    public List<AddPurchaseDetail> PurchaseDetails { get; set; }

    /// <summary>
    /// Payment history entries — required field.
    /// </summary>
    [Required(ErrorMessage = "Payment history is required")]
    public List<PurchasePaymentHistoryDTO> PaymentHistory { get; set; }

    #endregion

    #region Calculated Fields

    /// <summary>
    /// Subtotal = Sum of (UnitPrice * Quantity)
    /// </summary>
    public decimal Subtotal()
    {
        // A null or empty detail list gives zero, and so does every total built on it.
        if (PurchaseDetails == null || PurchaseDetails.Count == 0) return 0M;
        return PurchaseDetails.Sum(d => d.UnitPrice * d.Quantity);
    }

    public decimal ItemDiscounts()
    {
        if (PurchaseDetails == null || PurchaseDetails.Count == 0) return 0M;
        // Each line's discount is taken on that line's own gross, e.g. 2 × 100 at 10% gives 20.
        return PurchaseDetails.Sum(d => (d.UnitPrice * d.Quantity) * d.DiscountPercentage / 100m);
    }

    /// <summary>
    /// (Subtotal - ItemDiscount)
    /// </summary>
    public decimal SubtotalAfterItemDiscount()
    {
        return Subtotal() - ItemDiscounts();
    }

    public decimal AdditionalDiscountAmount()
    {
        // The percentage applies once to the whole discounted subtotal, e.g. 180 at 5% gives 9.
        return SubtotalAfterItemDiscount() * AdditionalDiscount / 100m;
    }

    /// <summary>
    /// Taxable amount — base for GST calculation.
    /// GST is calculated AFTER additional discount, not before.
    /// </summary>
    public decimal TaxableAmount()
    {
        return SubtotalAfterItemDiscount() - AdditionalDiscountAmount();
    }

    /// <summary>
    /// Total Tax = sum of per-item GST on the discounted subtotal.
    /// Uses GetTaxAmount which accounts for additional discount.
    /// </summary>
    public decimal CalculateTotalTax()
    {
        if (PurchaseDetails == null || PurchaseDetails.Count == 0) return 0M;
        // Tax is summed line by line at each line's rate after both discounts: 180 less 5% is 171,
        // and 12% of that is 20.52. Because the additional discount is one flat percentage, the
        // lines' discounted bases add up to TaxableAmount.
        return PurchaseDetails.Sum(d => d.GetTaxAmount(AdditionalDiscount));
    }

    /// <summary>
    /// Total Amount Before Round Off
    /// </summary>
    public decimal AmountBeforeRoundOff()
    {
        return TaxableAmount() + CalculateTotalTax();
    }

    /// <summary>
    /// Round Off = rounds to nearest whole number
    /// </summary>
    public decimal CalculateRoundOff()
    {
        if (!ApplyRoundOff) return 0M;

        decimal amountBeforeRoundOff = AmountBeforeRoundOff();
        // AwayFromZero sends .50 upward: 1234.50 becomes 1235 with round off +0.50, while 1234.49
        // becomes 1234 with round off -0.49.
        decimal roundedAmount = Math.Round(amountBeforeRoundOff, 0, MidpointRounding.AwayFromZero);

        return roundedAmount - amountBeforeRoundOff;
    }

    /// <summary>
    /// Final Total = Amount Before Round Off + Round Off
    /// </summary>
    public decimal FinalTotal()
    {
        return AmountBeforeRoundOff() + CalculateRoundOff();
    }

    /// <summary>
    /// Total Paid = Sum of all PaymentHistory amounts
    /// </summary>
    public decimal TotalPaid()
    {
        if (PaymentHistory == null || PaymentHistory.Count == 0) return 0M;
        return PaymentHistory.Sum(p => p.Amount);
    }

    /// <summary>
    /// Remaining Amount = Final Total - Total Paid
    /// </summary>
    public decimal RemainingAmount()
    {
        // Clamped at zero, so an overpayment shows as nothing owed rather than a negative balance.
        return Math.Max(0M, FinalTotal() - TotalPaid());
    }

    /// <summary>
    /// Determines the correct PaymentStatus based on payment history.
    /// </summary>
    public PaymentStatus GetPaymentStatus()
    {
        decimal remaining = RemainingAmount();

        // Checked first, so a zero total or an overpaid invoice counts as fully paid.
        if (remaining <= 0M)
            return PaymentStatus.FullyPaid;
        // With no payments the remaining amount equals the final total, which gives Unpaid.
        if (remaining >= FinalTotal())
            return PaymentStatus.Unpaid;

        return PaymentStatus.PartiallyPaid;
    }

    #endregion

    /// <summary>
    /// Fills all calculated fields on a Purchase entity.
    /// </summary>
    public void FillCalculatedFields(Purchase purchase)
    {
        // Each value below is recomputed from the current lines and payments, so they must be
        // final before this runs.
        purchase.ItemTotal        = this.Subtotal();
        purchase.ItemDiscountTotal= this.ItemDiscounts();
        purchase.TotalTax         = this.CalculateTotalTax();
        purchase.RoundOff         = this.CalculateRoundOff();
        purchase.GrandTotal       = this.FinalTotal();
        purchase.PaidAmount       = this.TotalPaid();
    }
}
