using ApiStandIn;
using Bunit;
using ClosedXML.Excel;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.Tests.Shell;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Accounting;

/// <summary>The accounting pages as 006 joins them, with the stand-in in-process and marked paid.</summary>
public class AccountingTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    private sealed record Books(ShellHarness Shell, IRenderedComponent<Routes> App, Guid StoreId, SavedFiles Files)
    {
        public Ledger Ledger => Shell.Service<Ledger>();
    }

    /// <summary>A paid, signed-in store, seeded by <paramref name="seed"/>, the app open at <paramref name="url"/>.</summary>
    private static async Task<Books> OpenAsync(string url, Action<ShellHarness, Guid>? seed = null)
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        var store = shell.Service<ApiStandIn.Stores>().All[0];
        store.SetupSeen = true;
        // Outside a browser the download buttons hand the file to the share service.
        var files = new SavedFiles();
        shell.Ctx.Services.AddSingleton<IShareService>(files);
        await shell.SignInAsync();
        seed?.Invoke(shell, store.Id);
        var app = shell.Ctx.Render<Routes>();
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll("aside.desktop-sidebar")), Wait);
        shell.Navigation.NavigateTo(url);
        return new Books(shell, app, store.Id, files);
    }

    private static void Do(IRenderedComponent<Routes> app, Action step) => app.WaitForAssertion(step, Wait);

    private static void Click(IRenderedComponent<Routes> app, string text) =>
        Do(app, () => app.FindAll("button").First(b => b.TextContent.Contains(text)).Click());

    /// <summary>A tax invoice of 1,000 + 180 GST paid in cash, a bill of 500 + 90 GST unpaid, and rent of 200 paid in cash.</summary>
    private static void SaleBillAndExpense(ShellHarness shell, Guid storeId)
    {
        shell.Service<ApiStandIn.Sales>().Add(storeId, new GetSales
        {
            InvoiceNo = "INV-1", SalesType = SalesTypeEnum.TaxInvoice, Status = StatusEnum.Confirmed, GrandTotal = 1180, TotalTax = 180,
            PaymentHistory = [new SalesPaymentHistoryDTO { Amount = 1180, PaymentMode = PaymentMode.Cash }],
        });
        shell.Service<PurchaseBills>().Add(storeId, new GetPurchase
        {
            InvoiceNo = "PB-1", PurchaseType = PurchaseTypeEnum.PurchaseInvoice, Status = StatusEnum.Confirmed, GrandTotal = 590, TotalTax = 90,
        });
        shell.Service<ApiStandIn.Expenses>().Add(storeId, new CreateExpense { Amount = 200, Category = "Rent", PaymentMode = PaymentMode.Cash });
    }

    [Fact]
    public async Task Reports_agree_with_a_sale_a_purchase_and_an_expense_and_download_as_excel_and_pdf()
    {
        var books = await OpenAsync("/accounting/profit-loss", SaleBillAndExpense);
        await using var _ = books.Shell;
        var app = books.App;

        Do(app, () =>
        {
            Assert.Contains("Total Income", app.Markup);
            var text = app.Find(".module-shell").TextContent;
            foreach (var figure in new[] { "Sales", "1,000.00", "Purchases", "500.00", "Expenses", "200.00", "700.00", "Net Profit", "300.00" })
                Assert.Contains(figure, text);
        });
        Click(app, "Excel");
        Do(app, () => Assert.Single(books.Files.Saved));
        using (var workbook = new XLWorkbook(new MemoryStream(books.Files.Saved[0])))
            Assert.Contains(workbook.Worksheets.First().RowsUsed(), r => r.Cell(2).GetString() == "Net Profit" && r.Cell(3).GetValue<decimal>() == 300);
        Click(app, "PDF");
        Do(app, () => Assert.Equal(2, books.Files.Saved.Count));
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
            Assert.Contains("Balance Sheet is balanced (Assets: 1,070.00, Liabilities + Equity: 1,070.00)", app.Markup);
            Assert.Contains("Profit &amp; Loss", app.Markup);
        });
        Click(app, "Excel");
        Do(app, () => Assert.Equal(3, books.Files.Saved.Count));
    }

    /// <summary>The share service of a native host, keeping what it is given to save.</summary>
    private sealed class SavedFiles : IShareService
    {
        public List<byte[]> Saved { get; } = [];
        public bool IsNativeShareSupported => false;
        public Task<string> SaveFileToFileSystemAsync(byte[] bytes, string fileName, string mimeType)
        {
            Saved.Add(bytes);
            return Task.FromResult(fileName);
        }
        public Task<string> SaveToFileSystemAsync(byte[] pdfBytes, string fileName) => SaveFileToFileSystemAsync(pdfBytes, fileName, "");
        public Task OpenWhatsAppAsync(string phone, string message) => Task.CompletedTask;
        public Task OpenSmsAsync(string phone, string message) => Task.CompletedTask;
        public Task ShareTextAsync(string text, string title = "Invoice") => Task.CompletedTask;
        public Task SharePdfBytesAsync(byte[] pdfBytes, string fileName) => Task.CompletedTask;
        public Task SharePdfToWhatsAppAsync(byte[] pdfBytes, string fileName, string message = "") => Task.CompletedTask;
    }
}
