// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The purchase lists and summary, computed from the stored purchases of the signed-in user's
// store (empty until purchases exist).
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class PurchaseEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var purchase = app.MapGroup("api/purchase");

        // PagedResult<List<GetPurchase>>, newest first, of one party when partyId is given.
        purchase.MapGet("ViewPurchaseList", (int? page, int? size, Guid? partyId, HttpContext context, Users users, PurchaseBills store) =>
        {
            var list = store.All(users.Current(context.User)!.StoreId)
                .Where(b => partyId is null || b.PartyId == partyId)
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
                TotalOutstanding = bills.Sum(PurchaseBills.Outstanding),
                TotalBills = bills.Count,
                PaidBills = bills.Count(b => PurchaseBills.Outstanding(b) <= 0),
                PendingBills = bills.Count(b => PurchaseBills.Outstanding(b) > 0),
                AverageBillValue = bills.Count == 0 ? 0 : bills.Average(b => b.GrandTotal),
            });
        });
    }
}
