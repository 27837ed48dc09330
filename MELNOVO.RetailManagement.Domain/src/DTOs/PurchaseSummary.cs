namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// Purchase totals over a period, as the purchase summary endpoint returns them.
/// </summary>
public class PurchaseSummary
{
    public decimal TotalPurchases { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal TotalOutstanding { get; set; }
    public int TotalBills { get; set; }
    public int PaidBills { get; set; }
    public int PendingBills { get; set; }
    public decimal AverageBillValue { get; set; }
    public decimal TodayPurchases { get; set; }
    public decimal ThisMonthPurchases { get; set; }
    public decimal LastMonthPurchases { get; set; }
    public decimal GrowthPercentage { get; set; }
}
