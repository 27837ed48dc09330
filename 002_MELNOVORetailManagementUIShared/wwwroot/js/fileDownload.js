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
