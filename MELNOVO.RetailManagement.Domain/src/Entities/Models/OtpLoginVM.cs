namespace MELNOVO.RetailManagement.Entities.Models;

/// <summary>
/// One-time-code sign-in request; Email carries the email address or the prefixed mobile number.
/// </summary>
public class OtpLoginVM
{
    public string Email { get; set; } = string.Empty;
    public string Otp { get; set; } = string.Empty;
    public bool RememberMe { get; set; }
}
