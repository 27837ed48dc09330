namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A subscription plan that the store can buy.
/// </summary>
public class PlanResponseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public decimal Price { get; set; }
    public string BillingCycle { get; set; } = string.Empty;
    public int BillingCycleCount { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsPopular { get; set; }
    public List<PlanFeatureResponseDto> Features { get; set; } = new();
}

/// <summary>
/// A feature limit that a plan grants.
/// </summary>
public class PlanFeatureResponseDto
{
    public string DisplayName { get; set; } = string.Empty;
    public int? Limit { get; set; }
    public bool IsUnlimited { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// An add-on that raises one feature's limit.
/// </summary>
public class AddonDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int Quantity { get; set; }
    public string? ValidityText { get; set; }
    public decimal Price { get; set; }
    public int DisplayOrder { get; set; }
}

/// <summary>
/// The add-ons on offer for the feature whose limit was reached.
/// </summary>
public class GetAddonsResponse
{
    public List<AddonDto> AvailableAddons { get; set; } = new();
}

/// <summary>
/// Where the browser goes to pay for a purchase that was started.
/// </summary>
public class StartPurchaseResponseDto
{
    public string? PaymentUrl { get; set; }
}

/// <summary>
/// The store's subscription as the profile, the user list and the billing pages show it.
/// </summary>
public class SubscriptionDetailsResponse
{
    public string? PlanName { get; set; }
    public string? Status { get; set; }
    public int DaysRemaining { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public int ActiveLicenses { get; set; }
    public bool IsFreeOrTrial { get; set; }
    public Guid? CurrentPlanId { get; set; }
    public decimal CurrentPlanPrice { get; set; }

    /// <summary>A plan bought to start when the current one ends.</summary>
    public string? ScheduledPlanName { get; set; }
    public DateTime? ScheduledStartDate { get; set; }
    public decimal? ScheduledPlanPrice { get; set; }

    public List<RecentInvoiceDto>? RecentInvoices { get; set; }
}

/// <summary>
/// One invoice in the billing page's "Recent invoices".
/// </summary>
public class RecentInvoiceDto
{
    public string? InvoiceNumber { get; set; }
    public string? PlanName { get; set; }
    public decimal Amount { get; set; }
    public DateTime? IssuedAt { get; set; }
}

/// <summary>
/// Where a checkout stands: "pending", "completed" or "failed".
/// </summary>
public class PurchaseStatusResponseDto
{
    public string? Status { get; set; }
}
