// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Plans, add-ons and checkout, answered as for an unpaid store. The price list comes from
// appsettings.json ("Plans", "Addons"). No payment is ever taken: a checkout goes straight back to
// /purchase/return with its reference, and its status is "failed", never "completed" (only a
// test's own call to Billing.MarkCompleted completes one). The billing history lists the
// checkouts as unpaid; an unpaid checkout has no invoice.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ApiStandIn.Endpoints;

public sealed class PlanFeature
{
    /// <summary>The limit's key, as the add-ons and the X-Feature-Limit-Reached header name it.</summary>
    public string? Key { get; set; }
    public string DisplayName { get; set; } = "";
    public int DisplayOrder { get; set; }
    public bool IsUnlimited { get; set; }
    public int? Limit { get; set; }
}

/// <summary>The UI's PlanResponseDto.</summary>
public sealed class Plan
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public decimal Price { get; set; }
    public string BillingCycle { get; set; } = "Monthly";
    public int BillingCycleCount { get; set; } = 1;
    public int DisplayOrder { get; set; }
    public bool IsPopular { get; set; }
    public List<PlanFeature> Features { get; set; } = [];
}

/// <summary>The UI's AddonDto, plus the feature key it is sold for.</summary>
public sealed class Addon
{
    public Guid Id { get; set; }
    public string FeatureKey { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public int Quantity { get; set; } = 1;
    public string? ValidityText { get; set; }
    public decimal Price { get; set; }
    public int DisplayOrder { get; set; }
}

public sealed class PriceList(IConfiguration configuration)
{
    public IReadOnlyList<Plan> Plans { get; } = configuration.GetSection("Plans").Get<List<Plan>>() ?? [];
    public IReadOnlyList<Addon> Addons { get; } = configuration.GetSection("Addons").Get<List<Addon>>() ?? [];
}

public sealed record Purchase(string Reference, string Kind, Guid ItemId, int Quantity, Guid UserId, DateTime Started)
{
    /// <summary>Set only by Billing.MarkCompleted, a test's own call.</summary>
    public DateTime? Completed { get; set; }
}

/// <summary>The checkouts started, by reference.</summary>
public sealed class Purchases
{
    private readonly ConcurrentDictionary<string, Purchase> _byReference = new();

    public Purchase Start(string kind, Guid itemId, int quantity, Guid userId)
    {
        var purchase = new Purchase("SP-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)),
            kind, itemId, quantity, userId, DateTime.UtcNow);
        _byReference[purchase.Reference] = purchase;
        return purchase;
    }

    public Purchase? Find(string? reference) =>
        reference is null ? null : _byReference.GetValueOrDefault(reference);

    public IReadOnlyList<Purchase> All => _byReference.Values.OrderByDescending(p => p.Started).ToList();
}

public sealed record AddonPurchaseRequest(Guid AddonId, int Quantity = 1);
public sealed record PlanPurchaseRequest(Guid PlanId);

public static class SubscriptionEndpoints
{
    private const string NoPaymentMessage =
        "The stand-in takes no payment: nothing was charged and the plan is unchanged.";

    public static void Map(IEndpointRouteBuilder app)
    {
        var subscription = app.MapGroup("api/subscription").Ungated();

        subscription.MapGet("GetAvailablePlans", (PriceList prices) =>
            Api.Ok(prices.Plans.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Price)));

        // GetAddonsResponse { featureKey, availableAddons: [AddonDto] }.
        subscription.MapGet("GetAddonsForFeature", (string? featureKey, PriceList prices) =>
            Api.Ok(new
            {
                featureKey,
                availableAddons = prices.Addons
                    .Where(a => string.Equals(a.FeatureKey, featureKey, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(a => a.DisplayOrder)
                    .ToList(),
            }));

        // SubscriptionDetailsResponse. An unpaid store never had a paid plan: no plan, "expired",
        // its access ended when it was made. A store that a test marked paid is "active", on the
        // plan of its last completed checkout if there is one.
        subscription.MapGet("GetSubscriptionDetails", (HttpContext context, Users users, Stores stores,
            Billing billing, PriceList prices, Purchases purchases) =>
        {
            var store = StoreEndpoints.CurrentStore(context, users, stores);
            var bought = Completed(purchases, users, store).ToList();
            var current = bought.Where(p => p.Kind == "plan").Select(p => (Purchase: p, Plan: prices.Plans.FirstOrDefault(x => x.Id == p.ItemId)))
                .FirstOrDefault(p => p.Plan is not null);
            var expiry = current.Plan is null ? (DateTime?)null : Ends(current.Purchase.Completed!.Value, current.Plan);
            return Api.Ok(new
            {
                planName = current.Plan?.Name,
                status = billing.IsPaid ? "active" : "expired",
                daysRemaining = expiry is null ? 0 : Math.Max(0, (int)(expiry.Value - DateTime.UtcNow).TotalDays),
                startDate = current.Purchase?.Completed,
                expiryDate = billing.IsPaid ? expiry : store?.CreatedDate,
                activeLicenses = users.All.Count(u => u.StoreId == store?.Id),
                isFreeOrTrial = false,
                currentPlanId = current.Plan?.Id,
                currentPlanPrice = current.Plan?.Price ?? 0,
                recentInvoices = bought.Select(p => new
                {
                    invoiceNumber = p.Reference,
                    planName = Name(p, prices),
                    amount = Amount(p, prices),
                    issuedAt = p.Completed,
                }),
            });
        });

        subscription.Map("{**rest}", NotServed);

        var purchase = app.MapGroup("api/inapppurchase").Ungated();

        // StartPurchaseResponseDto { paymentUrl, reference }: the UI navigates to paymentUrl.
        purchase.MapPost("PurchaseAddon", (AddonPurchaseRequest? body, HttpContext context,
            Users users, PriceList prices, Purchases purchases) =>
        {
            var user = users.Current(context.User);
            if (user is null) return Results.Unauthorized();
            var addon = prices.Addons.FirstOrDefault(a => a.Id == body?.AddonId);
            if (addon is null) return Api.Fail("That add-on is not on sale.");
            if (body!.Quantity < 1) return Api.Fail("The quantity must be at least 1.");
            return Checkout(purchases.Start("addon", addon.Id, body.Quantity, user.Id));
        });

        purchase.MapPost("RenewOrUpgrade", (PlanPurchaseRequest? body, HttpContext context,
            Users users, PriceList prices, Purchases purchases) =>
        {
            var user = users.Current(context.User);
            if (user is null) return Results.Unauthorized();
            var plan = prices.Plans.FirstOrDefault(p => p.Id == body?.PlanId);
            if (plan is null) return Api.Fail("That plan is not on sale.");
            return Checkout(purchases.Start("plan", plan.Id, 1, user.Id));
        });

        // PurchaseStatusResponseDto { reference, status }: "completed" only for a checkout that a
        // test completed by its own call.
        purchase.MapGet("PurchaseStatus", (string? reference, Purchases purchases) =>
            purchases.Find(reference) is { } found
                ? found.Completed is not null
                    ? Api.Ok(new { reference = found.Reference, status = "completed" })
                    : Api.Ok(new { reference = found.Reference, status = "failed" }, NoPaymentMessage)
                : Api.Fail("No checkout has this reference."));

        // BillingHistoryItemDto: the checkouts of the signed-in user's store, newest first.
        purchase.MapGet("GetBillingHistory", (HttpContext context, Users users, Stores stores,
            PriceList prices, Purchases purchases) =>
        {
            var store = StoreEndpoints.CurrentStore(context, users, stores);
            return Api.Ok(OfStore(purchases, users, store).Select(p => new
            {
                date = p.Started,
                type = p.Kind == "addon" ? "Add-on" : "Plan",
                description = Name(p, prices),
                periodText = p.Kind == "addon"
                    ? prices.Addons.FirstOrDefault(a => a.Id == p.ItemId)?.ValidityText
                    : prices.Plans.FirstOrDefault(x => x.Id == p.ItemId) is { } plan ? Period(plan) : null,
                amount = Amount(p, prices),
                isActive = p.Completed is not null,
                statusLabel = p.Completed is not null ? "Active" : "Unpaid",
                paymentReferenceId = p.Reference,
                canDownloadInvoice = p.Completed is not null,
            }));
        });

        // The invoice of a completed checkout as a PDF (Pdf.cs); an unpaid checkout has none.
        purchase.MapGet("DownloadInvoice", (string? reference, HttpContext context, Users users, Stores stores,
            PriceList prices, Purchases purchases) =>
        {
            var store = StoreEndpoints.CurrentStore(context, users, stores);
            var found = OfStore(purchases, users, store).FirstOrDefault(p => p.Reference == reference);
            if (found is null) return Api.NotFound("No checkout has this reference.");
            if (found.Completed is null) return Results.Bytes([], "application/pdf");
            return Results.Bytes(Pdf.Table($"Invoice {found.Reference}", $"paid {found.Completed:yyyy-MM-dd}",
                ["Item", "Amount"], [[Name(found, prices), Amount(found, prices)]]), Pdf.ContentType);
        });

        purchase.Map("{**rest}", NotServed);
    }

    private static IResult Checkout(Purchase purchase) =>
        Api.Ok(new
        {
            paymentUrl = "/purchase/return?reference=" + Uri.EscapeDataString(purchase.Reference),
            reference = purchase.Reference,
        }, NoPaymentMessage);

    /// <summary>
    /// The store's limit for a feature key: its current plan's limit plus the add-ons bought for
    /// it; null while no plan with that limit was bought.
    /// </summary>
    public static int? Limit(string featureKey, Store? store, Users users, PriceList prices, Purchases purchases)
    {
        var bought = Completed(purchases, users, store).ToList();
        var feature = bought.Where(p => p.Kind == "plan")
            .Select(p => prices.Plans.FirstOrDefault(x => x.Id == p.ItemId))
            .FirstOrDefault(plan => plan is not null)?.Features.FirstOrDefault(f => f.Key == featureKey);
        if (feature?.Limit is not { } limit || feature.IsUnlimited) return null;
        return limit + bought.Where(p => p.Kind == "addon")
            .Sum(p => prices.Addons.FirstOrDefault(a => a.Id == p.ItemId && a.FeatureKey == featureKey) is { } addon ? addon.Quantity * p.Quantity : 0);
    }

    private static IEnumerable<Purchase> OfStore(Purchases purchases, Users users, Store? store) =>
        purchases.All.Where(p => store is not null && users.Find(p.UserId)?.StoreId == store.Id);

    private static IEnumerable<Purchase> Completed(Purchases purchases, Users users, Store? store) =>
        OfStore(purchases, users, store).Where(p => p.Completed is not null).OrderByDescending(p => p.Completed);

    private static string? Name(Purchase purchase, PriceList prices) => purchase.Kind == "addon"
        ? prices.Addons.FirstOrDefault(a => a.Id == purchase.ItemId)?.Name
        : prices.Plans.FirstOrDefault(p => p.Id == purchase.ItemId)?.Name;

    private static decimal Amount(Purchase purchase, PriceList prices) => purchase.Kind == "addon"
        ? (prices.Addons.FirstOrDefault(a => a.Id == purchase.ItemId)?.Price ?? 0) * purchase.Quantity
        : prices.Plans.FirstOrDefault(p => p.Id == purchase.ItemId)?.Price ?? 0;

    private static DateTime Ends(DateTime start, Plan plan) => plan.BillingCycle == "Yearly"
        ? start.AddYears(plan.BillingCycleCount)
        : start.AddMonths(plan.BillingCycleCount);

    private static string Period(Plan plan) => plan.BillingCycle == "Yearly"
        ? (plan.BillingCycleCount == 1 ? "1 year" : $"{plan.BillingCycleCount} years")
        : (plan.BillingCycleCount == 1 ? "1 month" : $"{plan.BillingCycleCount} months");

    private static IResult NotServed(HttpContext context) =>
        Api.NotFound($"{context.Request.Method} {context.Request.Path} is not served by the stand-in.");
}
