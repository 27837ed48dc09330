// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The sales documents of each store (tax invoices, proformas, credit notes), kept in memory as the
// UI's GetSales, with what each one leaves its customer owing.
using MELNOVO.RetailManagement.Domain;

namespace ApiStandIn;

public sealed class Sales
{
    private readonly List<(Guid StoreId, GetSales Sale)> _sales = [];

    public GetSales Add(Guid storeId, GetSales sale)
    {
        if (sale.Id == Guid.Empty) sale.Id = Guid.NewGuid();
        sale.CreatedDate ??= DateTime.UtcNow;
        lock (_sales) _sales.Add((storeId, sale));
        return sale;
    }

    public GetSales? Find(Guid storeId, Guid id)
    {
        lock (_sales) return _sales.FirstOrDefault(s => s.StoreId == storeId && s.Sale.Id == id).Sale;
    }

    /// <summary>The store's sales, newest invoice date first.</summary>
    public IReadOnlyList<GetSales> All(Guid storeId)
    {
        lock (_sales)
            return _sales.Where(s => s.StoreId == storeId).Select(s => s.Sale)
                .OrderByDescending(s => s.InvoiceDate).ToList();
    }

    /// <summary>Every sale made to one party, newest invoice date first.</summary>
    public IReadOnlyList<GetSales> ForParty(Guid partyId)
    {
        lock (_sales)
            return _sales.Where(s => s.Sale.PartyId == partyId).Select(s => s.Sale)
                .OrderByDescending(s => s.InvoiceDate).ToList();
    }

    public int RemoveForParty(Guid partyId)
    {
        lock (_sales) return _sales.RemoveAll(s => s.Sale.PartyId == partyId);
    }

    /// <summary>
    /// How a sale moves what its customer owes: a tax invoice adds, a credit note takes away; a
    /// proforma or a cancelled document does nothing.
    /// </summary>
    public static int Sign(GetSales sale) =>
        sale.Status == StatusEnum.Cancelled ? 0 : sale.SalesType switch
        {
            SalesTypeEnum.TaxInvoice => 1,
            SalesTypeEnum.CreditNote => -1,
            _ => 0,
        };

    /// <summary>What the sale still leaves owing (less for a credit note not yet refunded).</summary>
    public static decimal Outstanding(GetSales sale) => Sign(sale) * (sale.GrandTotal - sale.PaidAmount);

    /// <summary>What one customer owes the store over all its sales.</summary>
    public decimal OutstandingFor(Guid partyId) => ForParty(partyId).Sum(Outstanding);
}
