// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Expenses: list with its filters and paging, the summary computed from the stored expenses,
// detail, add, edit, delete, and each expense's bill (upload, view, remove).
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class ExpenseEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var expense = app.MapGroup("api/expense");

        // PagedResult<List<GetExpense>>, newest first, of the expenses that match the filters.
        expense.MapGet("ViewExpenseList", (int? page, int? size, string? searchTerm, string? category,
            string? paymentMode, DateTime? fromDate, DateTime? toDate, HttpContext context, Users users, Expenses expenses) =>
            Api.Ok(Paging.Page(Filter(expenses.All(StoreId(context, users)), searchTerm, category, paymentMode, fromDate, toDate),
                page, size)));

        // ExpenseSummary: all time, this business month and today over every expense of the store;
        // the filtered figures over those that match the list's filters.
        expense.MapGet("ViewExpenseSummary", (string? searchTerm, string? category, string? paymentMode,
            DateTime? fromDate, DateTime? toDate, HttpContext context, Users users, Expenses expenses) =>
        {
            var all = expenses.All(StoreId(context, users));
            var filtered = Filter(all, searchTerm, category, paymentMode, fromDate, toDate);
            var today = BusinessClock.Today;
            return Api.Ok(new ExpenseSummary
            {
                AllTimeTotal = all.Sum(e => e.Amount),
                ThisMonthTotal = all.Where(e => e.ExpenseDate.Year == today.Year && e.ExpenseDate.Month == today.Month)
                    .Sum(e => e.Amount),
                TodayTotal = all.Where(e => e.ExpenseDate.Date == today).Sum(e => e.Amount),
                FilteredTotal = filtered.Sum(e => e.Amount),
                FilteredCount = filtered.Count,
            });
        });

        expense.MapGet("ViewExpenseDetail/{id:guid}", (Guid id, HttpContext context, Users users, Expenses expenses) =>
            expenses.Find(StoreId(context, users), id) is { } found ? Api.Ok(found) : NotFound());

        // Each save is written to the history that the list's History button reads.
        expense.MapPost("AddExpense", (CreateExpense body, HttpContext context, Users users, Expenses expenses, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            var added = expenses.Add(user.StoreId, body);
            audit.Record(user.StoreId, "Expense", added.Id, user.Name, "Created", $"{added.Category} {added.Amount:0.00}");
            return Api.Ok(added, "Expense created.");
        });

        expense.MapPut("EditExpense", (UpdateExpense body, HttpContext context, Users users, Expenses expenses, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            if (expenses.Find(user.StoreId, body.Id) is not { } stored) return NotFound();
            var changes = Audit.Changes(("Amount", $"{stored.Amount:0.00}", $"{body.Amount:0.00}"),
                ("Category", stored.Category, body.Category), ("Payment mode", $"{stored.PaymentMode}", $"{body.PaymentMode}"));
            var updated = expenses.Update(user.StoreId, body)!;
            audit.Record(user.StoreId, "Expense", updated.Id, user.Name, "Updated", $"{updated.Category} {updated.Amount:0.00}", changes);
            return Api.Ok(updated, "Expense updated.");
        });

        expense.MapDelete("DeleteExpense/{id:guid}", (Guid id, HttpContext context, Users users, Expenses expenses) =>
            expenses.Remove(StoreId(context, users), id) ? Api.Ok(null, "Expense deleted.") : NotFound());

        // multipart/form-data with one part named "file"; replaces any bill the expense had.
        expense.MapPost("UploadAttachment/{id:guid}", async (Guid id, HttpRequest request, Users users, Expenses expenses) =>
        {
            var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files.GetFile("file") : null;
            if (file is null || file.Length == 0) return Api.Invalid(new() { ["file"] = ["No file was sent."] });
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            var bill = new ExpenseBill(bytes.ToArray(), file.ContentType, file.FileName);
            return expenses.SetBill(StoreId(request.HttpContext, users), id, bill) is { } saved
                ? Api.Ok(saved, "Bill attached.")
                : NotFound();
        });

        // The bill's bytes as they were uploaded (not JSON).
        expense.MapGet("ViewAttachment/{id:guid}", (Guid id, HttpContext context, Users users, Expenses expenses) =>
            expenses.FindBill(StoreId(context, users), id) is { } bill
                ? Results.File(bill.Bytes, bill.ContentType, bill.FileName)
                : Api.NotFound("This expense has no bill."));

        expense.MapDelete("RemoveAttachment/{id:guid}", (Guid id, HttpContext context, Users users, Expenses expenses) =>
            expenses.RemoveBill(StoreId(context, users), id) is { } saved ? Api.Ok(saved, "Bill removed.") : NotFound());
    }

    /// <summary>
    /// Search in notes and category; category as named; paymentMode by its name (Cash, Online);
    /// the expense date (the business day it was entered for) from..to, both included.
    /// </summary>
    private static List<GetExpense> Filter(IEnumerable<GetExpense> expenses, string? searchTerm, string? category,
        string? paymentMode, DateTime? fromDate, DateTime? toDate)
    {
        var text = searchTerm?.Trim();
        PaymentMode? mode = Enum.TryParse<PaymentMode>(paymentMode, true, out var parsed) ? parsed : null;
        return expenses
            .Where(e => string.IsNullOrEmpty(text)
                || e.Notes.Contains(text, StringComparison.OrdinalIgnoreCase)
                || e.Category.Contains(text, StringComparison.OrdinalIgnoreCase))
            .Where(e => string.IsNullOrEmpty(category) || string.Equals(e.Category, category, StringComparison.OrdinalIgnoreCase))
            .Where(e => mode is null || e.PaymentMode == mode)
            .Where(e => (fromDate is null || e.ExpenseDate.Date >= fromDate.Value.Date)
                && (toDate is null || e.ExpenseDate.Date <= toDate.Value.Date))
            .ToList();
    }

    private static Guid StoreId(HttpContext context, Users users) => users.Current(context.User)!.StoreId;

    private static IResult NotFound() => Api.NotFound("Expense not found.");
}
