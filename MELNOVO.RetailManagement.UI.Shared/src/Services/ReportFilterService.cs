/*
 * Keeps one report period and its derived FromDate/ToDate range. Named periods are turned into a
 * range based on BusinessClock.Today. A custom range is stored as given. Any change raises
 * OnChanged so listeners can reload. It starts with an empty Period, which falls to the default
 * case, so both dates begin as null.
 */
using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Scoped service that stores the currently-selected report period across navigation.
/// Date ranges are recalculated on <see cref="SetPeriod"/>.
/// Subscribers to <see cref="OnChanged"/> reload when the period changes.
/// </summary>
public class ReportFilterService
{
    public string Period { get; private set; } = string.Empty;
    public DateTime? FromDate { get; private set; }
    public DateTime? ToDate { get; private set; }

    public event Action? OnChanged;

    public ReportFilterService()
    {
        RecalculateDateRange();
    }

    /// <summary>
    /// Null is stored as empty, which clears both dates. The range is recalculated before OnChanged
    /// fires, so handlers see the new dates.
    /// </summary>
    public void SetPeriod(string period)
    {
        Period = period ?? string.Empty;
        RecalculateDateRange();
        OnChanged?.Invoke();
    }

    /// <summary>
    /// The dates are stored exactly as passed, including nulls. The range is not recalculated here.
    /// </summary>
    public void SetCustomRange(DateTime? from, DateTime? to)
    {
        Period = "Custom";
        FromDate = from;
        ToDate = to;
        OnChanged?.Invoke();
    }

    private void RecalculateDateRange()
    {
        var today = BusinessClock.Today;

        switch (Period)
        {
            case "ThisMonth":
                FromDate = new DateTime(today.Year, today.Month, 1);
                // Extending to one tick before the next midnight makes the range include the whole
                // of today.
                ToDate = today.AddDays(1).AddTicks(-1);
                break;
            case "LastMonth":
                // AddMonths handles the year change: in January this lands in December of the
                // previous year. DaysInMonth then gives that month's real last day.
                var lastMonth = today.AddMonths(-1);
                FromDate = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                ToDate = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month)).AddDays(1).AddTicks(-1);
                break;
            case "ThisYear":
                FromDate = new DateTime(today.Year, 1, 1);
                ToDate = today.AddDays(1).AddTicks(-1);
                break;
            case "LastYear":
                FromDate = new DateTime(today.Year - 1, 1, 1);
                ToDate = new DateTime(today.Year - 1, 12, 31).AddDays(1).AddTicks(-1);
                break;
            case "Custom":
                // Reached only through SetPeriod("Custom"). Dates already set are kept. Only
                // missing ends are filled, with the last 30 days up to the end of today.
                FromDate ??= today.AddDays(-30);
                ToDate ??= today.AddDays(1).AddTicks(-1);
                break;
            default:
                FromDate = null;
                ToDate = null;
                break;
        }
    }
}
