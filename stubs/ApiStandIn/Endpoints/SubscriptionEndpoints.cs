// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Plans, add-ons and checkout, answered as for an unpaid store. The price list comes from
// appsettings.json ("Plans", "Addons"). No payment is ever taken: a checkout goes straight back to
// /purchase/return with its reference, and its status is "failed", never "completed".
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ApiStandIn.Endpoints;

public sealed class PlanFeature
{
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

public sealed record Purchase(string Reference, string Kind, Guid ItemId, int Quantity, Guid UserId, DateTime Started);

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
        // its access ended when it was made. A store that a test marked paid is "active".
        subscription.MapGet("GetSubscriptionDetails", (HttpContext context, Users users, Stores stores, Billing billing) =>
            Api.Ok(new
            {
                planName = (string?)null,
                status = billing.IsPaid ? "active" : "expired",
                daysRemaining = 0,
                expiryDate = billing.IsPaid ? null : StoreEndpoints.CurrentStore(context, users, stores)?.CreatedDate,
            }));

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

        // PurchaseStatusResponseDto { reference, status }: never "completed".
        purchase.MapGet("PurchaseStatus", (string? reference, Purchases purchases) =>
            purchases.Find(reference) is { } found
                ? Api.Ok(new { reference = found.Reference, status = "failed" }, NoPaymentMessage)
                : Api.Fail("No checkout has this reference."));

        purchase.Map("{**rest}", NotServed);
    }

    private static IResult Checkout(Purchase purchase) =>
        Api.Ok(new
        {
            paymentUrl = "/purchase/return?reference=" + Uri.EscapeDataString(purchase.Reference),
            reference = purchase.Reference,
        }, NoPaymentMessage);

    private static IResult NotServed(HttpContext context) =>
        Api.NotFound($"{context.Request.Method} {context.Request.Path} is not served by the stand-in.");
}
