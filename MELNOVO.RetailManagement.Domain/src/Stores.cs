using System.ComponentModel.DataAnnotations;
using MELNOVO.RetailManagement.Entities.Models;
namespace MELNOVO.RetailManagement.Domain
{
    public class Stores : BaseEntityWithTenant
    {
        public Stores()
        {
            // Created up front so BankDetails is never null on a new store and invoice printing
            // can read its fields directly. Every field inside starts null.
            BankDetails = new BankDetails();
        }
        [Required]
        public String StoreName { get; set; }

        [Required]
        public String Address { get; set; }

        /// <summary>
        /// File name used when no photo has been set.
        /// </summary>
        public string Photo { get; set; } = "default.jpg";
        public string? Signature { get; set; }

        // Inventory template chosen at install time (PRD 5.9).
        public IndustryTypeEnum IndustryType { get; set; }

        // GST details required for GST invoicing (PRD 11.3).
        public bool IsGSTRegistered { get; set; }

        // GST Identification Number of this store/clinic.
        public string? GSTIN { get; set; }

        // First two characters of the store's GSTIN identifies its state (Appendix B.3.1).
        // Drives the intra-state (CGST+SGST) vs inter-state (IGST) decision on every
        // invoice - denormalised here so the sales path never has to parse GSTIN.
        public string StateCode { get; set; } = string.Empty;

        // Permanent Account Number of the store - printed on the invoice along
        // with the GSTIN (PRD 11.15.4).
        public string? PAN { get; set; }

        [MaxLength(100)]
        public string? DrugLicenseNo { get; set; }

        // ── Bank / merchant payment details (PRD 4.6) ──────────────────────────────
        // Store-level settings printed on invoices.
        public BankDetails BankDetails { get; set; }

        /// <summary>
        /// Marked virtual so EF Core lazy-loading proxies, when enabled, can fill it. It is null
        /// until loaded, because the constructor does not set it.
        /// </summary>
        public virtual ICollection<Party> Parties { get; set; }
    }

    public class BankDetails
    {
        public BankDetails() { }

        // ── Bank Account ───────────────────────────────
        public string? BankName { get; set; }
        public string? AccountHolderName { get; set; }
        public string? AccountNo { get; set; }
        public string? IFSC { get; set; }

        // ── UPI ────────────────────────────────────────
        public string? UPIID { get; set; }
    }

    /// <summary>
    /// Display labels for the industry types a store can be set up with.
    /// </summary>
    public static class IndustryTypeLabels
    {
        /// <summary>
        /// Any value not listed, including one added to the enum later, falls back to its enum name
        /// instead of throwing.
        /// </summary>
        public static string For(IndustryTypeEnum t) => t switch
        {
            IndustryTypeEnum.Pharmacy => "Medical store / Pharmacy",
            IndustryTypeEnum.Healthcare => "Clinic / Healthcare",
            IndustryTypeEnum.Retail => "Retail shop",
            IndustryTypeEnum.Food => "Kirana / Grocery / Food",
            IndustryTypeEnum.Clothing => "Clothing / Garments",
            IndustryTypeEnum.ElectronicsFurniture => "Electronics & Furniture",
            IndustryTypeEnum.Hardware => "Hardware",
            IndustryTypeEnum.Automotive => "Auto / Vehicles",
            IndustryTypeEnum.Other => "Other (all item lists)",
            _ => t.ToString()
        };
    }
}
