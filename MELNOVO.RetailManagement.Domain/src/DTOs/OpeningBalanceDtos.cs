namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// The opening cash and bank balances entered for the store, and what the books now say.
/// </summary>
public class OpeningBalanceStatus
{
    public decimal EnteredCash { get; set; }
    public decimal EnteredBank { get; set; }
    public bool HasTransactions { get; set; }
    public decimal BooksCash { get; set; }
    public decimal BooksBank { get; set; }
}

/// <summary>
/// Opening cash and bank money entered during setup; null leaves that figure as it is.
/// </summary>
public class SaveOpeningBalances
{
    public decimal? CashToday { get; set; }
    public decimal? BankToday { get; set; }
}
