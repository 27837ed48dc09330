/*
 * Moves store settings between a flat string-to-string dictionary, which the request and response
 * shapes carry, and the typed StoreSettingsModel. ToModel reads each known key and falls back to a
 * fixed default per key when it is absent. ToDictionary writes back the same set of keys, with
 * booleans as lowercase "true" or "false". A dictionary sent through ToModel and then ToDictionary
 * therefore keeps every key this converter knows and drops any key it does not. The two numeric
 * keys are the only ones read leniently.
 */
namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>Request model for updating store settings in bulk</summary>
public class BulkUpdateStoreSettingsRequest
{
    /// <summary>
    /// Identifies the store whose settings the dictionary replaces or updates; nothing here checks
    /// it against Guid.Empty.
    /// </summary>
    public Guid StoreId { get; set; }
    /// <summary>
    /// Starts as an empty dictionary rather than null, so a request with no settings given still
    /// converts: ToModel on it yields every default, e.g. PrintReceipt true and Currency "INR".
    /// </summary>
    public Dictionary<string, string> Settings { get; set; } = new();
}

/// <summary>Response model for store settings</summary>
public class StoreSettingsResponse
{
    /// <summary>
    /// Store the returned dictionary belongs to.
    /// </summary>
    public Guid StoreId { get; set; }
    /// <summary>
    /// Usually the output of ToDictionary, so it holds string forms such as "true" for booleans and
    /// "48" for the receipt width.
    /// </summary>
    public Dictionary<string, string> Settings { get; set; } = new();
    /// <summary>
    /// Not set by the converter; it stays DateTime.MinValue unless the code building the response
    /// assigns it.
    /// </summary>
    public DateTime LastUpdated { get; set; }
}

/// <summary>Helper class to convert between API format (Dictionary) and internal model (strongly-typed)</summary>
public static class StoreSettingsConverter
{
    /// <summary>
    /// Builds the typed model from a settings dictionary. Lookups use the passed dictionary's own
    /// key comparer, so with a default comparer "printreceipt" does not match "PrintReceipt" and
    /// the default is used instead. A null dictionary makes GetValueOrDefault throw
    /// ArgumentNullException.
    /// </summary>
    public static StoreSettingsModel ToModel(Dictionary<string, string> settings)
    {
        // Boolean keys go through bool.Parse. It accepts "true" or "false" in any letter case,
        // with surrounding spaces, but throws FormatException for values such as "1" or "yes". A
        // key that is present with a null value returns null rather than the default, and
        // bool.Parse then throws ArgumentNullException, so the whole conversion fails on one bad
        // boolean. String keys are copied as they are, with no check, so an empty or null value
        // stays empty or null.
        var model = new StoreSettingsModel
        {
            // Invoice & Blling
            IncludeTaxBreakdown = bool.Parse(settings.GetValueOrDefault("IncludeTaxBreakdown", "true")),
            IncludePaymentTerms = bool.Parse(settings.GetValueOrDefault("IncludePaymentTerms", "true")),
            DefaultPaymentTerms = settings.GetValueOrDefault("DefaultPaymentTerms", "Due on receipt"),
            InvoiceFooterText = settings.GetValueOrDefault("InvoiceFooterText", ""),
            ShowBankDetailsOnInvoice = bool.Parse(settings.GetValueOrDefault("ShowBankDetailsOnInvoice", "true")),
            DefaultInvoiceTemplate = settings.GetValueOrDefault("DefaultInvoiceTemplate", "Modern"),
            
            // Receipt & Printing
            PrintReceipt = bool.Parse(settings.GetValueOrDefault("PrintReceipt", "true")),
            PrintCustomerCopy = bool.Parse(settings.GetValueOrDefault("PrintCustomerCopy", "true")),
            PrintMerchantCopy = bool.Parse(settings.GetValueOrDefault("PrintMerchantCopy", "true")),
            ReceiptFooter = settings.GetValueOrDefault("ReceiptFooter", "Thank you for your business!"),
            
            // Products & Inventory
            EnableBarcodeScanning = bool.Parse(settings.GetValueOrDefault("EnableBarcodeScanning", "true")),
            EnableInventoryTracking = bool.Parse(settings.GetValueOrDefault("EnableInventoryTracking", "true")),
            EnableCustomerCredit = bool.Parse(settings.GetValueOrDefault("EnableCustomerCredit", "true")),
            AllowNegativeStock = bool.Parse(settings.GetValueOrDefault("AllowNegativeStock", "true")),
            EnableBatchExpiryTracking = bool.Parse(settings.GetValueOrDefault("EnableBatchExpiryTracking", "false")),
            
            // Localization
            Currency = settings.GetValueOrDefault("Currency", "INR"),
            TimeZone = settings.GetValueOrDefault("TimeZone", "Asia/Kolkata"),
            DateFormat = settings.GetValueOrDefault("DateFormat", "dd/MM/yyyy"),
            NumberFormat = settings.GetValueOrDefault("NumberFormat", "#,##0.00"),
            
            // Sale Billing Setup
            ShowContactNoOnInvoice = bool.Parse(settings.GetValueOrDefault("ShowContactNoOnInvoice", "false")),
            ShowGSTINOnInvoice = bool.Parse(settings.GetValueOrDefault("ShowGSTINOnInvoice", "false")),
            ShowStatusSeal = bool.Parse(settings.GetValueOrDefault("ShowStatusSeal", "true")),
            InvoiceBillNo = bool.Parse(settings.GetValueOrDefault("InvoiceBillNo", "true")),
            AddTimeOnTransactions = bool.Parse(settings.GetValueOrDefault("AddTimeOnTransactions", "false")),
            CashSaleByDefault = bool.Parse(settings.GetValueOrDefault("CashSaleByDefault", "false")),
            BillingNameOfParties = bool.Parse(settings.GetValueOrDefault("BillingNameOfParties", "true")),
            CustomersPODetailsOnTransactions = bool.Parse(settings.GetValueOrDefault("CustomersPODetailsOnTransactions", "false")),
            InclusiveExclusiveTaxOnRate = bool.Parse(settings.GetValueOrDefault("InclusiveExclusiveTaxOnRate", "false")),
            DisplayPurchasePriceOfItems = bool.Parse(settings.GetValueOrDefault("DisplayPurchasePriceOfItems", "false")),
            ShowLast5SalePriceOfItems = bool.Parse(settings.GetValueOrDefault("ShowLast5SalePriceOfItems", "false")),
            FreeItemQuantity = bool.Parse(settings.GetValueOrDefault("FreeItemQuantity", "false")),
            Count = bool.Parse(settings.GetValueOrDefault("Count", "false")),
            CountText = settings.GetValueOrDefault("CountText", "Count"),
            TransactionWiseTax = bool.Parse(settings.GetValueOrDefault("TransactionWiseTax", "false")),
            TransactionWiseDiscount = bool.Parse(settings.GetValueOrDefault("TransactionWiseDiscount", "false")),
            RoundOffTotal = bool.Parse(settings.GetValueOrDefault("RoundOffTotal", "true")),
            RoundOffNearest = settings.GetValueOrDefault("RoundOffNearest", "Nearest"),
            RoundOffTo = settings.GetValueOrDefault("RoundOffTo", "1"),
            EwayBillNo = bool.Parse(settings.GetValueOrDefault("EwayBillNo", "false")),
            QuickEntry = bool.Parse(settings.GetValueOrDefault("QuickEntry", "false")),
            DoNotShowInvoicePreview = bool.Parse(settings.GetValueOrDefault("DoNotShowInvoicePreview", "false")),
            EnablePasscodeForTransactionEditDelete = bool.Parse(settings.GetValueOrDefault("EnablePasscodeForTransactionEditDelete", "false")),
            DiscountDuringPayments = bool.Parse(settings.GetValueOrDefault("DiscountDuringPayments", "false")),
            LinkPaymentsToInvoices = bool.Parse(settings.GetValueOrDefault("LinkPaymentsToInvoices", "true")),
            DueDatesAndPaymentTerms = bool.Parse(settings.GetValueOrDefault("DueDatesAndPaymentTerms", "false")),
            ShowProfitWhileMakingSaleInvoice = bool.Parse(settings.GetValueOrDefault("ShowProfitWhileMakingSaleInvoice", "false")),
            BillingType = settings.GetValueOrDefault("BillingType", "FullSale"),

            // Payment Gateway
            CollectPaymentOnline               = bool.Parse(settings.GetValueOrDefault("CollectPaymentOnline", "false")),
            PaymentProvider                    = settings.GetValueOrDefault("PaymentProvider", "Razorpay"),
            PaymentGatewayKeyId                = settings.GetValueOrDefault("PaymentGatewayKeyId", ""),
            PaymentGatewayKeySecret            = settings.GetValueOrDefault("PaymentGatewayKeySecret", ""),
            PaymentGatewayWebhookSecret        = settings.GetValueOrDefault("PaymentGatewayWebhookSecret", ""),
            PaymentGatewayTestMode             = bool.Parse(settings.GetValueOrDefault("PaymentGatewayTestMode", "true")),

            // WhatsApp & Customer Notifications
            StoreWhatsAppNumber     = settings.GetValueOrDefault("StoreWhatsAppNumber", ""),
            WhatsAppInvoiceTemplate = settings.GetValueOrDefault("WhatsAppInvoiceTemplate",
                "Dear {{CustomerName}},\r\n\r\nThank you for your purchase! 🙏\r\n\r\n📄 Invoice: {{InvoiceNumber}}\r\n💰 Total: {{Amount}}\r\n💵 Paid: {{Paid}}\r\n{{DueText}}\r\n\r\n{{StoreName}}"),
            SmsInvoiceTemplate      = settings.GetValueOrDefault("SmsInvoiceTemplate",
                "Dear {{CustomerName}}, Thank you for your purchase! Invoice: {{InvoiceNumber}}, Total: {{Amount}}, Paid: {{Paid}}{{DueText}} - {{StoreName}}")
        };

        // Unlike the booleans, the numeric keys are parsed with TryParse, so a bad value never
        // throws. Missing "ReceiptWidth" falls back to "48" and gives 48. A present but unparsable
        // value such as "wide" leaves the property as StoreSettingsModel initialised it.
        if (int.TryParse(settings.GetValueOrDefault("ReceiptWidth", "48"), out var rw))
            model.ReceiptWidth = rw;

        // Parsed with the current culture's number rules, which match ToDictionary's decimal
        // ToString under the same culture. For example, "18" gives 18m, the missing key gives 0m,
        // and "abc" leaves the model's own initial value.
        if (decimal.TryParse(settings.GetValueOrDefault("DefaultTaxRate", "0"), out var tr))
            model.DefaultTaxRate = tr;

        // Returns the model with every known setting assigned, apart from any numeric key that
        // failed to parse.
        return model;
    }

    /// <summary>
    /// Flattens the model into the dictionary form that ToModel reads back. It writes exactly the
    /// keys ToModel reads, so the two methods stay paired; a key added to one and not the other is
    /// lost in a round trip.
    /// </summary>
    public static Dictionary<string, string> ToDictionary(StoreSettingsModel model)
    {
        // bool.ToString gives "True" or "False", and ToLower turns these into "true" or "false",
        // which bool.Parse reads back. ReceiptWidth and DefaultTaxRate use culture-formatted
        // ToString, e.g. 48 becomes "48". String properties are written as they are, so a null
        // model value becomes a null dictionary value, and that would later make bool.Parse throw
        // if it sat under a boolean key.
        return new Dictionary<string, string>
        {
            // Invoice & Blling
            ["IncludeTaxBreakdown"] = model.IncludeTaxBreakdown.ToString().ToLower(),
            ["IncludePaymentTerms"] = model.IncludePaymentTerms.ToString().ToLower(),
            ["DefaultPaymentTerms"] = model.DefaultPaymentTerms,
            ["InvoiceFooterText"] = model.InvoiceFooterText,
            ["ShowBankDetailsOnInvoice"] = model.ShowBankDetailsOnInvoice.ToString().ToLower(),
            ["DefaultInvoiceTemplate"] = model.DefaultInvoiceTemplate,
            
            // Receipt & Printing
            ["PrintReceipt"] = model.PrintReceipt.ToString().ToLower(),
            ["PrintCustomerCopy"] = model.PrintCustomerCopy.ToString().ToLower(),
            ["PrintMerchantCopy"] = model.PrintMerchantCopy.ToString().ToLower(),
            ["ReceiptFooter"] = model.ReceiptFooter,
            ["ReceiptWidth"] = model.ReceiptWidth.ToString(),
            
            // Products & Inventory
            ["EnableBarcodeScanning"] = model.EnableBarcodeScanning.ToString().ToLower(),
            ["EnableInventoryTracking"] = model.EnableInventoryTracking.ToString().ToLower(),
            ["EnableCustomerCredit"] = model.EnableCustomerCredit.ToString().ToLower(),
            ["AllowNegativeStock"] = model.AllowNegativeStock.ToString().ToLower(),
            ["EnableBatchExpiryTracking"] = model.EnableBatchExpiryTracking.ToString().ToLower(),
            ["DefaultTaxRate"] = model.DefaultTaxRate.ToString(),
            
            // Localization
            ["Currency"] = model.Currency,
            ["TimeZone"] = model.TimeZone,
            ["DateFormat"] = model.DateFormat,
            ["NumberFormat"] = model.NumberFormat,
            
            // Sale Billing Setup
            ["ShowContactNoOnInvoice"] = model.ShowContactNoOnInvoice.ToString().ToLower(),
            ["ShowGSTINOnInvoice"] = model.ShowGSTINOnInvoice.ToString().ToLower(),
            ["ShowStatusSeal"] = model.ShowStatusSeal.ToString().ToLower(),
            ["InvoiceBillNo"] = model.InvoiceBillNo.ToString().ToLower(),
            ["AddTimeOnTransactions"] = model.AddTimeOnTransactions.ToString().ToLower(),
            ["CashSaleByDefault"] = model.CashSaleByDefault.ToString().ToLower(),
            ["BillingNameOfParties"] = model.BillingNameOfParties.ToString().ToLower(),
            ["CustomersPODetailsOnTransactions"] = model.CustomersPODetailsOnTransactions.ToString().ToLower(),
            ["InclusiveExclusiveTaxOnRate"] = model.InclusiveExclusiveTaxOnRate.ToString().ToLower(),
            ["DisplayPurchasePriceOfItems"] = model.DisplayPurchasePriceOfItems.ToString().ToLower(),
            ["ShowLast5SalePriceOfItems"] = model.ShowLast5SalePriceOfItems.ToString().ToLower(),
            ["FreeItemQuantity"] = model.FreeItemQuantity.ToString().ToLower(),
            ["Count"] = model.Count.ToString().ToLower(),
            ["CountText"] = model.CountText,
            ["TransactionWiseTax"] = model.TransactionWiseTax.ToString().ToLower(),
            ["TransactionWiseDiscount"] = model.TransactionWiseDiscount.ToString().ToLower(),
            ["RoundOffTotal"] = model.RoundOffTotal.ToString().ToLower(),
            ["RoundOffNearest"] = model.RoundOffNearest,
            ["RoundOffTo"] = model.RoundOffTo,
            ["EwayBillNo"] = model.EwayBillNo.ToString().ToLower(),
            ["QuickEntry"] = model.QuickEntry.ToString().ToLower(),
            ["DoNotShowInvoicePreview"] = model.DoNotShowInvoicePreview.ToString().ToLower(),
            ["EnablePasscodeForTransactionEditDelete"] = model.EnablePasscodeForTransactionEditDelete.ToString().ToLower(),
            ["DiscountDuringPayments"] = model.DiscountDuringPayments.ToString().ToLower(),
            ["LinkPaymentsToInvoices"] = model.LinkPaymentsToInvoices.ToString().ToLower(),
            ["DueDatesAndPaymentTerms"] = model.DueDatesAndPaymentTerms.ToString().ToLower(),
            ["ShowProfitWhileMakingSaleInvoice"] = model.ShowProfitWhileMakingSaleInvoice.ToString().ToLower(),
            ["BillingType"] = model.BillingType,

            // Payment Gateway
            ["CollectPaymentOnline"]            = model.CollectPaymentOnline.ToString().ToLower(),
            ["PaymentProvider"]                 = model.PaymentProvider,
            ["PaymentGatewayKeyId"]             = model.PaymentGatewayKeyId,
            ["PaymentGatewayKeySecret"]         = model.PaymentGatewayKeySecret,
            ["PaymentGatewayWebhookSecret"]     = model.PaymentGatewayWebhookSecret,
            ["PaymentGatewayTestMode"]          = model.PaymentGatewayTestMode.ToString().ToLower(),

            // WhatsApp & Customer Notifications
            ["StoreWhatsAppNumber"]     = model.StoreWhatsAppNumber,
            ["WhatsAppInvoiceTemplate"] = model.WhatsAppInvoiceTemplate,
            ["SmsInvoiceTemplate"]      = model.SmsInvoiceTemplate
        };
    }
}
