namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A customer or supplier as the party list and detail return it: what was saved, with its id and
/// the balance the server keeps (negative when a customer owes, positive when the store owes a
/// supplier).
/// </summary>
public class GetParty : CreateParty
{
    public Guid Id { get; set; }
    public decimal Balance { get; set; }
}
