/*
 * Fetches and shows the change history of one document inside a MudBlazor dialog. ShowAsync opens
 * the dialog with the document type and id. OnInitializedAsync then calls the audit history
 * endpoint once and fills either the entry list or an error text. BuildRenderTree renders exactly
 * one of four states: spinner, warning, empty note, or the list. Each entry shows who did what and
 * when, followed by its field-level changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;

public class AuditHistoryDialog : BaseComponent
{
    [CascadingParameter] public IMudDialogInstance? MudDialog { get; set; }
    [Parameter] public Guid DocumentId { get; set; }
    /// <summary>
    /// This value is escaped before it goes into the query string, so any text can be passed.
    /// </summary>
    [Parameter] public string DocumentType { get; set; } = string.Empty;
    [Inject] private IAPIService ApiService { get; set; } = default!;

    /// <summary>
    /// Starts true so that the first render, which happens before the request finishes, shows the
    /// spinner.
    /// </summary>
    private bool _loading = true;
    private string? _error;
    private List<AuditHistoryEntry> _entries = new();

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var response = await ApiService.GetAsync<ResponseModel<List<AuditHistoryEntry>>>(
                $"api/audit/History?type={Uri.EscapeDataString(DocumentType)}&id={DocumentId}");
            // A null response and an IsSuccess of false both lead to the else branch, which uses
            // the server message when present and a generic one otherwise. A successful response
            // with null Data becomes an empty list, which renders as the "No changes recorded"
            // note.
            if (response?.IsSuccess == true)
                _entries = response.Data ?? new List<AuditHistoryEntry>();
            else
                _error = response?.Message ?? "Could not load the history.";
        }
        catch
        {
            // Any exception from the call, not only a permission failure, is reported with this
            // access message.
            _error = "Only the business owner or a store admin can see the history.";
        }
        // Cleared after both outcomes, so the spinner never stays up once the request has ended.
        _loading = false;
    }

    public static Task ShowAsync(IDialogService dialogs, string documentType, Guid documentId,
        string title = "History")
    {
        // The keys must match the parameter property names DocumentType and DocumentId for
        // MudBlazor to assign them.
        var parameters = new DialogParameters
        {
            ["DocumentType"] = documentType,
            ["DocumentId"] = documentId
        };
        return dialogs.ShowAsync<AuditHistoryDialog>(title, parameters, new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            // The checks run in the order loading, error, empty, and each returns early, so only
            // one state is drawn.
            if (_loading)
            {
                content.OpenElement(2, "div");
                content.AddAttribute(3, "class", "text-center p-4");
                content.OpenComponent<MudProgressCircular>(4);
                content.AddComponentParameter(5, "Indeterminate", true);
                content.CloseComponent();
                content.CloseElement();
                return;
            }

            if (_error != null)
            {
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "alert alert-warning mb-0");
                content.AddContent(8, _error);
                content.CloseElement();
                return;
            }

            if (_entries.Count == 0)
            {
                content.AddMarkupContent(9, "<div class=\"text-center text-muted py-4\">No changes recorded yet.<br><span class=\"small\">Changes made from now on will be listed here.</span></div>");
                return;
            }

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "d-flex flex-column gap-2");
            // Entries are rendered in the order the server returned them.
            foreach (var entry in _entries)
            {
                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "border rounded p-2");

                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "d-flex justify-content-between gap-2 flex-wrap");
                content.OpenElement(16, "div");
                content.AddAttribute(17, "class", "fw-semibold small");
                content.AddContent(18, entry.User);
                content.AddContent(19, " ");
                content.OpenElement(20, "span");
                content.AddAttribute(21, "class", "text-muted fw-normal");
                // Action is lowercased so it reads as part of a phrase after the user name,
                // followed by a middle dot and the What text.
                content.AddContent(22, entry.Action.ToLowerInvariant());
                content.AddMarkupContent(23, " · ");
                content.AddContent(24, entry.What);
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(25, " ");
                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "small text-muted text-nowrap");
                // The stored time is converted with BusinessClock.ToBusinessTime and formatted as
                // a two-digit day, short month name, four-digit year and a 12-hour time with
                // AM/PM.
                content.AddContent(28, BusinessClock.ToBusinessTime(entry.When).ToString("dd MMM yyyy, h:mm tt"));
                content.CloseElement();
                content.CloseElement();

                if (entry.Changes.Count > 0)
                {
                    content.OpenElement(29, "ul");
                    content.AddAttribute(30, "class", "list-unstyled small mb-0 mt-1");
                    foreach (var change in entry.Changes)
                    {
                        content.OpenElement(31, "li");
                        content.OpenElement(32, "span");
                        content.AddAttribute(33, "class", "text-muted");
                        content.AddContent(34, change.Field);
                        content.AddContent(35, ":");
                        content.CloseElement();

                        // When both values are present, the old value is struck through in red,
                        // followed by an arrow and the new value in green.
                        if (change.Old != null && change.New != null)
                        {
                            content.OpenElement(36, "span");
                            content.AddAttribute(37, "class", "text-decoration-line-through text-danger");
                            content.AddContent(38, change.Old);
                            content.CloseElement();
                            content.AddMarkupContent(39, " ");
                            content.AddMarkupContent(40, "<span aria-hidden=\"true\">→</span> ");
                            content.OpenElement(41, "span");
                            content.AddAttribute(42, "class", "text-success fw-semibold");
                            content.AddContent(43, change.New);
                            content.CloseElement();
                        }
                        else if (change.New != null)
                        {
                            // When only New is present, it is shown without any styling.
                            content.OpenElement(44, "span");
                            content.AddContent(45, change.New);
                            content.CloseElement();
                        }
                        else
                        {
                            // Otherwise only Old is shown, in red; if both values are null, the
                            // span is empty.
                            content.OpenElement(46, "span");
                            content.AddAttribute(47, "class", "text-danger");
                            content.AddContent(48, change.Old);
                            content.CloseElement();
                        }
                        content.CloseElement();
                    }
                    content.CloseElement();
                }

                content.CloseElement();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
