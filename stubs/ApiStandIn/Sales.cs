// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The sales documents of each store (tax invoices, proformas, credit notes), kept in memory as the
// UI's GetSales with their lines and payments, with what each one leaves its customer owing. Totals
// follow the Domain's BaseSalesDto arithmetic and the payment status its Sales rules.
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

    public bool Remove(Guid storeId, Guid id)
    {
        lock (_sales) return _sales.RemoveAll(s => s.StoreId == storeId && s.Sale.Id == id) > 0;
    }

    /// <summary>The store's sale that holds the payment.</summary>
    public GetSales? FindByPayment(Guid storeId, Guid paymentId)
    {
        lock (_sales)
            return _sales.FirstOrDefault(s => s.StoreId == storeId
                && (s.Sale.PaymentHistory?.Any(p => p.Id == paymentId) ?? false)).Sale;
    }

    /// <summary>
    /// Fills the stored totals from the lines (BaseSalesDto's arithmetic): each line's tax and
    /// total, the invoice's item total, discounts, tax, round-off and grand total, and the tax split
    /// into CGST and SGST when the place of supply ("27-Maharashtra") is the store's own state (or
    /// either is unknown), else IGST. Then the payments settle it.
    /// </summary>
    public static void Total(GetSales sale, string? storeStateCode)
    {
        sale.SalesDetails ??= [];
        foreach (var line in sale.SalesDetails)
        {
            line.TaxAmount = line.GetTaxAmount(sale.AdditionalDiscount);
            line.LineTotal = line.GetLineTotal(sale.AdditionalDiscount);
        }
        sale.ItemTotal = sale.Subtotal();
        sale.ItemDiscountTotal = sale.ItemDiscounts();
        sale.TotalTax = sale.CalculateTotalTax();
        sale.RoundOff = sale.CalculateRoundOff();
        sale.GrandTotal = sale.FinalTotal();

        var supplyState = sale.PlaceOfSupply is { Length: >= 2 } place ? place[..2] : "";
        var interState = GSTHelper.IsKnownStateCode(supplyState) && GSTHelper.IsKnownStateCode(storeStateCode)
            && supplyState != storeStateCode;
        sale.SupplyType = interState ? "InterState" : "IntraState";
        sale.TotalIGST = interState ? sale.TotalTax : 0;
        sale.TotalCGST = interState ? 0 : Math.Round(sale.TotalTax / 2, 2);
        sale.TotalSGST = interState ? 0 : sale.TotalTax - sale.TotalCGST;
        Settle(sale);
    }

    /// <summary>
    /// Paid amount from the payments; payment status by the Domain's Sales.SetPaymentStatus (returns
    /// first, then payments; a credit note by what is refunded or adjusted).
    /// </summary>
    public static void Settle(GetSales sale)
    {
        sale.PaymentHistory ??= [];
        sale.PaidAmount = sale.TotalPaid();
        var rules = new MELNOVO.RetailManagement.Domain.Sales
        {
            SalesType = sale.SalesType,
            GrandTotal = sale.GrandTotal,
            PaidAmount = sale.PaidAmount,
            ReturnNoteTotal = sale.ReturnNoteTotal,
            AdjustedToBalance = sale.AdjustedToBalance,
        };
        rules.SetPaymentStatus();
        sale.PaymentStatus = rules.PaymentStatus;
    }
}
