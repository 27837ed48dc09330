/*
 * Shows an expense's attached bill inside a MudBlazor dialog. After the first render it fetches
 * the attachment bytes for ExpenseId through the API service. It checks the leading bytes to
 * choose between PDF and image, and for an image it asks a JavaScript helper module for a URL that
 * the img tag can use. The fields _loading, _error, _isPdf, _url and _bytes are the shared state
 * that BuildDialogContent reads to pick what to draw. DownloadAsync reuses the cached bytes, and
 * DisposeAsync releases the helper's URL and module reference.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Expenses
{
    public class ExpenseBillDialog : BaseComponent, IAsyncDisposable
    {
        [CascadingParameter] public IMudDialogInstance? MudDialog { get; set; }
        [Parameter] public Guid ExpenseId { get; set; }
        [Inject] private IAPIService ApiService { get; set; } = null!;

        /// <summary>
        /// Starts true so the first render shows the spinner; it is cleared only at the end of
        /// OnAfterRenderAsync, whether loading succeeded or failed.
        /// </summary>
        private bool _loading = true;
        private string? _error;
        private bool _isPdf;
        private string? _url;
        private byte[]? _bytes;
        /// <summary>
        /// Module reference kept for the component's lifetime so DisposeAsync can revoke the URL it
        /// created; it stays null when the bill is a PDF or the import never ran.
        /// </summary>
        private IJSObjectReference? _helper;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // JS interop is only reached after the component has rendered, so loading runs here
            // once rather than in OnInitializedAsync; later renders skip it.
            if (!firstRender)
                return;

            try
            {
                var bytes = await ApiService.GetBytesAsync(
                    $"api/expense/ViewAttachment/{ExpenseId}");
                _bytes = bytes;
                // Compares the first four bytes with a fixed signature; the buffer must be longer
                // than four bytes, so any shorter response is treated as an image.
                _isPdf  = _bytes.Length > 4 && _bytes[0] == 0x25
                       && _bytes[1] == 0x50 && _bytes[2] == 0x44 && _bytes[3] == 0x46;

                if (!_isPdf)
                {
                    // The import happens only for images; ??= keeps a single module reference if
                    // this path is reached again.
                    _helper ??= await JsRuntime.InvokeAsync<IJSObjectReference>(
                        "import", "./_content/MELNOVO.RetailManagement.UI.Shared/js/attachmentHelper.js");
                    _url = await _helper.InvokeAsync<string>("createUrl", bytes, "image/*");
                }
            }
            catch
            {
                _error = "Could not load the bill. It may have been removed.";
            }

            _loading = false;
            // Field changes made in OnAfterRenderAsync do not trigger a render on their own, so
            // this call is what replaces the spinner.
            StateHasChanged();
        }

        private async Task DownloadAsync()
        {
            // There is nothing to download until the fetch has succeeded.
            if (_bytes is null) return;
            var js = await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/MELNOVO.RetailManagement.UI.Shared/js/fileDownload.js");
            // The file name and MIME type depend only on the PDF check, so every non-PDF bill is
            // offered as a JPEG.
            await js.InvokeVoidAsync("downloadBytesAsFile",
                _bytes, _isPdf ? "bill.pdf" : "bill.jpg", _isPdf ? "application/pdf" : "image/jpeg");
        }

        public async ValueTask DisposeAsync()
        {
            // The URL is revoked before the module is disposed, because revokeUrl is called
            // through that module; any failure is swallowed so disposal never throws.
            try
            {
                if (_helper is not null)
                {
                    if (_url is not null)
                        await _helper.InvokeVoidAsync("revokeUrl", _url);
                    await _helper.DisposeAsync();
                }
            }
            catch { }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            // The order matters: loading, then error, then PDF, then image, each returning early
            // so exactly one state renders.
            if (_loading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "text-center p-4");
                builder.OpenComponent<MudProgressCircular>(4);
                builder.AddComponentParameter(5, "Indeterminate", true);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            if (_error != null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "alert alert-warning mb-0");
                builder.AddContent(8, _error);
                builder.CloseElement();
                return;
            }

            if (_isPdf)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "text-center p-3");
                builder.AddMarkupContent(11, "<div class=\"mb-3\">This bill is a PDF.</div>");
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", "btn btn-primary");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadAsync));
                builder.AddContent(16, "Download PDF");
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(17, "img");
            builder.AddAttribute(18, "src", _url);
            builder.AddAttribute(19, "alt", "Bill");
            builder.AddAttribute(20, "class", "img-fluid rounded border d-block mx-auto");
            builder.AddAttribute(21, "style", "max-height:70vh");
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "text-center mt-2");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", "btn btn-sm btn-outline-secondary");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadAsync));
            builder.AddContent(29, "Download");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
