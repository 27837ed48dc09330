/*
 * Holds one customer's row of a receivables aging report: name and contact details, the open total
 * with its four amounts by invoice age, the invoice count, and the latest invoice and payment
 * dates, which may be null.
 */
namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// What one customer owes, split by the age of the invoices.
/// </summary>
public class SalesAgingAnalysis
{
    public Guid PartyId { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string? PartyEmail { get; set; }
    public string? PartyMobile { get; set; }
    public decimal TotalOutstanding { get; set; }
    public decimal Current0To30Days { get; set; }
    public decimal Overdue31To60Days { get; set; }
    public decimal Overdue61To90Days { get; set; }
    public decimal Overdue90PlusDays { get; set; }
    public int TotalInvoices { get; set; }
    public DateTime? LastPaymentDate { get; set; }
    public DateTime? LastInvoiceDate { get; set; }
}
