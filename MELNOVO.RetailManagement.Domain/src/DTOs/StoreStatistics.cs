/*
 * Holds summary figures for one store over a date range, as a report result; the class computes
 * nothing, so whoever fills it decides every value.
 */
namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>Store statistics and reports</summary>
public class StoreStatistics
{
    public Guid StoreId { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    
    public decimal TotalSales { get; set; }
    public decimal TotalPurchases { get; set; }
    public int TotalInvoices { get; set; }
    public int TotalCustomers { get; set; }
    public int TotalProducts { get; set; }
    
    /// <summary>
    /// Not derived from TotalSales and TotalInvoices here; it holds whatever value the caller sets.
    /// </summary>
    public decimal AverageInvoiceValue { get; set; }
    public int LowStockProducts { get; set; }
    public decimal OutstandingReceivables { get; set; }
    public decimal OutstandingPayables { get; set; }
    
    /// <summary>
    /// Defaults to an empty string, so it is non-null even when left unset.
    /// </summary>
    public string StoreName { get; set; } = string.Empty;
}
