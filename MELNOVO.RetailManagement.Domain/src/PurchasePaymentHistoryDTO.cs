/*
 * One payment made against a purchase, listed in BasePurchaseDto.PaymentHistory; validation needs
 * Amount of at least 0.01, and Id is nullable, unlike the sales counterpart.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

public class PurchasePaymentHistoryDTO
{
    public Guid? Id { get; set; }

    [Required]
    [Range(0.01, double.MaxValue, ErrorMessage = "Amount must be greater than 0")]
    public decimal Amount { get; set; }

    /// <summary>
    /// Date/time the payment was received or made. Stored as UTC.
    /// </summary>
    public DateTime PaymentDate { get; set; } = DateTime.UtcNow;

    [Required]
    public PaymentType PaymentType { get; set; }

    [Required]
    public PaymentMode PaymentMode { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// TotalPaid sums only Amount, so BalanceUsed does not add to the paid total by itself.
    /// </summary>
    public decimal BalanceUsed { get; set; } = 0M;
}
