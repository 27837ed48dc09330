/*
 * Wraps MudBlazor's file upload so a parent can bind a list of browser-selected files through the
 * Files and FilesChanged pair. MaxFiles, defaulting to 1, caps how many files can be chosen. Each
 * selection is stored locally and then passed back to the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Collections.Generic;
using System.Threading.Tasks;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class FileUpload : BaseComponent
    {
        [Parameter] public int MaxFiles { get; set; } = 1;
        [Parameter] public IReadOnlyList<IBrowserFile>? Files { get; set; }
        [Parameter] public EventCallback<IReadOnlyList<IBrowserFile>> FilesChanged { get; set; }

        /// <summary>
        /// Storing the files before notifying the parent keeps this component's next render
        /// consistent even if the parent does not re-supply the value.
        /// </summary>
        private async Task OnFilesChanged(IReadOnlyList<IBrowserFile> files)
        {
            Files = files;
            await FilesChanged.InvokeAsync(files);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudFileUpload<IReadOnlyList<IBrowserFile>>>(0);
            builder.AddComponentParameter(1, "MaximumFileCount", MaxFiles);
            builder.AddComponentParameter(2, "Files", Files);
            builder.AddComponentParameter(3, "FilesChanged", EventCallback.Factory.Create<IReadOnlyList<IBrowserFile>>(this, OnFilesChanged));
            builder.AddAttribute(4, "ActivatorContent", (RenderFragment)(activator =>
            {
                // This markup acts as the clickable activator that opens the file picker.
                activator.AddMarkupContent(5, "<button type=\"button\" class=\"btn btn-primary btn-sm\">Upload File(s)</button>");
            }));
            builder.CloseComponent();
        }
    }
}
