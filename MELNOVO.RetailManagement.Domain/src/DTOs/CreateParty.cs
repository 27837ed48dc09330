using System.ComponentModel.DataAnnotations;

namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A new customer or supplier, as the party form sends it.
/// </summary>
public class CreateParty
{
    public Party.TypeEnum Type { get; set; }

    [Required(ErrorMessage = "Name is required")]
    public string? Name { get; set; }

    public string? CountryCode { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public string? Address { get; set; }
    public string? GSTIN { get; set; }
    public string? PAN { get; set; }
    public string? StateCode { get; set; }
    public decimal CreditLimit { get; set; }
    public decimal AvailableCreditLimit { get; set; }
    public BankDetails? BankDetails { get; set; }
}

/// <summary>
/// An edited party: the form's fields and the id of the party they replace.
/// </summary>
public class UpdateParty : CreateParty
{
    public Guid Id { get; set; }
}
