// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The sales lists, summary and outstanding total, computed from the stored sales of the signed-in
// user's store (empty until sales exist).
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn.Endpoints;

public static class SalesEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var sales = app.MapGroup("api/sales");

        // PagedResult<List<GetSales>>, newest first, of one party when partyId is given.
        sales.MapGet("ViewSalesList", (int? page, int? size, Guid? partyId, HttpContext context, Users users, Sales store) =>
        {
            var list = store.All(users.Current(context.User)!.StoreId)
                .Where(s => partyId is null || s.PartyId == partyId)
                .ToList();
            return Api.Ok(Paging.Page(list, page, size));
        });

        // What customers owe the store over all its sales.
        sales.MapGet("GetTotalOutstanding", (HttpContext context, Users users, Sales store) =>
            Api.Ok(store.All(users.Current(context.User)!.StoreId).Sum(Sales.Outstanding)));

        // SalesSummary of the tax invoices dated in the range (either end may be left open).
        sales.MapGet("ViewSalesSummary", (DateTime? fromDate, DateTime? toDate, Guid? partyId,
            HttpContext context, Users users, Sales store) =>
        {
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
            });
        });
    }

    /// <summary>Whether a stored (UTC) date falls on a business day from..to, both included.</summary>
    public static bool InRange(DateTime date, DateTime? fromDate, DateTime? toDate)
    {
        var day = BusinessClock.ToBusinessTime(date).Date;
        return (fromDate is null || day >= fromDate.Value.Date) && (toDate is null || day <= toDate.Value.Date);
    }
}
