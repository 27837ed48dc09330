/*
 * Parses strings into nullable integers or GUIDs, yielding null instead of throwing when parsing
 * fails.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Extensions;

public static class ValueExtensions
{
  /// <summary>
  /// A null, blank or out-of-range string such as "3000000000" gives null.
  /// </summary>
  public static int? ToNullableInteger(this string value) =>
        int.TryParse(value, out int result) ? result : null;

    public static Guid? ToNullableGuid(this string value) =>
        Guid.TryParse(value, out var result) ? result : null;
}
