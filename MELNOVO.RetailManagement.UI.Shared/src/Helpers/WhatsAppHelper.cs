using System.Text.RegularExpressions;
using System.Net;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Shared helper to generate WhatsApp share links.
///
/// Usage:
///   var link = WhatsAppHelper.GenerateLink(phoneNumber, message);
///   An empty result means no link can be shown.
/// </summary>
public static class WhatsAppHelper
{
    /// <summary>
    /// Generates a WhatsApp send link for the given phone number and message.
    /// Phone: digits only (country code included, no + prefix), whitespace stripped.
    /// Message: URL-encoded so it is safe to embed in the link.
    /// Returns empty string if either parameter is blank or the number is invalid.
    /// </summary>
    public static string GenerateLink(string phoneNumber, string message)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(message))
            return string.Empty;

        // Strip everything except digits and leading +
        var phone = Regex.Replace(phoneNumber.Trim(), @"[^\d+]", "");
        // Remove leading + since the link does not accept it
        phone = phone.TrimStart('+');

        // Length is counted after stripping. All(char.IsDigit) rejects a '+' left after the first
        // digit, since TrimStart only removes leading ones.
        if (phone.Length < 10 || phone.Length > 15 || !phone.All(char.IsDigit))
            return string.Empty;

        var encoded = WebUtility.UrlEncode(message);
        return $"https://api.whatsapp.com/send?phone={phone}&text={encoded}";
    }

    /// <summary>
    /// Validates a phone number — returns true if it contains 10 to 15 digits.
    /// </summary>
    public static bool IsValidPhoneNumber(string phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber)) return false;
        // Every non-digit is dropped, including a '+' anywhere, so only the digit count decides.
        var digits = Regex.Replace(phoneNumber, @"\D", "");
        return digits.Length >= 10 && digits.Length <= 15;
    }

    /// <summary>
    /// Builds a ready-to-use WhatsApp message string from invoice/transaction details.
    /// Uses the provided template string, substituting known placeholders.
    /// </summary>
    public static string BuildInvoiceMessage(
        string template,
        string customerName,
        string invoiceNumber,
        decimal totalAmount,
        decimal paidAmount,
        string storeName,
        string currencySymbol = "₹",
        // Party balance rendered as its own section; negative is labelled "Due",
        // positive "Advance", unless a label is given.
        decimal? partyBalance = null,
        string? partyBalanceLabel = null,
        // Optional links for the {{PaymentLink}}/{{DownloadLink}} placeholders.
        string? paymentLink = null,
        string? downloadLink = null)
    {
        // A blank template falls back to the default.
        if (string.IsNullOrWhiteSpace(template))
            template = GetDefaultTemplate();

        // Negative when overpaid. In that case hasDue is false, {{Due}} shows "Fully Paid" and
        // {{DueText}} is empty.
        var due = totalAmount - paidAmount;
        bool hasDue = due > 0;
        bool hasPartyBalance = partyBalance.HasValue && partyBalance.Value != 0m;
        // The sign moves into the label and the amount is shown unsigned. For example, -250
        // becomes "Due" with 250.00.
        decimal partyBalanceAbs = hasPartyBalance ? Math.Abs(partyBalance!.Value) : 0m;
        string? resolvedLabel = partyBalanceLabel;
        // A caller's label wins even if it contradicts the sign.
        if (string.IsNullOrWhiteSpace(resolvedLabel) && hasPartyBalance)
            resolvedLabel = partyBalance!.Value < 0m ? "Due" : "Advance";
        string partyBalanceText = hasPartyBalance
            ? $"\n🧾 Previous Balance ({resolvedLabel}): {currencySymbol}{partyBalanceAbs:N2}"
            : "";
        bool hasPaymentLink = !string.IsNullOrWhiteSpace(paymentLink);
        string paymentLinkText = hasPaymentLink ? $"\n🔗 Pay online: {paymentLink}" : "";
        bool hasDownloadLink = !string.IsNullOrWhiteSpace(downloadLink);
        string downloadLinkText = hasDownloadLink ? $"\n📥 Download Invoice: {downloadLink}" : "";

        // Trim only strips the ends. Empty sections inside the template still leave their line
        // breaks.
        return template
            .Replace("{{CustomerName}}", customerName)
            .Replace("{{InvoiceNumber}}", invoiceNumber)
            .Replace("{{Amount}}", $"{currencySymbol}{totalAmount:N2}")
            .Replace("{{Paid}}", $"{currencySymbol}{paidAmount:N2}")
            .Replace("{{Due}}", hasDue ? $"{currencySymbol}{due:N2}" : "Fully Paid")
            .Replace("{{DueText}}", hasDue ? $"\n💳 Due: {currencySymbol}{due:N2}" : "")
            .Replace("{{PartyBalance}}", hasPartyBalance ? $"{currencySymbol}{partyBalanceAbs:N2}" : "")
            .Replace("{{PartyBalanceText}}", partyBalanceText)
            .Replace("{{PaymentLink}}", hasPaymentLink ? paymentLink : "")
            .Replace("{{PaymentLinkText}}", paymentLinkText)
            .Replace("{{DownloadLink}}", hasDownloadLink ? downloadLink : "")
            .Replace("{{DownloadLinkText}}", downloadLinkText)
            .Replace("{{StoreName}}", storeName)
            .Trim();
    }

    /// <summary>
    /// Returns the default WhatsApp invoice template text.
    /// </summary>
    public static string GetDefaultTemplate() =>
        "Dear {{CustomerName}},\r\n\r\n" +
        "Thank you for your purchase! 🙏\r\n\r\n" +
        "📄 Invoice: {{InvoiceNumber}}\r\n" +
        "💰 Total: {{Amount}}\r\n" +
        "💵 Paid: {{Paid}}\r\n" +
        "{{DueText}}\r\n" +
        "{{PartyBalanceText}}\r\n" +
        "{{PaymentLinkText}}\r\n" +
        "{{DownloadLinkText}}\r\n\r\n" +
        "{{StoreName}}";
}
