// ES module imported by the expense form and the bill dialog: reads a picked bill, shrinks a photo
// before it is uploaded, and shows the stored bill through a blob URL.

// The first file of an <input type=file> as { name, type, bytes }; null when none is picked. An
// image is redrawn on a canvas to at most maxDim on its longest side and saved as JPEG; any other
// file (a PDF) passes through unchanged.
export async function readAndCompress(inputElement, maxDim = 1600, quality = 0.8) {
    const file = inputElement && inputElement.files && inputElement.files[0];
    if (!file) return null;
    if (!file.type.startsWith('image/')) {
        return { name: file.name, type: file.type, bytes: new Uint8Array(await file.arrayBuffer()) };
    }
    const image = await createImageBitmap(file);
    const scale = Math.min(1, maxDim / Math.max(image.width, image.height));
    const canvas = document.createElement('canvas');
    canvas.width = Math.round(image.width * scale);
    canvas.height = Math.round(image.height * scale);
    canvas.getContext('2d').drawImage(image, 0, 0, canvas.width, canvas.height);
    image.close();
    const blob = await new Promise(resolve => canvas.toBlob(resolve, 'image/jpeg', quality));
    const name = file.name.replace(/\.[^.]*$/, '') + '.jpg';
    return { name, type: 'image/jpeg', bytes: new Uint8Array(await blob.arrayBuffer()) };
}

// Clears the input so that picking the same file again still raises a change.
export function resetInput(inputElement) {
    if (inputElement) inputElement.value = '';
}

export function createUrl(bytes, mime) {
    return URL.createObjectURL(new Blob([bytes], { type: mime }));
}

export function revokeUrl(url) {
    if (url) URL.revokeObjectURL(url);
}
