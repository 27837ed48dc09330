using System;
using System.Collections.Generic;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Helper methods for currency formatting and symbol lookup.
/// </summary>
public static class CurrencyHelper
{
    /// <summary>
    /// Case-insensitive, so "inr" and "INR" both map to ₹.
    /// </summary>
    private static readonly Dictionary<string, string> CurrencySymbols = new(StringComparer.OrdinalIgnoreCase)
    {
        { "INR", "₹" },
        { "USD", "$" },
        { "EUR", "€" },
        { "GBP", "£" },
        { "AED", "د.إ" },
        { "SAR", "﷼" }
    };

    /// <summary>
    /// Indian grouping: a lakh is 100,000 and a crore is 10,000,000.
    /// </summary>
    private const decimal Lakh = 1_00_000m;
    private const decimal Crore = 1_00_00_000m;

    /// <summary>
    /// Returns the currency symbol for the given ISO code. Falls back to the code itself when unmapped.
    /// </summary>
    public static string GetSymbol(string? currencyCode)
    {
        // A blank code is treated as rupees, matching FormatCompact's INR check.
        if (string.IsNullOrWhiteSpace(currencyCode)) return "₹";
        return CurrencySymbols.TryGetValue(currencyCode, out var symbol) ? symbol : currencyCode;
    }

    /// <summary>
    /// Formats an amount with the appropriate currency symbol (e.g. ₹1,234.56).
    /// </summary>
    public static string FormatAmount(decimal amount, string? currencyCode)
    {
        var symbol = GetSymbol(currencyCode);
        return $"{symbol}{amount:N2}";
    }

    /// <summary>
    /// Formats an amount compactly, using the Indian measure system (Lakh, Crore) when the currency is INR
    /// and the value is large. Falls back to a full, grouped format for non-INR or small amounts (under 1 Lakh).
    /// </summary>
    public static string FormatCompact(decimal amount, string? currencyCode)
    {
        var symbol = GetSymbol(currencyCode);
        var isInr = string.IsNullOrWhiteSpace(currencyCode) || string.Equals(currencyCode, "INR", StringComparison.OrdinalIgnoreCase);
        var absolute = Math.Abs(amount);

        // Non-INR amounts and amounts under one lakh keep the full grouped form, e.g. ₹99,999.00.
        if (!isInr || absolute < Lakh)
        {
            return FormatAmount(amount, currencyCode);
        }

        // The sign goes before the symbol here, e.g. -₹1.50 L.
        var sign = amount < 0 ? "-" : string.Empty;

        var lakh = Math.Round(absolute / Lakh, 2, MidpointRounding.AwayFromZero);
        // Values stay in lakh up to 99.99 L; 9,999,500 rounds to 100.00 L, so it moves to crore as
        // 1.00 Cr.
        if (lakh < 100)
        {
            // Invariant culture keeps '.' as the decimal point whatever the current culture is.
            // For example, 2,550,000 gives ₹25.50 L.
            return $"{sign}{symbol}{lakh.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} L";
        }

        var crore = Math.Round(absolute / Crore, 2, MidpointRounding.AwayFromZero);
        return $"{sign}{symbol}{crore.ToString("#,##0.00", System.Globalization.CultureInfo.InvariantCulture)} Cr";
    }
}
