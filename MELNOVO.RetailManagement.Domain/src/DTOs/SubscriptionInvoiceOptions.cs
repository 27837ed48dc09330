/*
 * Seller details and GST settings for subscription invoices; SectionName is the configuration
 * section they belong to, and each initializer gives the value used when nothing overrides it.
 */
namespace MELNOVO.RetailManagement.Domain.DTOs
{
    public class SubscriptionInvoiceOptions
    {
        public const string SectionName = "SubscriptionInvoice";

        public bool GstEnabled { get; set; } = true;
        /// <summary>
        /// A fraction, not a percentage: 0.18 means 18 percent, whereas
        /// StoreSettingsModel.DefaultTaxRate accepts 0 to 100.
        /// </summary>
        public decimal GstRate { get; set; } = 0.18m;

        public string BrandName { get; set; } = "LedgerBook";
        public string SellerName { get; set; } = "LEDGERBOOK";
        public string SellerAddress { get; set; } = "Sample City, Sample State";
        public string SellerGstin { get; set; } = string.Empty;
        public string SellerPan { get; set; } = string.Empty;
        public string SellerSac { get; set; } = "9983";
        public string SellerEmail { get; set; } = "billing@ledgerbook.example";
        public string SellerWebsite { get; set; } = "www.ledgerbook.example";
    }
}
