namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// Profit on one sales bill: the taxable amount less the cost of the goods sold and the expenses
/// linked to the bill.
/// </summary>
public class BillProfit
{
    public bool Applicable { get; set; }
    public decimal TaxableAmount { get; set; }
    public decimal CostOfGoods { get; set; }
    public int LinkedExpenseCount { get; set; }
    public decimal LinkedExpenses { get; set; }
    public decimal Profit { get; set; }
    public decimal MarginPercent { get; set; }
    public int ReturnNotes { get; set; }
    public int ItemsWithoutCost { get; set; }
}
