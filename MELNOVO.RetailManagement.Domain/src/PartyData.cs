/*
 * Party snapshot attached to a purchase view; GetPurchase reads its GSTIN before PartyGSTIN when
 * deciding whether the supplier is B2B.
 */
namespace MELNOVO.RetailManagement.Domain;

public class PartyData
{
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? CountryCode { get; set; }
    public string? Mobile { get; set; }
    public string? GSTIN { get; set; }
    public string? Address { get; set; }
    public decimal CreditLimit { get; set; }
    public decimal AvailableCreditLimit { get; set; }
    public decimal Balance { get; set; }
}
