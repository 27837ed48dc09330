namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// GST rules shared by the invoice types.
/// </summary>
public static class GSTHelper
{
    /// <summary>
    /// A party with a GSTIN is a registered (B2B) party.
    /// </summary>
    public static bool IsB2BParty(string? gstin) => !string.IsNullOrWhiteSpace(gstin);
}
