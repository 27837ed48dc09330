// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Reports: GSTR-1 and GSTR-3B of the signed-in user's store for a period (GstReturns.cs), and the
// downloads of each report tab as .xlsx or PDF, holding the same rows as the tab's list, computed
// from the stored sales, purchases and payments with the client's filters.
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class ReportEndpoints
{
    private static readonly string[] DocumentHeaders = ["Date", "Number", "Party", "Type", "Status", "Amount"];
    private static readonly string[] StatementHeaders = ["Date", "Reference", "Description", "Debit", "Credit", "Balance"];
    private static readonly string[] ReturnHeaders = ["Table", "Description", "Taxable Value", "CGST", "SGST", "IGST"];

    public static void Map(IEndpointRouteBuilder app)
    {
        var reports = app.MapGroup("api/reports");

        reports.MapGet("ViewGSTR1", (DateTime fromDate, DateTime toDate, HttpContext context, Users users,
            Stores stores, Sales sales) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            return Api.Ok(GstReturns.Gstr1(stores.Find(storeId), sales.All(storeId), fromDate, toDate));
        });

        reports.MapGet("ViewGSTR3B", (DateTime fromDate, DateTime toDate, HttpContext context, Users users,
            Sales sales, PurchaseBills bills) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            return Api.Ok(GstReturns.Gstr3b(sales.All(storeId), bills.All(storeId), fromDate, toDate));
        });

        reports.MapGet("DownloadSalesReport", (string? format, DateTime? fromDate, DateTime? toDate, string? searchTerm,
            string? paymentStatus, HttpContext context, Users users, Sales sales) =>
            File(format, "Sales Report", Range(fromDate, toDate), DocumentHeaders,
                SaleRows(sales.All(users.Current(context.User)!.StoreId), fromDate, toDate, searchTerm, paymentStatus)));

        reports.MapGet("DownloadPurchaseReport", (string? format, DateTime? fromDate, DateTime? toDate, string? searchTerm,
            string? paymentStatus, HttpContext context, Users users, PurchaseBills bills) =>
            File(format, "Purchase Report", Range(fromDate, toDate), DocumentHeaders,
                PurchaseRows(bills.All(users.Current(context.User)!.StoreId), fromDate, toDate, searchTerm, paymentStatus)));

        // Sales and purchases together, newest first; transactionType is the Type column's text.
        reports.MapGet("DownloadAllTransactions", (string? format, DateTime? fromDate, DateTime? toDate, string? searchTerm,
            string? paymentStatus, string? transactionType, HttpContext context, Users users, Sales sales, PurchaseBills bills) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            var rows = SaleRows(sales.All(storeId), fromDate, toDate, searchTerm, paymentStatus)
                .Concat(PurchaseRows(bills.All(storeId), fromDate, toDate, searchTerm, paymentStatus))
                .Where(row => string.IsNullOrEmpty(transactionType) || (string?)row[3] == transactionType)
                .OrderByDescending(row => (DateTime)row[0]!)
                .ToList();
            return File(format, "All Transactions", Range(fromDate, toDate), DocumentHeaders, rows);
        });

        // The statement as ViewPartyStatement computes it, between its opening and closing balance.
        reports.MapGet("DownloadPartyStatement", (string? format, Guid partyId, DateTime fromDate, DateTime toDate,
            HttpContext context, Users users, Parties parties, Sales sales, PurchaseBills bills) =>
        {
            if (parties.Find(users.Current(context.User)!.StoreId, partyId) is not { } party)
                return Api.NotFound("Party not found.");
            var statement = PartyEndpoints.Statement(party, fromDate.Date, toDate.Date, sales, bills);
            List<IReadOnlyList<object?>> rows = [[statement.FromDate, null, "Opening balance", null, null, statement.OpeningBalance]];
            rows.AddRange(statement.Transactions.Select(t =>
                (IReadOnlyList<object?>)[t.Date, t.Reference, t.Description, t.Debit, t.Credit, t.Balance]));
            rows.Add([statement.ToDate, null, "Closing balance", statement.TotalDebits, statement.TotalCredits, statement.ClosingBalance]);
            return File(format, "Statement", $"{party.Name}, {Range(fromDate, toDate)}", StatementHeaders, rows);
        });

        reports.MapGet("DownloadGSTR1", (string? format, DateTime fromDate, DateTime toDate, HttpContext context,
            Users users, Stores stores, Sales sales) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            var report = GstReturns.Gstr1(stores.Find(storeId), sales.All(storeId), fromDate, toDate);
            return IsPdf(format)
                ? Results.File(Pdf.Table("GSTR-1", $"{report.SellerLegalName} {report.SellerGSTIN}, {report.Period}",
                    ReturnHeaders, Gstr1Rows(report)), Pdf.ContentType, "GSTR-1.pdf")
                : Results.File(Gstr1Workbook(report), Xlsx.ContentType, "GSTR-1.xlsx");
        });

        reports.MapGet("DownloadGSTR3B", (string? format, DateTime fromDate, DateTime toDate, HttpContext context,
            Users users, Stores stores, Sales sales, PurchaseBills bills) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            var report = GstReturns.Gstr3b(sales.All(storeId), bills.All(storeId), fromDate, toDate);
            List<IReadOnlyList<object?>> rows =
            [
                ["3.1(a)", "Outward taxable supplies, net of credit notes", report.OutwardTaxableValue,
                    report.OutwardCGST, report.OutwardSGST, report.OutwardIGST],
                ["3.1", $"Credit notes included above ({report.CreditNoteCount}), tax {report.CreditNoteTax:N2}",
                    report.CreditNoteTaxableValue, null, null, null],
                ["3.2", "Inter-state supplies to unregistered persons", report.InterStateUnregisteredTaxableValue, null, null, null],
                ["4(A)(5)", $"Input tax credit, {report.InwardInvoiceCount} purchase invoices", null,
                    report.ItcCGST, report.ItcSGST, report.ItcIGST],
                ["6.1", "Net tax payable", null, report.NetCGSTPayable, report.NetSGSTPayable, report.NetIGSTPayable],
                ["", "Surplus credit carried forward", null,
                    report.UnutilisedCGSTCredit, report.UnutilisedSGSTCredit, report.UnutilisedIGSTCredit],
            ];
            return File(format, "GSTR-3B", $"{stores.Find(storeId)?.StoreName}, {GstReturns.Period(fromDate, toDate)}",
                ReturnHeaders, rows);
        });
    }

    private static bool IsPdf(string? format) => string.Equals(format, "Pdf", StringComparison.OrdinalIgnoreCase);

    /// <summary>The rows as .xlsx, or PDF when asked; an empty body when there are none (the UI says so).</summary>
    private static IResult File(string? format, string name, string subtitle, string[] headers,
        List<IReadOnlyList<object?>> rows) =>
        rows.Count == 0 ? Results.Ok()
        : IsPdf(format) ? Results.File(Pdf.Table(name, subtitle, headers, rows), Pdf.ContentType, $"{name}.pdf")
        : Results.File(Xlsx.Table(name, headers, rows), Xlsx.ContentType, $"{name}.xlsx");

    private static string Range(DateTime? from, DateTime? to) =>
        from is null && to is null ? "All dates" : $"{from?.ToString("dd MMM yyyy") ?? "start"} – {to?.ToString("dd MMM yyyy") ?? "today"}";

    /// <summary>As the lists match a search: the number, the party's name or mobile.</summary>
    private static bool Matches(string? number, PartyData? party, string? searchTerm) =>
        string.IsNullOrWhiteSpace(searchTerm)
        || (number?.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase) ?? false)
        || (party?.Name?.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase) ?? false)
        || (party?.Mobile?.Contains(searchTerm.Trim()) ?? false);

    private static PaymentStatus? Status(string? paymentStatus) =>
        Enum.TryParse<PaymentStatus>(paymentStatus, true, out var parsed) ? parsed : null;

    private static List<IReadOnlyList<object?>> SaleRows(IEnumerable<GetSales> sales, DateTime? from, DateTime? to,
        string? searchTerm, string? paymentStatus) =>
        sales.Where(s => SalesEndpoints.InRange(s.InvoiceDate, from, to) && Matches(s.InvoiceNo, s.Party, searchTerm)
                && (Status(paymentStatus) is not { } status || s.PaymentStatus == status))
            .Select(s => (IReadOnlyList<object?>)
            [
                BusinessClock.ToBusinessTime(s.InvoiceDate).Date, s.InvoiceNo, s.Party?.Name,
                s.SalesType switch { SalesTypeEnum.CreditNote => "Credit Note", SalesTypeEnum.Proforma => "Proforma", _ => "Sale" },
                s.StatusLabel, s.GrandTotal,
            ])
            .ToList();

    private static List<IReadOnlyList<object?>> PurchaseRows(IEnumerable<GetPurchase> bills, DateTime? from, DateTime? to,
        string? searchTerm, string? paymentStatus) =>
        bills.Where(b => SalesEndpoints.InRange(b.InvoiceDate, from, to) && Matches(b.InvoiceNo, b.Party, searchTerm)
                && (Status(paymentStatus) is not { } status || b.PaymentStatus == status))
            .Select(b => (IReadOnlyList<object?>)
            [
                BusinessClock.ToBusinessTime(b.InvoiceDate).Date, b.InvoiceNo, b.Party?.Name,
                b.PurchaseType switch
                {
                    PurchaseTypeEnum.PurchaseReturn => "Purchase Return",
                    PurchaseTypeEnum.DebitNote => "Debit Note",
                    PurchaseTypeEnum.PurchaseOrder => "Purchase Order",
                    _ => "Purchase",
                },
                b.StatusLabel, b.GrandTotal,
            ])
            .ToList();

    /// <summary>The return's lines in one table, each under its table's number.</summary>
    private static List<IReadOnlyList<object?>> Gstr1Rows(Gstr1Report r) =>
    [
        .. r.B2BLines.Select(l => (IReadOnlyList<object?>)
            ["4A B2B", $"{l.InvoiceNo} {l.BuyerName} {l.BuyerGSTIN} @{l.TaxRate}%", l.TaxableValue, l.CGSTAmount, l.SGSTAmount, l.IGSTAmount]),
        .. r.B2CLargeLines.Select(l => (IReadOnlyList<object?>)
            ["5A B2C Large", $"{l.InvoiceNo} {l.PlaceOfSupply} @{l.TaxRate}%", l.TaxableValue, null, null, l.IGSTAmount]),
        .. r.B2CSmallLines.Select(l => (IReadOnlyList<object?>)
            ["7 B2C Others", $"{l.PlaceOfSupply} @{l.TaxRate}%, {l.InvoiceCount} invoices", l.TaxableValue, l.CGSTAmount, l.SGSTAmount, l.IGSTAmount]),
        .. r.CreditNoteLines.Select(l => (IReadOnlyList<object?>)
            [l.IsRegisteredBuyer ? "9B cdnr" : "9B cdnur", $"{l.NoteNo} {l.BuyerName} @{l.TaxRate}%", -l.TaxableValue, -l.CGSTAmount, -l.SGSTAmount, -l.IGSTAmount]),
        .. r.HsnLines.Select(l => (IReadOnlyList<object?>)
            ["12 HSN", $"{l.HSNCode} {l.Description} {l.TotalQuantity:0.###} {l.UQC} @{l.TaxRate}%", l.TaxableValue, l.CGSTAmount, l.SGSTAmount, l.IGSTAmount]),
        .. r.DocumentLines.Select(l => (IReadOnlyList<object?>)
            ["13 Documents", $"{l.NatureOfDocument} {l.SerialFrom} to {l.SerialTo}: {l.TotalNumber}, {l.Cancelled} cancelled", null, null, null, null]),
        ["Total", $"{r.TotalInvoices} invoices, {r.CreditNoteCount} credit notes, net", r.NetTaxableValue,
            r.TotalCGST - r.CreditNoteLines.Sum(l => l.CGSTAmount), r.TotalSGST - r.CreditNoteLines.Sum(l => l.SGSTAmount),
            r.TotalIGST - r.CreditNoteLines.Sum(l => l.IGSTAmount)],
    ];

    /// <summary>
    /// The return in the sheets of the GST offline utility (b2b, b2cl, b2cs, cdnr, cdnur, hsn, docs),
    /// after a first sheet of what this file leaves out.
    /// </summary>
    private static byte[] Gstr1Workbook(Gstr1Report r)
    {
        var sheets = new (string Name, string[] Headers, IEnumerable<IReadOnlyList<object?>> Rows)[]
        {
            ("b2b", ["GSTIN/UIN of Recipient", "Receiver Name", "Invoice Number", "Invoice date", "Invoice Value",
                "Place Of Supply", "Reverse Charge", "Invoice Type", "Rate", "Taxable Value"],
                r.B2BLines.Select(l => (IReadOnlyList<object?>)[l.BuyerGSTIN, l.BuyerName, l.InvoiceNo, l.InvoiceDate,
                    l.InvoiceValue, l.PlaceOfSupply, "N", "Regular B2B", l.TaxRate, l.TaxableValue])),
            ("b2cl", ["Invoice Number", "Invoice date", "Invoice Value", "Place Of Supply", "Rate", "Taxable Value"],
                r.B2CLargeLines.Select(l => (IReadOnlyList<object?>)[l.InvoiceNo, l.InvoiceDate, l.InvoiceValue,
                    l.PlaceOfSupply, l.TaxRate, l.TaxableValue])),
            ("b2cs", ["Type", "Place Of Supply", "Rate", "Taxable Value"],
                r.B2CSmallLines.Select(l => (IReadOnlyList<object?>)["OE", l.PlaceOfSupply, l.TaxRate, l.TaxableValue])),
            ("cdnr", ["Note Number", "Note Date", "Receiver Name", "Original Invoice", "Note Type", "Note Value", "Rate", "Taxable Value"],
                r.CreditNoteLines.Where(l => l.IsRegisteredBuyer).Select(l => (IReadOnlyList<object?>)[l.NoteNo, l.NoteDate,
                    l.BuyerName, l.OriginalInvoiceNo, "C", l.NoteValue, l.TaxRate, l.TaxableValue])),
            ("cdnur", ["Note Number", "Note Date", "Original Invoice", "Note Type", "Note Value", "Rate", "Taxable Value"],
                r.CreditNoteLines.Where(l => !l.IsRegisteredBuyer).Select(l => (IReadOnlyList<object?>)[l.NoteNo, l.NoteDate,
                    l.OriginalInvoiceNo, "C", l.NoteValue, l.TaxRate, l.TaxableValue])),
            ("hsn", ["HSN", "Description", "UQC", "Total Quantity", "Total Value", "Rate", "Taxable Value",
                "Integrated Tax Amount", "Central Tax Amount", "State/UT Tax Amount"],
                r.HsnLines.Select(l => (IReadOnlyList<object?>)[l.HSNCode, l.Description, l.UQC, l.TotalQuantity,
                    l.TotalValue, l.TaxRate, l.TaxableValue, l.IGSTAmount, l.CGSTAmount, l.SGSTAmount])),
            ("docs", ["Nature of Document", "Sr. No. From", "Sr. No. To", "Total Number", "Cancelled"],
                r.DocumentLines.Select(l => (IReadOnlyList<object?>)[l.NatureOfDocument, l.SerialFrom, l.SerialTo,
                    l.TotalNumber, l.Cancelled])),
        };
        List<IReadOnlyList<object?>> caveats =
        [
            [$"{r.SellerLegalName} {r.SellerGSTIN}, {r.Period}"],
            ["Zero-rated, nil-rated and exempt supplies are not separated out."],
            ["Exports, SEZ and reverse-charge supplies are not produced."],
            ["Check every sheet before importing it into the offline utility."],
        ];
        using var workbook = new ClosedXML.Excel.XLWorkbook(new MemoryStream(Xlsx.Table("Read me", ["Caveats"], caveats)));
        foreach (var (name, headers, rows) in sheets)
        {
            using var sheet = new ClosedXML.Excel.XLWorkbook(new MemoryStream(Xlsx.Table(name, headers, rows)));
            sheet.Worksheet(1).CopyTo(workbook, name);
        }
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }
}
