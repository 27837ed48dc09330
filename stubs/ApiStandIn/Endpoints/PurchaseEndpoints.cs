// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The purchase documents (orders, bills, returns, debit notes) of the signed-in user's store: add,
// edit and cancel with their lines, batches and payments; lists, summary and payment history are
// computed from what is stored. A confirmed bill brings its lines into stock (a typed new item
// first becomes a product), a return takes them out, a cancel or an edit undoes the move. The GST
// split is a plain one: CGST and SGST in halves within the store's state, IGST otherwise.
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class PurchaseEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var purchase = app.MapGroup("api/purchase");

        // PagedResult<List<GetPurchase>>, newest first, of one party when partyId is given, of one
        // type (its name or number) when purchaseType is given, matching the search in number,
        // supplier name or mobile, dated in the range when given.
        purchase.MapGet("ViewPurchaseList", (int? page, int? size, Guid? partyId, string? purchaseType, string? searchTerm,
            string? paymentStatus, DateTime? fromDate, DateTime? toDate, Guid? storeId, HttpContext context, Users users,
            PurchaseBills store) =>
        {
            var text = searchTerm?.Trim();
            PurchaseTypeEnum? type = Enum.TryParse<PurchaseTypeEnum>(purchaseType, true, out var parsed) ? parsed : null;
            PaymentStatus? status = Enum.TryParse<PaymentStatus>(paymentStatus, true, out var paid) ? paid : null;
            var list = store.All(storeId ?? users.Current(context.User)!.StoreId)
                .Where(b => partyId is null || b.PartyId == partyId)
                .Where(b => type is null || b.PurchaseType == type)
                .Where(b => status is null || b.PaymentStatus == status)
                .Where(b => string.IsNullOrEmpty(text)
                    || (b.InvoiceNo?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (b.Party?.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (b.Party?.Mobile?.Contains(text) ?? false))
                .Where(b => SalesEndpoints.InRange(b.InvoiceDate, fromDate, toDate))
                .ToList();
            return Api.Ok(Paging.Page(list, page, size));
        });

        // PurchaseSummary of the bills dated in the range (either end may be left open); its
        // TotalOutstanding is what the store owes its suppliers.
        purchase.MapGet("ViewPurchaseSummary", (DateTime? fromDate, DateTime? toDate, Guid? partyId,
            HttpContext context, Users users, PurchaseBills store) =>
        {
            var bills = store.All(users.Current(context.User)!.StoreId)
                .Where(b => PurchaseBills.Sign(b) > 0 && (partyId is null || b.PartyId == partyId))
                .Where(b => SalesEndpoints.InRange(b.InvoiceDate, fromDate, toDate))
                .ToList();
            return Api.Ok(new PurchaseSummary
            {
                TotalPurchases = bills.Sum(b => b.GrandTotal),
                TotalPaid = bills.Sum(b => b.PaidAmount),
                TotalOutstanding = bills.Sum(PurchaseBills.Due),
                TotalBills = bills.Count,
                PaidBills = bills.Count(b => PurchaseBills.Due(b) <= 0),
                PendingBills = bills.Count(b => PurchaseBills.Due(b) > 0),
                AverageBillValue = bills.Count == 0 ? 0 : bills.Average(b => b.GrandTotal),
            });
        });

        purchase.MapGet("ViewPurchaseDetail/{id:guid}", (Guid id, HttpContext context, Users users, PurchaseBills store) =>
            store.Find(users.Current(context.User)!.StoreId, id) is { } bill
                ? Api.Ok(bill)
                : Api.NotFound("Purchase not found."));

        purchase.MapPost("AddPurchase", (AddPurchase? body, HttpContext context, Users users, PurchaseBills store,
            Parties parties, Products products, Sequences sequences, Stores stores) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            if (Refusal(body, null, storeId, store, parties) is { } refused) return refused;
            var bill = Build(body!, storeId, parties, products, stores);
            bill.InvoiceNo = sequences.Take(storeId, SequenceFor(bill.PurchaseType));
            store.Add(storeId, bill);
            ApplyToLinked(storeId, bill, store, +1);
            MoveStock(storeId, bill, products, +1, null);
            return Api.Ok(bill, "Purchase saved.");
        });

        // An edit undoes the stored document's stock move and return credit and applies the new one;
        // the number and creation date stay.
        purchase.MapPut("UpdatePurchase/{id:guid}", (Guid id, AddPurchase? body, HttpContext context, Users users,
            PurchaseBills store, Parties parties, Products products, Stores stores) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            if (store.Find(storeId, id) is not { } old) return Api.NotFound("Purchase not found.");
            if (old.Status == StatusEnum.Cancelled) return Api.Fail("A cancelled purchase cannot be edited.");
            if (Refusal(body, old, storeId, store, parties) is { } refused) return refused;
            MoveStock(storeId, old, products, -1, "Purchase Edit");
            ApplyToLinked(storeId, old, store, -1);
            var bill = Build(body!, storeId, parties, products, stores);
            bill.Id = old.Id;
            bill.InvoiceNo = old.InvoiceNo;
            bill.CreatedDate = old.CreatedDate;
            bill.ModifiedDate = DateTime.UtcNow;
            bill.ReturnNoteTotal = old.ReturnNoteTotal;
            bill.PaymentStatus = StatusOf(bill);
            store.Replace(storeId, bill);
            ApplyToLinked(storeId, bill, store, +1);
            MoveStock(storeId, bill, products, +1, null);
            return Api.Ok(bill, "Purchase updated.");
        });

        purchase.MapPost("CancelPurchase/{id:guid}", (Guid id, CancelPurchaseRequest? body, HttpContext context,
            Users users, PurchaseBills store, Products products) =>
        {
            var storeId = users.Current(context.User)!.StoreId;
            if (store.Find(storeId, id) is not { } bill) return Api.NotFound("Purchase not found.");
            if (string.IsNullOrWhiteSpace(body?.Reason))
                return Api.Invalid(new() { ["Reason"] = ["Cancellation reason is required"] });
            if (bill.Status == StatusEnum.Cancelled) return Api.Fail("The purchase is already cancelled.");
            MoveStock(storeId, bill, products, -1, "Purchase Cancelled");
            ApplyToLinked(storeId, bill, store, -1);
            bill.Status = StatusEnum.Cancelled;
            bill.CancelReason = body.Reason.Trim();
            bill.ModifiedDate = DateTime.UtcNow;
            return Api.Ok(bill, "Purchase cancelled.");
        });

        // The selling unit of an item may change until it has been sold in it.
        app.MapGet("api/Purchase/CheckSellingUnitEditable/{id:guid}", (Guid id, HttpContext context, Users users,
            Products products) =>
            products.Find(users.Current(context.User)!.StoreId, id) is { } product
                ? Api.Ok(!product.History.Any(h => h.TransactionType.StartsWith("Sale", StringComparison.Ordinal)))
                : Api.NotFound("Item not found."));

        purchase.MapGet("ViewPaymentHistory/{id:guid}", (Guid id, HttpContext context, Users users, PurchaseBills store) =>
            store.Find(users.Current(context.User)!.StoreId, id) is { } bill
                ? Api.Ok(bill.PaymentHistory.OrderBy(p => p.PaymentDate).ToList())
                : Api.NotFound("Purchase not found."));

        // One payment on a confirmed bill, no larger than what is still due on it.
        purchase.MapPost("AddPayment", (AddNewPayment? body, HttpContext context, Users users, PurchaseBills store) =>
        {
            if (body is null || body.Amount <= 0)
                return Api.Invalid(new() { ["Amount"] = ["Amount must be greater than 0"] });
            if (store.Find(users.Current(context.User)!.StoreId, body.PurchaseId) is not { } bill)
                return Api.NotFound("Purchase not found.");
            if (bill.Status != StatusEnum.Confirmed || bill.PurchaseType != PurchaseTypeEnum.PurchaseInvoice)
                return Api.Fail($"{bill.InvoiceNo}: payments cannot be recorded on this document.");
            var due = PurchaseBills.Due(bill);
            if (body.Amount > due)
                return Api.Fail($"The payment is more than the {due:0.00} due on {bill.InvoiceNo}.");
            var payment = new PurchasePaymentHistoryDTO
            {
                Id = Guid.NewGuid(),
                Amount = body.Amount,
                PaymentDate = body.PaymentDate,
                PaymentType = PaymentType.OUT,
                PaymentMode = body.PaymentMode,
                Note = body.Note,
            };
            bill.PaymentHistory.Add(payment);
            bill.PaidAmount += payment.Amount;
            bill.PaymentStatus = StatusOf(bill);
            return Api.Ok(payment, "Payment recorded.");
        });
    }

    /// <summary>Why the document cannot be saved, or null.</summary>
    private static IResult? Refusal(AddPurchase? body, GetPurchase? old, Guid storeId, PurchaseBills store, Parties parties)
    {
        if (body is null) return Api.Fail("The purchase is empty.");
        if (body.PartyId == Guid.Empty
            ? string.IsNullOrWhiteSpace(body.PartyName) && string.IsNullOrWhiteSpace(body.PartyMobile)
            : parties.Find(storeId, body.PartyId) is null)
            return Api.Invalid(new() { ["PartyId"] = ["Select a supplier"] });
        if (body.PurchaseDetails is null
            || !body.PurchaseDetails.Any(d => d.ProductId != Guid.Empty || !string.IsNullOrWhiteSpace(d.ProductName)))
            return Api.Invalid(new() { ["PurchaseDetails"] = ["At least one product must be added"] });
        if (body.PurchaseDetails.Any(d => d.Quantity <= 0))
            return Api.Invalid(new() { ["Quantity"] = ["Quantity must be greater than zero"] });
        var paid = body.TotalPaid();
        if (paid > body.FinalTotal())
            return Api.Fail("The payment is more than the document's total.");
        if (body.PurchaseType is PurchaseTypeEnum.PurchaseReturn or PurchaseTypeEnum.DebitNote)
        {
            if (body.LinkedPurchaseId is not { } linkedId || store.Find(storeId, linkedId) is not { } linked)
                return Api.Fail("Choose the original bill of the return.");
            // Only the part of the return above what the bill still owes can be refunded, and never
            // more than was paid on it (as the form caps it). On an edit the return's own credit
            // on the bill is set aside first.
            var ownCredit = old?.LinkedPurchaseId == linkedId ? old.GrandTotal : 0;
            var due = Math.Max(0, linked.GrandTotal - linked.PaidAmount - (linked.ReturnNoteTotal - ownCredit));
            var refundable = Math.Min(linked.PaidAmount, Math.Max(0, body.FinalTotal() - due));
            if (paid > refundable)
                return Api.Fail($"The refund can be at most {refundable:0.00}.");
        }
        return null;
    }

    /// <summary>The stored document for <paramref name="body"/>: totals, GST, party, store and new items made products.</summary>
    private static GetPurchase Build(AddPurchase body, Guid storeId, Parties parties, Products products, Stores stores)
    {
        var party = body.PartyId != Guid.Empty
            ? parties.Find(storeId, body.PartyId)!
            : parties.Add(storeId, new CreateParty
            {
                Type = Party.TypeEnum.Supplier,
                Name = string.IsNullOrWhiteSpace(body.PartyName) ? body.PartyMobile!.Trim() : body.PartyName.Trim(),
                Mobile = body.PartyMobile?.Trim(),
            });
        var shop = stores.Find(storeId);
        var lines = body.PurchaseDetails.Where(d => d.ProductId != Guid.Empty || !string.IsNullOrWhiteSpace(d.ProductName)).ToList();
        if (body.Status == StatusEnum.Confirmed && body.PurchaseType != PurchaseTypeEnum.PurchaseOrder)
            foreach (var line in lines.Where(d => d.ProductId == Guid.Empty))
                line.ProductId = NewProduct(storeId, line, products).Id;
        foreach (var line in lines.Where(d => d.ProductId != Guid.Empty && d.NewItem is not null))
            SetUnits(storeId, line, products);
        body.PurchaseDetails = lines;

        var payments = (body.PaymentHistory ?? []).Where(p => p.Amount > 0).ToList();
        foreach (var payment in payments) payment.Id ??= Guid.NewGuid();
        body.PaymentHistory = payments;
        var sellerState = GSTHelper.ResolveSellerStateCode(shop?.StateCode, null, shop?.GSTIN);
        var supplyState = body.PlaceOfSupply.Split('-')[0].Trim();
        var interState = supplyState.Length > 0 && sellerState.Length > 0 && supplyState != sellerState;
        var tax = body.CalculateTotalTax();

        var bill = new GetPurchase
        {
            PurchaseType = body.PurchaseType,
            InvoiceDate = body.InvoiceDate,
            Notes = body.Notes,
            PlaceOfSupply = body.PlaceOfSupply,
            AdditionalDiscount = body.AdditionalDiscount,
            ApplyRoundOff = body.ApplyRoundOff,
            LinkedPurchaseId = body.LinkedPurchaseId,
            Status = body.Status,
            PartyId = party.Id,
            Party = new PartyData
            {
                Name = party.Name, Email = party.Email, CountryCode = party.CountryCode, Mobile = party.Mobile,
                GSTIN = party.GSTIN, Address = party.Address, CreditLimit = party.CreditLimit, Balance = party.Balance,
            },
            PartyGSTIN = party.GSTIN ?? "",
            Store = new StoreData { StoreName = shop?.StoreName, Id = storeId.ToString() },
            StoreGSTIN = shop?.GSTIN ?? "",
            StoreDrugLicenseNo = shop?.DrugLicenseNo ?? "",
            SupplyType = interState ? "Inter-State" : "Intra-State",
            ItemTotal = body.Subtotal(),
            ItemDiscountTotal = body.ItemDiscounts(),
            TotalTax = tax,
            TotalIGST = interState ? tax : 0,
            TotalCGST = interState ? 0 : tax / 2,
            TotalSGST = interState ? 0 : tax / 2,
            RoundOff = body.CalculateRoundOff(),
            GrandTotal = body.FinalTotal(),
            PaidAmount = body.TotalPaid(),
            PaymentHistory = payments,
            PurchaseDetails = lines.Select(d => Line(d, body.AdditionalDiscount, interState, storeId, products)).ToList(),
        };
        bill.PaymentStatus = StatusOf(bill);
        if (bill.PurchaseType is PurchaseTypeEnum.PurchaseReturn or PurchaseTypeEnum.DebitNote
            && bill.LinkedPurchaseId is not null)
            bill.AdjustedToBalance = bill.GrandTotal - bill.PaidAmount;
        return bill;
    }

    private static GetPurchaseDetail Line(AddPurchaseDetail d, decimal additionalDiscount, bool interState,
        Guid storeId, Products products)
    {
        var product = products.Find(storeId, d.ProductId);
        var tax = d.GetTaxAmount(additionalDiscount);
        var taxable = d.GetSubtotalAfterDiscount() * (1m - additionalDiscount / 100m);
        return new GetPurchaseDetail
        {
            ProductId = d.ProductId,
            ProductName = product?.ProductName ?? d.ProductName,
            HSNCode = product?.HSNCode,
            NewItem = d.NewItem,
            EntryUnit = d.EntryUnit,
            Quantity = d.Quantity,
            ConversionToBase = d.ConversionToBase,
            UnitPrice = d.UnitPrice,
            TaxRate = d.TaxRate,
            DiscountPercentage = d.DiscountPercentage,
            Batches = d.Batches,
            BatchDisplay = d.BatchDisplay,
            TaxAmount = tax,
            LineTotal = d.GetLineTotal(additionalDiscount),
            TaxableAmount = taxable,
            AdditionalDiscountShare = d.GetSubtotalAfterDiscount() - taxable,
            IGSTRate = interState ? d.TaxRate : 0,
            CGSTRate = interState ? 0 : d.TaxRate / 2,
            SGSTRate = interState ? 0 : d.TaxRate / 2,
            IGSTAmount = interState ? tax : 0,
            CGSTAmount = interState ? 0 : tax / 2,
            SGSTAmount = interState ? 0 : tax / 2,
        };
    }

    /// <summary>
    /// A typed line becomes an item: sold in its sold unit with the pack size as the bought unit's
    /// content when it has one, else in the bought unit; the line then stocks that many sold units.
    /// </summary>
    private static Product NewProduct(Guid storeId, AddPurchaseDetail line, Products products)
    {
        var setup = line.NewItem ?? new NewItemSetup();
        var bought = line.EntryUnit ?? UOMEnum.Pieces;
        var pack = setup.SoldUnit is { } sold && sold != bought && setup.PackSize > 0 ? setup.PackSize : 1m;
        line.ConversionToBase = pack;
        var product = new Product
        {
            StoreId = storeId,
            ProductName = line.ProductName.Trim(),
            UOM = (pack != 1 ? setup.SoldUnit!.Value : bought).ToString(),
            SecondaryUOM = pack != 1 ? bought.ToString() : null,
            SecondaryConversionFactor = pack != 1 ? pack : 0,
            PurchasePrice = line.UnitPrice / pack,
            PricePerUnit = setup.SellingPrice / pack,
            GSTPercentage = Enum.IsDefined(typeof(GSTEnum), (int)line.TaxRate) ? (GSTEnum)(int)line.TaxRate : GSTEnum.None,
            EnableBatchTracking = line.Batches?.Any(b => !string.IsNullOrWhiteSpace(b.BatchNo)) == true,
        };
        return products.Add(product);
    }

    /// <summary>An existing item's changed selling unit or new pack size, sent in its line's NewItem.</summary>
    private static void SetUnits(Guid storeId, AddPurchaseDetail line, Products products)
    {
        if (products.Find(storeId, line.ProductId) is not { } product || line.NewItem is not { } setup) return;
        if (setup.SoldUnit is { } sold && sold != default && sold != product.BaseUnit
            && !product.History.Any(h => h.TransactionType.StartsWith("Sale", StringComparison.Ordinal)))
            product.UOM = sold.ToString();
        if (setup.PackSize > 0 && line.EntryUnit is { } bought && bought != product.BaseUnit)
        {
            product.SecondaryUOM = bought.ToString();
            product.SecondaryConversionFactor = setup.PackSize;
        }
    }

    /// <summary>
    /// Moves stock for a confirmed bill (in) or return (out), <paramref name="direction"/> -1 undoing
    /// it; a line's batches come in as batches of the item.
    /// </summary>
    private static void MoveStock(Guid storeId, GetPurchase bill, Products products, int direction, string? undoneAs)
    {
        var sign = PurchaseBills.Sign(bill) * direction;
        if (bill.Status != StatusEnum.Confirmed || sign == 0) return;
        var type = undoneAs ?? (bill.PurchaseType == PurchaseTypeEnum.PurchaseInvoice ? "Purchase" : "Purchase Return");
        foreach (var line in bill.PurchaseDetails ?? [])
        {
            if (products.Find(storeId, line.ProductId) is not { } product) continue;
            var conversion = line.ConversionToBase <= 0 ? 1m : line.ConversionToBase;
            var batches = line.Batches?.Where(b => !string.IsNullOrWhiteSpace(b.BatchNo)).ToList() ?? [];
            if (batches.Count == 0 || product.IsService)
            {
                products.Move(storeId, product.Id, sign * line.BaseQuantity(), null, type, bill.InvoiceNo);
                continue;
            }
            foreach (var entry in batches)
            {
                var quantity = sign * entry.Quantity * conversion;
                var batch = product.Batches.FirstOrDefault(b =>
                    string.Equals(b.BatchNo, entry.BatchNo.Trim(), StringComparison.OrdinalIgnoreCase));
                if (quantity < 0)
                    products.Move(storeId, product.Id, quantity, batch?.Id, type, bill.InvoiceNo);
                else
                {
                    products.Receive(storeId, product.Id, entry.BatchNo, entry.ManufacturingDate, entry.ExpiryDate,
                        quantity, line.UnitPrice / conversion, entry.SalePrice / conversion, type, bill.InvoiceNo);
                    product.EnableBatchTracking = true;
                }
            }
        }
    }

    /// <summary>
    /// A confirmed return adds its total to its bill's ReturnNoteTotal, which settles the bill's
    /// status anew; <paramref name="direction"/> -1 takes it off.
    /// </summary>
    private static void ApplyToLinked(Guid storeId, GetPurchase bill, PurchaseBills store, int direction)
    {
        if (bill.Status != StatusEnum.Confirmed || PurchaseBills.Sign(bill) >= 0
            || bill.LinkedPurchaseId is not { } linkedId || store.Find(storeId, linkedId) is not { } linked) return;
        linked.ReturnNoteTotal += direction * bill.GrandTotal;
        linked.PaymentStatus = StatusOf(linked);
    }

    /// <summary>Paid once nothing is due (PurchaseBills.Due, returns taken off), else part paid or unpaid.</summary>
    private static PaymentStatus StatusOf(GetPurchase bill) =>
        PurchaseBills.Due(bill) <= 0 ? PaymentStatus.FullyPaid
        : bill.PaidAmount > 0 ? PaymentStatus.PartiallyPaid
        : PaymentStatus.Unpaid;

    private static SequenceType SequenceFor(PurchaseTypeEnum type) => type switch
    {
        PurchaseTypeEnum.PurchaseOrder => SequenceType.PurchaseOrder,
        PurchaseTypeEnum.PurchaseReturn => SequenceType.PurchaseReturn,
        PurchaseTypeEnum.DebitNote => SequenceType.DebitNote,
        _ => SequenceType.PurchaseInvoice,
    };
}
