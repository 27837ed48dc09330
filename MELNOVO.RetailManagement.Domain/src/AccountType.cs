namespace MELNOVO.RetailManagement.Domain
{
    public enum AccountType
    {
        Asset = 1,
        Liability = 2,
        Equity = 3,
        Income = 4,
        Expense = 5
    }

    /// <summary>
    /// Side on which an account's balance normally increases.
    /// </summary>
    public enum BalanceType
    {
        Debit = 1,   // Normal Debit Balance
        Credit = 2   // Normal Credit Balance
    }
}
