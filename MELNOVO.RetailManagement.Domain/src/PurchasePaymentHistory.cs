namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A payment made against a purchase bill.
/// </summary>
public class PurchasePaymentHistory : BaseEntityWithStore
{
    public Guid PurchaseId { get; set; }
    public DateTime PaymentDate { get; set; }
    public decimal BalanceUsed { get; set; }
}
