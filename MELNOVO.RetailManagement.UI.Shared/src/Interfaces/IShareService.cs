namespace MELNOVO.RetailManagement.UI.Shared.Interfaces
{
    /// <summary>
    /// Share service for invoices and receipts.
    /// </summary>
    public interface IShareService
    {
        /// <summary>Whether native OS sharing is available</summary>
        bool IsNativeShareSupported { get; }

        // ── File operations ────────────────────────────────────────

        /// <summary>Save PDF bytes to a local file, return path</summary>
        Task<string> SaveToFileSystemAsync(byte[] pdfBytes, string fileName);

        /// <summary>Save any file bytes with specified MIME type</summary>
        Task<string> SaveFileToFileSystemAsync(byte[] bytes, string fileName, string mimeType);

        // ── WhatsApp ──────────────────────────────────────────────

        /// <summary>Open WhatsApp chat with pre-filled text (no file attached)</summary>
        Task OpenWhatsAppAsync(string phone, string message);

        // ── SMS ────────────────────────────────────────────────────

        /// <summary>Open SMS app with pre-filled number and text</summary>
        Task OpenSmsAsync(string phone, string message);

        // ── Generic share ───────────────────────────────────────────

        /// <summary>Share text via native share sheet</summary>
        Task ShareTextAsync(string text, string title = "Invoice");

        /// <summary>Share a PDF file via native share sheet</summary>
        Task SharePdfBytesAsync(byte[] pdfBytes, string fileName);

        /// <summary>Share PDF to WhatsApp</summary>
        Task SharePdfToWhatsAppAsync(byte[] pdfBytes, string fileName, string message = "");
    }
}
