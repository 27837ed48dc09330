/*
 * Drives the expenses page end to end. Each test starts a ShellHarness with a paid, signed-in
 * store, seeds data straight into the harness services, renders Routes at /expenses and then
 * clicks, types and submits as a user would, checking both markup and stored records. The page
 * loads and saves asynchronously, so every interaction goes through Do, which retries until it
 * holds or Wait runs out. File picks are answered through the attachmentHelper module. The last
 * test calls CashBankWarning directly over a canned HTTP answer.
 */
using System.Net;
using System.Reflection;
using System.Text;
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Pages.Expenses;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using MELNOVO.RetailManagement.UI.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Expenses;

public class ExpenseTests
{
    /// <summary>
    /// Upper bound for every retried assertion; it only costs time when a step keeps failing.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    /// <summary>
    /// JS module setups must use this exact path to match the module the expense form imports.
    /// </summary>
    private const string AttachmentHelper = "./_content/MELNOVO.RetailManagement.UI.Shared/js/attachmentHelper.js";

    /// <summary>The paid store (setup seen, of the given industry), signed in; nothing rendered yet.</summary>
    private static async Task<(ShellHarness Shell, Guid StoreId)> StartAsync(int industry = 0)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        // The store's settings are changed on the first store before signing in.
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        store.SetupSeen = true;
        store.IndustryType = industry;
        // Money in the books, so that paying an expense meets no low-balance question.
        shell.Service<OpeningBalances>().Save(store.Id, 100000, 100000);
        await shell.SignInAsync();
        return (shell, store.Id);
    }

    /// <summary>The program at /expenses, once the list shows <paramref name="rows"/> rows.</summary>
    private static IRenderedComponent<Routes> Open(ShellHarness shell, int rows = 0)
    {
        var app = shell.Ctx.Render<Routes>();
        // Navigation starts only once the desktop sidebar shows that the signed-in shell has
        // rendered.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        shell.Navigation.NavigateTo("/expenses");
        app.WaitForAssertion(() =>
        {
            Assert.Equal(rows, Rows(app));
            // An empty table also appears before the list has loaded, so zero rows count only once
            // the empty-state text shows.
            if (rows == 0) Assert.Contains("No expenses found", app.Markup);
        }, Wait);
        return app;
    }

    /// <summary>Runs a step again until it holds: the page re-renders while its calls answer.</summary>
    private static void Do(IRenderedComponent<Routes> app, Action step) => app.WaitForAssertion(step, Wait);

    /// <summary>
    /// Writes straight to the harness's expense store, bypassing the form. Dates count back from
    /// BusinessClock.Today so they fall on the same business day the page treats as today.
    /// </summary>
    private static GetExpense Seed(ShellHarness shell, Guid storeId, decimal amount, string category,
        PaymentMode mode = PaymentMode.Cash, int daysAgo = 0, string notes = "") =>
        shell.Service<ApiStandIn.Expenses>().Add(storeId, new CreateExpense
        {
            Amount = amount, Category = category, PaymentMode = mode, Notes = notes,
            ExpenseDate = BusinessClock.Today.AddDays(-daysAgo),
        });

    /// <summary>
    /// Matching on the end of the trimmed text lets labels with leading content still match; the
    /// first match in document order wins.
    /// </summary>
    private static AngleSharp.Dom.IElement Button(IRenderedComponent<Routes> app, string text) =>
        app.FindAll("button").First(b => b.TextContent.Trim().EndsWith(text));

    private static int Rows(IRenderedComponent<Routes> app) => app.FindAll("table.rm-table tbody tr").Count;

    /// <summary>
    /// The amount is taken to be the first input control in the open dialog.
    /// </summary>
    private static void TypeAmount(IRenderedComponent<Routes> app, string amount) =>
        Do(app, () => app.Find(".mud-dialog .mud-input-control input").Change(amount));

    private static void PickCategory(IRenderedComponent<Routes> app, string category)
    {
        // The first select in the dialog is opened with a mouse down on its input control, and the
        // option is then clicked in the open popover by its exact text.
        Do(app, () => app.FindAll(".mud-dialog .mud-select")[0].QuerySelector(".mud-input-control")!.MouseDown());
        Do(app, () => app.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Trim() == category).Click());
    }

    /// <summary>
    /// Submitting the form runs its validation, so a save can show errors instead of closing the
    /// dialog.
    /// </summary>
    private static void Save(IRenderedComponent<Routes> app) => Do(app, () => app.Find(".mud-dialog form").Submit());

    /// <summary>What attachmentHelper.readAndCompress answers for the next pick (the form's own PickedFile).</summary>
    private static void AnswerPick(ShellHarness shell, string name, byte[] bytes)
    {
        // PickedFile is a private nested type of ExpenseForm, so it is built and filled by
        // reflection.
        var type = typeof(ExpenseForm).GetNestedType("PickedFile", BindingFlags.NonPublic)!;
        var picked = Activator.CreateInstance(type)!;
        type.GetProperty("Name")!.SetValue(picked, name);
        type.GetProperty("Type")!.SetValue(picked, "image/jpeg");
        type.GetProperty("Bytes")!.SetValue(picked, bytes);
        var module = shell.Ctx.JSInterop.SetupModule(AttachmentHelper);
        // Setup<T> needs T at compile time, so the overload taking (BunitJSInterop, string,
        // InvocationMatcher) is found by its parameter types and made generic over PickedFile. The
        // matcher accepts any arguments.
        var handler = typeof(BunitJSInteropSetupExtensions).GetMethods()
            .Single(m => m.Name == "Setup" && m.GetParameters().Select(p => p.ParameterType)
                .SequenceEqual([typeof(BunitJSInterop), typeof(string), typeof(InvocationMatcher)]))
            .MakeGenericMethod(type)
            .Invoke(null, [module, "readAndCompress", (InvocationMatcher)(_ => true)])!;
        // SetResult is likewise called by reflection on the handler that Setup returned.
        handler.GetType().GetMethod("SetResult")!.Invoke(handler, [picked]);
    }

    /// <summary>
    /// The single uploaded byte is never checked: what gets stored comes from the readAndCompress
    /// answer set by AnswerPick.
    /// </summary>
    private static void PickBill(IRenderedComponent<Routes> app) =>
        Do(app, () => app.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary([1], "photo.jpg")));

    [Fact]
    public async Task Adding_an_expense_refuses_zero_asks_about_a_near_duplicate_and_uploads_its_bill()
    {
        var (shell, storeId) = await StartAsync();
        await using var _ = shell;
        var expenses = shell.Service<ApiStandIn.Expenses>();
        // An existing 250 Rent from two days ago makes the new 250 Rent a near duplicate.
        Seed(shell, storeId, 250m, "Rent", daysAgo: 2);
        var app = Open(shell, rows: 1);

        Do(app, () => Button(app, "Add Expense").Click());
        Do(app, () => Assert.NotNull(app.Find(".mud-dialog form")));
        // Saving the empty form shows the amount error and adds nothing.
        Save(app);
        Do(app, () => Assert.Contains("Amount must be more than zero", app.Markup));
        Assert.Single(expenses.All(storeId));

        TypeAmount(app, "250");
        PickCategory(app, "Rent");
        AnswerPick(shell, "bill.jpg", [0xFF, 0xD8, 0xFF, 7]);
        PickBill(app);
        Do(app, () => Assert.Contains("bill.jpg", app.Markup));

        // The first save asks about the duplicate, and Go back leaves the store unchanged. A
        // second save followed by Save anyway adds the expense.
        Save(app);
        Do(app, () => Button(app, "Go back").Click());
        Assert.Single(expenses.All(storeId));
        Save(app);
        Do(app, () => Button(app, "Save anyway").Click());

        GetExpense added = null!;
        // The seeded expense has no attachment, so the one with a path is the new one.
        Do(app, () => added = expenses.All(storeId).Single(e => e.AttachmentPath != ""));
        Assert.Equal((250m, "Rent", PaymentMode.Cash, BusinessClock.Today), (added.Amount, added.Category, added.PaymentMode, added.ExpenseDate));
        // The stored bill holds the four bytes answered for the pick, not the one uploaded byte.
        Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 7 }, expenses.FindBill(storeId, added.Id)!.Bytes);
        Do(app, () => Assert.Equal(2, Rows(app)));
    }

    [Fact]
    public async Task Search_category_mode_and_date_range_filter_the_list_and_the_filtered_total()
    {
        var (shell, storeId) = await StartAsync();
        await using var _ = shell;
        // Today brings a 1000 cash Rent and a 200 online Transport, and 40 days ago a 500 cash
        // Electricity: 1700 in all and 1200 today.
        Seed(shell, storeId, 1000m, "Rent", notes: "Shop rent");
        Seed(shell, storeId, 200m, "Transport", PaymentMode.Online, notes: "Courier to Pune");
        Seed(shell, storeId, 500m, "Electricity", daysAgo: 40, notes: "Power bill");
        var app = Open(shell, rows: 3);

        // The filtered total and card amounts are read from title attributes, which hold the full
        // formatted figure.
        string Total() => app.Find("span.fw-semibold[title]").GetAttribute("title")!;
        string Card(string label) => app.FindAll(".stat-card").First(c => c.TextContent.Contains(label))
            .QuerySelector("h5")!.GetAttribute("title")!;
        void Shows(int rows, decimal total) => app.WaitForAssertion(() =>
        {
            Assert.Equal(rows, Rows(app));
            Assert.Equal(CurrencyHelper.FormatAmount(total, "INR"), Total());
        }, Wait);
        void ClearAll() => Do(app, () => app.Find("button.sales-list-clear-all").Click());

        Shows(3, 1700m);
        Assert.Equal(CurrencyHelper.FormatAmount(1700m, "INR"), Card("Total Expenses"));
        Assert.Equal(CurrencyHelper.FormatAmount(1200m, "INR"), Card("Today"));

        // The search finds "courier" in the notes "Courier to Pune" despite the case difference,
        // and is applied with Enter.
        Do(app, () => app.Find("input[placeholder='Search expenses...']").Input("courier"));
        Do(app, () => app.Find("input[placeholder='Search expenses...']").KeyDown("Enter"));
        Shows(1, 200m);
        ClearAll();
        Shows(3, 1700m);

        Do(app, () => app.Find("select.rm-filter-select-compact").Change("Rent"));
        Shows(1, 1000m);
        ClearAll();
        // Cash keeps the 1000 Rent and the 500 Electricity, totalling 1500.
        Do(app, () => Button(app, "Cash").Click());
        Shows(2, 1500m);
        ClearAll();

        Do(app, () => app.Find("button.sales-list-date-filter-btn").Click());
        Do(app, () => app.Find("#sales-filter-period").Change("Custom"));
        // A custom range from 45 to 30 days ago holds only the 40-day-old Electricity.
        Do(app, () => app.FindAll("input[type=date]")[0].Change(BusinessClock.Today.AddDays(-45).ToString("yyyy-MM-dd")));
        Do(app, () => app.FindAll("input[type=date]")[1].Change(BusinessClock.Today.AddDays(-30).ToString("yyyy-MM-dd")));
        Do(app, () => Button(app, "Apply").Click());
        Shows(1, 500m);

        // Clicking the Today card replaces the custom range with today: two rows, 1000 + 200 =
        // 1200. The Total Expenses card stays at the unfiltered 1700 while Count shows the two.
        Do(app, () => app.FindAll(".stat-card").First(c => c.TextContent.Contains("Today")).Click());
        Shows(2, 1200m);
        Assert.Contains("Showing today", app.Find(".rm-filter-summary-badge").TextContent);
        Assert.Equal("2", app.FindAll(".stat-card").First(c => c.TextContent.Contains("Count")).QuerySelector("h5")!.TextContent);
        Assert.Equal(CurrencyHelper.FormatAmount(1700m, "INR"), Card("Total Expenses"));
    }

    [Fact]
    public async Task Editing_an_expense_shows_replaces_and_removes_its_bill()
    {
        var (shell, storeId) = await StartAsync();
        await using var _ = shell;
        var expenses = shell.Service<ApiStandIn.Expenses>();
        var expense = Seed(shell, storeId, 400m, "Transport");
        // The expense starts with a bill, so the edit form shows it as attached.
        expenses.SetBill(storeId, expense.Id, new ExpenseBill([0xFF, 0xD8, 1], "image/jpeg", "old.jpg"));
        var module = shell.Ctx.JSInterop.SetupModule(AttachmentHelper);
        // createUrl answers with a fixed blob URL, so the viewer's image can be found by its src.
        module.Setup<string>("createUrl", _ => true).SetResult("blob:the-bill");
        var app = Open(shell, rows: 1);

        void Edit()
        {
            Do(app, () => app.FindComponents<SecureIconButton>().First(b => b.Instance.Permission == "ExpenseFeature.Edit").Find("button").Click());
            Do(app, () => Assert.Contains("Bill attached", app.Markup));
        }

        Edit();
        Do(app, () => Button(app, "View").Click());
        Do(app, () => Assert.NotEmpty(app.FindAll("img[src='blob:the-bill']")));
        // The bytes handed to createUrl are the stored bill's.
        Assert.Equal(new byte[] { 0xFF, 0xD8, 1 }, (byte[])module.Invocations["createUrl"].Single().Arguments[0]!);
        // The viewer opens over the edit form, so closing the last dialog leaves the form open.
        Do(app, () => app.FindAll(".mud-dialog").Last().QuerySelector("button.mud-button-close")!.Click());

        // A new pick while editing replaces the stored bill on save, together with the amount
        // change to 450.
        AnswerPick(shell, "new.jpg", [0xFF, 0xD8, 2]);
        PickBill(app);
        Do(app, () => Assert.Contains("new.jpg", app.Markup));
        TypeAmount(app, "450");
        Save(app);
        Do(app, () => Assert.Equal(new byte[] { 0xFF, 0xD8, 2 }, expenses.FindBill(storeId, expense.Id)?.Bytes));
        Assert.Equal(450m, expenses.Find(storeId, expense.Id)!.Amount);

        Do(app, () => Assert.Empty(app.FindAll(".mud-dialog")));
        Edit();
        // Remove clears the bill; after the save, both the stored file and AttachmentPath are
        // gone.
        Do(app, () => app.FindAll(".rm-bill-box button").First(b => b.TextContent == "Remove").Click());
        Save(app);
        Do(app, () => Assert.Null(expenses.FindBill(storeId, expense.Id)));
        Assert.Equal("", expenses.Find(storeId, expense.Id)!.AttachmentPath);

        Do(app, () => Assert.Empty(app.FindAll(".mud-dialog")));
        // The history lists both the earlier 400 and the edited 450.
        Do(app, () => app.Find("table.rm-table button[title=History]").Click());
        Do(app, () => Assert.Contains("400.00", app.Find(".mud-dialog").TextContent));
        Assert.Contains("450.00", app.Find(".mud-dialog").TextContent);
    }

    [Fact]
    public async Task An_expense_links_to_a_sale_and_a_repeating_one_is_kept_monthly_without_the_link()
    {
        var (shell, storeId) = await StartAsync();
        await using var _ = shell;
        var expenses = shell.Service<ApiStandIn.Expenses>();
        var app = Open(shell);
        // Two sales are seeded, and searching "0042" must narrow the list to INV-0042 alone, which
        // Single checks.
        var sale = shell.Service<ApiStandIn.Sales>().Add(storeId, new GetSales
        {
            InvoiceNo = "INV-0042", SalesType = SalesTypeEnum.TaxInvoice, GrandTotal = 1180m, InvoiceDate = DateTime.UtcNow,
        });
        shell.Service<ApiStandIn.Sales>().Add(storeId, new GetSales
        {
            InvoiceNo = "INV-0099", SalesType = SalesTypeEnum.TaxInvoice, GrandTotal = 99m, InvoiceDate = DateTime.UtcNow,
        });

        Do(app, () => Button(app, "Add Expense").Click());
        Do(app, () => app.Find("input[placeholder='Search invoice no. or customer']").Input("0042"));
        Do(app, () => app.FindAll(".list-group-item").Single(b => b.TextContent.Contains("INV-0042")).Click());
        TypeAmount(app, "60");
        PickCategory(app, "Transport");
        Save(app);
        // Saving stores the chosen sale's id on the expense.
        Do(app, () => Assert.Equal(sale.Id, Assert.Single(expenses.All(storeId)).SaleId));

        Do(app, () => Assert.Empty(app.FindAll(".mud-dialog")));
        Do(app, () => app.FindComponents<SecureIconButton>().First(b => b.Instance.Permission == "ExpenseFeature.Edit").Find("button").Click());
        // Editing shows the linked invoice as a badge in the form.
        Do(app, () => Assert.Contains("INV-0042", app.Find(".mud-dialog .rm-bill-box .badge").TextContent));
        Do(app, () => Button(app, "Cancel").Click());
        Do(app, () => Assert.Empty(app.FindAll(".mud-dialog")));
        Do(app, () => Button(app, "Add Expense").Click());
        Do(app, () => app.Find("input[placeholder='Search invoice no. or customer']").Input("0042"));
        Do(app, () => app.FindAll(".list-group-item").Single().Click());
        TypeAmount(app, "15000");
        PickCategory(app, "Rent");
        // Turning on the repeat switch hides the invoice search, and the sale picked before it is
        // not kept. The saved rent repeats monthly with no SaleId.
        Do(app, () => app.Find(".mud-dialog .mud-switch input").Change(true));
        Do(app, () => Assert.Empty(app.FindAll("input[placeholder='Search invoice no. or customer']")));
        Save(app);

        Do(app, () => Assert.Equal(2, expenses.All(storeId).Count));
        var rent = expenses.All(storeId).Single(e => e.Category == "Rent");
        Assert.Equal((true, "Monthly", (Guid?)null), (rent.IsRecurring, rent.RecurrenceFrequency, rent.SaleId));
        Do(app, () => Assert.Contains("Repeats monthly", app.Markup));
    }

    [Fact]
    public async Task Deleting_an_expense_asks_first_and_cancel_keeps_it()
    {
        var (shell, storeId) = await StartAsync();
        await using var _ = shell;
        var expenses = shell.Service<ApiStandIn.Expenses>();
        Seed(shell, storeId, 90m, "Other");
        var app = Open(shell, rows: 1);

        void Delete() => Do(app, () => app.FindComponents<SecureIconButton>().First(b => b.Instance.Permission == "ExpenseFeature.Delete").Find("button").Click());

        // Cancel in the confirmation leaves the expense stored; Delete then removes it from both
        // the store and the list.
        Delete();
        Do(app, () => Button(app, "Cancel").Click());
        Assert.Single(expenses.All(storeId));

        Delete();
        Do(app, () => Button(app, "Delete").Click());
        Do(app, () => Assert.Empty(expenses.All(storeId)));
        Do(app, () => Assert.Equal(0, Rows(app)));
    }

    [Fact]
    public async Task The_category_filter_offers_the_store_industry_list_first_then_the_common_one()
    {
        var (shell, _) = await StartAsync(industry: (int)IndustryTypeEnum.Pharmacy);
        await using var __ = shell;
        var app = Open(shell);

        // The options after the first must equal the pharmacy category list, in order.
        Do(app, () => Assert.Equal(ExpenseCategoryConstants.ForIndustry(IndustryTypeEnum.Pharmacy),
            app.FindAll("select.rm-filter-select-compact option").Skip(1).Select(o => o.TextContent).ToList()));
    }

    /// <summary>
    /// Answers every request with 200 OK and the given JSON, whatever the request.
    /// </summary>
    private sealed class Balance(string body) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
    }

    [Fact]
    public async Task The_cash_bank_warning_comes_only_when_the_balance_would_go_below_zero()
    {
        async Task<string?> Check(string body, PaymentMode mode, decimal amount, decimal heldBack = 0)
        {
            // Each check builds a fresh context with the web app's registrations and routes the
            // "API" client to Balance.
            await using var ctx = new BunitContext();
            ctx.Services.AddRetailWeb("http://standin/");
            ctx.Services.AddHttpClient("API").ConfigurePrimaryHttpMessageHandler(() => new Balance(body));
            return await CashBankWarning.CheckAsync(ctx.Services.GetRequiredService<IAPIService>(), mode, amount,
                a => CurrencyHelper.FormatAmount(a, "INR"), heldBack);
        }
        // The canned books hold 500 in cash and 100 in the bank.
        const string balance = """{"isSuccess":true,"data":{"cash":500,"bank":100}}""";

        // Cash 500 − 800 = −300 warns. An online payment draws on the bank, where 100 − 150 = −50
        // warns as well.
        Assert.StartsWith("Cash balance would go to −₹300.00.", await Check(balance, PaymentMode.Cash, 800m));
        Assert.StartsWith("Bank balance would go to −₹50.00.", await Check(balance, PaymentMode.Online, 150m));
        // Paying exactly 500 leaves zero, which is not below zero, so there is no warning. With
        // 300 held back, paying 800 also lands at zero.
        Assert.Null(await Check(balance, PaymentMode.Cash, 500m));
        Assert.Null(await Check(balance, PaymentMode.Cash, 800m, heldBack: 300m));
        // A failed balance answer gives no warning.
        Assert.Null(await Check("""{"isSuccess":false,"message":"No books yet."}""", PaymentMode.Cash, 800m));
    }
}
