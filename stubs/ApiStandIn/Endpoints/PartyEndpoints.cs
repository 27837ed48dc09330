// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Customers and suppliers: list, detail, add, edit, delete, the import template and bulk import,
// and the aging and statement computed from the party's stored sales, purchases and payments.
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class PartyEndpoints
{
    /// <summary>The import sheet's columns, in the template's order.</summary>
    private static readonly string[] ImportHeaders =
        ["Name", "Type", "Country Code", "Mobile", "Email", "Address", "GSTIN", "PAN", "State Code", "Credit Limit"];

    public static void Map(IEndpointRouteBuilder app)
    {
        var party = app.MapGroup("api/party");

        // PagedResult<List<GetParty>>: the store's parties by name, of one type (its name or
        // number) and matching the search (the list sends "search", the global search "searchTerm")
        // in name, mobile or email.
        party.MapGet("ViewPartiesList", (int? page, int? size, string? search, string? searchTerm, string? type,
            HttpContext context, Users users, Parties parties) =>
        {
            var text = (search ?? searchTerm)?.Trim();
            Party.TypeEnum? wanted = Enum.TryParse<Party.TypeEnum>(type, true, out var parsed) ? parsed : null;
            var list = parties.All(StoreId(context, users))
                .Where(p => wanted is null || p.Type == wanted)
                .Where(p => string.IsNullOrEmpty(text)
                    || (p.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (p.Mobile?.Contains(text) ?? false)
                    || (p.Email?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false))
                .ToList();
            return Api.Ok(Paging.Page(list, page, size));
        });

        party.MapGet("ViewPartyDetail/{id:guid}", (Guid id, HttpContext context, Users users, Parties parties) =>
            parties.Find(StoreId(context, users), id) is { } found ? Api.Ok(found) : Api.NotFound("Party not found."));

        party.MapPost("AddParty", (CreateParty body, HttpContext context, Users users, Parties parties) =>
            string.IsNullOrWhiteSpace(body.Name)
                ? NameMissing()
                : Api.Ok(parties.Add(StoreId(context, users), body), "Party created."));

        party.MapPut("EditParty", (UpdateParty body, HttpContext context, Users users, Parties parties) =>
        {
            if (string.IsNullOrWhiteSpace(body.Name)) return NameMissing();
            return parties.Update(StoreId(context, users), body) is { } updated
                ? Api.Ok(updated, "Party updated.")
                : Api.NotFound("Party not found.");
        });

        party.MapDelete("DeleteParty/{id:guid}", (Guid id, HttpContext context, Users users, Parties parties) =>
            parties.Remove(StoreId(context, users), id) ? Api.Ok(null, "Party deleted.") : Api.NotFound("Party not found."));

        party.MapGet("ViewPartyAging/{id:guid}", (Guid id, HttpContext context, Users users, Parties parties,
            Sales sales, PurchaseBills bills) =>
        {
            if (parties.Find(StoreId(context, users), id) is not { } found) return Api.NotFound("Party not found.");
            var aging = new PartyAgingAnalysis();
            var today = BusinessClock.Today;
            foreach (var (date, owed) in OpenDocuments(found, sales, bills))
            {
                var days = (today - BusinessClock.ToBusinessTime(date).Date).Days;
                if (days <= 30) aging.Current0To30 += owed;
                else if (days <= 60) aging.Overdue31To60 += owed;
                else if (days <= 90) aging.Overdue61To90 += owed;
                else aging.Overdue90Plus += owed;
                aging.TotalOutstanding += owed;
            }
            return Api.Ok(aging);
        });

        party.MapGet("ViewPartyStatement/{id:guid}", (Guid id, DateTime fromDate, DateTime toDate,
            HttpContext context, Users users, Parties parties, Sales sales, PurchaseBills bills) =>
        {
            if (parties.Find(StoreId(context, users), id) is not { } found) return Api.NotFound("Party not found.");
            return Api.Ok(Statement(found, fromDate.Date, toDate.Date, sales, bills));
        });

        party.MapGet("GetImportTemplate", () =>
            Results.File(Xlsx.Template("Parties", ImportHeaders), Xlsx.ContentType, "PartyImportTemplate.xlsx"));

        // BulkImportResult: each valid row is stored; a refused row is reported by its row
        // number, field and message, and stored not at all.
        party.MapPost("BulkImportParties", (IFormFile? file, HttpContext context, Users users, Parties parties) =>
        {
            if (file is null || file.Length == 0) return Api.Fail("Choose an .xlsx file to upload.");
            List<XlsxRow> rows;
            try
            {
                using var stream = file.OpenReadStream();
                rows = Xlsx.ReadRows(stream);
            }
            catch (Exception)
            {
                return Api.Fail("The file is not a readable .xlsx workbook. Use the template.");
            }

            var storeId = StoreId(context, users);
            var result = new BulkImportResult { TotalRows = rows.Count };
            foreach (var row in rows)
            {
                var errors = new List<BulkImportError>();
                if (row["Name"].Length == 0)
                    errors.Add(new() { RowNumber = row.Number, Field = "Name", Message = "Name is required." });
                var type = Party.TypeEnum.Customer;
                if (row["Type"].Length > 0 && !(Enum.TryParse(row["Type"], true, out type) && Enum.IsDefined(type)))
                    errors.Add(new() { RowNumber = row.Number, Field = "Type", Message = "Type must be Customer or Supplier." });
                var creditLimit = 0m;
                if (row["Credit Limit"].Length > 0 && !decimal.TryParse(row["Credit Limit"], out creditLimit))
                    errors.Add(new() { RowNumber = row.Number, Field = "Credit Limit", Message = "Credit Limit must be a number." });

                if (errors.Count > 0)
                {
                    result.Errors.AddRange(errors);
                    result.FailureCount++;
                    continue;
                }
                parties.Add(storeId, new CreateParty
                {
                    Name = row["Name"],
                    Type = type,
                    CountryCode = row["Country Code"].Length > 0 ? row["Country Code"] : "+91",
                    Mobile = row["Mobile"],
                    Email = row["Email"],
                    Address = row["Address"],
                    GSTIN = row["GSTIN"],
                    PAN = row["PAN"],
                    StateCode = row["State Code"],
                    CreditLimit = creditLimit,
                    BankDetails = new BankDetails(),
                });
                result.SuccessCount++;
            }
            return Api.Ok(result, $"{result.SuccessCount} of {result.TotalRows} rows imported.");
        }).DisableAntiforgery();
    }

    private static Guid StoreId(HttpContext context, Users users) => users.Current(context.User)!.StoreId;

    private static IResult NameMissing() =>
        Api.Invalid(new() { ["Name"] = ["Name is required"] });

    /// <summary>
    /// One entry of a party's account: a positive amount raises what the party owes (a customer)
    /// or is owed (a supplier), a negative one lowers it.
    /// </summary>
    private sealed record Entry(DateTime Date, string? Reference, string Description, decimal Amount);

    /// <summary>A customer's sales and their payments, or a supplier's purchases and theirs, by date.</summary>
    private static List<Entry> Entries(GetParty party, Sales sales, PurchaseBills bills)
    {
        var entries = new List<Entry>();
        if (party.Type == Party.TypeEnum.Supplier)
        {
            foreach (var bill in bills.ForParty(party.Id))
            {
                var sign = PurchaseBills.Sign(bill);
                if (sign == 0) continue;
                entries.Add(new(bill.InvoiceDate, bill.InvoiceNo, sign > 0 ? "Purchase bill" : "Purchase return", sign * bill.GrandTotal));
                entries.AddRange(Payments(bill.PaymentHistory?.Select(p => (p.PaymentDate, p.Amount)), bill.InvoiceDate, bill.PaidAmount)
                    .Select(p => new Entry(p.Date, bill.InvoiceNo, sign > 0 ? "Payment made" : "Refund received", -sign * p.Amount)));
            }
        }
        else
        {
            foreach (var sale in sales.ForParty(party.Id))
            {
                var sign = Sales.Sign(sale);
                if (sign == 0) continue;
                entries.Add(new(sale.InvoiceDate, sale.InvoiceNo, sign > 0 ? "Tax invoice" : "Credit note", sign * sale.GrandTotal));
                entries.AddRange(Payments(sale.PaymentHistory?.Select(p => (p.PaymentDate, p.Amount)), sale.InvoiceDate, sale.PaidAmount)
                    .Select(p => new Entry(p.Date, sale.InvoiceNo, sign > 0 ? "Payment received" : "Refund paid", -sign * p.Amount)));
            }
        }
        return entries.OrderBy(e => e.Date).ToList();
    }

    /// <summary>The document's payments; without a payment history, its paid amount on its own date.</summary>
    private static IEnumerable<(DateTime Date, decimal Amount)> Payments(
        IEnumerable<(DateTime Date, decimal Amount)>? history, DateTime documentDate, decimal paidAmount)
    {
        var payments = history?.ToList() ?? [];
        if (payments.Count == 0 && paidAmount != 0) payments.Add((documentDate, paidAmount));
        return payments;
    }

    /// <summary>The invoice (customer) or bill (supplier) date and what is still owed, of each open one.</summary>
    private static IEnumerable<(DateTime Date, decimal Owed)> OpenDocuments(GetParty party, Sales sales, PurchaseBills bills) =>
        party.Type == Party.TypeEnum.Supplier
            ? bills.ForParty(party.Id).Where(b => PurchaseBills.Sign(b) > 0 && PurchaseBills.Due(b) > 0)
                .Select(b => (b.InvoiceDate, PurchaseBills.Due(b)))
            : sales.ForParty(party.Id).Where(s => Sales.Sign(s) > 0 && Sales.Outstanding(s) > 0)
                .Select(s => (s.InvoiceDate, Sales.Outstanding(s)));

    /// <summary>
    /// The statement from..to (business days, both included): the balance of the earlier entries,
    /// each entry in the range with the running balance, and the closing balance. For a customer
    /// what raises the balance is a debit; for a supplier it is a credit.
    /// </summary>
    internal static PartyStatement Statement(GetParty party, DateTime fromDate, DateTime toDate, Sales sales, PurchaseBills bills)
    {
        var isSupplier = party.Type == Party.TypeEnum.Supplier;
        var statement = new PartyStatement { PartyId = party.Id, PartyName = party.Name, FromDate = fromDate, ToDate = toDate };
        var balance = 0m;
        foreach (var entry in Entries(party, sales, bills))
        {
            var when = BusinessClock.ToBusinessTime(entry.Date);
            var day = when.Date;
            if (day > toDate) break;
            balance += entry.Amount;
            if (day < fromDate)
            {
                statement.OpeningBalance = balance;
                continue;
            }
            var raises = Math.Max(entry.Amount, 0);
            var lowers = Math.Max(-entry.Amount, 0);
            var line = new StatementTransaction
            {
                Date = when,
                Reference = entry.Reference,
                Description = entry.Description,
                Debit = isSupplier ? lowers : raises,
                Credit = isSupplier ? raises : lowers,
                Balance = balance,
            };
            statement.TotalDebits += line.Debit;
            statement.TotalCredits += line.Credit;
            statement.Transactions.Add(line);
        }
        statement.ClosingBalance = balance;
        return statement;
    }
}
