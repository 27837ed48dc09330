using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// The reason given when a sales invoice is voided.
/// </summary>
public class CancelSalesRequest
{
    [Required(ErrorMessage = "Cancellation reason is required")]
    [MaxLength(500)]
    public string Reason { get; set; } = string.Empty;
}
