// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Whether the store is paid, and the one gate that turns business endpoints away while it is not.
namespace ApiStandIn;

/// <summary>
/// The store starts unpaid. Nothing in the stand-in marks it paid (no endpoint, setting, argument
/// or date): only a test's own call to <see cref="MarkPaid"/>, in the test's process.
/// </summary>
public sealed class Billing
{
    private volatile bool _paid;

    public bool IsPaid => _paid;

    public void MarkPaid() => _paid = true;

    /// <summary>
    /// Marks a checkout completed and with it the store paid: like <see cref="MarkPaid"/>, for a
    /// test's own call only; nothing in the stand-in calls it.
    /// </summary>
    public void MarkCompleted(Endpoints.Purchase purchase)
    {
        purchase.Completed = DateTime.UtcNow;
        MarkPaid();
    }
}

public static class SubscriptionGate
{
    /// <summary>APIService looks for this prefix in a 403 to tell expiry from a permission denial.</summary>
    public const string ExpiredMessage =
        "Your subscription has expired. Renew or upgrade your plan to keep using your shop.";

    /// <summary>
    /// Runs after sign-in (so an anonymous caller still gets 401 first). While the store is unpaid,
    /// every endpoint that is not marked <see cref="Api.Ungated{TBuilder}"/> answers 403.
    /// </summary>
    public static void UseSubscriptionGate(this WebApplication app) => app.Use(async (context, next) =>
    {
        var billing = context.RequestServices.GetRequiredService<Billing>();
        var ungated = context.GetEndpoint()?.Metadata.GetMetadata<UngatedMarker>() is not null;
        if (!billing.IsPaid && !ungated)
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            await context.Response.WriteAsJsonAsync(new
            {
                isSuccess = false,
                message = ExpiredMessage,
                detail = ExpiredMessage,
                data = (object?)null,
            });
            return;
        }
        await next(context);
    });
}
