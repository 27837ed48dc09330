namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// An online payment attempt recorded against a sales invoice.
/// </summary>
public class PaymentTransaction : BaseEntityWithStore
{
}
