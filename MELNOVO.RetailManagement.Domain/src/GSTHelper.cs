using System.Text.RegularExpressions;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// GST rules shared by the invoice types and the store forms: state codes, the GSTIN and PAN
/// shapes, and the GSTIN check character.
/// </summary>
public static class GSTHelper
{
    private const string CheckAlphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private static readonly Regex GstinShape = new("^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z][1-9A-Z]Z[0-9A-Z]$");
    private static readonly Regex PanShape = new("^[A-Z]{5}[0-9]{4}[A-Z]$");

    /// <summary>GST state codes and the state or territory each stands for.</summary>
    public static readonly IReadOnlyDictionary<string, string> IndianStateCodeMap = new Dictionary<string, string>
    {
        ["01"] = "Jammu and Kashmir", ["02"] = "Himachal Pradesh", ["03"] = "Punjab", ["04"] = "Chandigarh",
        ["05"] = "Uttarakhand", ["06"] = "Haryana", ["07"] = "Delhi", ["08"] = "Rajasthan",
        ["09"] = "Uttar Pradesh", ["10"] = "Bihar", ["11"] = "Sikkim", ["12"] = "Arunachal Pradesh",
        ["13"] = "Nagaland", ["14"] = "Manipur", ["15"] = "Mizoram", ["16"] = "Tripura",
        ["17"] = "Meghalaya", ["18"] = "Assam", ["19"] = "West Bengal", ["20"] = "Jharkhand",
        ["21"] = "Odisha", ["22"] = "Chhattisgarh", ["23"] = "Madhya Pradesh", ["24"] = "Gujarat",
        ["26"] = "Dadra and Nagar Haveli and Daman and Diu", ["27"] = "Maharashtra", ["29"] = "Karnataka",
        ["30"] = "Goa", ["31"] = "Lakshadweep", ["32"] = "Kerala", ["33"] = "Tamil Nadu",
        ["34"] = "Puducherry", ["35"] = "Andaman and Nicobar Islands", ["36"] = "Telangana",
        ["37"] = "Andhra Pradesh", ["38"] = "Ladakh", ["97"] = "Other Territory",
    };

    /// <summary>
    /// A party with a GSTIN is a registered (B2B) party.
    /// </summary>
    public static bool IsB2BParty(string? gstin) => !string.IsNullOrWhiteSpace(gstin);

    public static bool IsValidGstinFormat(string? gstin) =>
        gstin is not null && GstinShape.IsMatch(gstin.Trim().ToUpperInvariant());

    public static bool IsValidPan(string? pan) =>
        pan is not null && PanShape.IsMatch(pan.Trim().ToUpperInvariant());

    /// <summary>The first two characters of a GSTIN, or null when it is too short.</summary>
    public static string? GetStateCodeFromGSTIN(string? gstin) =>
        gstin is { Length: >= 2 } ? gstin.Trim()[..2] : null;

    public static bool IsKnownStateCode(string? code) =>
        code is not null && IndianStateCodeMap.ContainsKey(code);

    public static string GetStateName(string? code) =>
        code is not null && IndianStateCodeMap.TryGetValue(code, out var name) ? name : string.Empty;

    /// <summary>
    /// The seller's state code: its own known state code, else the code of its state's name, else
    /// the first two characters of its GSTIN when they are a known code; blank when none is.
    /// </summary>
    public static string ResolveSellerStateCode(string? stateCode, string? stateName, string? gstin)
    {
        if (IsKnownStateCode(stateCode?.Trim())) return stateCode!.Trim();
        var byName = IndianStateCodeMap.FirstOrDefault(s =>
            string.Equals(s.Value, stateName?.Trim(), StringComparison.OrdinalIgnoreCase)).Key;
        return byName ?? ResolvePartyStateCode(null, gstin);
    }

    /// <summary>A party's known state code, else its GSTIN's state code when known; blank when none is.</summary>
    public static string ResolvePartyStateCode(string? stateCode, string? gstin)
    {
        if (IsKnownStateCode(stateCode?.Trim())) return stateCode!.Trim();
        var fromGstin = GetStateCodeFromGSTIN(gstin);
        return IsKnownStateCode(fromGstin) ? fromGstin! : string.Empty;
    }

    /// <summary>The place-of-supply value the invoice forms list, "code-name"; blank for an unknown code.</summary>
    public static string FormatPlaceOfSupplyValue(string? stateCode) =>
        IsKnownStateCode(stateCode) ? $"{stateCode}-{IndianStateCodeMap[stateCode!]}" : string.Empty;

    /// <summary>Characters 3 to 12 of a well-formed GSTIN are the holder's PAN.</summary>
    public static string? PanFromGstin(string? gstin) =>
        IsValidGstinFormat(gstin) ? gstin!.Trim().ToUpperInvariant().Substring(2, 10) : null;

    /// <summary>
    /// The 15th character is a check character over the first 14: each character's value in
    /// 0-9A-Z is weighted 1 and 2 in turn, the product's base-36 digits are added up, and the check
    /// character is what brings the sum to a multiple of 36.
    /// </summary>
    public static bool HasValidGstinChecksum(string? gstin)
    {
        if (!IsValidGstinFormat(gstin)) return false;
        var text = gstin!.Trim().ToUpperInvariant();
        var sum = 0;
        for (var i = 0; i < 14; i++)
        {
            var product = CheckAlphabet.IndexOf(text[i]) * (i % 2 == 0 ? 1 : 2);
            sum += product / 36 + product % 36;
        }
        return text[14] == CheckAlphabet[(36 - sum % 36) % 36];
    }
}
