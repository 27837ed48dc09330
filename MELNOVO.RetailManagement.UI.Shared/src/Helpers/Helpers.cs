using System;
using System.Linq;
using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

public class Helpers
{
    /// <summary>
    /// Converts string array to enum array, skipping values that do not parse
    /// </summary>
    public static TEnum[] ParseEnumArray<TEnum>(string[] values) where TEnum : struct, Enum
    {
        if (values == null || values.Length == 0)
            return Array.Empty<TEnum>();

        // Blank and unparseable entries are dropped silently. Enum.TryParse also accepts numeric
        // strings, including values that are not defined members.
        return values
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => Enum.TryParse<TEnum>(v, out var result) ? result : (TEnum?)null)
            .Where(e => e.HasValue)
            .Select(e => e!.Value)
            .ToArray();
    }

    /// <summary>
    /// Gets initials from name (max 2 characters)
    /// </summary>
    public static string GetInitials(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "?";

        var parts = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A single word gives its first two characters, e.g. "Shop" gives "SH".
        if (parts.Length < 2)
            return name.Substring(0, Math.Min(2, name.Length)).ToUpper();

        // Only the first two words count, e.g. "Green Valley Stores" gives "GV".
        return $"{parts[0][0]}{parts[1][0]}".ToUpper();
    }

    /// <summary>
    /// Generates color code based on name for avatar
    /// </summary>
    public static string GetAvatarColor(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return AvatarColors[0];

        // The sum of character codes modulo 7 picks the colour, so a name always gets the same
        // colour: "AB" sums to 131, and 131 % 7 = 5, which is cyan.
        var hash = (uint)name.Sum(c => (int)c) % (uint)AvatarColors.Length;
        return AvatarColors[hash];
    }

    private static readonly string[] AvatarColors = new[]
    {
        "#1976d2", // Blue
        "#388e3c", // Green
        "#f57c00", // Orange
        "#7b1fa2", // Purple
        "#c62828", // Red
        "#00838f", // Cyan
        "#5d4037"  // Brown
    };

    /// <summary>
    /// Formats mobile number with country code
    /// </summary>
    public static string FormatMobileWithCountryCode(string? countryCode, string? mobile)
    {
        if (string.IsNullOrWhiteSpace(mobile))
            return string.Empty;

        // A blank code defaults to +91. Code and number are joined with no separator.
        countryCode = !string.IsNullOrWhiteSpace(countryCode) ? countryCode.Trim() : "+91";
        return $"{countryCode}{mobile.Trim()}";
    }
}
