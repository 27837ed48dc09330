namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// When a batch's expiry date counts as past or near. <c>today</c> is the caller's business date
/// (BusinessClock.Today); only the date parts are compared.
/// </summary>
public static class ExpiryRules
{
    /// <summary>The days ahead in which a batch "expires soon" (ExpiryHint prints the same 30).</summary>
    public const int SoonDays = 30;

    /// <summary>True when the date is before today; a batch without a date never expires.</summary>
    public static bool IsExpired(DateTime? date, DateTime today) =>
        date.HasValue && date.Value.Date < today.Date;

    /// <summary>True when the date is today or within the next <see cref="SoonDays"/> days.</summary>
    public static bool ExpiresSoon(DateTime? date, DateTime today) =>
        date.HasValue && !IsExpired(date, today) && date.Value.Date <= today.Date.AddDays(SoonDays);
}
