namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A party's account over a date range: the balance brought forward, each invoice, bill and
/// payment with the running balance, and the totals.
/// </summary>
public class PartyStatement
{
    public Guid PartyId { get; set; }
    public string? PartyName { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public decimal OpeningBalance { get; set; }
    public decimal TotalDebits { get; set; }
    public decimal TotalCredits { get; set; }
    public decimal ClosingBalance { get; set; }
    public List<StatementTransaction> Transactions { get; set; } = [];
}

/// <summary>One line of a party statement.</summary>
public class StatementTransaction
{
    public DateTime? Date { get; set; }
    public string? Reference { get; set; }
    public string? Description { get; set; }
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public decimal Balance { get; set; }
}
