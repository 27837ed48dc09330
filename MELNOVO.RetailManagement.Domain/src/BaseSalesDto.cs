using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// Uses the same arithmetic as BasePurchaseDto, so a change to one set of totals should be mirrored
/// in the other.
/// </summary>
public class BaseSalesDto
{
    #region Header Fields

    /// <summary>
    /// Bill/invoice date — the date selected when the sale was created.
    /// Defaults to the current UTC time.
    /// </summary>
    [Required]
    public DateTime InvoiceDate { get; set; } = DateTime.UtcNow;

    [MaxLength(500, ErrorMessage = "Notes cannot exceed 500 characters")]
    public string Notes { get; set; } = string.Empty;

    [MaxLength(100)]
    public string PlaceOfSupply { get; set; } = string.Empty;

    [Range(0, 100, ErrorMessage = "Additional discount must be between 0 and 100")]
    public decimal AdditionalDiscount { get; set; } = 0.0M;

    public bool ApplyRoundOff { get; set; } = true;

    #endregion

    #region Detail Fields

    [Required(ErrorMessage = "At least one product must be added")]
    public List<AddSalesDetail> SalesDetails { get; set; }

    /// <summary>
    /// Not required, unlike purchases. A null list counts as nothing paid.
    /// </summary>
    public List<SalesPaymentHistoryDTO> PaymentHistory { get; set; }

    /// <summary>
    /// These transactions never feed TotalPaid; only PaymentHistory amounts count as paid.
    /// </summary>
    public List<PaymentTransactionDTO> PaymentTransactions { get; set; }

    #endregion

    #region Calculated Fields

    public decimal Subtotal()
    {
        if (SalesDetails == null || SalesDetails.Count == 0) return 0M;
        return SalesDetails.Sum(d => d.UnitPrice * d.Quantity);
    }

    /// <summary>
    /// Total Discounts = Sum of (UnitPrice * Quantity * DiscountPercentage% )
    /// </summary>
    public decimal ItemDiscounts()
    {
        if (SalesDetails == null || SalesDetails.Count == 0) return 0M;
        return SalesDetails.Sum(d => (d.UnitPrice * d.Quantity) * d.DiscountPercentage / 100m);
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
        // Applies once to the whole discounted subtotal, e.g. 180 at 5% gives 9.
        return SubtotalAfterItemDiscount() * AdditionalDiscount / 100m;
    }

    /// <summary>
    /// Taxable Amount after discounts (base for GST calculation)
    /// </summary>
    public decimal TaxableAmount()
    {
        return SubtotalAfterItemDiscount() - AdditionalDiscountAmount();
    }

    /// <summary>
    /// Calculates total tax based on product tax rates
    /// </summary>
    public decimal CalculateTotalTax()
    {
        if (SalesDetails == null || SalesDetails.Count == 0) return 0M;
        // Tax comes from each line after both discounts, e.g. 171 at 12% gives 20.52.
        return SalesDetails.Sum(d => d.GetTaxAmount(AdditionalDiscount));
    }

    /// <summary>
    /// Total Amount Before Round Off
    /// </summary>
    public decimal AmountBeforeRoundOff()
    {
        return TaxableAmount() + CalculateTotalTax();
    }

    /// <summary>
    /// Round Off = rounds Grand Total to the nearest whole number (midpoint away from zero).
    /// Returns zero when ApplyRoundOff is false.
    /// </summary>
    public decimal CalculateRoundOff()
    {
        if (!ApplyRoundOff) return 0M;

        decimal amountBeforeRoundOff = AmountBeforeRoundOff();
        // 99.50 rounds to 100 with round off +0.50, and 99.49 rounds to 99 with round off -0.49.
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
    /// Total Paid = Sum of all payments in PaymentHistory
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
        // Clamped at zero, so an overpaid sale shows nothing owed.
        return Math.Max(0M, FinalTotal() - TotalPaid());
    }

    /// <summary>
    /// Determines payment status based on the remaining amount
    /// </summary>
    public PaymentStatus GetPaymentStatus()
    {
        decimal remaining = RemainingAmount();

        // A zero total or an overpayment reports FullyPaid. With no payments the remaining amount
        // equals the total, which gives Unpaid.
        if (remaining <= 0M)
            return PaymentStatus.FullyPaid;
        if (remaining >= FinalTotal())
            return PaymentStatus.Unpaid;

        return PaymentStatus.PartiallyPaid;
    }

    #endregion

    /// <summary>
    /// Every value below is recomputed from the current lines and payments at the moment of the
    /// call.
    /// </summary>
    public void FillCalculatedFields(Sales sales)
    {
        sales.ItemTotal = Subtotal();
        sales.ItemDiscountTotal = ItemDiscounts();
        sales.TotalTax = CalculateTotalTax();
        sales.RoundOff = CalculateRoundOff();
        sales.GrandTotal = FinalTotal();
        sales.PaidAmount = TotalPaid();
    }
}
