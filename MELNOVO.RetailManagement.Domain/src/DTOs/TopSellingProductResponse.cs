/*
 * Two report row shapes: per-product sales totals for a top-sellers list, and per-period figures
 * for a sales trend series; both only hold values that their producer computes.
 */
namespace MELNOVO.RetailManagement.Domain.DTOs;

public class TopSellingProduct
{
    public Guid ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public int TotalQuantitySold { get; set; }
    public decimal TotalSalesValue { get; set; }
    public decimal AveragePrice { get; set; }
    public int NumberOfInvoices { get; set; }
    public decimal ProfitMargin { get; set; }
}

public class SalesTrendData
{
    public DateTime Date { get; set; }
    /// <summary>
    /// Free-form label next to Date; no format for it is fixed here.
    /// </summary>
    public string Period { get; set; } = string.Empty;
    public decimal SalesAmount { get; set; }
    public int InvoiceCount { get; set; }
    public decimal AverageInvoiceValue { get; set; }
}
