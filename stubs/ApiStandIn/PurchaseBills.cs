// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The purchase documents of each store (orders, bills, returns, debit notes), kept in memory as
// the UI's GetPurchase, with what each one leaves the store owing its supplier.
using MELNOVO.RetailManagement.Domain;

namespace ApiStandIn;

public sealed class PurchaseBills
{
    private readonly List<(Guid StoreId, GetPurchase Bill)> _bills = [];

    public GetPurchase Add(Guid storeId, GetPurchase bill)
    {
        if (bill.Id == Guid.Empty) bill.Id = Guid.NewGuid();
        bill.CreatedDate ??= DateTime.UtcNow;
        lock (_bills) _bills.Add((storeId, bill));
        return bill;
    }

    /// <summary>Puts <paramref name="bill"/> in the place of the stored purchase with its id.</summary>
    public void Replace(Guid storeId, GetPurchase bill)
    {
        lock (_bills)
        {
            var index = _bills.FindIndex(b => b.StoreId == storeId && b.Bill.Id == bill.Id);
            if (index >= 0) _bills[index] = (storeId, bill);
        }
    }

    public GetPurchase? Find(Guid storeId, Guid id)
    {
        lock (_bills) return _bills.FirstOrDefault(b => b.StoreId == storeId && b.Bill.Id == id).Bill;
    }

    /// <summary>The store's purchases, newest invoice date first.</summary>
    public IReadOnlyList<GetPurchase> All(Guid storeId)
    {
        lock (_bills)
            return _bills.Where(b => b.StoreId == storeId).Select(b => b.Bill)
                .OrderByDescending(b => b.InvoiceDate).ToList();
    }

    /// <summary>Every purchase from one party, newest invoice date first.</summary>
    public IReadOnlyList<GetPurchase> ForParty(Guid partyId)
    {
        lock (_bills)
            return _bills.Where(b => b.Bill.PartyId == partyId).Select(b => b.Bill)
                .OrderByDescending(b => b.InvoiceDate).ToList();
    }

    public int RemoveForParty(Guid partyId)
    {
        lock (_bills) return _bills.RemoveAll(b => b.Bill.PartyId == partyId);
    }

    /// <summary>
    /// How a purchase moves what the store owes its supplier: a bill adds, a return or debit note
    /// takes away; an order or a cancelled document does nothing.
    /// </summary>
    public static int Sign(GetPurchase bill) =>
        bill.Status == StatusEnum.Cancelled ? 0 : bill.PurchaseType switch
        {
            PurchaseTypeEnum.PurchaseInvoice => 1,
            PurchaseTypeEnum.PurchaseReturn or PurchaseTypeEnum.DebitNote => -1,
            _ => 0,
        };

    /// <summary>What the purchase still leaves owing (less for a return not yet refunded).</summary>
    public static decimal Outstanding(GetPurchase bill) => Sign(bill) * (bill.GrandTotal - bill.PaidAmount);

    /// <summary>What is still to be paid on one bill: less what was paid and what returns against it took off.</summary>
    public static decimal Due(GetPurchase bill) => Math.Max(0, bill.GrandTotal - bill.PaidAmount - bill.ReturnNoteTotal);

    /// <summary>What the store owes one supplier over all its purchases.</summary>
    public decimal OutstandingFor(Guid partyId) => ForParty(partyId).Sum(Outstanding);
}
