namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// What one party owes or is owed, split by the age of the open invoices or bills.
/// </summary>
public class PartyAgingAnalysis
{
    public decimal TotalOutstanding { get; set; }
    public decimal Current0To30 { get; set; }
    public decimal Overdue31To60 { get; set; }
    public decimal Overdue61To90 { get; set; }
    public decimal Overdue90Plus { get; set; }
}
