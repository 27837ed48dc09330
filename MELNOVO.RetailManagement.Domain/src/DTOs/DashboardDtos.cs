namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// An item whose stock is at or below the threshold asked for.
/// </summary>
public class LowStockAlert
{
    public Guid ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public decimal CurrentStock { get; set; }

    /// <summary>"Out of Stock", "Critical" or "Low".</summary>
    public string AlertLevel { get; set; } = string.Empty;
}

/// <summary>
/// Money in hand and in the bank.
/// </summary>
public class CashBankBalance
{
    public decimal Cash { get; set; }
    public decimal Bank { get; set; }
    public decimal Total { get; set; }
}

/// <summary>
/// Profit and loss over a period. Purchases are expensed when billed: PurchaseCost is the purchase
/// account's part of TotalExpenses, OperatingExpenses the rest. NetProfit or NetLoss is set, the
/// other is zero.
/// </summary>
public class ProfitAndLossReport
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public List<ReportItem> IncomeItems { get; set; } = new();
    public decimal TotalIncome { get; set; }
    public List<ReportItem> ExpenseItems { get; set; } = new();
    public decimal TotalExpenses { get; set; }
    public decimal PurchaseCost { get; set; }
    public decimal OperatingExpenses { get; set; }
    public decimal NetProfit { get; set; }
    public decimal NetLoss { get; set; }
}
