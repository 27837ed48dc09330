/*
 * A purchase payment entry tied to an existing purchase through a PurchaseId marked NonEmptyGuid.
 */
using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain;

public class AddNewPayment : PurchasePaymentHistoryDTO
{
    [NonEmptyGuid]
    public Guid PurchaseId { get; set; }
}
