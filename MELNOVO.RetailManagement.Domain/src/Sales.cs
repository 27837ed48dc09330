using MELNOVO.RetailManagement.Entities.Models;

namespace MELNOVO.RetailManagement.Domain;


public class Sales : InvoiceBase
{
    public string SupplyType { get; set; } = string.Empty;
    public string FinancialYear { get; set; } = string.Empty;
    public Sales()
    {

    }

    /// <summary>
    /// Decides which rule SetPaymentStatus and CashRemainingAmount apply. A CreditNote is settled
    /// by payments plus AdjustedToBalance and never reaches either returned status.
    /// </summary>
    public SalesTypeEnum SalesType { get; set; }

    /// <summary>
    /// None of these collections is set up by the constructor, so each stays null until it is
    /// assigned or loaded; TotalBalanceUsed checks for that.
    /// </summary>
    public ICollection<SaleDetails> SalesDetails { get; set; }

    public ICollection<SalesPaymentHistory> PaymentHistory { get; set; }

    public ICollection<PaymentTransaction> PaymentTransactions { get; set; }

    public Guid? LinkedInvoiceId { get; set; }

    // Portion of an In-Store Credit Note's balance consumed by a later sale
    // (CreditNoteAsPayment). Recorded positively here; ledger math subtracts it.
    public decimal AdjustedToBalance { get; set; }

    // Invoice-level tax totals - populated for GST-enabled clinics (PRD 11.3).
    // Aggregated from line-item GST fields at save time.
    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
    public decimal TotalCess { get; set; }

    // Cancellation fields (PRD Section 4.3 - Cancel = fully reverse state change)
    public string? CancelReason { get; set; }
    public Guid? CancelledBy { get; set; }
    public DateTime? CancelledAt { get; set; }

    // Stamped the moment an invoice first reaches Confirmed (including one forced
    // Confirmed on create). Retained across any later status change, so it is the
    // record of when the invoice was originally issued - it decides whether a full
    // invoice edit still counts as same-day, even if it is then moved to Pending or
    // In Progress (PRD 4.1.1).
    public DateTime? ConfirmedAt { get; set; }

    // What is still owed on the bill itself: how much of the total has not been
    // paid and not come back as a return. This is the invoice's own figure and
    // nothing else, and never drops below zero.
    //
    // It deliberately does not net off the customer's running balance. An invoice
    // can be paid out of credit that never flows through this function (topping up
    // a Current Balance, or the earlier part of a split payment), so subtracting the
    // balance here would mark that portion as settled when it was never collected.
    public decimal RemainingAmount() =>
        Math.Max(0, GrandTotal - PaidAmount - ReturnNoteTotal);

    // How much new cash is still needed. For a credit note, both what was paid and
    // what was adjusted to the customer's balance count as settled; every other
    // invoice uses RemainingAmount.
    public decimal CashRemainingAmount() =>
        SalesType == SalesTypeEnum.CreditNote
            ? Math.Max(0, GrandTotal - AdjustedToBalance - PaidAmount)
            : RemainingAmount();

    // Set both explicitly so every path is clear-cut:
    //   - Fully Returned  : ReturnNoteTotal has reached the GrandTotal (a bill can be
    //                       returned without being paid, so this is checked first)
    //   - Partially Returned : some return exists but the GrandTotal is not yet reached
    //   - Fully Paid      : PaidAmount covers the GrandTotal,
    //   - Partially Paid  : PaidAmount is positive but below the GrandTotal,
    //   - Unpaid          : nothing paid yet.
    public void SetPaymentStatus()
    {
        // Returns play no part for a credit note. Example: GrandTotal 500, PaidAmount 100 and
        // AdjustedToBalance 400 give settled 500, so the status is FullyPaid; with
        // AdjustedToBalance 150 it would be PartiallyPaid.
        if (SalesType == SalesTypeEnum.CreditNote)
        {
            var settled = PaidAmount + AdjustedToBalance;
            PaymentStatus = settled >= GrandTotal ? PaymentStatus.FullyPaid
                          : settled > 0           ? PaymentStatus.PartiallyPaid
                          :                         PaymentStatus.Unpaid;
            return;
        }

        // Returns outrank payments, so a bill that is fully paid and then partly returned shows
        // PartiallyReturned. When GrandTotal is 0 this branch is taken even with nothing returned,
        // because 0 >= 0.
        if (ReturnNoteTotal >= GrandTotal)
            PaymentStatus = PaymentStatus.FullyReturned;
        else if (ReturnNoteTotal > 0)
            PaymentStatus = PaymentStatus.PartiallyReturned;
        else if (PaidAmount >= GrandTotal)
            PaymentStatus = PaymentStatus.FullyPaid;
        else if (PaidAmount > 0)
            PaymentStatus = PaymentStatus.PartiallyPaid;
        else
            PaymentStatus = PaymentStatus.Unpaid;
    }

    // Cancel a Confirmed invoice. Stock + balance reversal is orchestrated by the
    // service calling this method (PRD Section 4.3.4 / Appendix B.16.1).
    public void Cancel(string reason, Guid cancelledBy)
    {
        // Any status but Confirmed throws, including an invoice already Cancelled, so a second
        // call cannot overwrite the first reason, user or time.
        if (Status != StatusEnum.Confirmed)
            throw new InvalidOperationException($"Cannot cancel — current status is {Status}. Only Confirmed invoices can be cancelled.");

        Status = StatusEnum.Cancelled;
        CancelReason = reason;
        CancelledBy = cancelledBy;
        CancelledAt = DateTime.UtcNow;
    }

    // Total wallet balance consumed by this invoice (PRD 4.6.4 "Balance Used" column).
    // Sum of BalanceUsed across all payment history rows; 0 if no balance was used.
    public decimal TotalBalanceUsed()
    {
        // Null when PaymentHistory was never loaded or assigned; that reads as no balance used
        // rather than throwing.
        if (PaymentHistory is null) return 0;
        decimal sum = 0;
        foreach (var p in PaymentHistory) sum += p.BalanceUsed;
        return sum;
    }

    // Net customer-balance change attributable to creating this invoice:
    // the GrandTotal less what has already been paid.
    public decimal BalanceDeltaOnCreate() => GrandTotal - PaidAmount;
}
