// ES module imported by SendWhatsAppPopup to put an emoji where the caret is in its message box.

// id: the id given to the message field (the textarea itself or the element around it). Inserts
// text over the current selection and returns the new value, or null when there is no such field.
export function insertTextAtCursorById(id, text) {
    let field = document.getElementById(id);
    if (field && !('selectionStart' in field)) {
        field = field.querySelector('textarea, input');
    }
    if (!field) {
        return null;
    }
    const start = field.selectionStart ?? field.value.length;
    const end = field.selectionEnd ?? start;
    field.value = field.value.slice(0, start) + text + field.value.slice(end);
    field.selectionStart = field.selectionEnd = start + text.length;
    field.focus();
    return field.value;
}
