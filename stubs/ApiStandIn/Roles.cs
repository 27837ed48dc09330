// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The roles, kept in memory: each a name and the permission keys it grants. The owner's role is
// there from the start with every permission; a user's token carries the grants of its roles.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace ApiStandIn;

public sealed class Role
{
    public Guid RoleId { get; init; } = Guid.NewGuid();
    public required string RoleName { get; set; }
    public IReadOnlyList<string> Permissions { get; set; } = [];
}

/// <summary>A module of the roles page: one feature enum of the Domain and its members as keys.</summary>
public sealed record PermissionModule(string FeatureGroup, string DisplayName, IReadOnlyList<string> Keys);

public sealed class Roles
{
    private readonly ConcurrentDictionary<Guid, Role> _roles = new();

    public Roles() => Add(ApiStandIn.Permissions.OwnerRole, ApiStandIn.Permissions.All);

    /// <summary>
    /// The Domain's feature enums (SalesFeature, UserFeature, ...), each member a key such as
    /// "SalesFeature.View". AuthFeature names the sign-in calls everyone makes, not a grant.
    /// </summary>
    public static IReadOnlyList<PermissionModule> Modules { get; } = typeof(MELNOVO.RetailManagement.Domain.SalesFeature)
        .Assembly.GetExportedTypes()
        .Where(t => t.IsEnum && t.Namespace == "MELNOVO.RetailManagement.Domain"
            && t.Name.EndsWith("Feature", StringComparison.Ordinal) && t.Name != "AuthFeature")
        .OrderBy(t => t.Name, StringComparer.Ordinal)
        .Select(t => new PermissionModule(t.Name,
            Regex.Replace(t.Name[..^"Feature".Length], "(?<=[a-z])(?=[A-Z])", " "),
            Enum.GetNames(t).Select(member => $"{t.Name}.{member}").ToList()))
        .ToList();

    public IReadOnlyList<Role> All => _roles.Values.OrderBy(r => r.RoleName, StringComparer.OrdinalIgnoreCase).ToList();

    public Role? Find(Guid id) => _roles.GetValueOrDefault(id);

    public Role? FindByName(string? name) =>
        _roles.Values.FirstOrDefault(r => string.Equals(r.RoleName, name?.Trim(), StringComparison.OrdinalIgnoreCase));

    public Role Add(string name, IEnumerable<string> permissions)
    {
        var role = new Role { RoleName = name.Trim(), Permissions = permissions.Distinct().ToList() };
        _roles[role.RoleId] = role;
        return role;
    }

    public bool Remove(Guid id) => _roles.TryRemove(id, out _);

    /// <summary>The keys that the named roles grant together.</summary>
    public IEnumerable<string> PermissionsOf(IEnumerable<string> roleNames) =>
        roleNames.Select(FindByName).OfType<Role>().SelectMany(r => r.Permissions).Distinct();
}
