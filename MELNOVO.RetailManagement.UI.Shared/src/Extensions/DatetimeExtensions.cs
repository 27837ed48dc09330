/*
 * Formats a nullable date for display, giving an empty string when it has no value.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Extensions;

public static class DatetimeExtensions
{
  public static string BeautifyDate(
		this DateTime? dateTime, bool isTimeRequired = false) 
  {
    if (!dateTime.HasValue) 
            return string.Empty;

    // The hh:mm tt pattern is a 12-hour clock with an AM/PM marker, so 14:30 shows as 02:30 PM.
    return isTimeRequired
			? dateTime?.ToString("dd MMMM yyyy hh:mm tt")
			: dateTime?.ToString("dd MMMM yyyy");
  }
}
