/*
 * Composes a plain-text invoice SMS, with fallback text for a blank customer, store or invoice
 * number. The paid, balance-due, payment-link and download-link lines appear only when they apply.
 * A fully paid invoice with no links therefore shows the invoice number, date, amount and paid
 * lines.
 */
using System.Text;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Shared helper to generate SMS message text.
/// </summary>
public static class SmsHelper
{
    /// <summary>
    /// Builds a concise invoice-sharing SMS text.
    /// Returns a newline-structured text message.
    /// </summary>
    public static string BuildInvoiceMessage(
        string customerName,
        string storeName,
        string invoiceNumber,
        DateTime? invoiceDate,
        decimal grandTotal,
        decimal paidAmount,
        string currencySymbol,
        string? paymentLink = null,
        string? downloadLink = null)
    {
        var customer = string.IsNullOrWhiteSpace(customerName) ? "Customer" : customerName;
        var store = string.IsNullOrWhiteSpace(storeName) ? "Store" : storeName;
        var invNumber = string.IsNullOrWhiteSpace(invoiceNumber) ? "-" : invoiceNumber;
        // The balance is clamped at zero, so overpayment never shows as negative; for example,
        // total 100 and paid 120 gives 0 and no Balance Due line.
        var balanceDue = Math.Max(0m, grandTotal - paidAmount);

        var sb = new StringBuilder();
        // Keep greeting and thank-you inside a single message block
        sb.Append($"Dear {customer},\n\n");
        sb.Append($"Thank you for your purchase with {store}!\n\n");
        sb.Append($"Invoice: {invNumber}\n");
        sb.Append($"Date: {(invoiceDate.HasValue ? invoiceDate.Value.ToString("dd MMM yyyy") : "-")}\n");
        // N2 gives two decimals with group separators under the current culture, so 1234.5 becomes
        // 1,234.50.
        sb.Append($"Amount: {currencySymbol}{grandTotal:N2}\n");
        if (paidAmount > 0m)
            sb.Append($"Paid: {currencySymbol}{paidAmount:N2}\n");
        if (balanceDue > 0m)
        {
            sb.Append($"Balance Due: {currencySymbol}{balanceDue:N2}\n");
            // The payment link is offered only while a balance remains.
            if (!string.IsNullOrWhiteSpace(paymentLink))
                sb.Append($"\nPay Now: {paymentLink}");
        }
        // The download link is added whatever the balance.
        if (!string.IsNullOrWhiteSpace(downloadLink))
            sb.Append($"\n\nDownload Invoice: {downloadLink}");

        sb.Append($"\n\nThank you for your business!");
        return sb.ToString();
    }
}
