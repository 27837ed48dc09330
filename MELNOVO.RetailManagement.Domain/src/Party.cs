/*
 * Holds one customer or supplier of a store: name, contact details, GSTIN, address, credit limit
 * with the part still available, and balance.
 */
namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A customer or supplier of the store.
/// </summary>
public class Party : BaseEntityWithStore
{
    public string Name { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? CountryCode { get; set; }
    public string? Mobile { get; set; }
    public string? GSTIN { get; set; }
    public string? Address { get; set; }
    public decimal CreditLimit { get; set; }
    public decimal AvailableCreditLimit { get; set; }
    public decimal Balance { get; set; }

    /// <summary>
    /// The two roles, Customer first with value 0, Supplier with 1.
    /// </summary>
    public enum TypeEnum
    {
        Customer,
        Supplier
    }
}
