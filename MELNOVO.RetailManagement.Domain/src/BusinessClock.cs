namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// The store's operational calendar: the pharmacist runs the
/// store in India, and the DAY BOUNDARY is a BUSINESS rule — it decides which sales/expenses
/// count as "today" / "this month" and when the caregiver dashboards and sales+expenses
/// reports cut over. The host runs UTC in containers, so India time is resolved from the
/// tz database when present and otherwise computed as an EXACT FIXED OFFSET
/// (IST = UTC+5:30 year-round, no DST crossings to worry about).
///
/// DAY-KEY CONTRACT:
///  &gt; Every DB timestamp (BaseEntity CreatedAt/UpdatedAt, Invoice.InvoiceDate,
///  &gt; Payment.ReceivedOn, Expense.ExpenseDate, ToNotify.SendAt, …) stays UTC
///  &gt;  (Kind.Utc) — only DAY-BOUNDARY COMPARISONS shift to business days.
///  &gt;  A sale at IST 02:30 is recorded at UTC 21:00 the previous day; it counts as
///  &gt;  the next business day, and "this month" is an IST month.
///  &gt; This class makes 00:00 IST the clean machine boundary.
///
/// Pure-ish: <see cref="NowAt(DateTime)"/> takes the UTC instant explicitly so tests and
/// callers can pin time; only <see cref="Now"/> reads the system clock (it lives here
/// because Domain cannot depend on Application's IDateTimeService / Clean Arch direction —
/// IDateTimeService.CurrentBusinessDate is a thin adapter over this).
/// </summary>
public static class BusinessClock
{
    /// <summary>
    /// IANA id. A host that cannot resolve it lands in the fixed-offset fallback below.
    /// </summary>
    public const string TimeZoneId = "Asia/Kolkata";

    /// <summary>
    /// Resolves the "Asia/Kolkata" zone from the host's tz database, then falls back to the
    /// fixed +5:30 offset so day-key maths survives a host that cannot resolve it.
    /// </summary>
    private static TimeZoneInfo ResolveZone()
    {
        // Any failure to find or load the zone is caught, not just a missing id.
        try { return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId); }
        catch (Exception)
        {
            // 330 minutes is +5:30. Without transition rules, the offset is the same on every
            // date.
            return TimeZoneInfo.CreateCustomTimeZone("IST", TimeSpan.FromMinutes(330),
                "India Standard Time", "India Standard Time");                        // No usable tz database — fixed +5:30
        }
    }

    /// <summary>Now as India business time (Kind.Unspecified local-wall value).</summary>
    public static DateTime Now => NowAt(DateTime.UtcNow);

    /// <summary>The business date — the IST day the day-boundary comparisons run on.</summary>
    public static DateTime Today => Now.Date;

    /// <summary>Pinned "now" as India business time (Kind.Unspecified local-wall value) — for tests.</summary>
    public static DateTime NowAt(DateTime utcNow) => ToBusinessTime(utcNow);

    /// <summary>
    /// UTC (or any) instant → India business time, as a Kind.Unspecified value (matches the
    /// rest of the codebase, which stores and threads IST wall values WITHOUT changing Kind
    /// — PeriodStart/PeriodEnd in DashboardContracts, *ComparisonDto in ReportsContracts).
    /// Unspecified and Utc inputs are both treated as UTC instants (the DB's contract);
    /// Local input is honoured as such.
    /// </summary>
    public static DateTime ToBusinessTime(DateTime value)
    {
        // The Kind is normalised first; ConvertTimeFromUtc rejects Local input. Unspecified is
        // read as UTC, never as host-local time.
        var utc = value.Kind switch
        {
            DateTimeKind.Utc => value,
            DateTimeKind.Local => value.ToUniversalTime(),
            _ => DateTime.SpecifyKind(value, DateTimeKind.Utc), // Unspecified == UTC by contract (DB timestamps are *Utc)
        };
        // The result is marked Unspecified so later code cannot mistake an IST wall value for UTC
        // or host time. E.g. UTC 21:00 becomes 02:30 on the next date.
        return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(utc, Zone), DateTimeKind.Unspecified);
    }

    /// <summary>Nullable companion — null in, null out.</summary>
    public static DateTime? ToBusinessTime(DateTime? value) =>
        value.HasValue ? ToBusinessTime(value.Value) : null;

    /// <summary>
    /// The three IST period starts the caregiver-dashboard endpoints cut on, as UTC
    /// instants matching the Kind.Utc DB timestamps they are compared against (DB rows
    /// must stay UTC — the day boundary SHIFTS, the storage format does not).
    /// </summary>
    public static BusinessPeriods PeriodsAt(DateTime utcNow)
    {
        // The business date comes from the same conversion as ToBusinessTime, so both agree on
        // which day an instant falls in.
        var today = NowAt(utcNow).Date;                 // IST business date
        var monthStart = new DateTime(today.Year, today.Month, 1); // IST month start (Unspecified)
        // AddMonths(-1) on the 1st rolls January back to the previous year's December 1.
        return new BusinessPeriods(
            TimeZoneInfo.ConvertTimeToUtc(today, Zone),                          // IST midnight as a UTC instant
            TimeZoneInfo.ConvertTimeToUtc(monthStart, Zone),                     // IST month start, UTC instant
            TimeZoneInfo.ConvertTimeToUtc(monthStart.AddMonths(-1), Zone));      // Previous IST month start
    }

    /// <summary>Pinned periods for the current instant — thin wrapper over <see cref="PeriodsAt"/>.</summary>
    public static BusinessPeriods Periods() => PeriodsAt(DateTime.UtcNow);

    // India Standard Time has no DST (the IANA tzdb records +5:30 all year), so a cached
    // zone identity resolved once is a complete model of its offset.
    private static readonly TimeZoneInfo Zone = ResolveZone();
}

/// <summary>
/// The three IST period starts the caregiver-dashboard endpoints group on, as UTC instants
/// (Kind.Utc) ready to compare against the UTC DB timestamps.
/// </summary>
public readonly record struct BusinessPeriods(DateTime TodayStart, DateTime MonthStart, DateTime LastMonthStart);
