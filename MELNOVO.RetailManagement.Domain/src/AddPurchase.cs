/*
 * Input for creating a purchase, adding the party, purchase type, fully-paid flag, status and an
 * optional linked purchase to the shared purchase header, lines and totals.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain
{
    public class AddPurchase : BasePurchaseDto
    {
        public Guid PartyId { get; set; }

        [MaxLength(100)]
        public string? PartyName { get; set; }

        [MaxLength(20)]
        [RegularExpression(@"^[0-9]{6,15}$", ErrorMessage = "Enter a valid mobile number")]
        public string? PartyMobile { get; set; }

        [Required]
        public PurchaseTypeEnum PurchaseType { get; set; } = PurchaseTypeEnum.PurchaseInvoice;

        [Required]
        public bool IsFullyPaid { get; set; }

        [Required]
        public StatusEnum Status { get; set; } = StatusEnum.Confirmed;

        public Guid? LinkedPurchaseId { get; set; }
    }
}
