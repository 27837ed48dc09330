/*
 * Handles client-side login and reads user details from the stored token. The login methods post
 * credentials or an OTP to the auth API and save the returned token through the storage service.
 * The role, permission and name queries later read that token back, decode it through
 * ValidateToken and pick values from its claims. A missing or expired token makes these queries
 * return empty, false or null, so they only give results after a successful login has stored a
 * token that has not yet expired.
 */
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Linq;

namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    public class AppAuthenticationService : IAppAuthenticationService
    {
        private readonly IAPIService _apiService;
        private readonly IStorageService _storageService;

        public AppAuthenticationService(IAPIService apiService,
            IStorageService storageService)
        {
            _apiService = apiService;
            _storageService = storageService;
        }

        public async Task<(bool Success, string Message)> LoginAsync(Entities.Models.LoginVM loginVM)
        {
            var response = await _apiService.PostAsync<APIResponseDTO<string>>("api/auth/Login", loginVM);
            if (response != null && response.IsSuccess && response.Data != null)
            {
                await _storageService.SaveTokenAsync(response.Data);                
                // On success the token string itself is returned as the message.
                return (true, response.Data);
            }                
            // If the call gave no response at all, the message is null.
            return (false, response?.Message);
        }

        public async Task<(bool Success, string Message)> LoginWithOtpAsync(Entities.Models.OtpLoginVM loginVM)
        {
            var response = await _apiService.PostAsync<APIResponseDTO<string>>("api/auth/OtpBasedLogin", loginVM);
            if (response != null && response.IsSuccess && response.Data != null)
            {                
                await _storageService.SaveTokenAsync(response.Data);
                return (true, response.Data);
            }
            return (false, response?.Message);
        }

        public async Task<(bool Success, string Message)> SendOtpAsync(string email)
        {
            // The email is escaped into the query string, and the request body is an empty object.
            var response = await _apiService.PostAsync<APIResponseDTO<string>>($"api/auth/SendOtp?email={Uri.EscapeDataString(email)}", new object());
            if (response != null && response.IsSuccess)
            {
                return (true, response.Message);
            }
            else
            {
                // A missing response or a missing message falls back to a fixed text.
                return (false, response?.Message ?? "Failed to send OTP");
            }
        }

        public async Task<IEnumerable<string>> GetUserRolesAsync()
        {
            var token = await _storageService.GetTokenAsync();
            if (string.IsNullOrEmpty(token))
            {
                return Enumerable.Empty<string>();
            }

            var claims = ValidateToken(token);
            if (claims == null) return Enumerable.Empty<string>();

            // Only claims with the full role claim URI count. For example, a token with the roles
            // Admin and Cashier yields both names.
            return claims
                .Where(c => c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role")
                .Select(c => c.Value);
        }

        public async Task<bool> HasPermissionAsync(string permission)
        {
            var token = await _storageService.GetTokenAsync();
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            var claims = ValidateToken(token);
            if (claims == null) return false;

            // Check role-based permissions
            var roles = claims.Where(c => c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role");
            // The Admin role grants every permission without checking any Permission claims.
            if (roles.Any(r => r.Value == "Admin")) return true; // Admin has all permissions

            // Check permission-based claims
            var permissions = claims.Where(c => c.Type == "Permission");
            return permissions.Any(p => p.Value == permission);
        }

        public async Task<string?> GetUserNameAsync()
        {
            var token = await _storageService.GetTokenAsync();
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            var claims = ValidateToken(token);
            if (claims == null) return null;

            // The first claim of either name type wins, whether it is the long URI form or the
            // short "name" form.
            return claims.FirstOrDefault(c => 
                c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name" || 
                c.Type == "name")?.Value;
        }

        /// <summary>
        /// Decodes the token with ReadJwtToken and returns its claims only while ValidTo is later
        /// than the current UTC time. Otherwise it returns null.
        /// </summary>
        private IEnumerable<Claim>? ValidateToken(string token)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var jwtToken = tokenHandler.ReadJwtToken(token);
            if (jwtToken.ValidTo > DateTime.UtcNow)
            {
                return jwtToken.Claims;
            }
            return null;
        }
    }
}
