namespace MELNOVO.RetailManagement.Entities.Models;

/// <summary>
/// Email and password sign-in request.
/// </summary>
public class LoginVM
{
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public bool RememberMe { get; set; }
}
