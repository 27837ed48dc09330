// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Accounting: the chart of accounts, journal entries, owner money, and the reports computed from
// the ledger's postings (trial balance, profit and loss, balance sheet, cash and bank, GL health)
// with their Excel and PDF downloads. The postings are the plain ones of Ledger.cs.
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class AccountingEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        MapAccounts(app.MapGroup("api/account"));
        MapJournalEntries(app.MapGroup("api/journalentry"));
        MapOwnerMoney(app.MapGroup("api/ownermoney"));
        MapReports(app.MapGroup("api/accountingreport"));
        MapDownloads(app.MapGroup("api/reports"));
    }

    private static void MapAccounts(RouteGroupBuilder account)
    {
        // PagedResult<List<AccountListItem>> by code; search in code and name, type by name, active or not.
        account.MapGet("ViewAccountList", (int? page, int? size, string? searchTerm, string? accountType, bool? isActive,
            HttpContext context, Users users, Ledger ledger) =>
        {
            var text = searchTerm?.Trim();
            AccountType? type = Enum.TryParse<AccountType>(accountType, true, out var parsed) ? parsed : null;
            var accounts = ledger.Accounts(StoreId(context, users))
                .Where(a => string.IsNullOrEmpty(text)
                    || a.Code.Contains(text, StringComparison.OrdinalIgnoreCase)
                    || a.Name.Contains(text, StringComparison.OrdinalIgnoreCase))
                .Where(a => type is null || a.Type == type)
                .Where(a => isActive is null || a.IsActive == isActive)
                .Select(AccountListItem (a) => a)
                .ToList();
            return Api.Ok(Paging.Page(accounts, page, size));
        });

        account.MapGet("ViewAccountDetail/{id:guid}", (Guid id, HttpContext context, Users users, Ledger ledger) =>
            ledger.FindAccount(StoreId(context, users), id) is { } found ? Api.Ok(found) : AccountNotFound());

        account.MapPost("AddAccount", (CreateAccount body, HttpContext context, Users users, Ledger ledger) =>
        {
            if (Missing(body.Code, body.Name) is { } invalid) return invalid;
            if (body.OpeningBalance < 0) return Api.Invalid(new() { ["OpeningBalance"] = ["Opening balance cannot be negative."] });
            return Api.Ok(ledger.AddAccount(StoreId(context, users), body), "Account created.");
        });

        account.MapPut("EditAccount", (UpdateAccount body, HttpContext context, Users users, Ledger ledger) =>
        {
            var storeId = StoreId(context, users);
            if (ledger.FindAccount(storeId, body.Id) is not { } stored) return AccountNotFound();
            if (stored.IsSystemAccount) return Api.Fail("A system account cannot be changed.");
            if (Missing(body.Code, body.Name) is { } invalid) return invalid;
            return Api.Ok(ledger.UpdateAccount(storeId, body), "Account updated.");
        });

        account.MapDelete("DeleteAccount/{id:guid}", (Guid id, HttpContext context, Users users, Ledger ledger) =>
        {
            var storeId = StoreId(context, users);
            if (ledger.FindAccount(storeId, id) is not { } stored) return AccountNotFound();
            if (stored.IsSystemAccount) return Api.Fail("A system account cannot be deleted.");
            if (ledger.IsUsed(storeId, id)) return Api.Fail("This account has journal entries and cannot be deleted.");
            ledger.RemoveAccount(storeId, id);
            return Api.Ok(null, "Account deleted.");
        });
    }

    private static void MapJournalEntries(RouteGroupBuilder entry)
    {
        // PagedResult<List<JournalEntryListItem>>, newest first: entry date from..to, approved or
        // pending, manual or automatic.
        entry.MapGet("ViewJournalEntryList", (int? page, int? size, DateTime? fromDate, DateTime? toDate, bool? isApproved,
            bool? isManual, HttpContext context, Users users, Ledger ledger) =>
        {
            var entries = ledger.Entries(StoreId(context, users))
                .Where(e => (fromDate is null || e.EntryDate.Date >= fromDate.Value.Date)
                    && (toDate is null || e.EntryDate.Date <= toDate.Value.Date))
                .Where(e => isApproved is null || e.IsApproved == isApproved)
                .Where(e => isManual is null || e.IsManual == isManual)
                .Select(JournalEntryListItem (e) => new JournalEntryListItem
                {
                    Id = e.Id, EntryDate = e.EntryDate, Reference = e.Reference, Narration = e.Narration, IsManual = e.IsManual,
                    IsApproved = e.IsApproved, TotalDebit = e.TotalDebit, TotalCredit = e.TotalCredit,
                })
                .ToList();
            return Api.Ok(Paging.Page(entries, page, size));
        });

        entry.MapGet("ViewJournalEntryDetail/{id:guid}", (Guid id, HttpContext context, Users users, Ledger ledger) =>
            ledger.FindEntry(StoreId(context, users), id) is { } found ? Api.Ok(found) : EntryNotFound());

        entry.MapPost("AddJournalEntry", (CreateJournalEntry body, HttpContext context, Users users, Ledger ledger) =>
        {
            var storeId = StoreId(context, users);
            if (Unposted(body.Lines, ledger, storeId) is { } refused) return Api.Fail(refused);
            return Api.Ok(ledger.AddEntry(storeId, body), "Journal entry created. It waits for approval.");
        });

        // Only a manual entry that is still pending can be edited, approved or deleted.
        entry.MapPut("EditJournalEntry", (UpdateJournalEntry body, HttpContext context, Users users, Ledger ledger) =>
        {
            var storeId = StoreId(context, users);
            if (Pending(ledger, storeId, body.Id, out var stored) is { } failed) return failed;
            if (Unposted(body.Lines, ledger, storeId) is { } refused) return Api.Fail(refused);
            ledger.UpdateEntry(stored!, body);
            return Api.Ok(null, "Journal entry updated.");
        });

        entry.MapPost("ApproveJournalEntry/{id:guid}", (Guid id, HttpContext context, Users users, Ledger ledger) =>
        {
            if (Pending(ledger, StoreId(context, users), id, out var stored) is { } failed) return failed;
            stored!.IsApproved = true;
            return Api.Ok(null, "Journal entry approved.");
        });

        entry.MapDelete("DeleteJournalEntry/{id:guid}", (Guid id, HttpContext context, Users users, Ledger ledger) =>
        {
            var storeId = StoreId(context, users);
            if (Pending(ledger, storeId, id, out _) is { } failed) return failed;
            ledger.RemoveEntry(storeId, id);
            return Api.Ok(null, "Journal entry deleted.");
        });
    }

    private static void MapOwnerMoney(RouteGroupBuilder owner)
    {
        // Everything on one page: the opening cash and bank of store setup and the owner's transactions.
        owner.MapGet("ViewOwnerTransactions", (HttpContext context, Users users, Ledger ledger) =>
            Api.Ok(Paging.Page(ledger.OwnerTransactions(StoreId(context, users)), null, null)));

        owner.MapPost("AddOwnerTransaction", (CreateOwnerTransaction body, HttpContext context, Users users, Ledger ledger) =>
        {
            if (body.Type is not (OwnerTransactionType.Capital or OwnerTransactionType.Drawings))
                return Api.Fail("Opening balances are entered in store setup.");
            if (body.Amount < 0.01m) return Api.Invalid(new() { ["Amount"] = ["Amount must be more than zero"] });
            return Api.Ok(ledger.AddOwnerTransaction(StoreId(context, users), body), "Saved.");
        });

        owner.MapDelete("DeleteOwnerTransaction/{id:guid}", (Guid id, HttpContext context, Users users, Ledger ledger) =>
            ledger.RemoveOwnerTransaction(StoreId(context, users), id)
                ? Api.Ok(null, "Deleted.")
                : Api.NotFound("Owner transaction not found."));
    }

    private static void MapReports(RouteGroupBuilder report)
    {
        // CashBankBalance: the cash and bank accounts over every approved entry.
        report.MapGet("ViewCashBankBalance", (HttpContext context, Users users, Ledger ledger) =>
        {
            var storeId = StoreId(context, users);
            var postings = ledger.Postings(storeId);
            var cash = Balance(postings, Ledger.System(storeId, "Cash"));
            var bank = Balance(postings, Ledger.System(storeId, "Bank"));
            return Api.Ok(new CashBankBalance { Cash = cash, Bank = bank, Total = cash + bank });
        });

        report.MapGet("ViewTrialBalance", (DateTime? fromDate, DateTime? toDate, HttpContext context, Users users, Ledger ledger) =>
            Api.Ok(TrialBalance(ledger, StoreId(context, users), From(fromDate), To(toDate))));

        report.MapGet("ViewProfitAndLoss", (DateTime? fromDate, DateTime? toDate, HttpContext context, Users users, Ledger ledger) =>
            Api.Ok(ProfitAndLoss(ledger, StoreId(context, users), From(fromDate), To(toDate))));

        report.MapGet("ViewBalanceSheet", (DateTime? asOnDate, HttpContext context, Users users, Ledger ledger) =>
            Api.Ok(BalanceSheet(ledger, StoreId(context, users), To(asOnDate))));

        // Every document is posted the moment it is read, so no posting waits or fails.
        report.MapGet("ViewGlHealth", () => Api.Ok(new GlHealthSummary { IsHealthy = true }));

        report.MapPost("RetryGlPostings", () => Api.Ok(new GlRepairQueueResult(), "Nothing is waiting to be posted."));
    }

    private static void MapDownloads(RouteGroupBuilder reports)
    {
        reports.MapGet("DownloadTrialBalance", (DateTime? fromDate, DateTime? toDate, string? format,
            HttpContext context, Users users, Ledger ledger) =>
        {
            var report = TrialBalance(ledger, StoreId(context, users), From(fromDate), To(toDate));
            var rows = report.Lines
                .Select(l => Row(l.AccountCode, l.AccountName, l.OpeningDebit, l.OpeningCredit, l.PeriodDebit, l.PeriodCredit,
                    l.ClosingDebit, l.ClosingCredit))
                .Append(Row("", "Total", report.TotalOpeningDebit, report.TotalOpeningCredit, report.TotalPeriodDebit,
                    report.TotalPeriodCredit, report.TotalClosingDebit, report.TotalClosingCredit));
            return File(format, "Trial Balance", Period(report.FromDate, report.ToDate),
                ["Code", "Account", "Opening Dr", "Opening Cr", "Period Dr", "Period Cr", "Closing Dr", "Closing Cr"], rows);
        });

        reports.MapGet("DownloadProfitAndLoss", (DateTime? fromDate, DateTime? toDate, string? format,
            HttpContext context, Users users, Ledger ledger) =>
        {
            var report = ProfitAndLoss(ledger, StoreId(context, users), From(fromDate), To(toDate));
            var rows = report.IncomeItems.Select(i => Row("Income", i.AccountName, i.Amount))
                .Append(Row("Income", "Total Income", report.TotalIncome))
                .Concat(report.ExpenseItems.Select(i => Row("Expenses", i.AccountName, i.Amount)))
                .Append(Row("Expenses", "Total Expenses", report.TotalExpenses))
                .Append(report.NetProfit > 0 ? Row("", "Net Profit", report.NetProfit) : Row("", "Net Loss", report.NetLoss));
            return File(format, "Profit & Loss", Period(report.FromDate, report.ToDate), ["Section", "Account", "Amount"], rows);
        });

        reports.MapGet("DownloadBalanceSheet", (DateTime? asOnDate, string? format,
            HttpContext context, Users users, Ledger ledger) =>
        {
            var report = BalanceSheet(ledger, StoreId(context, users), To(asOnDate));
            IEnumerable<IReadOnlyList<object?>> Section(string name, List<ReportItem> items, decimal total) =>
                items.Select(i => Row(name, i.AccountName, i.Amount)).Append(Row(name, "Total " + name, total));
            var rows = Section("Assets", report.Assets, report.TotalAssets)
                .Concat(Section("Liabilities", report.Liabilities, report.TotalLiabilities))
                .Concat(Section("Equity", report.Equity, report.TotalEquity));
            return File(format, "Balance Sheet", $"As on {report.AsOnDate:dd MMM yyyy}", ["Section", "Account", "Amount"], rows);
        });
    }

    /// <summary>
    /// Per account: the postings before <paramref name="from"/> (opening) and from..to (period),
    /// each netted to one side, and closing = opening + period, netted to one side. Accounts with
    /// nothing in any column are left out.
    /// </summary>
    public static TrialBalanceReport TrialBalance(Ledger ledger, Guid storeId, DateTime from, DateTime to)
    {
        var postings = ledger.Postings(storeId).Where(p => p.Day <= to).ToList();
        var report = new TrialBalanceReport { FromDate = from, ToDate = to };
        foreach (var account in ledger.Accounts(storeId))
        {
            var mine = postings.Where(p => p.AccountId == account.Id).ToList();
            if (mine.Count == 0) continue;
            var opening = mine.Where(p => p.Day < from).Sum(p => p.Amount);
            var period = mine.Where(p => p.Day >= from).ToList();
            var closing = opening + period.Sum(p => p.Amount);
            report.Lines.Add(new TrialBalanceLine
            {
                AccountId = account.Id, AccountCode = account.Code, AccountName = account.Name,
                OpeningDebit = Math.Max(opening, 0), OpeningCredit = Math.Max(-opening, 0),
                PeriodDebit = period.Where(p => p.Amount > 0).Sum(p => p.Amount),
                PeriodCredit = -period.Where(p => p.Amount < 0).Sum(p => p.Amount),
                ClosingDebit = Math.Max(closing, 0), ClosingCredit = Math.Max(-closing, 0),
            });
        }
        report.TotalOpeningDebit = report.Lines.Sum(l => l.OpeningDebit);
        report.TotalOpeningCredit = report.Lines.Sum(l => l.OpeningCredit);
        report.TotalPeriodDebit = report.Lines.Sum(l => l.PeriodDebit);
        report.TotalPeriodCredit = report.Lines.Sum(l => l.PeriodCredit);
        report.TotalClosingDebit = report.Lines.Sum(l => l.ClosingDebit);
        report.TotalClosingCredit = report.Lines.Sum(l => l.ClosingCredit);
        report.IsBalanced = Math.Abs(report.TotalClosingDebit - report.TotalClosingCredit) < 0.01m;
        return report;
    }

    /// <summary>
    /// Income and expense accounts over from..to (income on the credit side, expenses on the debit
    /// side); the purchases account is the purchase cost, the other expenses the operating ones.
    /// </summary>
    public static ProfitAndLossReport ProfitAndLoss(Ledger ledger, Guid storeId, DateTime from, DateTime to)
    {
        var postings = ledger.Postings(storeId).Where(p => p.Day >= from && p.Day <= to).ToList();
        var accounts = ledger.Accounts(storeId);
        var income = Items(accounts, postings, AccountType.Income, -1);
        var expenses = Items(accounts, postings, AccountType.Expense, 1);
        var report = new ProfitAndLossReport
        {
            FromDate = from, ToDate = to,
            IncomeItems = income, TotalIncome = income.Sum(i => i.Amount),
            ExpenseItems = expenses, TotalExpenses = expenses.Sum(i => i.Amount),
            PurchaseCost = Balance(postings, Ledger.System(storeId, "Purchases")),
        };
        report.OperatingExpenses = report.TotalExpenses - report.PurchaseCost;
        var net = report.TotalIncome - report.TotalExpenses;
        report.NetProfit = Math.Max(net, 0);
        report.NetLoss = Math.Max(-net, 0);
        return report;
    }

    /// <summary>
    /// Assets (debit side), liabilities and equity (credit side) up to the date; the profit or loss
    /// to date stands in equity, so the sheet balances when the entries do. NetWorth is the
    /// difference the page shows when it does not.
    /// </summary>
    public static BalanceSheetReport BalanceSheet(Ledger ledger, Guid storeId, DateTime asOn)
    {
        var postings = ledger.Postings(storeId).Where(p => p.Day <= asOn).ToList();
        var accounts = ledger.Accounts(storeId);
        var report = new BalanceSheetReport
        {
            AsOnDate = asOn,
            Assets = Items(accounts, postings, AccountType.Asset, 1),
            Liabilities = Items(accounts, postings, AccountType.Liability, -1),
            Equity = Items(accounts, postings, AccountType.Equity, -1),
        };
        var profit = Items(accounts, postings, AccountType.Income, -1).Sum(i => i.Amount)
            - Items(accounts, postings, AccountType.Expense, 1).Sum(i => i.Amount);
        if (profit != 0) report.Equity.Add(new ReportItem { AccountName = "Profit & Loss", Amount = profit });
        report.TotalAssets = report.Assets.Sum(i => i.Amount);
        report.TotalLiabilities = report.Liabilities.Sum(i => i.Amount);
        report.TotalEquity = report.Equity.Sum(i => i.Amount);
        report.NetWorth = report.TotalAssets - (report.TotalLiabilities + report.TotalEquity);
        report.IsBalanced = Math.Abs(report.NetWorth) < 0.01m;
        return report;
    }

    /// <summary>The accounts of the type with a non-zero balance, <paramref name="side"/> 1 for debit, -1 for credit.</summary>
    private static List<ReportItem> Items(IEnumerable<GetAccount> accounts, List<Posting> postings, AccountType type, int side) =>
        accounts.Where(a => a.Type == type)
            .Select(a => new ReportItem { AccountName = a.Name, Amount = side * Balance(postings, a.Id) })
            .Where(i => i.Amount != 0)
            .ToList();

    /// <summary>Debits less credits of one account.</summary>
    internal static decimal Balance(IEnumerable<Posting> postings, Guid accountId) =>
        postings.Where(p => p.AccountId == accountId).Sum(p => p.Amount);

    private static DateTime From(DateTime? date) => (date ?? FinancialYear.CurrentStart).Date;

    private static DateTime To(DateTime? date) => (date ?? BusinessClock.Today).Date;

    private static string Period(DateTime from, DateTime to) => $"From {from:dd MMM yyyy} to {to:dd MMM yyyy}";

    private static IReadOnlyList<object?> Row(params object?[] cells) => cells;

    /// <summary>The rows as a PDF when the format is Pdf, else as an Excel workbook.</summary>
    private static IResult File(string? format, string title, string subtitle, string[] headers,
        IEnumerable<IReadOnlyList<object?>> rows)
    {
        var name = title.Replace(" & ", "And").Replace(" ", "");
        return string.Equals(format, "Pdf", StringComparison.OrdinalIgnoreCase)
            ? Results.File(Pdf.Table(title, subtitle, headers, rows), Pdf.ContentType, name + ".pdf")
            : Results.File(Xlsx.Table(title.Replace("&", "and"), headers, rows), Xlsx.ContentType, name + ".xlsx");
    }

    /// <summary>A 400 naming the blank code or name, else null.</summary>
    private static IResult? Missing(string? code, string? name)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(code)) errors["Code"] = ["Account code is required"];
        if (string.IsNullOrWhiteSpace(name)) errors["Name"] = ["Account name is required"];
        return errors.Count > 0 ? Api.Invalid(errors) : null;
    }

    /// <summary>Why the entry cannot be kept, or null: two lines or more, each on a known account and one side, balanced.</summary>
    private static string? Unposted(List<JournalEntryLineDto>? lines, Ledger ledger, Guid storeId)
    {
        lines ??= [];
        if (lines.Count < 2) return "At least 2 line items are required";
        if (lines.Any(l => ledger.FindAccount(storeId, l.AccountId) is null)) return "Please select an account for all lines";
        if (lines.Any(l => (l.DebitAmount > 0) == (l.CreditAmount > 0) || l.DebitAmount < 0 || l.CreditAmount < 0))
            return "Each line must have either a debit or credit amount";
        if (Math.Abs(lines.Sum(l => l.DebitAmount) - lines.Sum(l => l.CreditAmount)) >= 0.01m)
            return "Journal entry is not balanced. Total debits must equal total credits.";
        return null;
    }

    /// <summary>The store's pending manual entry with the id, or the failure to answer.</summary>
    private static IResult? Pending(Ledger ledger, Guid storeId, Guid id, out GetJournalEntry? stored)
    {
        stored = ledger.FindManual(storeId, id);
        if (stored is null)
            return ledger.FindEntry(storeId, id) is null
                ? EntryNotFound()
                : Api.Fail("An automatic entry cannot be changed; change its document instead.");
        return stored.IsApproved ? Api.Fail("This journal entry is already approved.") : null;
    }

    private static Guid StoreId(HttpContext context, Users users) => users.Current(context.User)!.StoreId;

    private static IResult AccountNotFound() => Api.NotFound("Account not found.");

    private static IResult EntryNotFound() => Api.NotFound("Journal entry not found.");
}
