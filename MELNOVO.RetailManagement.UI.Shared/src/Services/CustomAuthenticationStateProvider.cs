using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    /// <summary>
    /// Authentication state provider that reads the stored JWT and caches the resulting state
    /// </summary>
    public class CustomAuthenticationStateProvider : AuthenticationStateProvider
    {
        private readonly IStorageService _storageService;
        
        // Cache to avoid repeated token validation calls
        private AuthenticationState? _cachedAuthState;
        /// <summary>
        /// MinValue makes the cache start out expired.
        /// </summary>
        private DateTime _cacheExpiry = DateTime.MinValue;
        private string? _cachedToken;
        private const int CacheDurationMinutes = 5; // Cache for 5 minutes

        public CustomAuthenticationStateProvider(IStorageService storageService)
        {
            _storageService = storageService;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            try
            {
                // Unsupported platforms always get an anonymous state
                if (!OperatingSystem.IsBrowser() &&
                    !OperatingSystem.IsAndroid() &&
                    !OperatingSystem.IsIOS() &&
                    !OperatingSystem.IsMacCatalyst() &&
                    !OperatingSystem.IsWindows())
                {
                    // The stored token is never read on these hosts, so it is neither used nor
                    // removed.
                    return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
                }

                // Storage is read on every call; the cache only saves parsing the token again.
                var token = await _storageService.GetTokenAsync();

                // Check cache first
                if (_cachedAuthState != null &&
                    !string.IsNullOrEmpty(token) &&
                    _cachedToken == token &&
                    _cacheExpiry > DateTime.UtcNow)
                {
                    // The cached state is reused only for the exact same token string; any other
                    // token rebuilds it.
                    return _cachedAuthState;
                }

                var anonymous = new ClaimsIdentity(); // Empty identity for anonymous users

                if (!string.IsNullOrEmpty(token))
                {
                    // ReadJwtToken throws on a malformed token; the catch below deletes it just
                    // like an expired one.
                    try
                    {
                        var claims = ValidateToken(token);
                        // A token that parses but carries no claims is deleted as well.
                        if (claims != null && claims.Any())
                        {
                            // A non-empty authentication type is what makes IsAuthenticated true.
                            var identity = new ClaimsIdentity(claims, "jwt");
                            var user = new ClaimsPrincipal(identity);

                            // Cache the successful authentication state
                            _cachedAuthState = new AuthenticationState(user);
                            _cachedToken = token;
                            // The entry lasts five minutes from now whatever the token's own
                            // expiry is; built at 10:00, it is reused until 10:05.
                            _cacheExpiry = DateTime.UtcNow.AddMinutes(CacheDurationMinutes);

                            return _cachedAuthState;
                        }
                        else
                        {
                            // Invalid or expired token, remove it
                            await _storageService.RemoveTokenAsync();
                            
                            // Clear cache
                            ClearCache();
                            
                            return new AuthenticationState(new ClaimsPrincipal(anonymous));
                        }
                    }
                    catch
                    {
                        // Token validation failed, remove invalid token
                        await _storageService.RemoveTokenAsync();
                        
                        // Clear cache
                        ClearCache();
                        
                        return new AuthenticationState(new ClaimsPrincipal(anonymous));
                    }
                }

                // No token, return anonymous state
                
                // Clear cache since no valid auth
                ClearCache();
                
                return new AuthenticationState(new ClaimsPrincipal(anonymous));
            }
            catch
            {
                // Clear cache on error
                ClearCache();
                
                // On any error, return anonymous state
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
            }
        }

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

        /// <summary>
        /// Clears the authentication state cache
        /// </summary>
        private void ClearCache()
        {
            _cachedAuthState = null;
            _cachedToken = null;
            _cacheExpiry = DateTime.MinValue;
        }

        /// <summary>
        /// Immediately update authentication state and cache without waiting for storage retrieval
        /// </summary>
        public void NotifyUserAuthentication(string token)
        {
            var claims = ValidateToken(token);
            // For an expired token claims is null, and the identity has no claims but still counts
            // as authenticated because of the "jwt" type. A malformed token throws out of this
            // method.
            var identity = new ClaimsIdentity(claims ?? Enumerable.Empty<Claim>(), "jwt");
            var user = new ClaimsPrincipal(identity);
            var authState = new AuthenticationState(user);

            // Update cache immediately with new token
            _cachedAuthState = authState;
            // GetAuthenticationStateAsync reuses this entry only if storage then returns this same
            // token.
            _cachedToken = token;
            _cacheExpiry = DateTime.UtcNow.AddMinutes(CacheDurationMinutes);
            
            // Notify subscribers
            NotifyAuthenticationStateChanged(Task.FromResult(authState));
        }

        /// <summary>
        /// Immediately clear authentication state and cache
        /// </summary>
        public void NotifyUserLogout()
        {
            // Clear cache immediately for logout
            ClearCache();
            
            // The cache is now empty, so a later GetAuthenticationStateAsync rebuilds an
            // authenticated state if the token is still in storage. LogoutAsync removes the token
            // before calling this for that reason.
            var anonymousUser = new ClaimsPrincipal(new ClaimsIdentity());
            var anonymousState = new AuthenticationState(anonymousUser);
            
            // Notify subscribers
            NotifyAuthenticationStateChanged(Task.FromResult(anonymousState));
        }

        /// <summary>
        /// Logout that clears all auth state
        /// </summary>
        public async Task LogoutAsync()
        {
            // 1. Remove token from persistent storage
            await _storageService.RemoveTokenAsync();
            
            // 2. Clear in-memory cache
            NotifyUserLogout();
        }
    }
}
