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
/// Profit and loss over a period.
/// </summary>
public class ProfitAndLossReport
{
    public decimal OperatingExpenses { get; set; }
}
