namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// The Indian financial year, 1 April to 31 March, on the business clock.
/// </summary>
public static class FinancialYear
{
    /// <summary>1 April of the financial year that holds the date.</summary>
    public static DateTime StartOf(DateTime date) =>
        new(date.Month >= 4 ? date.Year : date.Year - 1, 4, 1);

    public static DateTime CurrentStart => StartOf(BusinessClock.Today);

    /// <summary>The year that holds the date, e.g. "2026-27" for any day from April 2026 to March 2027.</summary>
    public static string LabelOf(DateTime date)
    {
        var start = StartOf(date).Year;
        return $"{start}-{(start + 1) % 100:00}";
    }
}
