/*
 * Sign-in contract: password and OTP logins and OTP sending each report a success flag with a
 * message.
 */
using MELNOVO.RetailManagement.Entities.Models;

public interface IAppAuthenticationService
{
    Task<(bool Success, string Message)> LoginAsync(LoginVM loginVM);
    Task<(bool Success, string Message)> LoginWithOtpAsync(OtpLoginVM loginVM);
    Task<(bool Success, string Message)> SendOtpAsync(string email);
    Task<bool> HasPermissionAsync(string permission);
}
