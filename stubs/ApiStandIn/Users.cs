// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The users, kept in memory, with salted password hashes; a user without a password must set one.
// Each has a store, roles and a profile (phone, address, photo bytes served under /uploads/).
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;

namespace ApiStandIn;

public sealed class User
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public required string Email { get; set; }
    public required string Name { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Address { get; set; }
    public UserPhoto? Photo { get; set; }
    public Guid StoreId { get; set; }
    public IReadOnlyList<string> Roles { get; set; } = [];
    public IReadOnlyList<string> Permissions { get; set; } = [];
    public bool HasPassword => PasswordHash is not null;

    internal byte[]? PasswordSalt { get; set; }
    internal byte[]? PasswordHash { get; set; }
}

/// <summary>An uploaded picture; Path is what the UI puts after /uploads/.</summary>
public sealed record UserPhoto(string Path, string ContentType, byte[] Bytes);

public sealed class Users
{
    private readonly ConcurrentDictionary<string, User> _byEmail = new(StringComparer.OrdinalIgnoreCase);
    private readonly Stores _stores;

    public Users(Stores stores) => _stores = stores;

    /// <summary>
    /// Adds a user who can sign in. A null password makes a user who has none yet (their token
    /// says must_set_password "true"). Without a store the user joins the first (seeded) store;
    /// without roles and permissions the user gets the owner's (TenantAdmin and every permission).
    /// </summary>
    public User Add(string email, string? password, string name, Guid? storeId = null,
        IEnumerable<string>? roles = null, IEnumerable<string>? permissions = null)
    {
        email = email.Trim();
        if (email.Length == 0) throw new ArgumentException("An email is needed.", nameof(email));
        var user = new User
        {
            Email = email,
            Name = name,
            StoreId = storeId ?? _stores.All.FirstOrDefault()?.Id ?? Guid.Empty,
            Roles = (roles ?? [ApiStandIn.Permissions.OwnerRole]).ToList(),
            Permissions = (permissions ?? ApiStandIn.Permissions.All).ToList(),
        };
        if (password is not null) SetPassword(user, password);
        if (!_byEmail.TryAdd(email, user))
            throw new InvalidOperationException($"A user with the email {email} already exists.");
        return user;
    }

    public User? FindByEmail(string? email) =>
        string.IsNullOrWhiteSpace(email) ? null : _byEmail.GetValueOrDefault(email.Trim());

    public User? Find(Guid id) => _byEmail.Values.FirstOrDefault(u => u.Id == id);

    /// <summary>The signed-in user of a request (by the token's "sub" claim).</summary>
    public User? Current(ClaimsPrincipal principal) =>
        Guid.TryParse(principal.FindFirst("sub")?.Value, out var id) ? Find(id) : null;

    public IReadOnlyList<User> All => _byEmail.Values.ToList();

    public bool Remove(User user) => _byEmail.TryRemove(new KeyValuePair<string, User>(user.Email, user));

    /// <summary>Moves the user to a new email; false when another user has it.</summary>
    public bool ChangeEmail(User user, string email)
    {
        email = email.Trim();
        if (string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase))
        {
            user.Email = email;
            return true;
        }
        if (email.Length == 0 || !_byEmail.TryAdd(email, user)) return false;
        _byEmail.TryRemove(user.Email, out _);
        user.Email = email;
        return true;
    }

    public bool CheckPassword(User user, string? password)
    {
        byte[]? salt, hash;
        lock (user) (salt, hash) = (user.PasswordSalt, user.PasswordHash);
        if (password is null || salt is null || hash is null) return false;
        return CryptographicOperations.FixedTimeEquals(Hash(password, salt), hash);
    }

    public void SetPassword(User user, string password)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        var hash = Hash(password, salt);
        lock (user)
        {
            user.PasswordSalt = salt;
            user.PasswordHash = hash;
        }
    }

    private static byte[] Hash(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 10_000, HashAlgorithmName.SHA256, 32);
}
