namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// A user as the user list, the profile and the user dialogs show one. Photo is the path of the
/// uploaded picture, served under the API's /uploads/.
/// </summary>
public class UserResponse
{
    public string Id { get; set; } = string.Empty;
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Address { get; set; }
    public string? Photo { get; set; }
    public List<string> Roles { get; set; } = new();
    public Guid StoreId { get; set; }
}
