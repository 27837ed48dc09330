/*
 * Describes a single transaction with an external payment provider, as carried in
 * BaseSalesDto.PaymentTransactions; it has no validation attributes, and CompletedAt and
 * CreatedDate stay null until set.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

public class PaymentTransactionDTO
{
    public Guid Id { get; set; }
    public string? Provider { get; set; }
    public string? ProviderPaymentId { get; set; }
    public string? OrderId { get; set; }
    public decimal Amount { get; set; }
    public string? Currency { get; set; }
    public PaymentTransactionStatus Status { get; set; }
    public string? FailureReason { get; set; }
    public DateTime? CompletedAt { get; set; }
    public string? PaymentLinkUrl { get; set; }
    public DateTime? CreatedDate { get; set; }
}
