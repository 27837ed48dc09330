/*
 * Checks permissions granted by a JWT in two ways. The first is
 * AppAuthenticationService.HasPermissionAsync, which reads the token kept in in-memory storage.
 * The second is the authorization policies that AddRetailWeb registers, run against principals
 * built by hand. Tokens are written unsigned, carrying only the given claims and an expiry.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using MELNOVO.RetailManagement.UI.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using MELNOVO.RetailManagement.UI.Web;

namespace MELNOVO.RetailManagement.Tests.Shell;

/// <summary>
/// Permissions as the token grants them: to the service that pages ask, and to the policies that
/// guard pages and buttons.
/// </summary>
public class PermissionTests
{
    /// <summary>
    /// Writes an unsigned JWT with only the given claims and expiry, which the test then stores as
    /// if a sign-in had kept it.
    /// </summary>
    private static string Token(DateTime expires, params Claim[] claims) =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, expires: expires));

    private static readonly Claim Admin = new(ClaimTypes.Role, "Admin");
    private static readonly Claim ViewSales = new("Permission", "SalesFeature.View");

    [Fact]
    public async Task Admin_holds_every_permission_others_only_those_named_and_an_expired_or_broken_token_none()
    {
        var storage = new ShellHarness.MemoryStorage();
        // The first dependency is given as null!, so this passes only if HasPermissionAsync works
        // from the stored token without using it.
        var auth = new AppAuthenticationService(null!, storage);

        await storage.SaveTokenAsync(Token(DateTime.UtcNow.AddHours(1), Admin));
        Assert.True(await auth.HasPermissionAsync("UserFeature.Delete"));

        await storage.SaveTokenAsync(Token(DateTime.UtcNow.AddHours(1), ViewSales));
        Assert.True(await auth.HasPermissionAsync("SalesFeature.View"));
        Assert.False(await auth.HasPermissionAsync("SalesFeature.Edit"));

        // Expired one minute ago, so even the Admin role grants nothing.
        await storage.SaveTokenAsync(Token(DateTime.UtcNow.AddMinutes(-1), Admin));
        Assert.False(await auth.HasPermissionAsync("SalesFeature.View"));

        await storage.SaveTokenAsync("not-a-token");
        // A string that is not a JWT makes the check throw rather than return false, and any
        // exception type passes.
        await Assert.ThrowsAnyAsync<Exception>(() => auth.HasPermissionAsync("SalesFeature.View"));
    }

    [Fact]
    public async Task Policies_grant_as_the_service_does()
    {
        // Uses the same registration as the web host, so the program's real policies are
        // evaluated.
        var services = new ServiceCollection().AddLogging().AddRetailWeb("http://standin/").BuildServiceProvider();
        var authorization = services.GetRequiredService<IAuthorizationService>();
        ClaimsPrincipal User(params Claim[] claims) => new(new ClaimsIdentity(claims, "jwt"));

        Assert.True((await authorization.AuthorizeAsync(User(Admin), "ReportsFeature.AccountingReport")).Succeeded);
        // A claim grants its own policy (UserAdminTests checks each one), never another's.
        Assert.False((await authorization.AuthorizeAsync(User(ViewSales), "PurchaseFeature.View")).Succeeded);
        // Role names match case-sensitively, so a lowercase "admin" role gets none of Admin's
        // rights.
        Assert.False((await authorization.AuthorizeAsync(User(new Claim(ClaimTypes.Role, "admin")), "SalesFeature.View")).Succeeded);
    }
}
