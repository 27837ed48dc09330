// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The expenses of each store, kept in memory as the UI's GetExpense, with the bytes of each bill.
// A repeating expense is stored with its frequency; the stand-in makes no entries by itself.
using System.Collections.Concurrent;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn;

/// <summary>A stored bill: its bytes, content type and file name.</summary>
public sealed record ExpenseBill(byte[] Bytes, string ContentType, string FileName);

public sealed class Expenses
{
    private readonly ConcurrentDictionary<Guid, (Guid StoreId, GetExpense Expense)> _expenses = new();
    private readonly ConcurrentDictionary<Guid, ExpenseBill> _bills = new();

    public GetExpense Add(Guid storeId, CreateExpense expense)
    {
        var stored = new GetExpense { Id = Guid.NewGuid() };
        Copy(expense, stored);
        _expenses[stored.Id] = (storeId, stored);
        return stored;
    }

    public GetExpense? Find(Guid storeId, Guid id) =>
        _expenses.TryGetValue(id, out var entry) && entry.StoreId == storeId ? entry.Expense : null;

    /// <summary>The store's expenses, newest expense date first.</summary>
    public IReadOnlyList<GetExpense> All(Guid storeId) =>
        _expenses.Values.Where(entry => entry.StoreId == storeId)
            .Select(entry => entry.Expense)
            .OrderByDescending(e => e.ExpenseDate)
            .ToList();

    /// <summary>Replaces the saved fields of the store's expense <c>expense.Id</c> (its bill stays); null when there is none.</summary>
    public GetExpense? Update(Guid storeId, UpdateExpense expense)
    {
        if (Find(storeId, expense.Id) is not { } stored) return null;
        var attachment = stored.AttachmentPath;
        Copy(expense, stored);
        stored.AttachmentPath = attachment;
        return stored;
    }

    /// <summary>Removes the expense with its bill.</summary>
    public bool Remove(Guid storeId, Guid id)
    {
        if (Find(storeId, id) is null || !_expenses.TryRemove(id, out _)) return false;
        _bills.TryRemove(id, out _);
        return true;
    }

    public ExpenseBill? FindBill(Guid storeId, Guid id) =>
        Find(storeId, id) is not null ? _bills.GetValueOrDefault(id) : null;

    /// <summary>Stores (or replaces) the expense's bill; its AttachmentPath becomes the file name.</summary>
    public GetExpense? SetBill(Guid storeId, Guid id, ExpenseBill bill)
    {
        if (Find(storeId, id) is not { } stored) return null;
        _bills[id] = bill;
        stored.AttachmentPath = bill.FileName;
        return stored;
    }

    public GetExpense? RemoveBill(Guid storeId, Guid id)
    {
        if (Find(storeId, id) is not { } stored) return null;
        _bills.TryRemove(id, out _);
        stored.AttachmentPath = string.Empty;
        return stored;
    }

    private static void Copy(CreateExpense from, GetExpense to)
    {
        to.Amount = from.Amount;
        to.Category = from.Category;
        to.PaymentMode = from.PaymentMode;
        to.ExpenseDate = from.ExpenseDate ?? BusinessClock.Today;
        to.Notes = from.Notes;
        to.AttachmentPath = from.AttachmentPath;
        to.IsRecurring = from.IsRecurring;
        to.RecurrenceFrequency = from.RecurrenceFrequency;
        to.RecurrenceEndDate = from.RecurrenceEndDate;
        to.PartyId = from.PartyId;
        to.SaleId = from.SaleId;
    }
}
