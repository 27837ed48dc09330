/*
 * Holds a store's preferences for invoices, receipts, printing, inventory, regional formats,
 * rounding, payment gateway and message templates as one flat model. Each property gets its
 * default from an initializer, so a new instance is already a complete set of settings. The Range
 * and MaxLength limits apply only when data-annotation validation runs on the instance.
 */
using Entities.Models;
using MELNOVO.RetailManagement.Domain;
using System;
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs
{
    public class StoreSettingsModel
    {
        public bool EnableBatchExpiryTracking { get; set; }

        /// <summary>
        /// Accepts 0 through 100 inclusive, and starts at 0 because it has no initializer.
        /// </summary>
        [Range(0, 100)]
        public decimal DefaultTaxRate { get; set; }

        public bool ShowContactNoOnInvoice { get; set; }

        public bool ShowGSTINOnInvoice { get; set; }

        public bool AddTimeOnTransactions { get; set; }
        public bool CashSaleByDefault { get; set; }
        public bool CustomersPODetailsOnTransactions { get; set; }
        public bool InclusiveExclusiveTaxOnRate { get; set; }
        public bool DisplayPurchasePriceOfItems { get; set; }
        public bool ShowLast5SalePriceOfItems { get; set; }
        public bool FreeItemQuantity { get; set; }
        public bool Count { get; set; }
        public bool TransactionWiseTax { get; set; }
        public bool TransactionWiseDiscount { get; set; }
        public bool EwayBillNo { get; set; }
        public bool QuickEntry { get; set; }
        public bool DoNotShowInvoicePreview { get; set; }
        public bool EnablePasscodeForTransactionEditDelete { get; set; }
        public bool DiscountDuringPayments { get; set; }
        public bool DueDatesAndPaymentTerms { get; set; }
        public bool ShowProfitWhileMakingSaleInvoice { get; set; }
        public bool CollectPaymentOnline { get; set; }

        /// <summary>
        /// Every flag from here down starts true through its initializer, while the flags above
        /// have none and start false.
        /// </summary>
        public bool IncludeTaxBreakdown { get; set; } = true;
        public bool IncludePaymentTerms { get; set; } = true;

        public string DefaultPaymentTerms { get; set; } = "Due on receipt";

        public string InvoiceFooterText { get; set; } = "";

        public bool ShowBankDetailsOnInvoice { get; set; } = true;

        [MaxLength(50)]
        public string DefaultInvoiceTemplate { get; set; } = "Modern";

        public bool PrintReceipt { get; set; } = true;
        public bool PrintCustomerCopy { get; set; } = true;
        public bool PrintMerchantCopy { get; set; } = true;

        [MaxLength(200)]
        public string ReceiptFooter { get; set; } = "Thank you for your business!";

        /// <summary>
        /// The default of 48 lies inside the accepted 30 to 80 range, so it passes this check.
        /// </summary>
        [Range(30, 80)]
        public int ReceiptWidth { get; set; } = 48;

        public bool EnableBarcodeScanning { get; set; } = true;
        public bool EnableInventoryTracking { get; set; } = true;
        public bool EnableCustomerCredit { get; set; } = true;
        public bool AllowNegativeStock { get; set; } = true;

        [MaxLength(10)]
        public string Currency { get; set; } = "INR";

        /// <summary>
        /// The default is an IANA time zone identifier.
        /// </summary>
        [MaxLength(100)]
        public string TimeZone { get; set; } = "Asia/Kolkata";

        /// <summary>
        /// A .NET custom date format with a two-digit day and month and a four-digit year; each
        /// slash is replaced by the culture's date separator.
        /// </summary>
        [MaxLength(50)]
        public string DateFormat { get; set; } = "dd/MM/yyyy";

        /// <summary>
        /// A .NET custom number format: with comma grouping and a dot decimal, 1234.5 shows as
        /// 1,234.50 and 0.5 as 0.50.
        /// </summary>
        [MaxLength(50)]
        public string NumberFormat { get; set; } = "#,##0.00";

        public bool ShowStatusSeal { get; set; } = true;
        public bool InvoiceBillNo { get; set; } = true;
        public bool BillingNameOfParties { get; set; } = true;

        [MaxLength(50)]
        public string CountText { get; set; } = "Count";

        public bool RoundOffTotal { get; set; } = true;
        /// <summary>
        /// The rounding choices are stored as text, so RoundOffTo holds the string "1" and not a
        /// number, and each is capped at 50 characters.
        /// </summary>
        [MaxLength(50)]
        public string RoundOffNearest { get; set; } = "Nearest";
        [MaxLength(50)]
        public string RoundOffTo { get; set; } = "1";

        public bool LinkPaymentsToInvoices { get; set; } = true;

        [MaxLength(50)]
        public string BillingType { get; set; } = "FullSale";
        #region Payment Gateway Settings
        /// <summary>
        /// The key, key secret and webhook secret below start empty, and test mode starts on.
        /// </summary>
        [MaxLength(50)]
        public string PaymentProvider { get; set; } = "Razorpay";
        [MaxLength(200)]
        public string PaymentGatewayKeyId { get; set; } = string.Empty;
        [MaxLength(500)]
        public string PaymentGatewayKeySecret { get; set; } = string.Empty;
        [MaxLength(500)]
        public string PaymentGatewayWebhookSecret { get; set; } = string.Empty;
        public bool PaymentGatewayTestMode { get; set; } = true;

        #endregion

        #region WhatsApp & SMS Invoice Settings
        [MaxLength(20)]
        public string StoreWhatsAppNumber { get; set; } = string.Empty;

        /// <summary>
        /// Placeholders are written in double braces and lines break with CRLF; unlike the SMS
        /// template, this one has no MaxLength limit.
        /// </summary>
        public string WhatsAppInvoiceTemplate { get; set; } =
            "Dear {{CustomerName}},\r\n\r\nThank you for your purchase! 🙏\r\n\r\n📄 Invoice: {{InvoiceNumber}}\r\n💰 Total: {{Amount}}\r\n💵 Paid: {{Paid}}\r\n{{DueText}}\r\n\r\n{{StoreName}}";

        /// <summary>
        /// {{DueText}} follows {{Paid}} with nothing between them, so any space or punctuation
        /// before it has to come from the DueText value.
        /// </summary>
        [MaxLength(1000)]
        public string SmsInvoiceTemplate { get; set; } =
            "Dear {{CustomerName}}, Thank you for your purchase! Invoice: {{InvoiceNumber}}, Total: {{Amount}}, Paid: {{Paid}}{{DueText}} - {{StoreName}}";
        #endregion
    }
}
