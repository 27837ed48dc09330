// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Roles and the permissions they grant. The permission list is a subscription read (it says which
// modules the plan makes available: none while the store is unpaid) and answers while unpaid; the
// rest are business endpoints behind the subscription gate.
namespace ApiStandIn.Endpoints;

public sealed record RoleRequest(Guid RoleId, string? RoleName, List<string>? Permissions);

public static class RoleEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        var role = app.MapGroup("api/role");

        role.MapGet("ViewRoles", (Roles roles) => Api.Ok(roles.All));

        // { modules: [ { featureGroup, displayName, isAvailableInPlan, permissions: [ { key, label, granted } ] } ] }
        role.MapGet("GetAvailablePermissions", (Guid? roleId, Roles roles, Billing billing) =>
        {
            var granted = roleId is { } id ? roles.Find(id)?.Permissions ?? [] : [];
            return Api.Ok(new
            {
                modules = Roles.Modules.Select(module => new
                {
                    featureGroup = module.FeatureGroup,
                    displayName = module.DisplayName,
                    isAvailableInPlan = billing.IsPaid,
                    permissions = module.Keys.Select(key => new
                    {
                        key,
                        label = key[(key.IndexOf('.') + 1)..],
                        granted = granted.Contains(key),
                    }),
                }),
            });
        }).Ungated();

        role.MapPost("AddRole", (RoleRequest? body, Roles roles) =>
        {
            var error = Refused(body, roles, null);
            return error is not null
                ? Api.Fail(error)
                : Api.Ok(roles.Add(body!.RoleName!, Known(body.Permissions)), "Role created.");
        });

        // A new name is carried over to the users who hold the role.
        role.MapPut("EditRole", (RoleRequest? body, Roles roles, Users users) =>
        {
            if (roles.Find(body?.RoleId ?? Guid.Empty) is not { } found) return Api.NotFound("Role not found.");
            var error = Refused(body, roles, found);
            if (error is not null) return Api.Fail(error);
            var newName = body!.RoleName!.Trim();
            foreach (var user in users.All.Where(u => u.Roles.Contains(found.RoleName, StringComparer.OrdinalIgnoreCase)))
                user.Roles = user.Roles.Select(r => string.Equals(r, found.RoleName, StringComparison.OrdinalIgnoreCase) ? newName : r).ToList();
            found.RoleName = newName;
            found.Permissions = Known(body.Permissions);
            return Api.Ok(found, "Role updated.");
        });

        // The users who held the role lose it.
        role.MapDelete("DeleteRole/{id:guid}", (Guid id, Roles roles, Users users) =>
        {
            if (roles.Find(id) is not { } found || !roles.Remove(id)) return Api.NotFound("Role not found.");
            foreach (var user in users.All)
                user.Roles = user.Roles.Where(r => !string.Equals(r, found.RoleName, StringComparison.OrdinalIgnoreCase)).ToList();
            return Api.Ok(found, "Role deleted.");
        });
    }

    private static string? Refused(RoleRequest? body, Roles roles, Role? editing)
    {
        if (string.IsNullOrWhiteSpace(body?.RoleName)) return "The role needs a name.";
        var same = roles.FindByName(body.RoleName);
        return same is not null && same != editing ? $"A role named {same.RoleName} already exists." : null;
    }

    /// <summary>The keys sent that name a permission of some module, each once.</summary>
    private static List<string> Known(IEnumerable<string>? keys) =>
        (keys ?? []).Where(key => Roles.Modules.Any(m => m.Keys.Contains(key))).Distinct().ToList();
}
