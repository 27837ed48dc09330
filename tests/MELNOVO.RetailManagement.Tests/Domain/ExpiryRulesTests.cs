/*
 * Checks expiry rules against a fixed today. A missing date is neither expired nor expiring soon,
 * a date before today is expired, and today through 30 days ahead expires soon.
 */
using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.Tests.Domain;

public class ExpiryRulesTests
{
    [Theory]
    [InlineData(null, false, false)]
    [InlineData(-1, true, false)]
    [InlineData(0, false, true)]
    [InlineData(30, false, true)]
    [InlineData(31, false, false)]
    public void A_date_before_today_is_expired_and_one_within_30_days_expires_soon(int? daysAhead, bool expired, bool soon)
    {
        var today = new DateTime(2026, 3, 1);
        // The 18:00 time shows that only the calendar day counts: a date later today is not yet
        // expired.
        var date = daysAhead is { } days ? today.AddDays(days).AddHours(18) : (DateTime?)null;

        Assert.Equal(expired, ExpiryRules.IsExpired(date, today));
        Assert.Equal(soon, ExpiryRules.ExpiresSoon(date, today));
    }
}
