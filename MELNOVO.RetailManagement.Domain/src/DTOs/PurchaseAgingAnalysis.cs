namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// What the store owes one supplier, split by the age of the bills.
/// </summary>
public class PurchaseAgingAnalysis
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
    public int TotalBills { get; set; }
    public DateTime? LastPaymentDate { get; set; }
    public DateTime? LastBillDate { get; set; }
}
