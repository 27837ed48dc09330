/*
 * Share service for hosts without native sharing. Every share, WhatsApp and SMS call completes at
 * once and does nothing, and both save methods return a null path instead of writing a file.
 */
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

public sealed class NoShareService : IShareService
{
    public bool IsNativeShareSupported => false;
    public Task OpenWhatsAppAsync(string phone, string message) => Task.CompletedTask;
    public Task OpenSmsAsync(string phone, string message) => Task.CompletedTask;
    public Task ShareTextAsync(string text, string title = "Invoice") => Task.CompletedTask;
    public Task SharePdfBytesAsync(byte[] pdfBytes, string fileName) => Task.CompletedTask;
    public Task SharePdfToWhatsAppAsync(byte[] pdfBytes, string fileName, string message = "") => Task.CompletedTask;
    public Task<string?> SaveToFileSystemAsync(byte[] pdfBytes, string fileName) => Task.FromResult<string?>(null);
    public Task<string?> SaveFileToFileSystemAsync(byte[] bytes, string fileName, string mimeType) => Task.FromResult<string?>(null);
}
