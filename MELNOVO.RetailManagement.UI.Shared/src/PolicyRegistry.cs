using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.UI.Shared;

/// <summary>
/// One authorization policy per permission name ("SalesFeature.View", "ReportsFeature.DayBook",
/// ...), granted the way AppAuthenticationService.HasPermissionAsync grants a permission: the
/// "Admin" role holds every permission, anyone else needs a "Permission" claim with that name.
/// </summary>
public static class PolicyRegistry
{
    private static readonly Type[] FeatureEnums =
    [
        typeof(PartyFeature), typeof(AccountFeature), typeof(JournalEntryFeature), typeof(StoreSettingsFeature),
        typeof(SalesFeature), typeof(InvoiceFeature), typeof(PaymentFeature), typeof(PurchaseFeature),
        typeof(ProductsFeature), typeof(CategoryFeature), typeof(ExpenseFeature), typeof(StaffFeature),
        typeof(UserFeature), typeof(RoleFeature), typeof(StoreFeature), typeof(ReportsFeature),
    ];

    public static void AddRetailPolicies(AuthorizationOptions options)
    {
        foreach (var feature in FeatureEnums)
        {
            foreach (var action in Enum.GetNames(feature))
            {
                var permission = $"{feature.Name}.{action}";
                options.AddPolicy(permission, policy => policy.RequireAssertion(context =>
                    context.User.HasClaim(ClaimTypes.Role, "Admin") || context.User.HasClaim("Permission", permission)));
            }
        }
    }
}
