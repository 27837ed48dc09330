/*
 * One payment received on a sale, listed in BaseSalesDto.PaymentHistory, whose TotalPaid sums
 * Amount only; validation needs Amount of at least 0.01, and an unset non-nullable Id is
 * Guid.Empty.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

public class SalesPaymentHistoryDTO
{
    public Guid Id { get; set; }

    [Required]
    [Range(0.01, double.MaxValue, ErrorMessage = "Amount must be greater than 0")]
    public decimal Amount { get; set; }

    /// <summary>
    /// Date/time the payment was received. Stored as UTC.
    /// </summary>
    public DateTime PaymentDate { get; set; } = DateTime.UtcNow;

    [Required]
    public PaymentType PaymentType { get; set; }

    [Required]
    public PaymentMode PaymentMode { get; set; }

    public string? Note { get; set; }

    public decimal BalanceUsed { get; set; } = 0M;
}
