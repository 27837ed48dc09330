using MELNOVO.RetailManagement.Entities.Models;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A purchase bill with its lines and payments.
/// </summary>
public class Purchase : InvoiceBase
{
    public string SupplyType { get; set; } = string.Empty;
    public string FinancialYear { get; set; } = string.Empty;
    public decimal AdjustedToBalance { get; set; }
    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
    public decimal TotalCess { get; set; }
    public string? CancelReason { get; set; }
    public Guid? CancelledBy { get; set; }
    public DateTime? CancelledAt { get; set; }
    public ICollection<PurchaseDetails> PurchaseDetails { get; set; }
    public ICollection<PurchasePaymentHistory> PaymentHistory { get; set; }

    /// <summary>
    /// What is still owed on the bill: the total less what was paid and what came back as a
    /// return, never below zero.
    /// </summary>
    public decimal RemainingAmount() =>
        Math.Max(0, GrandTotal - PaidAmount - ReturnNoteTotal);
}
