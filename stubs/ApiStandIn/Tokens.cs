// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Makes the sign-in JWT (HMAC-SHA256, with a key made at start-up) carrying the claims the UI reads.
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace ApiStandIn;

public sealed class Tokens
{
    public const string Issuer = "ApiStandIn";
    public const string Audience = "ApiStandIn";

    private readonly TimeSpan _lifetime;
    private readonly Roles _roles;

    public Tokens(IConfiguration configuration, Roles roles)
    {
        _roles = roles;
        _lifetime = TimeSpan.FromMinutes(configuration.GetValue("TokenLifetimeMinutes", 480));
    }

    /// <summary>New at every start, so tokens from an earlier run no longer sign in.</summary>
    public SymmetricSecurityKey Key { get; } = new(RandomNumberGenerator.GetBytes(64));

    /// <summary>
    /// The claim types are written as they are (no short names): the UI reads the role under its
    /// full URI, the name under ClaimTypes.Name, and "Permission", "StoreId", "must_set_password".
    /// The permissions are the user's own and those its roles grant at the time of issue.
    /// </summary>
    public string Issue(User user)
    {
        var claims = new List<Claim>
        {
            new("sub", user.Id.ToString()),
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Name, user.Email),
            new(ClaimTypes.GivenName, user.Name),
            new("StoreId", user.StoreId.ToString()),
            new("must_set_password", user.HasPassword ? "false" : "true"),
        };
        claims.AddRange(user.Roles.Select(r => new Claim(ClaimTypes.Role, r)));
        claims.AddRange(user.Permissions.Union(_roles.PermissionsOf(user.Roles)).Select(p => new Claim("Permission", p)));

        var now = DateTime.UtcNow;
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Issuer = Issuer,
            Audience = Audience,
            IssuedAt = now,
            NotBefore = now,
            Expires = now + _lifetime,
            SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.HmacSha256),
        });
    }

    public TokenValidationParameters ValidationParameters => new()
    {
        ValidIssuer = Issuer,
        ValidAudience = Audience,
        IssuerSigningKey = Key,
        ValidateLifetime = true,
        ClockSkew = TimeSpan.FromSeconds(30),
        NameClaimType = ClaimTypes.Name,
        RoleClaimType = ClaimTypes.Role,
    };
}
