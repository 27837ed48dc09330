// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Sales: the lists, summary and outstanding total, computed from the stored sales of the signed-in
// user's store (empty until sales exist); add, edit, cancel and delete of invoices, proformas and
// credit notes (numbered from the store's sequences, moving stock and batches); payments in; the
// bill profit (the taxable amount less the purchase cost of the goods); a party's credit-limit check;
// the invoice share link and its public data; send requests (recorded, nothing is sent).
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class SalesEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var sales = app.MapGroup("api/sales");

        // PagedResult<List<GetSales>>, newest first: of one party, matching the search (number, party
        // name or mobile), of one payment status (its name), with payments received, dated in range.
        sales.MapGet("ViewSalesList", (int? page, int? size, Guid? partyId, string? searchTerm, string? paymentStatus,
            bool? hasReceipts, DateTime? fromDate, DateTime? toDate, Guid? storeId, HttpContext context, Users users, Sales store) =>
        {
            var text = searchTerm?.Trim();
            PaymentStatus? status = Enum.TryParse<PaymentStatus>(paymentStatus, true, out var parsed) ? parsed : null;
            var list = store.All(storeId ?? users.Current(context.User)!.StoreId)
                .Where(s => partyId is null || s.PartyId == partyId)
                .Where(s => string.IsNullOrEmpty(text)
                    || (s.InvoiceNo?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (s.Party?.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (s.Party?.Mobile?.Contains(text) ?? false))
                .Where(s => status is null || s.PaymentStatus == status)
                .Where(s => hasReceipts != true || s.PaidAmount > 0)
                .Where(s => InRange(s.InvoiceDate, fromDate, toDate))
                .ToList();
            return Api.Ok(Paging.Page(list, page, size));
        });

        // What customers owe the store over all its sales.
        sales.MapGet("GetTotalOutstanding", (HttpContext context, Users users, Sales store) =>
            Api.Ok(store.All(users.Current(context.User)!.StoreId).Sum(Sales.Outstanding)));

        // SalesSummary of the tax invoices dated in the range (either end may be left open), with
        // their totals of today, this month and last month (business days, BusinessClock).
        sales.MapGet("ViewSalesSummary", (DateTime? fromDate, DateTime? toDate, Guid? partyId,
            HttpContext context, Users users, Sales store) =>
        {
            var today = BusinessClock.Today;
            var month = new DateTime(today.Year, today.Month, 1);
            var invoices = store.All(users.Current(context.User)!.StoreId)
                .Where(s => Sales.Sign(s) > 0 && (partyId is null || s.PartyId == partyId))
                .Where(s => InRange(s.InvoiceDate, fromDate, toDate))
                .ToList();
            return Api.Ok(new SalesSummary
            {
                TotalSales = invoices.Sum(s => s.GrandTotal),
                TotalPaid = invoices.Sum(s => s.PaidAmount),
                TotalOutstanding = invoices.Sum(Sales.Outstanding),
                TotalInvoices = invoices.Count,
                PaidInvoices = invoices.Count(s => Sales.Outstanding(s) <= 0),
                PendingInvoices = invoices.Count(s => Sales.Outstanding(s) > 0),
                AverageInvoiceValue = invoices.Count == 0 ? 0 : invoices.Average(s => s.GrandTotal),
                TodaySales = invoices.Where(s => InRange(s.InvoiceDate, today, today)).Sum(s => s.GrandTotal),
                ThisMonthSales = invoices.Where(s => InRange(s.InvoiceDate, month, month.AddMonths(1).AddDays(-1))).Sum(s => s.GrandTotal),
                LastMonthSales = invoices.Where(s => InRange(s.InvoiceDate, month.AddMonths(-1), month.AddDays(-1))).Sum(s => s.GrandTotal),
            });
        });

        sales.MapGet("ViewSalesDetail/{id:guid}", (Guid id, HttpContext context, Users users, Sales store) =>
            store.Find(users.Current(context.User)!.StoreId, id) is { } sale ? Api.Ok(sale) : SaleNotFound());

        sales.MapPost("AddSales", (AddSales body, HttpContext context, Users users, Stores stores, Sales store,
            Parties parties, Products products, Sequences sequences, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            if (Refusal(body, user.StoreId, store) is { } refused) return refused;
            var sale = new GetSales { Id = Guid.NewGuid() };
            Fill(sale, body, user.StoreId, stores, parties, products);
            sale.InvoiceNo = sequences.Take(user.StoreId, sale.SalesType switch
            {
                SalesTypeEnum.CreditNote => SequenceType.CreditNote,
                SalesTypeEnum.Proforma => SequenceType.ProformaInvoice,
                _ => SequenceType.SaleInvoice,
            });
            if (MoveStock(products, user.StoreId, sale, 1, null) is { } stockError) return Api.Fail(stockError);
            store.Add(user.StoreId, sale);
            Link(store, user.StoreId, sale, 1);
            audit.Record(user.StoreId, "Sales", sale.Id, user.Name, "Created", $"{TypeName(sale)} {sale.InvoiceNo}");
            return Api.Ok(sale, $"{TypeName(sale)} {sale.InvoiceNo} saved.");
        });

        // Replaces the document's lines, party, payments and notes; its number and type stay.
        sales.MapPut("EditSales/{id:guid}", (Guid id, AddSales body, HttpContext context, Users users, Stores stores,
            Sales store, Parties parties, Products products, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            if (store.Find(user.StoreId, id) is not { } sale) return SaleNotFound();
            if (sale.Status == StatusEnum.Cancelled) return Api.Fail("A cancelled invoice cannot be edited.");
            body.SalesType = sale.SalesType;
            if (Refusal(body, user.StoreId, store) is { } refused) return refused;
            var before = (Total: sale.GrandTotal, Party: sale.Party?.Name, Date: sale.InvoiceDate, Notes: sale.Notes,
                Items: sale.SalesDetails.Count, Paid: sale.PaidAmount);
            MoveStock(products, user.StoreId, sale, -1, "Sale Edited");
            Link(store, user.StoreId, sale, -1);
            Fill(sale, body, user.StoreId, stores, parties, products);
            MoveStock(products, user.StoreId, sale, 1, null);
            Link(store, user.StoreId, sale, 1);
            audit.Record(user.StoreId, "Sales", sale.Id, user.Name, "Updated", $"{TypeName(sale)} {sale.InvoiceNo}",
                Audit.Changes(
                    ("Party", before.Party, sale.Party?.Name),
                    ("Invoice date", before.Date.ToString("yyyy-MM-dd"), sale.InvoiceDate.ToString("yyyy-MM-dd")),
                    ("Items", before.Items.ToString(), sale.SalesDetails.Count.ToString()),
                    ("Grand total", before.Total.ToString("0.00"), sale.GrandTotal.ToString("0.00")),
                    ("Paid", before.Paid.ToString("0.00"), sale.PaidAmount.ToString("0.00")),
                    ("Notes", before.Notes, sale.Notes)));
            return Api.Ok(sale, $"{TypeName(sale)} {sale.InvoiceNo} updated.");
        });

        // Removes the document; the stock it moved goes back.
        sales.MapDelete("DeleteSales/{id:guid}", (Guid id, HttpContext context, Users users, Sales store,
            Products products, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            if (store.Find(user.StoreId, id) is not { } sale) return SaleNotFound();
            MoveStock(products, user.StoreId, sale, -1, "Sale Deleted");
            Link(store, user.StoreId, sale, -1);
            store.Remove(user.StoreId, id);
            audit.Record(user.StoreId, "Sales", sale.Id, user.Name, "Deleted", $"{TypeName(sale)} {sale.InvoiceNo}");
            return Api.Ok(null, $"{TypeName(sale)} {sale.InvoiceNo} deleted.");
        });

        // Voids a confirmed document that has no payment and no return against it (as the list
        // allows), by the Domain's Sales.Cancel rule; the stock it moved goes back.
        sales.MapPost("CancelSale/{id:guid}", (Guid id, CancelSalesRequest body, HttpContext context, Users users,
            Sales store, Products products, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            if (store.Find(user.StoreId, id) is not { } sale) return SaleNotFound();
            if (string.IsNullOrWhiteSpace(body.Reason))
                return Api.Invalid(new() { ["Reason"] = ["Cancellation reason is required"] });
            if (sale.PaidAmount > 0 || sale.ReturnNoteTotal > 0)
                return Api.Fail("This invoice has payments or returns against it. Delete the payments or the credit note first.");
            var rules = new MELNOVO.RetailManagement.Domain.Sales { Status = sale.Status };
            try { rules.Cancel(body.Reason.Trim(), user.Id); }
            catch (InvalidOperationException e) { return Api.Fail(e.Message); }
            MoveStock(products, user.StoreId, sale, -1, "Sale Cancelled");
            Link(store, user.StoreId, sale, -1);
            sale.Status = rules.Status;
            audit.Record(user.StoreId, "Sales", sale.Id, user.Name, "Cancelled", $"{TypeName(sale)} {sale.InvoiceNo}",
                Audit.Changes(("Reason", null, rules.CancelReason)));
            return Api.Ok(sale, $"{TypeName(sale)} {sale.InvoiceNo} cancelled.");
        });

        // A payment received on an invoice, or a refund paid on a credit note.
        sales.MapPost("AddPayment", (AddNewSalesPayment body, HttpContext context, Users users, Sales store, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            if (store.Find(user.StoreId, body.SalesId) is not { } sale) return SaleNotFound();
            if (body.Amount <= 0) return Api.Invalid(new() { ["Amount"] = ["Amount must be greater than 0"] });
            if (sale.Status == StatusEnum.Cancelled || sale.SalesType == SalesTypeEnum.Proforma)
                return Api.Fail("Payments cannot be recorded on this document.");
            var payment = new SalesPaymentHistoryDTO
            {
                Id = Guid.NewGuid(), Amount = body.Amount, PaymentDate = body.PaymentDate, PaymentMode = body.PaymentMode,
                PaymentType = body.PaymentType, Note = body.Note, BalanceUsed = body.BalanceUsed,
            };
            sale.PaymentHistory.Add(payment);
            Sales.Settle(sale);
            audit.Record(user.StoreId, "Sales", sale.Id, user.Name, "Payment added", $"{payment.Amount:0.00} {payment.PaymentMode}");
            return Api.Ok(payment, "Payment recorded.");
        });

        sales.MapGet("ViewPaymentHistory/{id:guid}", (Guid id, HttpContext context, Users users, Sales store) =>
            store.Find(users.Current(context.User)!.StoreId, id) is { } sale
                ? Api.Ok(sale.PaymentHistory.OrderByDescending(p => p.PaymentDate).ToList())
                : SaleNotFound());

        sales.MapDelete("DeletePayment/{paymentId:guid}", (Guid paymentId, HttpContext context, Users users, Sales store, Audit audit) =>
        {
            var user = users.Current(context.User)!;
            if (store.FindByPayment(user.StoreId, paymentId) is not { } sale) return Api.NotFound("Payment not found.");
            if (sale.ArePaymentsLocked)
                return Api.Fail("Locked: this invoice has a credit note / return. Adjust the credit note instead.");
            var payment = sale.PaymentHistory.First(p => p.Id == paymentId);
            sale.PaymentHistory.Remove(payment);
            Sales.Settle(sale);
            audit.Record(user.StoreId, "Sales", sale.Id, user.Name, "Payment deleted", $"{payment.Amount:0.00} {payment.PaymentMode}");
            return Api.Ok(true, "Payment deleted.");
        });

        // Profit on a tax invoice: its taxable amount less the purchase cost of its goods (the batch's
        // purchase price, else the item's), with the credit notes against it taken out. No expenses are
        // linked to bills in the stand-in.
        sales.MapGet("ViewBillProfit/{id:guid}", (Guid id, HttpContext context, Users users, Sales store, Products products) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            if (store.Find(storeId, id) is not { } sale) return SaleNotFound();
            if (sale.SalesType != SalesTypeEnum.TaxInvoice || sale.Status == StatusEnum.Cancelled)
                return Api.Ok(new BillProfit { Applicable = false });
            var returns = store.All(storeId)
                .Where(s => s.LinkedInvoiceId == sale.Id && s.SalesType == SalesTypeEnum.CreditNote && s.Status != StatusEnum.Cancelled)
                .ToList();
            int withoutCost = 0;
            decimal Cost(GetSales document) => document.SalesDetails.Sum(line =>
            {
                var product = products.Find(storeId, line.ProductId);
                var unitCost = product?.Batches.FirstOrDefault(b => b.Id == line.BatchId)?.PurchasePrice ?? product?.PurchasePrice ?? 0;
                if (unitCost == 0 && document == sale) withoutCost++;
                return unitCost * line.BaseQuantity();
            });
            var taxable = sale.TaxableAmount() - returns.Sum(r => r.TaxableAmount());
            var cost = Cost(sale) - returns.Sum(Cost);
            var profit = taxable - cost;
            return Api.Ok(new BillProfit
            {
                Applicable = true,
                TaxableAmount = taxable,
                CostOfGoods = cost,
                Profit = profit,
                MarginPercent = taxable == 0 ? 0 : Math.Round(profit / taxable * 100, 1),
                ReturnNotes = returns.Count,
                ItemsWithoutCost = withoutCost,
            });
        });

        // Recorded only: no mail, SMS or message is sent.
        sales.MapPost("SendInvoice/{id:guid}", (Guid id, SendInvoiceRequest body, HttpContext context, Users users,
            Sales store, InvoiceShares shares) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            if (store.Find(storeId, id) is null) return SaleNotFound();
            if (string.IsNullOrWhiteSpace(body.Recipient))
                return Api.Invalid(new() { ["Recipient"] = ["Recipient is required"] });
            shares.RecordSend(storeId, id, body);
            return Api.Ok(null, $"Invoice sent to {body.Recipient}.");
        });

        // Whether the party's dues with the requested amount stay within its credit limit (no limit:
        // always within).
        app.MapGet("api/party/CheckCreditLimit/{id:guid}", (Guid id, decimal? requestedAmount, HttpContext context,
            Users users, Parties parties) =>
        {
            if (parties.Find(users.Current(context.User)!.StoreId, id) is not { } party) return Api.NotFound("Party not found.");
            var owed = Math.Max(0, -party.Balance);
            var requested = requestedAmount ?? 0;
            return Api.Ok(new
            {
                party.CreditLimit,
                CurrentDue = owed,
                RequestedAmount = requested,
                party.AvailableCreditLimit,
                IsWithinLimit = party.CreditLimit <= 0 || owed + requested <= party.CreditLimit,
            });
        });

        var share = app.MapGroup("api/invoiceshare");

        // { url } (not wrapped) of the page that shows the document without sign-in, on the UI's own
        // origin (the request's Origin, else the first of CorsOrigins, else this server).
        share.MapGet("link/{id:guid}", (Guid id, bool? isPurchase, HttpContext context, Users users, Sales store,
            PurchaseBills bills, InvoiceShares shares, IConfiguration configuration) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            var found = isPurchase == true ? bills.Find(storeId, id) is not null : store.Find(storeId, id) is not null;
            if (!found) return SaleNotFound();
            var origin = context.Request.Headers.Origin.FirstOrDefault()
                ?? configuration.GetSection("CorsOrigins").Get<string[]>()?.FirstOrDefault()
                ?? $"{context.Request.Scheme}://{context.Request.Host}";
            return Results.Json(new { url = $"{origin.TrimEnd('/')}/invoice/view/{shares.Token(storeId, id, isPurchase == true)}" });
        });

        // The shared document for the customer who opens the link: no sign-in and no subscription
        // check. How it prints comes from the store's settings where it has them.
        share.MapGet("data/{token}", (string token, InvoiceShares shares, Stores stores, Sales store, PurchaseBills bills) =>
        {
            if (shares.Find(token) is not { } link) return Api.NotFound("This link is invalid or has expired.");
            var settings = stores.Find(link.StoreId)?.Settings;
            var data = new InvoicePublicData
            {
                SalesData = link.IsPurchase ? null : store.Find(link.StoreId, link.InvoiceId),
                PurchaseData = link.IsPurchase ? bills.Find(link.StoreId, link.InvoiceId) : null,
            };
            if (data.SalesData is null && data.PurchaseData is null) return Api.NotFound("This link is invalid or has expired.");
            if (settings?.GetValueOrDefault("InvoiceTemplate") is { Length: > 0 } template) data.Template = template;
            if (settings?.GetValueOrDefault("InvoiceColor") is { Length: > 0 } color) data.Color = color;
            if (settings?.GetValueOrDefault("InvoicePrintType") is { Length: > 0 } printType) data.PrintType = printType;
            return Api.Ok(data);
        }).AllowAnonymous().Ungated();

        app.MapGet("api/audit/History", (string? type, Guid id, HttpContext context, Users users, Audit audit) =>
            Api.Ok(audit.For(users.Current(context.User)!.StoreId, type ?? "", id)));
    }

    private static IResult SaleNotFound() => Api.NotFound("Sale not found.");

    private static string TypeName(GetSales sale) => sale.SalesType switch
    {
        SalesTypeEnum.CreditNote => "Credit note",
        SalesTypeEnum.Proforma => "Proforma invoice",
        _ => "Invoice",
    };

    /// <summary>Why a document cannot be saved as sent, or null.</summary>
    private static IResult? Refusal(AddSales body, Guid storeId, Sales store)
    {
        if (body.SalesDetails is not { Count: > 0 })
            return Api.Invalid(new() { ["SalesDetails"] = ["At least one product must be added"] });
        if (body.SalesDetails.Any(d => d.Quantity <= 0))
            return Api.Invalid(new() { ["Quantity"] = ["Quantity must be greater than zero"] });
        if (body.SalesType == SalesTypeEnum.CreditNote && body.LinkedInvoiceId is { } linked
            && store.Find(storeId, linked) is null)
            return Api.Fail("The original invoice was not found.");
        return null;
    }

    /// <summary>
    /// Copies what the form sent onto the stored document: the party (a typed new name or mobile
    /// becomes a new customer), the lines (named from their items), payments (each given an id),
    /// notes, and the totals.
    /// </summary>
    private static void Fill(GetSales sale, AddSales body, Guid storeId, Stores stores, Parties parties, Products products)
    {
        var party = body.PartyId != Guid.Empty ? parties.Find(storeId, body.PartyId) : null;
        if (party is null && (!string.IsNullOrWhiteSpace(body.PartyName) || !string.IsNullOrWhiteSpace(body.PartyMobile)))
            party = parties.Add(storeId, new CreateParty
            {
                Type = Party.TypeEnum.Customer,
                Name = string.IsNullOrWhiteSpace(body.PartyName) ? body.PartyMobile : body.PartyName,
                Mobile = body.PartyMobile,
            });
        var shop = stores.Find(storeId);
        sale.PartyId = party?.Id ?? Guid.Empty;
        sale.Party = party is null ? null : new PartyData
        {
            Name = party.Name, Email = party.Email, CountryCode = party.CountryCode, Mobile = party.Mobile,
            GSTIN = party.GSTIN, Address = party.Address, CreditLimit = party.CreditLimit,
        };
        sale.PartyGSTIN = party?.GSTIN ?? "";
        sale.Store = new StoreData { Id = storeId.ToString(), StoreName = shop?.StoreName };
        sale.StoreGSTIN = shop?.GSTIN ?? "";
        sale.StoreDrugLicenseNo = shop?.DrugLicenseNo ?? "";
        sale.SalesType = body.SalesType;
        sale.Status = StatusEnum.Confirmed;
        sale.LinkedInvoiceId = body.SalesType == SalesTypeEnum.CreditNote ? body.LinkedInvoiceId : null;
        sale.InvoiceDate = body.InvoiceDate;
        sale.Notes = body.Notes ?? "";
        sale.PlaceOfSupply = body.PlaceOfSupply ?? "";
        sale.AdditionalDiscount = body.AdditionalDiscount;
        sale.ApplyRoundOff = body.ApplyRoundOff;
        sale.SalesDetails = body.SalesDetails;
        foreach (var line in sale.SalesDetails)
            if (products.Find(storeId, line.ProductId) is { } product)
            {
                line.ProductName ??= product.ProductName;
                line.HSNCode ??= product.HSNCode;
            }
        sale.PaymentHistory = (body.PaymentHistory ?? []).Where(p => p.Amount > 0).ToList();
        foreach (var payment in sale.PaymentHistory.Where(p => p.Id == Guid.Empty)) payment.Id = Guid.NewGuid();
        sale.PaymentTransactions = body.PaymentTransactions ?? [];
        Sales.Total(sale, shop?.StateCode);
    }

    /// <summary>
    /// Moves the stock of the document's lines: a tax invoice takes it out, a credit note brings it
    /// back (into the line's batch where it names one); a proforma or a cancelled document moves
    /// nothing. <paramref name="direction"/> -1 undoes the document's move, recorded as
    /// <paramref name="undoneAs"/>.
    /// </summary>
    private static string? MoveStock(Products products, Guid storeId, GetSales sale, int direction, string? undoneAs)
    {
        var sign = Sales.Sign(sale) * -1 * direction;
        if (sign == 0) return null;
        var type = undoneAs ?? (sale.SalesType == SalesTypeEnum.CreditNote ? "Sale Return" : "Sale");
        foreach (var line in sale.SalesDetails.Where(l => l.ProductId != Guid.Empty))
            if (products.Move(storeId, line.ProductId, sign * line.BaseQuantity(), line.BatchId, type, sale.InvoiceNo) is { } error)
                return error;
        return null;
    }

    /// <summary>A credit note adds its total to (or, undone, takes it from) its invoice's returns.</summary>
    private static void Link(Sales store, Guid storeId, GetSales sale, int direction)
    {
        if (sale.SalesType != SalesTypeEnum.CreditNote || sale.Status == StatusEnum.Cancelled
            || sale.LinkedInvoiceId is not { } linked || store.Find(storeId, linked) is not { } invoice) return;
        invoice.ReturnNoteTotal = Math.Max(0, invoice.ReturnNoteTotal + direction * sale.GrandTotal);
        Sales.Settle(invoice);
    }

    /// <summary>Whether a stored (UTC) date falls on a business day from..to, both included.</summary>
    public static bool InRange(DateTime date, DateTime? fromDate, DateTime? toDate)
    {
        var day = BusinessClock.ToBusinessTime(date).Date;
        return (fromDate is null || day >= fromDate.Value.Date) && (toDate is null || day <= toDate.Value.Date);
    }
}
