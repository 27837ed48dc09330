using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// An account as the chart of accounts lists it. ParentName is null for a top-level account.
/// </summary>
public class AccountListItem
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public AccountType Type { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public string? ParentName { get; set; }
    public decimal OpeningBalance { get; set; }
    public BalanceType OpeningBalanceType { get; set; }
    public bool IsActive { get; set; }

    /// <summary>An account the books need (cash, sales ...): it cannot be edited or deleted.</summary>
    public bool IsSystemAccount { get; set; }
}

/// <summary>
/// One account in full, as its view and edit read it.
/// </summary>
public class GetAccount : AccountListItem
{
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// A new account. The opening balance is zero or more; its side comes from OpeningBalanceType.
/// </summary>
public class CreateAccount
{
    [Required(ErrorMessage = "Account code is required"), MaxLength(20)]
    public string Code { get; set; } = string.Empty;

    [Required(ErrorMessage = "Account name is required"), MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    public AccountType Type { get; set; } = AccountType.Asset;

    [MaxLength(500)]
    public string Description { get; set; } = string.Empty;

    [Range(typeof(decimal), "0", "79228162514264337593543950335", ErrorMessage = "Opening balance cannot be negative")]
    public decimal OpeningBalance { get; set; }

    public BalanceType OpeningBalanceType { get; set; } = BalanceType.Debit;
}

/// <summary>
/// An edited account: its code, name, type, description and whether it is in use.
/// </summary>
public class UpdateAccount
{
    public Guid Id { get; set; }

    [Required(ErrorMessage = "Account code is required"), MaxLength(20)]
    public string Code { get; set; } = string.Empty;

    [Required(ErrorMessage = "Account name is required"), MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    public AccountType Type { get; set; }

    [MaxLength(500)]
    public string Description { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;
}

/// <summary>
/// One line of a journal entry: an account and an amount on one side.
/// </summary>
public class JournalEntryLineDto
{
    public Guid AccountId { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public string AccountCode { get; set; } = string.Empty;
    public decimal DebitAmount { get; set; }
    public decimal CreditAmount { get; set; }
    public string? Narration { get; set; }
}

/// <summary>
/// A journal entry as the list shows it. An automatic entry (IsManual false) comes from a sale,
/// purchase, payment, expense or owner transaction; a manual one waits to be approved.
/// </summary>
public class JournalEntryListItem
{
    public Guid Id { get; set; }
    public DateTime EntryDate { get; set; }
    public string? Reference { get; set; }
    public string? Narration { get; set; }
    public bool IsManual { get; set; }
    public bool IsApproved { get; set; }
    public decimal TotalDebit { get; set; }
    public decimal TotalCredit { get; set; }
}

/// <summary>
/// One journal entry with its lines.
/// </summary>
public class GetJournalEntry : JournalEntryListItem
{
    public List<JournalEntryLineDto> Lines { get; set; } = new();
}

/// <summary>
/// A new manual journal entry. EntryDate is nullable as the form's date picker binds it; no date
/// means today.
/// </summary>
public class CreateJournalEntry
{
    public DateTime? EntryDate { get; set; } = BusinessClock.Today;

    [MaxLength(100)]
    public string? Reference { get; set; }

    [MaxLength(500)]
    public string? Narration { get; set; }

    public List<JournalEntryLineDto> Lines { get; set; } = new();
}

/// <summary>
/// An edited manual journal entry. Not a CreateJournalEntry: the entry dialog tells the two apart
/// by type.
/// </summary>
public class UpdateJournalEntry
{
    public Guid Id { get; set; }
    public DateTime? EntryDate { get; set; }

    [MaxLength(100)]
    public string? Reference { get; set; }

    [MaxLength(500)]
    public string? Narration { get; set; }

    public List<JournalEntryLineDto> Lines { get; set; } = new();
}

/// <summary>
/// Money the owner put in (Capital) or took out (Drawings), or an opening cash or bank balance.
/// </summary>
public class GetOwnerTransaction
{
    public Guid Id { get; set; }
    public OwnerTransactionType Type { get; set; }
    public DateTime TransactionDate { get; set; }

    /// <summary>An opening balance may be negative (an overdrawn bank).</summary>
    public decimal Amount { get; set; }

    public PaymentMode PaymentMode { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// A new owner transaction, as the owner money dialog sends it.
/// </summary>
public class CreateOwnerTransaction
{
    public OwnerTransactionType Type { get; set; } = OwnerTransactionType.Capital;
    public PaymentMode PaymentMode { get; set; }
    public DateTime TransactionDate { get; set; } = BusinessClock.Today;

    [Range(typeof(decimal), "0.01", "79228162514264337593543950335", ErrorMessage = "Amount must be more than zero")]
    public decimal Amount { get; set; }

    [MaxLength(500)]
    public string Notes { get; set; } = string.Empty;
}

/// <summary>
/// One account's row of the trial balance: opening, period and closing figures, each closing
/// figure netted to one side.
/// </summary>
public class TrialBalanceLine
{
    public Guid AccountId { get; set; }
    public string AccountCode { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public decimal OpeningDebit { get; set; }
    public decimal OpeningCredit { get; set; }
    public decimal PeriodDebit { get; set; }
    public decimal PeriodCredit { get; set; }
    public decimal ClosingDebit { get; set; }
    public decimal ClosingCredit { get; set; }
}

/// <summary>
/// The trial balance over a period; balanced when the closing debits equal the closing credits.
/// </summary>
public class TrialBalanceReport
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public List<TrialBalanceLine> Lines { get; set; } = new();
    public decimal TotalOpeningDebit { get; set; }
    public decimal TotalOpeningCredit { get; set; }
    public decimal TotalPeriodDebit { get; set; }
    public decimal TotalPeriodCredit { get; set; }
    public decimal TotalClosingDebit { get; set; }
    public decimal TotalClosingCredit { get; set; }
    public bool IsBalanced { get; set; }
}

/// <summary>
/// An account and its amount in a statement (profit and loss, balance sheet).
/// </summary>
public class ReportItem
{
    public string AccountName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

/// <summary>
/// The balance sheet on one date; balanced when the assets equal the liabilities and equity.
/// NetWorth is the assets less the liabilities and equity, the difference when it is not balanced.
/// </summary>
public class BalanceSheetReport
{
    public DateTime AsOnDate { get; set; }
    public List<ReportItem> Assets { get; set; } = new();
    public List<ReportItem> Liabilities { get; set; } = new();
    public List<ReportItem> Equity { get; set; } = new();
    public decimal TotalAssets { get; set; }
    public decimal TotalLiabilities { get; set; }
    public decimal TotalEquity { get; set; }
    public decimal NetWorth { get; set; }
    public bool IsBalanced { get; set; }
}

/// <summary>
/// A document whose accounting entry is waiting, missing or wrong. Problem is a GlProblem code.
/// </summary>
public class GlHealthItem
{
    public string SourceType { get; set; } = string.Empty;
    public string? Reference { get; set; }
    public DateTime? DocumentDate { get; set; }
    public decimal Amount { get; set; }
    public string Problem { get; set; } = string.Empty;
}

/// <summary>
/// How the ledger stands against the documents. Items may hold fewer than TotalProblems.
/// </summary>
public class GlHealthSummary
{
    public bool IsHealthy { get; set; }
    public int TotalProblems { get; set; }
    public int QueuedCount { get; set; }
    public int NeedsReviewCount { get; set; }
    public int MissingCount { get; set; }
    public int DuplicateCount { get; set; }
    public int StaleCount { get; set; }
    public int OrphanCount { get; set; }
    public List<GlHealthItem> Items { get; set; } = new();
}

/// <summary>
/// What a retry of the failed postings started: newly queued, and already waiting.
/// </summary>
public class GlRepairQueueResult
{
    public int Queued { get; set; }
    public int AlreadyWaiting { get; set; }
}
