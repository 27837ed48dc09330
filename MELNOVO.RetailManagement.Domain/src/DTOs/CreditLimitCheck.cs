namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// The answer to a party's credit-limit check. The sales form keeps it but reads none of its
/// fields.
/// </summary>
public class CreditLimitCheck
{
}
