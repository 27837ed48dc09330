// ES module imported by the shared UI (BulkImportDialog and the download buttons) to save bytes
// that came from the API as a file in the browser.

// bytes: the byte[] from .NET (a Uint8Array here); the browser saves it under fileName.
export function downloadBytesAsFile(bytes, fileName, contentType) {
    const blob = new Blob([bytes], { type: contentType || 'application/octet-stream' });
    const url = URL.createObjectURL(blob);
    const link = document.createElement('a');
    link.href = url;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    URL.revokeObjectURL(url);
}

// base64: a PDF's bytes as base64 text (BillingHistory, PurchaseReturn); saved under fileName.
export function downloadPdfFromBase64(base64, fileName) {
    const binary = atob(base64);
    const bytes = new Uint8Array(binary.length);
    for (let i = 0; i < binary.length; i++) bytes[i] = binary.charCodeAt(i);
    downloadBytesAsFile(bytes, fileName, 'application/pdf');
}
