/*
 * Supplies fixed pick lists for forms: mobile dialling prefixes with a country name and flag
 * emoji, and Indian states written as a two-digit GST state code, a hyphen and the name. Both
 * methods build a new list on each call, so a caller may sort or change its copy without affecting
 * later calls. The state list runs from 01 to 38 in code order.
 */
using System.Collections.Generic;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Country code model with flag
/// </summary>
public record CountryCodeInfo
{
    /// <summary>
    /// Dial prefix including the leading plus sign, such as +91; all three properties default to
    /// empty strings rather than null.
    /// </summary>
    public string Code { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// A flag emoji shown beside the name.
    /// </summary>
    public string Flag { get; init; } = string.Empty;
}

/// <summary>
/// Helper for country codes
/// </summary>
public static class CountryCodeHelper
{
    /// <summary>
    /// Get list of country codes for mobile numbers
    /// </summary>
    public static List<CountryCodeInfo> GetCountryCodes() =>
    [
        new() { Code = "+91", Name = "India", Flag = "🇮🇳" },
        new() { Code = "+1", Name = "USA/Canada", Flag = "🇺🇸" },
        new() { Code = "+44", Name = "UK", Flag = "🇬🇧" },
        new() { Code = "+971", Name = "UAE", Flag = "🇦🇪" },
        new() { Code = "+966", Name = "Saudi Arabia", Flag = "🇸🇦" },
        new() { Code = "+61", Name = "Australia", Flag = "🇦🇺" },
        new() { Code = "+65", Name = "Singapore", Flag = "🇸🇬" },
        new() { Code = "+86", Name = "China", Flag = "🇨🇳" }
    ];

    /// <summary>
    /// Get complete list of Indian states with GST codes
    /// </summary>
    public static List<string> GetIndianStates() =>
    [
        "01-Jammu and Kashmir", "02-Himachal Pradesh", "03-Punjab", "04-Chandigarh",
        "05-Uttarakhand", "06-Haryana", "07-Delhi", "08-Rajasthan", "09-Uttar Pradesh",
        "10-Bihar", "11-Sikkim", "12-Arunachal Pradesh", "13-Nagaland", "14-Manipur",
        "15-Mizoram", "16-Tripura", "17-Meghalaya", "18-Assam", "19-West Bengal",
        "20-Jharkhand", "21-Odisha", "22-Chhattisgarh", "23-Madhya Pradesh", "24-Gujarat",
        "25-Daman and Diu", "26-Dadra and Nagar Haveli", "27-Maharashtra", "28-Andhra Pradesh (Old)",
        "29-Karnataka", "30-Goa", "31-Lakshadweep", "32-Kerala", "33-Tamil Nadu",
        "34-Puducherry", "35-Andaman and Nicobar Islands", "36-Telangana", "37-Andhra Pradesh (New)",
        "38-Ladakh"
    ];
}
