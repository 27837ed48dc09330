// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The books of each store: the chart of accounts (the system accounts of accounts.json and those
// added), the manual journal entries, the owner's transactions, and the postings. These postings
// are a plain stand-in for the real ledger: each sale, purchase, payment, expense, owner
// transaction, account opening balance and the store's opening cash and bank is one plain double
// entry at its full amounts, made from what the other stores hold at the time it is read
// (automatic entries, approved); manual entries are kept pending until approved.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn;

/// <summary>An account the books need; Key is how the ledger names it when it posts.</summary>
public sealed record SystemAccount(string Key, string Code, string Name, AccountType Type);

/// <summary>One posting of an approved entry: positive on the debit side, negative on the credit side.</summary>
public sealed record Posting(DateTime Day, Guid AccountId, decimal Amount);

public sealed class Ledger(Sales sales, PurchaseBills bills, Expenses expenses, OpeningBalances openingBalances)
{
    private static readonly IReadOnlyList<SystemAccount> SystemAccounts = LoadSystemAccounts();

    private sealed class Books
    {
        public List<GetAccount> Accounts { get; } = [];
        public Dictionary<Guid, DateTime> AccountDays { get; } = [];
        public List<GetJournalEntry> Manual { get; } = [];
        public List<GetOwnerTransaction> Owner { get; } = [];
    }

    private readonly ConcurrentDictionary<Guid, Books> _books = new();

    private Books Of(Guid storeId) => _books.GetOrAdd(storeId, _ => new Books());

    /// <summary>The id of the store's system account <paramref name="key"/> (Cash, Bank, Sales ...).</summary>
    public static Guid System(Guid storeId, string key) => IdOf(storeId, "account:" + key);

    // ----- Accounts -----

    /// <summary>The store's accounts by code: the system accounts, then those added.</summary>
    public IReadOnlyList<GetAccount> Accounts(Guid storeId)
    {
        var books = Of(storeId);
        lock (books)
            return SystemAccounts.Select(a => new GetAccount
                {
                    Id = System(storeId, a.Key), Code = a.Code, Name = a.Name, Type = a.Type, TypeName = a.Type.ToString(),
                    OpeningBalanceType = NormalSide(a.Type), IsActive = true, IsSystemAccount = true,
                })
                .Concat(books.Accounts)
                .OrderBy(a => a.Code, StringComparer.OrdinalIgnoreCase)
                .ToList();
    }

    public GetAccount? FindAccount(Guid storeId, Guid id) => Accounts(storeId).FirstOrDefault(a => a.Id == id);

    public GetAccount AddAccount(Guid storeId, CreateAccount account)
    {
        var stored = new GetAccount
        {
            Id = Guid.NewGuid(), Code = account.Code.Trim(), Name = account.Name.Trim(), Type = account.Type,
            TypeName = account.Type.ToString(), Description = account.Description, OpeningBalance = account.OpeningBalance,
            OpeningBalanceType = account.OpeningBalanceType, IsActive = true,
        };
        var books = Of(storeId);
        lock (books)
        {
            books.Accounts.Add(stored);
            books.AccountDays[stored.Id] = BusinessClock.Today;
        }
        return stored;
    }

    /// <summary>Null when the store has no such added account (a system account is not changed).</summary>
    public GetAccount? UpdateAccount(Guid storeId, UpdateAccount account)
    {
        var books = Of(storeId);
        lock (books)
        {
            if (books.Accounts.FirstOrDefault(a => a.Id == account.Id) is not { } stored) return null;
            stored.Code = account.Code.Trim();
            stored.Name = account.Name.Trim();
            stored.Type = account.Type;
            stored.TypeName = account.Type.ToString();
            stored.Description = account.Description;
            stored.IsActive = account.IsActive;
            return stored;
        }
    }

    public bool RemoveAccount(Guid storeId, Guid id)
    {
        var books = Of(storeId);
        lock (books) return books.Accounts.RemoveAll(a => a.Id == id) > 0;
    }

    /// <summary>Whether a manual entry has a line on the account.</summary>
    public bool IsUsed(Guid storeId, Guid accountId)
    {
        var books = Of(storeId);
        lock (books) return books.Manual.Any(e => e.Lines.Any(l => l.AccountId == accountId));
    }

    // ----- Journal entries -----

    /// <summary>Every entry of the store, automatic and manual, newest first, lines named by their accounts.</summary>
    public IReadOnlyList<GetJournalEntry> Entries(Guid storeId)
    {
        var accounts = Accounts(storeId).ToDictionary(a => a.Id);
        var books = Of(storeId);
        List<GetJournalEntry> manual;
        lock (books) manual = books.Manual.ToList();
        var entries = AutoEntries(storeId).Concat(manual).OrderByDescending(e => e.EntryDate).ToList();
        foreach (var line in entries.SelectMany(e => e.Lines))
        {
            if (!accounts.TryGetValue(line.AccountId, out var account)) continue;
            line.AccountName = account.Name;
            line.AccountCode = account.Code;
        }
        foreach (var entry in entries)
        {
            entry.TotalDebit = entry.Lines.Sum(l => l.DebitAmount);
            entry.TotalCredit = entry.Lines.Sum(l => l.CreditAmount);
        }
        return entries;
    }

    public GetJournalEntry? FindEntry(Guid storeId, Guid id) => Entries(storeId).FirstOrDefault(e => e.Id == id);

    /// <summary>A manual entry, pending until approved.</summary>
    public GetJournalEntry AddEntry(Guid storeId, CreateJournalEntry entry)
    {
        var stored = new GetJournalEntry { Id = Guid.NewGuid(), IsManual = true };
        Copy(entry, stored);
        var books = Of(storeId);
        lock (books) books.Manual.Add(stored);
        return stored;
    }

    /// <summary>The store's manual entry with the id, or null.</summary>
    public GetJournalEntry? FindManual(Guid storeId, Guid id)
    {
        var books = Of(storeId);
        lock (books) return books.Manual.FirstOrDefault(e => e.Id == id);
    }

    public void UpdateEntry(GetJournalEntry stored, CreateJournalEntry entry) => Copy(entry, stored);

    public bool RemoveEntry(Guid storeId, Guid id)
    {
        var books = Of(storeId);
        lock (books) return books.Manual.RemoveAll(e => e.Id == id) > 0;
    }

    private static void Copy(CreateJournalEntry from, GetJournalEntry to)
    {
        to.EntryDate = from.EntryDate.Date;
        to.Reference = from.Reference;
        to.Narration = from.Narration;
        to.Lines = from.Lines.Select(l => new JournalEntryLineDto
        {
            AccountId = l.AccountId, DebitAmount = l.DebitAmount, CreditAmount = l.CreditAmount, Narration = l.Narration,
        }).ToList();
    }

    // ----- Owner money -----

    /// <summary>The store's opening cash and bank (from store setup) and the owner's transactions, newest first.</summary>
    public IReadOnlyList<GetOwnerTransaction> OwnerTransactions(Guid storeId)
    {
        var books = Of(storeId);
        List<GetOwnerTransaction> owner;
        lock (books) owner = books.Owner.ToList();
        return Openings(storeId).Concat(owner).OrderByDescending(t => t.TransactionDate).ToList();
    }

    public GetOwnerTransaction AddOwnerTransaction(Guid storeId, CreateOwnerTransaction transaction)
    {
        var stored = new GetOwnerTransaction
        {
            Id = Guid.NewGuid(), Type = transaction.Type, TransactionDate = transaction.TransactionDate.Date,
            Amount = transaction.Amount, PaymentMode = transaction.PaymentMode, Notes = transaction.Notes,
        };
        var books = Of(storeId);
        lock (books) books.Owner.Add(stored);
        return stored;
    }

    public bool RemoveOwnerTransaction(Guid storeId, Guid id)
    {
        var books = Of(storeId);
        lock (books) return books.Owner.RemoveAll(t => t.Id == id) > 0;
    }

    /// <summary>The opening cash and bank entered at store setup, as opening-balance transactions.</summary>
    private IEnumerable<GetOwnerTransaction> Openings(Guid storeId)
    {
        if (openingBalances.Find(storeId) is not { } opening) yield break;
        if (opening.Cash is { } cash and not 0)
            yield return new GetOwnerTransaction
            {
                Id = IdOf(storeId, "opening:Cash"), Type = OwnerTransactionType.OpeningBalance,
                TransactionDate = opening.Date, Amount = cash, PaymentMode = PaymentMode.Cash,
            };
        if (opening.Bank is { } bank and not 0)
            yield return new GetOwnerTransaction
            {
                Id = IdOf(storeId, "opening:Bank"), Type = OwnerTransactionType.OpeningBalance,
                TransactionDate = opening.Date, Amount = bank, PaymentMode = PaymentMode.Online,
            };
    }

    // ----- Postings -----

    /// <summary>The lines of the store's approved entries.</summary>
    public IReadOnlyList<Posting> Postings(Guid storeId) =>
        Entries(storeId).Where(e => e.IsApproved)
            .SelectMany(e => e.Lines.Select(l => new Posting(e.EntryDate.Date, l.AccountId, l.DebitAmount - l.CreditAmount)))
            .ToList();

    /// <summary>
    /// The automatic entries: a sale debits receivables and credits sales and output tax (a credit
    /// note the other way), a purchase debits purchases and input tax and credits payables (a return
    /// or debit note the other way), a payment moves cash or bank against receivables or payables,
    /// an expense debits expenses, the owner's money credits capital or debits drawings, and each
    /// opening balance stands against capital. Proformas, orders and cancelled documents post nothing.
    /// </summary>
    private IEnumerable<GetJournalEntry> AutoEntries(Guid storeId)
    {
        Guid Sys(string key) => System(storeId, key);

        foreach (var sale in sales.All(storeId))
        {
            var sign = Sales.Sign(sale);
            if (sign == 0) continue;
            var name = sign > 0 ? "Sale" : "Credit note";
            yield return Auto(sale.Id, "document", Day(sale.InvoiceDate), sale.InvoiceNo, $"{name} {sale.InvoiceNo}",
                (Sys("Receivables"), sign * sale.GrandTotal), (Sys("Sales"), -sign * (sale.GrandTotal - sale.TotalTax)),
                (Sys("OutputTax"), -sign * sale.TotalTax));
            var number = 0;
            foreach (var payment in sale.PaymentHistory ?? [])
                yield return Auto(sale.Id, "payment:" + number++, Day(payment.PaymentDate), sale.InvoiceNo,
                    $"{(sign > 0 ? "Payment received for" : "Refund for")} {sale.InvoiceNo}",
                    (Sys(Money(payment.PaymentMode)), sign * payment.Amount), (Sys("Receivables"), -sign * payment.Amount));
        }

        foreach (var bill in bills.All(storeId))
        {
            var sign = PurchaseBills.Sign(bill);
            if (sign == 0) continue;
            var name = sign > 0 ? "Purchase" : "Purchase return";
            yield return Auto(bill.Id, "document", Day(bill.InvoiceDate), bill.InvoiceNo, $"{name} {bill.InvoiceNo}",
                (Sys("Purchases"), sign * (bill.GrandTotal - bill.TotalTax)), (Sys("InputTax"), sign * bill.TotalTax),
                (Sys("Payables"), -sign * bill.GrandTotal));
            var number = 0;
            foreach (var payment in bill.PaymentHistory ?? [])
                yield return Auto(bill.Id, "payment:" + number++, Day(payment.PaymentDate), bill.InvoiceNo,
                    $"{(sign > 0 ? "Payment made for" : "Refund received for")} {bill.InvoiceNo}",
                    (Sys("Payables"), sign * payment.Amount), (Sys(Money(payment.PaymentMode)), -sign * payment.Amount));
        }

        foreach (var expense in expenses.All(storeId))
            yield return Auto(expense.Id, "expense", expense.ExpenseDate.Date, expense.Category, $"Expense: {expense.Category}",
                (Sys("Expenses"), expense.Amount), (Sys(Money(expense.PaymentMode)), -expense.Amount));

        foreach (var owner in OwnerTransactions(storeId))
        {
            var money = Sys(Money(owner.PaymentMode));
            yield return owner.Type switch
            {
                OwnerTransactionType.Drawings => Auto(owner.Id, "owner", owner.TransactionDate, null, "Owner took money out",
                    (Sys("Drawings"), owner.Amount), (money, -owner.Amount)),
                OwnerTransactionType.Capital => Auto(owner.Id, "owner", owner.TransactionDate, null, "Owner added money",
                    (money, owner.Amount), (Sys("Capital"), -owner.Amount)),
                _ => Auto(owner.Id, "owner", owner.TransactionDate, null, $"Opening balance: {Money(owner.PaymentMode)}",
                    (money, owner.Amount), (Sys("Capital"), -owner.Amount)),
            };
        }

        var books = Of(storeId);
        List<(GetAccount Account, DateTime Day)> opened;
        lock (books)
            opened = books.Accounts.Where(a => a.OpeningBalance != 0).Select(a => (a, books.AccountDays[a.Id])).ToList();
        foreach (var (account, day) in opened)
        {
            var amount = account.OpeningBalanceType == BalanceType.Credit ? -account.OpeningBalance : account.OpeningBalance;
            yield return Auto(account.Id, "opening", day, account.Code, $"Opening balance: {account.Name}",
                (account.Id, amount), (Sys("Capital"), -amount));
        }
    }

    /// <summary>An approved automatic entry, its id fixed by its source, of the non-zero lines.</summary>
    private static GetJournalEntry Auto(Guid sourceId, string kind, DateTime day, string? reference, string narration,
        params (Guid Account, decimal Amount)[] lines) => new()
        {
            Id = IdOf(sourceId, kind), EntryDate = day, Reference = reference, Narration = narration,
            IsManual = false, IsApproved = true,
            Lines = lines.Where(l => l.Amount != 0).Select(l => new JournalEntryLineDto
            {
                AccountId = l.Account, DebitAmount = Math.Max(l.Amount, 0), CreditAmount = Math.Max(-l.Amount, 0),
            }).ToList(),
        };

    /// <summary>The system account that money of the mode is kept in: Cash, else Bank.</summary>
    private static string Money(PaymentMode mode) => mode == PaymentMode.Cash ? "Cash" : "Bank";

    /// <summary>The business day of a stored (UTC) time.</summary>
    private static DateTime Day(DateTime utc) => BusinessClock.ToBusinessTime(utc).Date;

    /// <summary>The side on which an account of the type normally stands.</summary>
    public static BalanceType NormalSide(AccountType type) =>
        type is AccountType.Asset or AccountType.Expense ? BalanceType.Debit : BalanceType.Credit;

    /// <summary>A fixed id made from another id and a name, so an entry keeps its id between reads.</summary>
    private static Guid IdOf(Guid id, string name) =>
        new(MD5.HashData(id.ToByteArray().Concat(Encoding.UTF8.GetBytes(name)).ToArray()));

    private static IReadOnlyList<SystemAccount> LoadSystemAccounts()
    {
        using var stream = typeof(Ledger).Assembly.GetManifestResourceStream("ApiStandIn.accounts.json")
            ?? throw new InvalidOperationException("accounts.json is not built into the stand-in.");
        var options = new JsonSerializerOptions(JsonSerializerOptions.Web) { Converters = { new JsonStringEnumConverter() } };
        return JsonSerializer.Deserialize<List<SystemAccount>>(stream, options) ?? [];
    }
}
