namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// Sales totals over a period, as the sales summary endpoint returns them.
/// </summary>
public class SalesSummary
{
    public decimal TotalSales { get; set; }
    public decimal TotalPaid { get; set; }
    public decimal TotalOutstanding { get; set; }
    public int TotalInvoices { get; set; }
    public int PaidInvoices { get; set; }
    public int PendingInvoices { get; set; }
    public decimal AverageInvoiceValue { get; set; }
    public decimal TodaySales { get; set; }
    public decimal ThisMonthSales { get; set; }
    public decimal LastMonthSales { get; set; }
    public decimal GrowthPercentage { get; set; }
}
