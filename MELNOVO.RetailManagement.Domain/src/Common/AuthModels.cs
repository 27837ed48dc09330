using System.ComponentModel.DataAnnotations;

namespace MELNOVO.Common.Domain.Auth;

/// <summary>
/// A new user as an administrator adds one (UserDialog).
/// </summary>
public class RegisterVM
{
    [Required]
    public string? FullName { get; set; }

    [Required, EmailAddress]
    public string? Email { get; set; }

    public string? PhoneNumber { get; set; }
    public string? Address { get; set; }

    [Required, MinLength(6)]
    public string? Password { get; set; }

    [Required]
    public Guid? StoreId { get; set; }

    public List<string> Roles { get; set; } = new();
}

/// <summary>
/// A user's details as an administrator changes them.
/// </summary>
public class EditUserVM
{
    public string? Id { get; set; }

    [Required]
    public string? FullName { get; set; }

    [Required, EmailAddress]
    public string? Email { get; set; }

    public string? PhoneNumber { get; set; }
    public string? Address { get; set; }
    public List<string> Roles { get; set; } = new();
}

/// <summary>
/// The signed-in user's own profile form.
/// </summary>
public class UpdateProfileVM
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? PhoneNumber { get; set; }
}

/// <summary>
/// A role and the permission keys it grants.
/// </summary>
public class RoleResponse
{
    public Guid RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public List<string> Permissions { get; set; } = new();
}

public class CreateRoleVM
{
    public string RoleName { get; set; } = string.Empty;
    public List<string> Permissions { get; set; } = new();
}

public class UpdateRoleVM
{
    public Guid RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public List<string> Permissions { get; set; } = new();
}
