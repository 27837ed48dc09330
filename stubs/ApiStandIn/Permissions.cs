// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The roles and permission names the UI checks; the owner holds all of them.
namespace ApiStandIn;

public static class Permissions
{
    /// <summary>The owner's role. UserProfile and UserDialog treat TenantAdmin as an admin viewer.</summary>
    public const string OwnerRole = "TenantAdmin";

    /// <summary>
    /// Every name used in the UI's [Authorize(Policy = ...)], AuthorizeView Policy and
    /// HasPermissionAsync calls. Each becomes one "Permission" claim in the owner's token.
    /// An area that checks a new name adds it here.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        "AccountFeature.View", "AccountFeature.Add", "AccountFeature.Edit", "AccountFeature.Delete",
        "CategoryFeature.View", "CategoryFeature.Add", "CategoryFeature.Edit", "CategoryFeature.Delete",
        "ExpenseFeature.View", "ExpenseFeature.Add", "ExpenseFeature.Edit", "ExpenseFeature.Delete",
        "JournalEntryFeature.View", "JournalEntryFeature.Add", "JournalEntryFeature.Edit",
        "JournalEntryFeature.Delete", "JournalEntryFeature.Approve",
        "PartyFeature.View", "PartyFeature.Add", "PartyFeature.Edit", "PartyFeature.Delete",
        "ProductsFeature.View", "ProductsFeature.Add", "ProductsFeature.Edit", "ProductsFeature.Delete",
        "PurchaseFeature.View", "PurchaseFeature.Add",
        "ReportsFeature.AccountingReport",
        "RoleFeature.View", "RoleFeature.Add", "RoleFeature.Edit", "RoleFeature.Delete",
        "SalesFeature.View", "SalesFeature.Add", "SalesFeature.Edit",
        "StoreFeature.View", "StoreFeature.Add", "StoreFeature.Edit",
        "StoreSettingsFeature.View",
        "UserFeature.View", "UserFeature.Add", "UserFeature.Edit", "UserFeature.Delete",
    ];
}
