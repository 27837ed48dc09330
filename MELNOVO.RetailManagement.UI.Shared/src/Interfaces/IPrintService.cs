namespace MELNOVO.RetailManagement.UI.Shared.Interfaces
{
    /// <summary>
    /// Print service for invoices and receipts.
    /// </summary>
    public interface IPrintService
    {
        /// <summary>Whether the device has a native print framework</summary>
        bool IsNativePrintSupported { get; }

        /// <summary>Whether running on a desktop MAUI target</summary>
        bool IsDesktopMaui { get; }

        /// <summary>
        /// Prints the given HTML document.
        /// </summary>
        Task PrintHtmlAsync(string html, string title = "Invoice", string paperSize = "a4");
    }
}
