using ApiStandIn;
using AngleSharp.Dom;
using Bunit;
using ClosedXML.Excel;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Accounting;

/// <summary>The accounting pages as the web host joins them, with the stand-in in-process and marked paid.</summary>
public class AccountingTests
{
    /// <summary>
    /// The upper bound for each retried step: WaitForAssertion re-runs a step on every render until
    /// it stops throwing or this time runs out, so a page that never settles fails the test rather
    /// than hanging it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Everything a test needs after OpenAsync; each test disposes the harness itself through await
    /// using on Shell.
    /// </summary>
    private sealed record Books(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId, SavedFiles Files)
    {
        /// <summary>
        /// Resolved from the harness on each read; the tests use it to check what the pages
        /// actually saved, not only what they show.
        /// </summary>
        public Ledger Ledger => Shell.Service<Ledger>();
    }

    /// <summary>A paid, signed-in store, seeded by <paramref name="seed"/>, the app open at <paramref name="url"/>.</summary>
    private static async Task<Books> OpenAsync(string url, Action<ShellHarness, Guid>? seed = null)
    {
        var shell = await ShellHarness.StartAsync();
        // Done before sign-in and the first render, so the app's first load already sees the store
        // as paid.
        shell.Service<Billing>().MarkPaid();
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        store.SetupSeen = true;
        // Outside a browser the download buttons hand the file to the share service.
        var files = new SavedFiles();
        // Registered before Routes is first rendered, so the pages that inject the share service
        // get this SavedFiles.
        shell.Ctx.Services.AddSingleton<IShareService>(files);
        await shell.SignInAsync();
        // The seed runs after sign-in but before the first render, so the page's first load
        // already reads the seeded sales, bills, expenses or entries.
        seed?.Invoke(shell, store.Id);
        var app = shell.Ctx.Render<Routes>();
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        shell.Navigation.NavigateTo(url);
        return new Books(shell, app, store.Id, files);
    }

    /// <summary>
    /// Any exception in the step, such as First finding no match while the page is still loading,
    /// makes WaitForAssertion run it again on the next render until Wait is used up.
    /// </summary>
    private static void Do(IRenderedComponent<Routes> app, Action step) => app.WaitForAssertion(step, Wait);

    /// <summary>
    /// A substring match in document order: the first button whose text contains the given text is
    /// clicked, even when others contain it too.
    /// </summary>
    private static void Click(IRenderedComponent<Routes> app, string text) =>
        Do(app, () => app.FindAll("button").First(b => b.TextContent.Contains(text)).Click());

    /// <summary>Clicks the button of the open dialog (or message box) that reads <paramref name="text"/>.</summary>
    private static void Answer(IRenderedComponent<Routes> app, string text) =>
        Do(app, () => app.FindAll(".mud-dialog button").First(b => b.TextContent.Trim() == text).Click());

    /// <summary>
    /// Takes the dialog label whose trimmed text starts with the given text, so text after the
    /// label's name still matches, and returns the first input or textarea inside the label's
    /// parent element.
    /// </summary>
    private static IElement Field(IRenderedComponent<Routes> app, string label) =>
        app.FindAll(".mud-dialog label").First(l => l.TextContent.Trim().StartsWith(label)).ParentElement!.QuerySelector("input, textarea")!;

    /// <summary>Changes the dialog's field under <paramref name="label"/> until it shows the value.</summary>
    private static void Set(IRenderedComponent<Routes> app, string label, string value) =>
        Do(app, () =>
        {
            // Field is looked up again for the check below, because the render this change
            // triggers can replace the element that was changed.
            Field(app, label).Change(value);
            var shown = Field(app, label).GetAttribute("value");
            // The && binds before the ||: the field passes when it shows the value as text or as
            // the same decimal, e.g. 5000 shown as 5000.00; otherwise the assertion throws and Do
            // sends the change again.
            Assert.True(shown == value || decimal.TryParse(shown, out var a) && a == decimal.Parse(value), $"{label} shows {shown}");
        });

    /// <summary>
    /// The first row in the rm-table body whose text contains the given text; First throws when
    /// none is rendered yet, which Do treats as a reason to retry.
    /// </summary>
    private static IElement Row(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("table.rm-table tbody tr").First(r => r.TextContent.Contains(text));

    /// <summary>
    /// A row's action buttons are found by their title attribute, e.g. View, Edit, Delete or
    /// Approve.
    /// </summary>
    private static void RowButton(IRenderedComponent<Routes> app, string text, string title) =>
        Do(app, () => Row(app, text).QuerySelector($"button[title='{title}']")!.Click());

    /// <summary>
    /// Submits the open dialog's form; on an empty Add Account form this is expected to show a
    /// validation message and save nothing.
    /// </summary>
    private static void Submit(IRenderedComponent<Routes> app) => Do(app, () => app.Find(".mud-dialog form").Submit());

    /// <summary>A tax invoice of 1,000 + 180 GST paid in cash, a bill of 500 + 90 GST unpaid, and rent of 200 paid in cash.</summary>
    private static void SaleBillAndExpense(ShellHarness shell, Guid storeId)
    {
        // 1,180 gross with 180 tax gives a net sale of 1,000, and the full 1,180 is received in
        // cash.
        shell.Service<ApiStandIn.Sales>().Add(storeId, new GetSales
        {
            InvoiceNo = "INV-1", SalesType = SalesTypeEnum.TaxInvoice, Status = StatusEnum.Confirmed, GrandTotal = 1180, TotalTax = 180,
            PaymentHistory = [new SalesPaymentHistoryDTO { Amount = 1180, PaymentMode = PaymentMode.Cash }],
        });
        // 590 with 90 tax is 500 of net purchases; no payment is given, so the whole 590 stays
        // owing.
        shell.Service<PurchaseBills>().Add(storeId, new GetPurchase
        {
            InvoiceNo = "PB-1", PurchaseType = PurchaseTypeEnum.PurchaseInvoice, Status = StatusEnum.Confirmed, GrandTotal = 590, TotalTax = 90,
        });
        // Rent of 200 leaves the cash, so cash held is 1,180 in less 200 out, which is 980.
        shell.Service<ApiStandIn.Expenses>().Add(storeId, new CreateExpense { Amount = 200, Category = "Rent", PaymentMode = PaymentMode.Cash });
    }

    [Fact]
    public async Task Reports_agree_with_a_sale_a_purchase_and_an_expense_and_download_as_excel_and_pdf()
    {
        var books = await OpenAsync("/accounting/profit-loss", SaleBillAndExpense);
        await using var _ = books.Shell;
        var app = books.App;

        // Profit traced: sales 1,000 less purchases 500 and expenses 200 (700 in all) gives a net
        // profit of 300.
        Do(app, () =>
        {
            Assert.Contains("Total Income", app.Markup);
            var text = app.Find(".module-shell").TextContent;
            foreach (var figure in new[] { "Sales", "1,000.00", "Purchases", "500.00", "Expenses", "200.00", "700.00", "Net Profit", "300.00" })
                Assert.Contains(figure, text);
        });
        // Each download lands in SavedFiles.Saved in the order it is made: this Excel file is
        // index 0, the PDF index 1 and the balance sheet's Excel index 2.
        Click(app, "Excel");
        Do(app, () => Assert.Single(books.Files.Saved));
        // Reads the saved bytes back as a workbook and looks for a used row with Net Profit in
        // column B and 300 in column C.
        using (var workbook = new XLWorkbook(new MemoryStream(books.Files.Saved[0])))
            Assert.Contains(workbook.Worksheets.First().RowsUsed(), r => r.Cell(2).GetString() == "Net Profit" && r.Cell(3).GetValue<decimal>() == 300);
        Click(app, "PDF");
        Do(app, () => Assert.Equal(2, books.Files.Saved.Count));
        // A PDF file begins with the ASCII bytes %PDF, so only the first four bytes are checked.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(books.Files.Saved[1], 0, 4));

        books.Shell.Navigation.NavigateTo("/accounting/trial-balance");
        Do(app, () =>
        {
            Assert.Contains("Trial Balance is balanced", app.Markup);
            // Debits: cash 980, input GST 90, purchases 500, expenses 200; credits: payables 590, GST 180, sales 1,000.
            Assert.Contains("1,770.00", app.Find("tfoot").TextContent);
        });

        books.Shell.Navigation.NavigateTo("/accounting/balance-sheet");
        Do(app, () =>
        {
            // Assets of 1,070 are cash 980 plus input GST 90; liabilities and equity of 1,070 are
            // payables 590 plus GST 180 plus the period's profit of 300.
            Assert.Contains("Balance Sheet is balanced (Assets: 1,070.00, Liabilities + Equity: 1,070.00)", app.Markup);
            // The ampersand appears HTML-encoded in the rendered markup, so the check uses &amp;.
            Assert.Contains("Profit &amp; Loss", app.Markup);
        });
        Click(app, "Excel");
        // This is the third file saved, after the profit and loss Excel file and its PDF.
        Do(app, () => Assert.Equal(3, books.Files.Saved.Count));
    }

    [Fact]
    public async Task Accounts_are_searched_and_filtered_and_an_added_one_is_viewed_edited_and_deleted_but_not_a_system_one()
    {
        var books = await OpenAsync("/accounts");
        await using var _ = books.Shell;
        var app = books.App;
        // Counts the rows of the accounts table as rendered right now, so each call sees the
        // latest list.
        int Rows() => app.FindAll("table.rm-table tbody tr").Count;
        // A new store lists 11 accounts. None of them is a non-system account, since after one
        // account is added Single over the non-system accounts finds exactly one.
        Do(app, () => Assert.Equal(11, Rows()));

        // Each step reloads the list, which hides it until the answer comes.
        void Step(Action<IElement> act, string selector, int rows)
        {
            Do(app, () => act(app.Find(selector)));
            Do(app, () => Assert.Equal(rows, Rows()));
        }
        const string search = "input[placeholder='Search accounts...']", type = ".sales-list-filter-toolbar select";
        // As in a browser: each keystroke sends input, and Enter's keydown comes before change.
        Do(app, () => app.Find(search).Input("cash"));
        // Of the 11 accounts, one matches "cash".
        Step(input => input.KeyDown("Enter"), search, 1);
        // Emptying the box brings back all 11 without pressing Enter.
        Step(input => input.Input(""), search, 11);
        // Two of the seeded accounts have the type Equity.
        Step(select => select.Change("Equity"), type, 2);
        Step(select => select.Change(""), type, 11);

        Click(app, "Add Account");
        // Submitting the empty form must show the code's validation message instead of saving.
        Submit(app);
        Do(app, () => Assert.Contains("Account code is required", app.Markup));
        Set(app, "Account Code", "1501");
        Set(app, "Account Name", "Shop Fittings");
        Set(app, "Description", "Racks and counters");
        Set(app, "Opening Balance", "5000");
        Submit(app);
        GetAccount added = null!;
        // Retried until exactly one non-system account exists, that is, until the save has reached
        // the ledger.
        Do(app, () => added = books.Ledger.Accounts(books.StoreId).Single(a => !a.IsSystemAccount));
        // None of the steps sets the type or the balance side, yet Asset and Debit are expected
        // along with the typed code and the 5,000 opening balance.
        Assert.Equal(("1501", AccountType.Asset, 5000m, BalanceType.Debit), (added.Code, added.Type, added.OpeningBalance, added.OpeningBalanceType));

        RowButton(app, "Shop Fittings", "View");
        Do(app, () => Assert.Contains("Racks and counters", app.Find(".mud-dialog").TextContent));
        Answer(app, "Close");
        RowButton(app, "Shop Fittings", "Edit");
        Set(app, "Account Name", "Shop Racks");
        Submit(app);
        // Checked in the ledger rather than the table, so the rename is known to be stored.
        Do(app, () => Assert.Equal("Shop Racks", books.Ledger.FindAccount(books.StoreId, added.Id)!.Name));

        // The seeded Cash in Hand is a system account, and its Delete button is rendered disabled.
        Do(app, () => Assert.True(Row(app, "Cash in Hand").QuerySelector("button[title='Delete']")!.HasAttribute("disabled")));
        RowButton(app, "Shop Racks", "Delete");
        Answer(app, "Delete");
        // Back to the 11 accounts the store started with.
        Do(app, () => Assert.Equal(11, Rows()));
        Assert.Null(books.Ledger.FindAccount(books.StoreId, added.Id));
    }

    [Fact]
    public async Task A_pending_manual_entry_is_viewed_edited_only_when_balanced_and_approved_and_another_is_deleted()
    {
        // Assigned inside the seed, which runs before the page renders; their ids are used later
        // to look the entries up in the ledger.
        GetJournalEntry first = null!, second = null!;
        var books = await OpenAsync("/journal-entries", (shell, storeId) =>
        {
            // Builds one line on the store's system account for the given key.
            JournalEntryLineDto Line(string key, decimal debit, decimal credit) =>
                new() { AccountId = Ledger.System(storeId, key), DebitAmount = debit, CreditAmount = credit };
            var ledger = shell.Service<Ledger>();
            // Both entries are added balanced, and JV-1 must show an Approve button later, so it
            // starts unapproved.
            first = ledger.AddEntry(storeId, new CreateJournalEntry { Reference = "JV-1", Narration = "Cash to bank", Lines = [Line("Bank", 100, 0), Line("Cash", 0, 100)] });
            second = ledger.AddEntry(storeId, new CreateJournalEntry { Reference = "JV-2", Narration = "Typo", Lines = [Line("Bank", 5, 0), Line("Cash", 0, 5)] });
        });
        await using var _ = books.Shell;
        var app = books.App;

        RowButton(app, "JV-1", "View");
        Do(app, () => Assert.Contains("Cash to bank", app.Find(".mud-dialog").TextContent));
        Answer(app, "Close");

        RowButton(app, "JV-1", "Edit");
        // Finds the first input under a label reading exactly the given text; for Debit that is
        // the first line, the Bank line.
        IElement Amount(string label) => app.FindAll(".mud-dialog label").Where(l => l.TextContent.Trim() == label).First().ParentElement!.QuerySelector("input")!;
        // Raising the Bank debit from 100 to 150 against the Cash credit of 100 leaves a
        // difference of 50.
        Do(app, () => Amount("Debit").Change("150"));
        Do(app, () =>
        {
            Assert.Contains("Difference: 50.00", app.Find(".mud-dialog").TextContent);
            // Save stays disabled while debits and credits differ.
            Assert.True(app.FindAll(".mud-dialog button[type='submit']").Single().HasAttribute("disabled"));
        });
        // The first Credit label belongs to the Bank line and the second to the Cash line; 150
        // there balances 150 against 150.
        Do(app, () => app.FindAll(".mud-dialog label").Where(l => l.TextContent.Trim() == "Credit").ElementAt(1).ParentElement!.QuerySelector("input")!.Change("150"));
        Do(app, () => Assert.Contains("Difference: 0.00", app.Find(".mud-dialog").TextContent));
        Submit(app);
        // The stored entry's debits sum to 150 on Bank plus 0 on Cash.
        Do(app, () => Assert.Equal(150m, books.Ledger.FindManual(books.StoreId, first.Id)!.Lines.Sum(l => l.DebitAmount)));

        RowButton(app, "JV-1", "Approve");
        Answer(app, "Approve");
        Do(app, () => Assert.True(books.Ledger.FindManual(books.StoreId, first.Id)!.IsApproved));
        // Once the entry is approved, its row no longer offers Approve.
        Do(app, () => Assert.Null(Row(app, "JV-1").QuerySelector("button[title='Approve']")));

        RowButton(app, "JV-2", "Delete");
        Answer(app, "Delete");
        Do(app, () => Assert.Null(books.Ledger.FindManual(books.StoreId, second.Id)));
        // The table must drop the deleted row too, not only the ledger.
        Do(app, () => Assert.DoesNotContain("JV-2", app.Find("table.rm-table").TextContent));
    }

    [Fact]
    public async Task An_entry_added_from_the_header_is_refused_until_balanced_then_waits_for_approval_and_reaches_the_trial_balance()
    {
        var books = await OpenAsync("/journal-entries", (shell, storeId) =>
            shell.Service<Ledger>().AddAccount(storeId, new CreateAccount { Code = "5100", Name = "Rent", Type = AccountType.Expense }));
        await using var _ = books.Shell;
        var app = books.App;

        Click(app, "Add Entry");
        Do(app, () => Assert.Contains("Add Journal Entry", app.Find(".mud-dialog").TextContent));
        // Two lines are added so that rows 0 and 1 of the dialog's table exist for LineField.
        Click(app, "Add Line");
        Click(app, "Add Line");
        // The input under the label that starts with the given text, in the given table row of the
        // dialog.
        IElement LineField(int line, string label) =>
            app.FindAll(".mud-dialog tbody tr")[line].QuerySelectorAll("label").First(l => l.TextContent.Trim().StartsWith(label)).ParentElement!.QuerySelector("input")!;
        foreach (var (line, account) in new[] { (0, "Rent"), (1, "Cash") })
        {
            // Typing the name opens the autocomplete; the matching item in the open popover is
            // then clicked to pick the account.
            Do(app, () => LineField(line, "Account").Input(account));
            Do(app, () => app.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains(account)).Click());
        }
        Do(app, () => LineField(0, "Debit").Change("500"));
        Do(app, () =>
        {
            // A debit of 500 on Rent against no credit yet gives a difference of 500.
            Assert.Contains("Difference: 500.00", app.Find(".mud-dialog").TextContent);
            Assert.True(app.FindAll(".mud-dialog button[type='submit']").Single().HasAttribute("disabled"));
        });
        Do(app, () => LineField(1, "Credit").Change("500"));
        Do(app, () => Assert.Contains("Difference: 0.00", app.Find(".mud-dialog").TextContent));
        Submit(app);

        // The new manual entry's row reads Pending and shows its 500.00 total until it is
        // approved.
        Do(app, () => Assert.Contains("500.00", Row(app, "Pending").TextContent));
        var entry = books.Ledger.Entries(books.StoreId).Single(e => e.IsManual);
        Assert.Equal((false, 500m), (entry.IsApproved, entry.TotalDebit));
        RowButton(app, "Pending", "Approve");
        Answer(app, "Approve");
        Do(app, () => Assert.True(books.Ledger.FindManual(books.StoreId, entry.Id)!.IsApproved));

        books.Shell.Navigation.NavigateTo("/accounting/trial-balance");
        // After approval, the entry's 500 appears on the Rent row of the trial balance.
        Do(app, () => Assert.Contains("500.00", app.FindAll("tbody tr").First(r => r.TextContent.Contains("Rent")).TextContent));
    }

    [Fact]
    public async Task Owner_money_is_added_and_taken_out_asking_first_beyond_the_cash_and_an_entry_is_deleted()
    {
        var books = await OpenAsync("/owner-money");
        await using var _ = books.Shell;
        var app = books.App;
        IReadOnlyList<GetOwnerTransaction> Stored() => books.Ledger.OwnerTransactions(books.StoreId);

        // A store with no owner transactions shows the empty message.
        Do(app, () => Assert.Contains("Nothing here yet.", app.Markup));
        Click(app, "I added money");
        Set(app, "Amount", "1000");
        Submit(app);
        // The stored capital of 1,000 is expected to have the payment mode Cash, which the steps
        // never chose.
        Do(app, () => Assert.Equal((OwnerTransactionType.Capital, 1000m, PaymentMode.Cash), Stored().Select(t => (t.Type, t.Amount, t.PaymentMode)).Single()));

        Click(app, "I took money out");
        // Taking out 1,500 against cash of 1,000 would take the balance to minus 500, so the page
        // asks before saving.
        Set(app, "Amount", "1500");
        Submit(app);
        Do(app, () => Assert.Contains("Cash balance would go to", app.Markup));
        // Going back saves nothing, and the dialog stays open, so the same form is submitted again
        // below.
        Answer(app, "Go back");
        Assert.Single(Stored());
        Submit(app);
        // This time the warning is confirmed, and the 1,500 drawing is stored as the second
        // transaction.
        Answer(app, "Save anyway");
        Do(app, () => Assert.Equal(2, Stored().Count));
        Do(app, () => Assert.Contains("Owner took money out", app.Markup));

        var withdrawal = Stored().Single(t => t.Type == OwnerTransactionType.Drawings);
        // The entry's actions sit in a menu that this button opens; its Delete then asks for
        // confirmation.
        Do(app, () => app.Find("button[title='Entry actions']").Click());
        Click(app, "Delete");
        Answer(app, "Delete");
        Do(app, () => Assert.DoesNotContain(Stored(), t => t.Id == withdrawal.Id));
    }

    [Fact]
    public async Task Profit_and_loss_says_net_loss_with_a_positive_figure_when_expenses_exceed_income()
    {
        // An expense of 250 with no income makes the result a loss of 250.
        var books = await OpenAsync("/accounting/profit-loss", (shell, storeId) =>
            shell.Service<ApiStandIn.Expenses>().Add(storeId, new CreateExpense { Amount = 250, Category = "Rent", PaymentMode = PaymentMode.Cash }));
        await using var _ = books.Shell;
        Do(books.App, () =>
        {
            // The headings are compared as exact trimmed texts, so 250.00 must stand alone; a
            // figure with a leading minus would not match.
            var result = books.App.FindAll(".module-shell h6").Select(h => h.TextContent.Trim()).ToList();
            Assert.Contains("Net Loss", result);
            Assert.Contains("250.00", result);
            Assert.DoesNotContain("Net Profit", result);
        });
    }

    /// <summary>The share service of a native host, keeping what it is given to save.</summary>
    private sealed class SavedFiles : IShareService
    {
        /// <summary>
        /// Holds every file saved, in call order; the report test counts this list and indexes into
        /// it.
        /// </summary>
        public List<byte[]> Saved { get; } = [];
        public bool IsNativeShareSupported => false;
        public Task<string> SaveFileToFileSystemAsync(byte[] bytes, string fileName, string mimeType)
        {
            Saved.Add(bytes);
            return Task.FromResult(fileName);
        }
        /// <summary>
        /// PDFs saved this way go into the same list as any other file.
        /// </summary>
        public Task<string> SaveToFileSystemAsync(byte[] pdfBytes, string fileName) => SaveFileToFileSystemAsync(pdfBytes, fileName, "");
        /// <summary>
        /// The sharing calls do nothing and finish at once.
        /// </summary>
        public Task OpenWhatsAppAsync(string phone, string message) => Task.CompletedTask;
        public Task OpenSmsAsync(string phone, string message) => Task.CompletedTask;
        public Task ShareTextAsync(string text, string title = "Invoice") => Task.CompletedTask;
        public Task SharePdfBytesAsync(byte[] pdfBytes, string fileName) => Task.CompletedTask;
        public Task SharePdfToWhatsAppAsync(byte[] pdfBytes, string fileName, string message = "") => Task.CompletedTask;
    }
}
