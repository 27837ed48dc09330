using MELNOVO.RetailManagement.Entities.Models;

namespace MELNOVO.RetailManagement.Domain;


public class SalesPaymentHistory : BaseEntityWithStore
{
    /// <summary>
    /// The full payment, including any part drawn from the customer's balance. The cash actually
    /// collected is Amount minus BalanceUsed.
    /// </summary>
    public decimal Amount { get; set; }
    public PaymentType PaymentType { get; set; }
    public PaymentMode PaymentMode { get; set; }
    public string? Note { get; set; }
    public DateTime PaymentDate { get; set; }
    public Guid SalesId { get; set; }

    // Portion of this payment drawn from the customer's balance (PRD 4.6.4 "Balance Used"
    // column). 0 when no balance was applied; equals Amount when the payment was 100%
    // settled by balance.
    public decimal BalanceUsed { get; set; }
}
