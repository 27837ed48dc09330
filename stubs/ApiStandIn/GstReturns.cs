// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// GSTR-1 and GSTR-3B of a store for a period, computed as plain sums of its stored tax invoices,
// credit notes and purchases (the API server's own return rules are not here): a buyer with a GSTIN
// is B2B, any other B2C; the tax heads are those each document was totalled with (CGST and SGST in
// halves within the store's state, IGST when its place of supply is another state).
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn;

public static class GstReturns
{
    /// <summary>An inter-state B2C invoice above this value is listed on its own (Table 5A).</summary>
    public const decimal B2CLargeLimit = 100000m;

    /// <summary>One line of a tax invoice or credit note with its taxable value and tax heads.</summary>
    private sealed record Line(GetSales Sale, AddSalesDetail Detail, decimal Taxable, decimal Cgst, decimal Sgst, decimal Igst)
    {
        public decimal Tax => Cgst + Sgst + Igst;
    }

    public static bool Registered(GetSales sale) => GSTHelper.IsB2BParty(Gstin(sale));

    private static string? Gstin(GetSales sale) => sale.Party?.GSTIN ?? sale.PartyGSTIN;

    private static bool InterState(GetSales sale) => sale.SupplyType == "InterState";

    private static bool Large(GetSales sale) => InterState(sale) && sale.GrandTotal > B2CLargeLimit;

    /// <summary>The tax invoices and credit notes (not cancelled) dated in the period, line by line.</summary>
    private static List<Line> Lines(IEnumerable<GetSales> sales, DateTime from, DateTime to) =>
        sales.Where(s => Sales.Sign(s) != 0 && Endpoints.SalesEndpoints.InRange(s.InvoiceDate, from, to))
            .SelectMany(sale => (sale.SalesDetails ?? []).Select(detail =>
            {
                var tax = detail.GetTaxAmount(sale.AdditionalDiscount);
                var taxable = detail.GetSubtotalAfterDiscount() * (1m - sale.AdditionalDiscount / 100m);
                return InterState(sale)
                    ? new Line(sale, detail, taxable, 0, 0, tax)
                    : new Line(sale, detail, taxable, tax / 2, tax / 2, 0);
            }))
            .ToList();

    /// <summary>"Dec 2026" for a range within one month, else both dates.</summary>
    public static string Period(DateTime from, DateTime to) =>
        from.Year == to.Year && from.Month == to.Month ? from.ToString("MMM yyyy") : $"{from:dd MMM yyyy} – {to:dd MMM yyyy}";

    public static Gstr1Report Gstr1(Store? shop, IReadOnlyList<GetSales> sales, DateTime from, DateTime to)
    {
        var lines = Lines(sales, from, to);
        var invoices = lines.Where(l => l.Sale.SalesType == SalesTypeEnum.TaxInvoice).ToList();
        var notes = lines.Where(l => l.Sale.SalesType == SalesTypeEnum.CreditNote).ToList();
        // Each invoice (or note) per tax rate, as the return's rows go.
        var invoiceRates = invoices.GroupBy(l => (l.Sale, l.Detail.TaxRate)).ToList();
        var b2c = invoiceRates.Where(g => !Registered(g.Key.Sale)).ToList();

        var report = new Gstr1Report
        {
            SellerGSTIN = shop?.GSTIN,
            SellerLegalName = shop?.StoreName,
            Period = Period(from, to),
            TotalTaxableValue = invoices.Sum(l => l.Taxable),
            TotalInvoices = invoices.Select(l => l.Sale).Distinct().Count(),
            TotalCGST = invoices.Sum(l => l.Cgst),
            TotalSGST = invoices.Sum(l => l.Sgst),
            TotalIGST = invoices.Sum(l => l.Igst),
            TotalTax = invoices.Sum(l => l.Tax),
            CreditNoteTaxableValue = notes.Sum(l => l.Taxable),
            CreditNoteTax = notes.Sum(l => l.Tax),
            CreditNoteCount = notes.Select(l => l.Sale).Distinct().Count(),
            B2BLines = invoiceRates.Where(g => Registered(g.Key.Sale)).Select(g => new Gstr1B2BLine
            {
                BuyerGSTIN = Gstin(g.Key.Sale), BuyerName = g.Key.Sale.Party?.Name, InvoiceNo = g.Key.Sale.InvoiceNo,
                InvoiceDate = BusinessClock.ToBusinessTime(g.Key.Sale.InvoiceDate).Date, PlaceOfSupply = g.Key.Sale.PlaceOfSupply,
                TaxRate = g.Key.TaxRate, TaxableValue = g.Sum(l => l.Taxable), CGSTAmount = g.Sum(l => l.Cgst),
                SGSTAmount = g.Sum(l => l.Sgst), IGSTAmount = g.Sum(l => l.Igst), InvoiceValue = g.Key.Sale.GrandTotal,
            }).ToList(),
            B2CLargeLines = b2c.Where(g => Large(g.Key.Sale)).Select(g => new Gstr1B2CLargeLine
            {
                InvoiceNo = g.Key.Sale.InvoiceNo, InvoiceDate = BusinessClock.ToBusinessTime(g.Key.Sale.InvoiceDate).Date,
                BuyerName = g.Key.Sale.Party?.Name, PlaceOfSupply = g.Key.Sale.PlaceOfSupply, TaxRate = g.Key.TaxRate,
                TaxableValue = g.Sum(l => l.Taxable), IGSTAmount = g.Sum(l => l.Igst), InvoiceValue = g.Key.Sale.GrandTotal,
            }).ToList(),
            B2CSmallLines = b2c.Where(g => !Large(g.Key.Sale))
                .GroupBy(g => (g.Key.Sale.PlaceOfSupply, g.Key.TaxRate))
                .Select(place => new Gstr1B2CSmallLine
                {
                    PlaceOfSupply = place.Key.PlaceOfSupply, TaxRate = place.Key.TaxRate,
                    TaxableValue = place.Sum(g => g.Sum(l => l.Taxable)), CGSTAmount = place.Sum(g => g.Sum(l => l.Cgst)),
                    SGSTAmount = place.Sum(g => g.Sum(l => l.Sgst)), IGSTAmount = place.Sum(g => g.Sum(l => l.Igst)),
                    InvoiceCount = place.Count(),
                }).ToList(),
            CreditNoteLines = notes.GroupBy(l => (l.Sale, l.Detail.TaxRate)).Select(g => new Gstr1CreditNoteLine
            {
                NoteNo = g.Key.Sale.InvoiceNo, NoteDate = BusinessClock.ToBusinessTime(g.Key.Sale.InvoiceDate).Date,
                BuyerName = g.Key.Sale.Party?.Name,
                OriginalInvoiceNo = sales.FirstOrDefault(s => s.Id == g.Key.Sale.LinkedInvoiceId)?.InvoiceNo,
                IsRegisteredBuyer = Registered(g.Key.Sale), TaxRate = g.Key.TaxRate, TaxableValue = g.Sum(l => l.Taxable),
                CGSTAmount = g.Sum(l => l.Cgst), SGSTAmount = g.Sum(l => l.Sgst), IGSTAmount = g.Sum(l => l.Igst),
                NoteValue = g.Key.Sale.GrandTotal,
            }).ToList(),
            // Net of credit notes: a note's lines count against the invoices'.
            HsnLines = lines.GroupBy(l => (l.Detail.HSNCode ?? "", Uqc: l.Detail.EntryUnit?.ToString() ?? "", l.Detail.TaxRate))
                .Select(g => new Gstr1HsnLine
                {
                    HSNCode = g.Key.Item1, Description = g.First().Detail.ProductName, UQC = g.Key.Uqc, TaxRate = g.Key.TaxRate,
                    TotalQuantity = g.Sum(l => Sales.Sign(l.Sale) * l.Detail.BaseQuantity()),
                    TotalValue = g.Sum(l => Sales.Sign(l.Sale) * (l.Taxable + l.Tax)),
                    TaxableValue = g.Sum(l => Sales.Sign(l.Sale) * l.Taxable),
                    CGSTAmount = g.Sum(l => Sales.Sign(l.Sale) * l.Cgst),
                    SGSTAmount = g.Sum(l => Sales.Sign(l.Sale) * l.Sgst),
                    IGSTAmount = g.Sum(l => Sales.Sign(l.Sale) * l.Igst),
                }).ToList(),
            // Every number issued in the period, the cancelled ones too.
            DocumentLines = sales.Where(s => s.SalesType != SalesTypeEnum.Proforma
                    && Endpoints.SalesEndpoints.InRange(s.InvoiceDate, from, to))
                .GroupBy(s => s.SalesType)
                .Select(g => new Gstr1DocumentLine
                {
                    NatureOfDocument = g.Key == SalesTypeEnum.CreditNote ? "Credit Note" : "Invoices for outward supply",
                    SerialFrom = g.Select(s => s.InvoiceNo).Min(StringComparer.Ordinal),
                    SerialTo = g.Select(s => s.InvoiceNo).Max(StringComparer.Ordinal),
                    TotalNumber = g.Count(), Cancelled = g.Count(s => s.Status == StatusEnum.Cancelled),
                    NetIssued = g.Count(s => s.Status != StatusEnum.Cancelled),
                }).ToList(),
        };
        report.NetTaxableValue = report.TotalTaxableValue - report.CreditNoteTaxableValue;
        report.NetTax = report.TotalTax - report.CreditNoteTax;
        return report;
    }

    /// <summary>
    /// Outward supplies net of the credit notes; input tax credit from the purchase bills less their
    /// returns and debit notes; each head set off against its own credit, the surplus carried forward.
    /// </summary>
    public static Gstr3bReport Gstr3b(IReadOnlyList<GetSales> sales, IReadOnlyList<GetPurchase> bills, DateTime from, DateTime to)
    {
        var lines = Lines(sales, from, to);
        var notes = lines.Where(l => l.Sale.SalesType == SalesTypeEnum.CreditNote).ToList();
        var inward = bills.Where(b => PurchaseBills.Sign(b) != 0 && Endpoints.SalesEndpoints.InRange(b.InvoiceDate, from, to)).ToList();
        var report = new Gstr3bReport
        {
            OutwardTaxableValue = lines.Sum(l => Sales.Sign(l.Sale) * l.Taxable),
            OutwardCGST = lines.Sum(l => Sales.Sign(l.Sale) * l.Cgst),
            OutwardSGST = lines.Sum(l => Sales.Sign(l.Sale) * l.Sgst),
            OutwardIGST = lines.Sum(l => Sales.Sign(l.Sale) * l.Igst),
            OutwardInvoiceCount = lines.Where(l => Sales.Sign(l.Sale) > 0).Select(l => l.Sale).Distinct().Count(),
            CreditNoteCount = notes.Select(l => l.Sale).Distinct().Count(),
            CreditNoteTaxableValue = notes.Sum(l => l.Taxable),
            CreditNoteTax = notes.Sum(l => l.Tax),
            InterStateUnregisteredTaxableValue = lines
                .Where(l => Sales.Sign(l.Sale) > 0 && InterState(l.Sale) && !Registered(l.Sale)).Sum(l => l.Taxable),
            ItcCGST = inward.Sum(b => PurchaseBills.Sign(b) * b.TotalCGST),
            ItcSGST = inward.Sum(b => PurchaseBills.Sign(b) * b.TotalSGST),
            ItcIGST = inward.Sum(b => PurchaseBills.Sign(b) * b.TotalIGST),
            InwardInvoiceCount = inward.Count(b => PurchaseBills.Sign(b) > 0),
        };
        report.OutwardTotalTax = report.OutwardCGST + report.OutwardSGST + report.OutwardIGST;
        report.ItcTotal = report.ItcCGST + report.ItcSGST + report.ItcIGST;
        report.NetCGSTPayable = Math.Max(0, report.OutwardCGST - report.ItcCGST);
        report.NetSGSTPayable = Math.Max(0, report.OutwardSGST - report.ItcSGST);
        report.NetIGSTPayable = Math.Max(0, report.OutwardIGST - report.ItcIGST);
        report.NetTaxPayable = report.NetCGSTPayable + report.NetSGSTPayable + report.NetIGSTPayable;
        report.UnutilisedCGSTCredit = Math.Max(0, report.ItcCGST - report.OutwardCGST);
        report.UnutilisedSGSTCredit = Math.Max(0, report.ItcSGST - report.OutwardSGST);
        report.UnutilisedIGSTCredit = Math.Max(0, report.ItcIGST - report.OutwardIGST);
        return report;
    }
}
