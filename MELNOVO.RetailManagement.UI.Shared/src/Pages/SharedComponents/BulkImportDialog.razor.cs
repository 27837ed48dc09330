/*
 * Runs a MudBlazor dialog for importing records from an .xlsx spreadsheet: the user downloads a
 * template, picks a filled-in file, uploads it as multipart form data and sees per-row errors from
 * the import result. The event handlers only change private fields (selected file, busy flags,
 * error text, last result), and the render methods rebuild the title, body and action slots of the
 * MudDialog from those fields on each render. A JavaScript module imported after the first render
 * gives the browser download path, while native platforms save through the share service. Closing
 * the dialog reports whether any upload in this dialog imported at least one row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    /// <summary>
    /// Disposal releases the imported JavaScript module; any other teardown is left to the base
    /// component.
    /// </summary>
    public class BulkImportDialog : BaseComponent, IAsyncDisposable
    {
        /// <summary>
        /// MIME type passed with the template bytes to both the native file save and the browser
        /// download helper.
        /// </summary>
        private const string XlsxContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        /// <summary>
        /// Scope attribute put on the plain HTML elements rendered here, including those inside the
        /// raw markup strings, so that isolated CSS rules for this component match them; the
        /// InputFile and InputSelect components do not receive it.
        /// </summary>
        private const string ScopeAttribute = "b-pg7olqxwcr";

        [CascadingParameter]
        private IMudDialogInstance? MudDialog { get; set; }

        [Inject]
        private IAPIService ApiService { get; set; } = default!;

        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;

        [Inject]
        private IShareService ShareService { get; set; } = default!;

        [Parameter]
        public string TemplateUrl { get; set; } = string.Empty;

        [Parameter]
        public string UploadUrl { get; set; } = string.Empty;

        [Parameter]
        public string EntityLabel { get; set; } = "Records";

        [Parameter]
        public string TemplateFileName { get; set; } = "ImportTemplate.xlsx";

        /// <summary>
        /// When true, the duplicate-name selector is shown and its choice is appended to the upload
        /// URL; when false, neither happens.
        /// </summary>
        [Parameter]
        public bool ShowDuplicateNameAction { get; set; }

        /// <summary>
        /// Collects any attributes the caller passes that match no parameter above; they are
        /// forwarded onto the MudDialog in BuildRenderTree.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? UserAttributes { get; set; }

        /// <summary>
        /// Sorts before grouping because GroupBy keeps the order in which keys first appear; errors
        /// for rows 5, 2, 5 give a group for row 2 and then one for row 5 holding both of its
        /// errors. With no result yet, the sequence is empty.
        /// </summary>
        private IEnumerable<IGrouping<int, BulkImportError>> GroupedErrors =>
            _importResult?.Errors.OrderBy(x => x.RowNumber).GroupBy(x => x.RowNumber)
            ?? Enumerable.Empty<IGrouping<int, BulkImportError>>();

        /// <summary>
        /// The module is imported once, after the first render; until this finishes, _jsModule
        /// stays null and the browser download branch in DownloadTemplate does nothing.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
                _jsModule = await JS.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/MELNOVO.RetailManagement.UI.Shared/js/fileDownload.js");
        }

        private void OnFileSelected(IBrowserFile file)
        {
            _selectedFile = file;
            _importResult = null;
            _errorMessage = null;
        }

        /// <summary>
        /// Picking a new file clears the previous result and error so the panels below never
        /// describe a different file; a change with no file leaves everything as it was.
        /// </summary>
        private void OnInputFileChanged(InputFileChangeEventArgs args)
        {
            var file = args.File;
            if (file is null)
                return;

            _selectedFile = file;
            _importResult = null;
            _errorMessage = null;
        }

        /// <summary>
        /// Fetches the template bytes from TemplateUrl and hands them to whichever save path the
        /// platform supports; _isDownloading disables the button and swaps its label while this
        /// runs.
        /// </summary>
        private async Task DownloadTemplate()
        {
            _isDownloading = true;
            _errorMessage = null;

            try
            {
                var bytes = await ApiService.GetBytesAsync(TemplateUrl);

                // Native platforms save to the file system and confirm with the returned path; an
                // empty path produces no message.
                if (ShareService.IsNativeShareSupported)
                {
                    var savedPath = await ShareService.SaveFileToFileSystemAsync(bytes, TemplateFileName, XlsxContentType);
                    if (!string.IsNullOrEmpty(savedPath))
                        Snackbar.Add($"Template saved to {savedPath}", Severity.Success);
                }
                else if (_jsModule is not null)
                {
                    // Browser fallback: the bytes go to the JS helper, which starts a download
                    // under TemplateFileName. If neither path is available, the method ends
                    // without feedback.
                    await _jsModule.InvokeVoidAsync("downloadBytesAsFile", bytes, TemplateFileName, XlsxContentType);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the fetch or from either save path, becomes the red alert text
                // instead of propagating.
                _errorMessage = $"Failed to download template: {ex.Message}";
            }
            finally
            {
                // Runs on success and failure alike so the button is always re-enabled.
                _isDownloading = false;
            }
        }

        /// <summary>
        /// Uploads the selected file and stores the server's result. Earlier result and error are
        /// cleared first so a failed attempt does not leave stale rows on screen.
        /// </summary>
        private async Task ImportFile()
        {
            // The upload button is disabled without a file, but this guard also covers a direct
            // call.
            if (_selectedFile is null)
                return;

            _isImporting = true;
            _errorMessage = null;
            _importResult = null;

            try
            {
                // The read limit is 10 * 1024 * 1024 = 10,485,760 bytes, matching the "Max 10MB"
                // hint; a larger file makes the read throw, and the catch below shows that as the
                // error message.
                using var stream = _selectedFile.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                // CopyToAsync leaves the position at the end; rewinding lets StreamContent send
                // the whole buffer instead of zero bytes.
                ms.Seek(0, SeekOrigin.Begin);

                var content = new MultipartFormDataContent();
                // Sent under the form field name "file" with the browser file's own name as the
                // filename.
                content.Add(new StreamContent(ms), "file", _selectedFile.Name);

                var url = UploadUrl;
                if (ShowDuplicateNameAction)
                {
                    // Picks the joining character from the URL as given: "api/import" becomes
                    // "api/import?duplicateNameAction=Skip", while "api/import?x=1" gets
                    // "&duplicateNameAction=Skip".
                    var separator = url.Contains('?') ? '&' : '?';
                    url = $"{url}{separator}duplicateNameAction={HttpUtility.UrlEncode(_duplicateNameAction.ToString())}";
                }

                var response = await ApiService.PostAsync<MELNOVO.Common.Domain.APIs.ResponseModel<BulkImportResult>>(
                    url, content);

                // A result is kept only when the response reports success and carries data; a
                // success flag with null data is handled as a failure.
                if (response?.IsSuccess == true && response.Data is not null)
                {
                    _importResult = response.Data;
                    // Stays true once any upload in this dialog has imported rows. A later
                    // response with no imported rows or a failed request leaves it
                    // unchanged.
                    _didImport |= _importResult.SuccessCount > 0;
                    if (_importResult.SuccessCount > 0)
                        Snackbar.Add(
                            $"{_importResult.SuccessCount} {EntityLabel}(s) imported successfully.",
                            Severity.Success);
                    if (_importResult.FailureCount > 0)
                        Snackbar.Add(
                            $"{_importResult.FailureCount} row(s) failed. See details below.",
                            Severity.Warning);
                }
                else
                {
                    // Uses the server's message when there is one, otherwise a generic hint; a
                    // null response also lands here.
                    _errorMessage = response?.Message ?? "Import failed. Please check the file and try again.";
                }
            }
            catch (Exception ex)
            {
                // Covers the size-limit exception, stream errors and request failures, showing the
                // exception text in the alert.
                _errorMessage = $"An error occurred: {ex.Message}";
            }
            finally
            {
                _isImporting = false;
            }
        }

        private void Cancel()
        {
            // Closes with an Ok result whose data is _didImport, so the caller can tell whether
            // anything was added even though this button is labelled Cancel.
            MudDialog!.Close(DialogResult.Ok(_didImport));
        }

        /// <summary>
        /// Releases the JS module reference if the import finished; any exception from that release
        /// is swallowed so disposing the dialog does not throw.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            if (_jsModule is not null)
            {
                try
                {
                    await _jsModule.DisposeAsync();
                }
                catch { }
            }
        }

        /// <summary>
        /// Hands three fragments to MudDialog as its title, content and action slots. The sequence
        /// numbers are fixed integers, unique across all the fragment methods of this class; the
        /// diffing relies on each number keeping its place, so new content needs new numbers rather
        /// than renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            // Passes the captured unmatched attributes through to the dialog.
            builder.AddMultipleAttributes(1, UserAttributes!);
            builder.AddAttribute(2, "TitleContent", (RenderFragment)BuildTitleContent);
            builder.AddAttribute(8, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(124, "DialogActions", (RenderFragment)BuildDialogActions);
            builder.CloseComponent();
        }

        /// <summary>
        /// Title reads "Bulk Upload " followed by EntityLabel, for example "Bulk Upload Products".
        /// </summary>
        private void BuildTitleContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "bulk-upload-title");
            builder.AddAttribute(5, ScopeAttribute);
            builder.AddContent(6, "Bulk Upload ");
            builder.AddContent(7, EntityLabel);
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the body from the current fields: the template panel, the optional duplicate-name
        /// selector, the file picker with the chosen file's details, an error alert when
        /// _errorMessage is set, and the result panel once an import has returned data.
        /// </summary>
        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "bulk-upload-layout");
            builder.AddAttribute(11, ScopeAttribute);

            // Template download panel
            builder.OpenElement(12, "section");
            builder.AddAttribute(13, "class", "upload-panel");
            builder.AddAttribute(14, ScopeAttribute);
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "upload-panel-header");
            builder.AddAttribute(17, ScopeAttribute);
            builder.AddMarkupContent(18, "<div b-pg7olqxwcr><div class=\"upload-panel-title\" b-pg7olqxwcr>Upload template</div>\r\n                        <div class=\"upload-panel-subtitle\" b-pg7olqxwcr>Download, fill, and upload `.xlsx` file.</div></div>\r\n                    ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "btn btn-outline-primary btn-sm");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadTemplate));
            // Disabled while a download runs so repeated clicks cannot start overlapping requests.
            builder.AddAttribute(23, "disabled", _isDownloading);
            builder.AddAttribute(24, ScopeAttribute);
            if (_isDownloading)
            {
                builder.AddMarkupContent(25, "<span class=\"spinner-border spinner-border-sm me-1\" role=\"status\" aria-hidden=\"true\" b-pg7olqxwcr></span>\r\n                            ");
                builder.AddMarkupContent(26, "<span b-pg7olqxwcr>Downloading...</span>");
            }
            else
            {
                builder.AddMarkupContent(27, "<span b-pg7olqxwcr>Download Template</span>");
            }
            builder.CloseElement();
            builder.CloseElement();

            // The selector is rendered inside the template panel, after its header.
            if (ShowDuplicateNameAction)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "mt-3");
                builder.AddAttribute(30, ScopeAttribute);
                builder.AddMarkupContent(31, "<label class=\"form-label mb-1\" b-pg7olqxwcr>If product name already exists</label>\r\n                        ");
                builder.OpenComponent<InputSelect<DuplicateProductNameAction>>(32);
                builder.AddComponentParameter(33, "class", "form-select form-select-sm");
                builder.AddComponentParameter(34, "Value", _duplicateNameAction);
                // Writes the user's choice straight into _duplicateNameAction; ImportFile reads it
                // when building the URL.
                builder.AddComponentParameter(35, "ValueChanged",
                    EventCallback.Factory.Create<DuplicateProductNameAction>(this, value => _duplicateNameAction = value));
                // Supplies the expression for the bound field that InputSelect uses alongside
                // Value and ValueChanged.
                builder.AddComponentParameter(36, "ValueExpression",
                    (Expression<Func<DuplicateProductNameAction>>)(() => _duplicateNameAction));
                builder.AddComponentParameter(37, "ChildContent", (RenderFragment)BuildDuplicateNameOptions);
                builder.CloseComponent();
                builder.AddMarkupContent(47, "\r\n                        ");
                builder.AddMarkupContent(48, "<div class=\"form-text\" b-pg7olqxwcr><strong b-pg7olqxwcr>Skip</strong> to avoid accidental overwrite.</div>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n\r\n            ");

            // File upload panel
            builder.OpenElement(50, "section");
            builder.AddAttribute(51, "class", "upload-panel");
            builder.AddAttribute(52, ScopeAttribute);
            builder.AddMarkupContent(53, "<div class=\"upload-panel-title mb-2\" b-pg7olqxwcr>Upload File</div>\r\n                ");
            builder.AddMarkupContent(54, "<label for=\"bulk-import-file\" class=\"upload-dropzone\" b-pg7olqxwcr><div class=\"upload-dropzone-title\" b-pg7olqxwcr>Choose file or drag and drop</div>\r\n                    <div class=\"upload-dropzone-subtitle\" b-pg7olqxwcr>XLSX (Max 10MB)</div></label>\r\n                ");
            // The input itself is hidden; the label above targets the id "bulk-import-file", so
            // clicking the drop zone opens the picker, and only .xlsx files are offered.
            builder.OpenComponent<InputFile>(55);
            builder.AddComponentParameter(56, "id", "bulk-import-file");
            builder.AddComponentParameter(57, "OnChange",
                EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
            builder.AddComponentParameter(58, "accept", ".xlsx");
            builder.AddComponentParameter(59, "class", "d-none");
            builder.CloseComponent();
            if (_selectedFile is not null)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "selected-file");
                builder.AddAttribute(62, ScopeAttribute);
                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "selected-file-name");
                builder.AddAttribute(65, ScopeAttribute);
                builder.AddContent(66, _selectedFile.Name);
                builder.CloseElement();
                builder.AddMarkupContent(67, "\r\n                        ");
                builder.OpenElement(68, "span");
                builder.AddAttribute(69, "class", "selected-file-size");
                builder.AddAttribute(70, ScopeAttribute);
                builder.AddContent(71, "(");
                // Bytes shown as kilobytes rounded to one decimal place: 1,536 bytes becomes 1.5
                // and 153,600 bytes becomes 150.
                builder.AddContent(72, Math.Round(_selectedFile.Size / 1024d, 1));
                builder.AddContent(73, " KB)");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Both download and import failures appear in this one alert, and each new action
            // clears it first.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "alert alert-danger mb-0");
                builder.AddAttribute(76, "role", "alert");
                builder.AddAttribute(77, ScopeAttribute);
                builder.AddContent(78, _errorMessage);
                builder.CloseElement();
            }

            // Import result panel
            if (_importResult is not null)
            {
                builder.OpenElement(79, "section");
                builder.AddAttribute(80, "class", "upload-panel");
                builder.AddAttribute(81, ScopeAttribute);
                builder.AddMarkupContent(82, "<div class=\"upload-panel-title mb-2\" b-pg7olqxwcr>Import Result</div>\r\n                    ");
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "result-stats");
                builder.AddAttribute(85, ScopeAttribute);
                builder.OpenElement(86, "span");
                builder.AddAttribute(87, "class", "badge text-bg-success");
                builder.AddAttribute(88, ScopeAttribute);
                builder.AddContent(89, _importResult.SuccessCount);
                builder.AddContent(90, " Imported");
                builder.CloseElement();
                builder.AddMarkupContent(91, "\r\n                        ");
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "badge text-bg-danger");
                builder.AddAttribute(94, ScopeAttribute);
                builder.AddContent(95, _importResult.FailureCount);
                builder.AddContent(96, " Failed");
                builder.CloseElement();
                builder.AddMarkupContent(97, "\r\n                        ");
                builder.OpenElement(98, "span");
                builder.AddAttribute(99, "class", "badge text-bg-secondary");
                builder.AddAttribute(100, ScopeAttribute);
                builder.AddContent(101, _importResult.TotalRows);
                builder.AddContent(102, " Total Rows");
                builder.CloseElement();
                builder.CloseElement();

                // The three counters are always shown with a result, while the error list appears
                // only when the server returned at least one error entry.
                if (_importResult.Errors.Count > 0)
                {
                    builder.OpenElement(103, "div");
                    builder.AddAttribute(104, "class", "error-list-wrapper");
                    builder.AddAttribute(105, ScopeAttribute);
                    // One block per row number, in ascending order, each listing every error for
                    // that row as "field: message".
                    foreach (var rowErrors in GroupedErrors)
                    {
                        builder.OpenElement(106, "div");
                        builder.AddAttribute(107, "class", "error-list-item");
                        builder.AddAttribute(108, ScopeAttribute);
                        builder.OpenElement(109, "div");
                        builder.AddAttribute(110, "class", "error-list-row");
                        builder.AddAttribute(111, ScopeAttribute);
                        builder.AddContent(112, "Row ");
                        builder.AddContent(113, rowErrors.Key);
                        builder.CloseElement();
                        foreach (var error in rowErrors)
                        {
                            builder.OpenElement(114, "div");
                            builder.AddAttribute(115, "class", "error-list-message");
                            builder.AddAttribute(116, ScopeAttribute);
                            builder.OpenElement(117, "span");
                            builder.AddAttribute(118, "class", "error-field");
                            builder.AddAttribute(119, ScopeAttribute);
                            builder.AddContent(120, error.Field);
                            builder.AddContent(121, ":");
                            builder.CloseElement();
                            builder.AddContent(122, " ");
                            builder.AddContent(123, error.Message);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Supplies the two options shown in the duplicate-name selector.
        /// </summary>
        private void BuildDuplicateNameOptions(RenderTreeBuilder builder)
        {
            builder.OpenElement(38, "option");
            // The option value is the enum member, rendered as its name, and InputSelect parses
            // the selected value back into DuplicateProductNameAction.
            builder.AddAttribute(39, "value", DuplicateProductNameAction.Skip);
            builder.AddAttribute(40, ScopeAttribute);
            builder.AddContent(41, "Skip duplicate names");
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                            ");
            builder.OpenElement(43, "option");
            builder.AddAttribute(44, "value", DuplicateProductNameAction.Replace);
            builder.AddAttribute(45, ScopeAttribute);
            builder.AddContent(46, "Replace existing product by name");
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the footer buttons: Cancel closes the dialog, and the primary button starts the
        /// upload and shows a spinner while it runs.
        /// </summary>
        private void BuildDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(125, "button");
            builder.AddAttribute(126, "type", "button");
            builder.AddAttribute(127, "class", "btn btn-outline-secondary");
            builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(129, ScopeAttribute);
            builder.AddContent(130, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(131, "\r\n        ");
            builder.OpenElement(132, "button");
            builder.AddAttribute(133, "type", "button");
            builder.AddAttribute(134, "class", "btn btn-primary");
            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportFile));
            // Upload stays disabled until a file is chosen and while a request is in flight, so
            // one upload cannot start before the previous one ends.
            builder.AddAttribute(136, "disabled", _selectedFile is null || _isImporting);
            builder.AddAttribute(137, ScopeAttribute);
            if (_isImporting)
            {
                builder.AddMarkupContent(138, "<span class=\"spinner-border spinner-border-sm me-1\" role=\"status\" aria-hidden=\"true\" b-pg7olqxwcr></span>\r\n                ");
                builder.AddMarkupContent(139, "<span b-pg7olqxwcr>Uploading...</span>");
            }
            else
            {
                builder.AddMarkupContent(140, "<span b-pg7olqxwcr>Upload File</span>");
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Set by the file picker and read by ImportFile; it stays set after an upload, so the same
        /// file can be sent again.
        /// </summary>
        private IBrowserFile? _selectedFile;
        private BulkImportResult? _importResult;
        private bool _isDownloading;
        private bool _isImporting;
        private string? _errorMessage;
        /// <summary>
        /// Only ever set to true inside this dialog, by ImportFile; its value becomes the dialog
        /// result.
        /// </summary>
        private bool _didImport;
        /// <summary>
        /// Null until the first render completes, and again if the import fails.
        /// </summary>
        private IJSObjectReference? _jsModule;
        /// <summary>
        /// Starts as Skip, so an upload without a user choice asks the server to keep existing
        /// products with the same name.
        /// </summary>
        private DuplicateProductNameAction _duplicateNameAction = DuplicateProductNameAction.Skip;
    }
}
