using System.ComponentModel.DataAnnotations;
using MELNOVO.RetailManagement.Entities.Models;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// Store-specific settings and preferences
/// One record per store per setting key
/// </summary>
public class StoreSettings : BaseEntityWithStore
{
    /// <summary>
    /// Matched against PredefinedSettings case-sensitively, since that dictionary uses the default
    /// string comparer. Nothing here stops two records from sharing the same store and key.
    /// </summary>
    [Required]
    [MaxLength(100)]
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Every setting is stored as text. Flags are "true" or "false", and numbers such as
    /// ReceiptWidth "48" and RoundOffTo "1" are strings, so readers must parse them. The longest
    /// default, the WhatsApp template, has to fit within 1000 characters.
    /// </summary>
    [MaxLength(1000)]
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// This is the same fallback GetCategory returns for an unknown key, so an unlisted key lands
    /// in General either way.
    /// </summary>
    [MaxLength(50)]
    public string Category { get; set; } = "General"; // Invoice, Receipt, General, Inventory, etc.


    /*
        Store
        ├── Invoice           — Include Tax Breakdown, Include Payment Terms,
        │                        Default Payment Terms, Invoice Footer Text,
        │                        Show Bank Details on Invoice, Default Invoice Template
        │                         
        ├── Receipt           — Print Receipt, Print Customer Copy,
        │                        Print Merchant Copy, Receipt Footer, Receipt Width
        ├── General           — Enable Barcode Scanning, Enable Inventory Tracking,
        │                        Enable Customer Credit, Default Tax Rate,
        │                        Currency, Time Zone, Date Format, Number Format
        ├── Inventory         — Allow Negative Stock, Enable Batch & Expiry Tracking
        └── Marketing         — Store WhatsApp Number, WhatsApp Invoice Template,
                                 SMS Invoice Template
    */
}

/// <summary>
/// Constants for common store settings keys
/// </summary>
public static class StoreSettingKeys
{
    // Invoice Settings
    public const string CategoryInvoice = "Invoice";

    // Receipt Settings
    public const string CategoryReceipt = "Receipt";

    // General Settings
    public const string CategoryGeneral = "General";
    /// <summary>
    /// Inventory holds AllowNegativeStock and EnableBatchExpiryTracking; batch tracking is off by
    /// default.
    /// </summary>
    public const string CategoryInventory = "Inventory";
    /// <summary>
    /// Payment and Transaction do not appear in the tree above. Transaction holds only
    /// CollectPaymentOnline, and the other transaction options are filed under General.
    /// </summary>
    public const string CategoryPayment = "Payment";
    public const string CategoryTransaction = "Transaction";
    /// <summary>
    /// The Marketing templates carry {{...}} placeholders such as {{CustomerName}} and {{DueText}};
    /// nothing in this class substitutes them.
    /// </summary>
    public const string CategoryMarketing = "Marketing";

    /// <summary>
    ///    All predefined settings with their category and default value
    /// </summary>
    public static readonly Dictionary<string, (string Category, string DefaultValue)> PredefinedSettings = new()
    {
        // Invoice Settings
        { "IncludeTaxBreakdown", (CategoryInvoice, "true") },
        { "IncludePaymentTerms", (CategoryInvoice, "true") },
        { "DefaultPaymentTerms", (CategoryInvoice, "Due on receipt") },
        { "InvoiceFooterText", (CategoryInvoice, "") },
        { "ShowBankDetailsOnInvoice", (CategoryInvoice, "true") },
        { "DefaultInvoiceTemplate", (CategoryInvoice, "Modern") },

        // Receipt Settings
        { "PrintReceipt", (CategoryReceipt, "true") },
        { "PrintCustomerCopy", (CategoryReceipt, "true") },
        { "PrintMerchantCopy", (CategoryReceipt, "true") },
        { "ReceiptFooter", (CategoryReceipt, "Thank you for your business!") },
        { "ReceiptWidth", (CategoryReceipt, "48") }, // Characters width

        // General Settings
        { "EnableBarcodeScanning", (CategoryGeneral, "true") },
        { "EnableInventoryTracking", (CategoryGeneral, "true") },
        { "EnableCustomerCredit", (CategoryGeneral, "true") },
        { "DefaultTaxRate", (CategoryGeneral, "0") },
        { "Currency", (CategoryGeneral, "INR") },
        { "TimeZone", (CategoryGeneral, "Asia/Kolkata") },
        { "DateFormat", (CategoryGeneral, "dd/MM/yyyy") },
        { "NumberFormat", (CategoryGeneral, "#,##0.00") },

        // Inventory Settings
        { "AllowNegativeStock", (CategoryInventory, "true") },
        { "EnableBatchExpiryTracking", (CategoryInventory, "false") },

        { "SetupSeen", (CategoryGeneral, "false") },

        // Optional invoice/bill header items. Defaults mirror the values every
        // store got before these became real per-store settings instead of hardcoded.
        { "ShowContactNoOnInvoice", (CategoryInvoice, "false") },
        { "ShowGSTINOnInvoice", (CategoryInvoice, "false") },
        { "ShowStatusSeal", (CategoryInvoice, "true") },

        // ── Transaction options ──
        { "InvoiceBillNo",(CategoryGeneral, "true") },
        { "AddTimeOnTransactions",                 (CategoryGeneral, "false") },
        { "CashSaleByDefault",                    (CategoryGeneral, "false") },
        { "BillingNameOfParties",               (CategoryGeneral, "true") },
        { "CustomersPODetailsOnTransactions",       (CategoryGeneral, "false") },
        { "InclusiveExclusiveTaxOnRate",             (CategoryGeneral, "false") },
        { "DisplayPurchasePriceOfItems",            (CategoryGeneral, "false") },
        { "ShowLast5SalePriceOfItems",             (CategoryGeneral, "false") },
        { "FreeItemQuantity",                   (CategoryGeneral, "false") },
        { "Count",                            (CategoryGeneral, "false") },
        { "CountText",                       (CategoryGeneral, "Count") },
        { "TransactionWiseTax",                   (CategoryGeneral, "false") },

        { "TransactionWiseDiscount",              (CategoryGeneral, "false") },
        { "RoundOffTotal",                         (CategoryGeneral, "true") },
        { "RoundOffNearest",                          (CategoryGeneral, "Nearest") },
        { "RoundOffTo",          (CategoryGeneral, "1") },
        { "EwayBillNo",          (CategoryGeneral, "false") },
        { "QuickEntry",          (CategoryGeneral, "false") },
        { "DoNotShowInvoicePreview",                (CategoryGeneral, "false") },
        { "EnablePasscodeForTransactionEditDelete",                (CategoryGeneral, "false") },
        { "DiscountDuringPayments",               (CategoryGeneral, "false") },
        // What a payment records at all (PRD 4.6.3): true = bill-by-bill, the payment
        // is tagged to the invoice it picked; false = a one-time payment against the
        // party overall. Defaults true.
        { "LinkPaymentsToInvoices",             (CategoryGeneral, "true") },
        { "DueDatesAndPaymentTerms",              (CategoryGeneral, "false") },
        { "ShowProfitWhileMakingSaleInvoice",       (CategoryGeneral, "false") },
        { "BillingType",      (CategoryGeneral, "FullSale") },

        // ── Online collect-payment flow ──
        { "CollectPaymentOnline",      (CategoryTransaction, "false") },

        // Payment (PRD 4.6): gateway provider and keys for CollectPaymentOnline.
        { "PaymentProvider", (CategoryPayment, "Razorpay") },
        { "PaymentGatewayKeyId", (CategoryPayment, "") },
        { "PaymentGatewayKeySecret", (CategoryPayment, "") },
        { "PaymentGatewayWebhookSecret", (CategoryPayment, "") },
        { "PaymentGatewayTestMode", (CategoryPayment, "true") },

        // Marketing (invoice notifications, PRD 4.9).
        { "StoreWhatsAppNumber", (CategoryMarketing, "") },
        { "WhatsAppInvoiceTemplate", (CategoryMarketing, "Dear {{CustomerName}},\r\n\r\nThank you for your purchase! 🙏\r\n\r\n📄 Invoice: {{InvoiceNumber}}\r\n💰 Total: {{Amount}}\r\n💵 Paid: {{Paid}}\r\n{{DueText}}\r\n\r\n{{StoreName}}") },
        { "SmsInvoiceTemplate", (CategoryMarketing, "Dear {{CustomerName}}, Thank you for your purchase! Invoice: {{InvoiceNumber}}, Total: {{Amount}}, Paid: {{Paid}}{{DueText}} - {{StoreName}}") }
    };

    /// <summary>
    /// Get default value for a key
    /// </summary>
    public static string GetDefaultValue(string key)
    {
        // Unknown keys return string.Empty, the same as keys whose default is blank, such as
        // InvoiceFooterText. Use IsValidKey when the two cases must be told apart.
        return PredefinedSettings.TryGetValue(key, out var setting) ? setting.DefaultValue : string.Empty;
    }

    /// <summary>
    /// Get category for a key
    /// </summary>
    public static string GetCategory(string key)
    {
        // Unknown keys default to General rather than failing. The key match is case-sensitive,
        // unlike the category match in GetKeysByCategory.
        return PredefinedSettings.TryGetValue(key, out var setting) ? setting.Category : CategoryGeneral;
    }

    /// <summary>
    /// Check if a key is a valid predefined key
    /// </summary>
    public static bool IsValidKey(string key)
    {
        // Exact, case-sensitive match. A duplicate key in the initializer throws when the class is
        // first used, so each key occurs only once.
        return PredefinedSettings.ContainsKey(key);
    }

    /// <summary>
    /// Get all keys for a category
    /// </summary>
    public static IEnumerable<string> GetKeysByCategory(string category)
    {
        // The category match ignores case, so "invoice" returns all nine Invoice keys. An unknown
        // category yields an empty sequence. The query runs again on each enumeration.
        return PredefinedSettings
            .Where(kvp => kvp.Value.Category.Equals(category, StringComparison.OrdinalIgnoreCase))
            .Select(kvp => kvp.Key);
    }
}
