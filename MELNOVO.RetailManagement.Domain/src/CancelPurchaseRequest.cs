/*
 * Carries the required reason for cancelling a purchase, at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

public class CancelPurchaseRequest
{
    [Required(ErrorMessage = "Cancellation reason is required")]
    [MaxLength(500)]
    public string Reason { get; set; } = string.Empty;
}
