using Blazored.LocalStorage;
using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.UI.Shared.Helpers;

/// <summary>
/// Remembers the last payment mode the user chose per direction (sale/payment-in vs.
/// purchase/payment-out), per device, via local storage.
///
/// All operations are best-effort — a read failure (no JS storage, etc.) just falls back to
/// the default so pages keep working unchanged even if local storage is unavailable.
/// </summary>
public static class PaymentModeMemory
{
    public const string In = "in";
    public const string Out = "out";

    /// <summary>
    /// Each direction gets its own storage key, so saving a sale's mode never overwrites the
    /// remembered purchase mode.
    /// </summary>
    private static string Key(string direction) => $"last_payment_mode_{direction}";

    public static async Task<PaymentMode> LoadAsync(
        ILocalStorageService storage, string direction, PaymentMode fallback = PaymentMode.Cash)
    {
        try
        {
            var raw = await storage.GetItemAsStringAsync(Key(direction));
            var clean = raw?.Trim('"'); // GetItemAsStringAsync may hand back a JSON-quoted string
            // Enum.IsDefined rejects stored numbers that are not PaymentMode members, so an edited
            // or stale value falls back instead of casting to an undefined mode.
            if (int.TryParse(clean, out var value) && Enum.IsDefined(typeof(PaymentMode), value))
                return (PaymentMode)value;
        }
        catch { /* local storage read failed — fall back to default */ }

        return fallback;
    }

    public static async Task SaveAsync(
        ILocalStorageService storage, string direction, PaymentMode mode)
    {
        // Stored as the enum's integer text, which is what LoadAsync parses back.
        try { await storage.SetItemAsStringAsync(Key(direction), ((int)mode).ToString()); }
        catch { /* best-effort — never block a save/payment on a failed memory write */ }
    }
}
