using MELNOVO.RetailManagement.Domain.DTOs;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// The dashboard's figures as last fetched, kept in local storage so the page can show them at
/// once on the next visit.
/// </summary>
public class DashboardSnapshot
{
    public DateTime? FetchedAt { get; set; }
    public SalesSummary? SalesSummary { get; set; }
    public List<GetSales>? RecentSales { get; set; }
    public List<GetSales>? DashboardSales { get; set; }
    public List<GetPurchase>? DashboardPurchases { get; set; }
    public List<LowStockAlert>? LowStockAlerts { get; set; }
    public int CustomerCount { get; set; }
    public CashBankBalance? CashBank { get; set; }
    public decimal? FyOperatingExpenses { get; set; }
}
