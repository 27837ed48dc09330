/*
 * Checks the shared report filter on its own. Each named period is set and read back as a from/to
 * pair, where a current period ends at the last tick of today and a past one ends at the tick
 * before the next period begins; an empty name clears both bounds. A custom range keeps the bounds
 * it is given, a missing bound is filled only when the Custom period is applied, and each set call
 * raises OnChanged.
 */
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.Tests.Reports;

/// <summary>The shared report period: each named period's dates, a custom range and the change event.</summary>
public class ReportFilterServiceTests
{
    [Fact]
    public void Each_period_runs_from_its_first_day_to_the_end_of_its_last_and_all_periods_is_unbounded()
    {
        var filters = new ReportFilterService();
        var today = BusinessClock.Today;
        var lastMonth = today.AddMonths(-1);
        // The last tick of today is midnight tomorrow less one tick, the end that ThisMonth and
        // ThisYear both use.
        var endOfToday = today.AddDays(1).AddTicks(-1);
        (DateTime?, DateTime?) Range(string period) { filters.SetPeriod(period); return (filters.FromDate, filters.ToDate); }

        Assert.Equal((new DateTime(today.Year, today.Month, 1), endOfToday), Range("ThisMonth"));
        Assert.Equal((new DateTime(lastMonth.Year, lastMonth.Month, 1),
            new DateTime(today.Year, today.Month, 1).AddTicks(-1)), Range("LastMonth"));
        Assert.Equal((new DateTime(today.Year, 1, 1), endOfToday), Range("ThisYear"));
        // LastYear ends one tick before the first of January of this year, which is the tick
        // before ThisYear starts.
        Assert.Equal((new DateTime(today.Year - 1, 1, 1), new DateTime(today.Year, 1, 1).AddTicks(-1)), Range("LastYear"));
        // An empty period name leaves the filter with no bounds at all.
        Assert.Equal(((DateTime?)null, (DateTime?)null), Range(""));
    }

    [Fact]
    public void A_custom_range_keeps_its_bounds_fills_a_missing_one_and_tells_the_listeners()
    {
        var filters = new ReportFilterService();
        var changes = 0;
        filters.OnChanged += () => changes++;
        var today = BusinessClock.Today;

        filters.SetCustomRange(new DateTime(2026, 1, 5), null);
        Assert.Equal(("Custom", new DateTime(2026, 1, 5), (DateTime?)null), (filters.Period, filters.FromDate, filters.ToDate));
        filters.SetPeriod("Custom");
        // Applying Custom fills the missing end with the end of today, and the given start of 5
        // January 2026 stays as it was.
        Assert.Equal((new DateTime(2026, 1, 5), today.AddDays(1).AddTicks(-1)), (filters.FromDate, filters.ToDate));
        filters.SetPeriod("Custom");
        // One change for the custom range and one for each SetPeriod makes three; the second
        // SetPeriod repeats Custom and still counts.
        Assert.Equal(3, changes);

        filters.SetCustomRange(null, null);
        filters.SetPeriod("Custom");
        // With both bounds missing, Custom starts 30 days before today.
        Assert.Equal(today.AddDays(-30), filters.FromDate);
    }
}
