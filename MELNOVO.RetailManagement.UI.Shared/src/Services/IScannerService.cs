namespace MELNOVO.RetailManagement.UI.Shared.Services
{
    /// <summary>
    /// Barcode scanner.
    /// Returns the scanned barcode string or null if cancelled/failed.
    /// </summary>
    public interface IScannerService
    {
        /// <summary>Launch scanner UI. Returns barcode text or null.</summary>
        Task<string?> ScanAsync();
    }
}
