namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A payment added to an existing sales invoice.
/// </summary>
public class AddNewSalesPayment : SalesPaymentHistoryDTO
{
    [NonEmptyGuid]
    public Guid SalesId { get; set; }
}
