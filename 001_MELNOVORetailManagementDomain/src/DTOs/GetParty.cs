namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A customer or supplier as the party list returns it.
/// </summary>
public class GetParty
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Mobile { get; set; }
}
