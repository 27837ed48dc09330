/*
 * Input for creating a sale, adding the party, sales type (TaxInvoice by default), fully-paid
 * flag, an option to use the party balance and an optional linked invoice to the shared sales
 * header, lines and totals.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain
{
    public class AddSales : BaseSalesDto
    {
        public Guid PartyId { get; set; }

        /// <summary>
        /// Optional phone for the party.
        /// </summary>
        [OptionalPhone]
        public string? PartyMobile { get; set; }

        // Optional display name
        public string? PartyName { get; set; }

        [Required]
        public SalesTypeEnum SalesType { get; set; } = SalesTypeEnum.TaxInvoice;

        [Required]
        public bool IsFullyPaid { get; set; }

        public bool UsePartyBalance { get; set; } = false;

        public Guid? LinkedInvoiceId { get; set; }
    }
}
