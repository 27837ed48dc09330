// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Sign-in codes: six digits, written to the console instead of being mailed, good once for 10 minutes.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ApiStandIn;

public sealed class Otps
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(10);
    private readonly ConcurrentDictionary<string, (string Code, DateTime Expires)> _codes =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Makes a new code for the email (replacing any earlier one), writes the line
    /// "OTP for {email}: {code}" to the console and returns the code.
    /// </summary>
    public string Issue(string email)
    {
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        _codes[email] = (code, DateTime.UtcNow + Lifetime);
        Console.WriteLine($"OTP for {email}: {code}");
        return code;
    }

    /// <summary>True once for the right, unexpired code; the code is then gone.</summary>
    public bool TryUse(string email, string? code)
    {
        if (string.IsNullOrWhiteSpace(code) || !_codes.TryGetValue(email, out var entry)) return false;
        if (entry.Expires < DateTime.UtcNow)
        {
            _codes.TryRemove(new KeyValuePair<string, (string, DateTime)>(email, entry));
            return false;
        }
        return entry.Code == code.Trim()
            && _codes.TryRemove(new KeyValuePair<string, (string, DateTime)>(email, entry));
    }
}
