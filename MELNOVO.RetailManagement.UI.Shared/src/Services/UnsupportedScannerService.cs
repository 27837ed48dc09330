namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Registered on platforms that can't drive a barcode scanner.
/// <c>ScanAsync</c> resolves to <c>null</c>.
/// </summary>
public sealed class UnsupportedScannerService : IScannerService
{
    /// <summary>
    /// Always resolves to null, so callers must treat null as no scan.
    /// </summary>
    public Task<string?> ScanAsync() => Task.FromResult<string?>(null);
}
