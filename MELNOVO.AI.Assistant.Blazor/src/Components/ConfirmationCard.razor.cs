/*
 * Shows a proposed action for the user to approve or cancel, with its description, either a
 * preview or its parsed arguments, and any warnings. OnParametersSet turns the action's JSON
 * arguments into key/value rows before each render. BuildRenderTree reads those rows only when no
 * preview text is given. The two buttons just invoke the parent's OnApprove and OnCancel
 * callbacks, and the card keeps no decision state of its own.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.AI.Assistant.Contracts;

namespace MELNOVO.AI.Assistant.Blazor.Components;

public class ConfirmationCard : ComponentBase
{
    /// <summary>
    /// EditorRequired only warns at compile time. Both lifecycle methods dereference Action with !,
    /// so a null Action throws NullReferenceException.
    /// </summary>
    [Parameter, EditorRequired] public ProposedActionDto? Action { get; set; }
    [Parameter] public EventCallback OnApprove { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Rebuilt from Action.ArgumentsJson whenever parameters are set, and read by BuildRenderTree.
    /// </summary>
    private readonly List<KeyValuePair<string, string>> _fields = new();

    protected override void OnParametersSet()
    {
        // Cleared first so rows from an earlier action do not remain when the card gets new
        // parameters or empty arguments.
        _fields.Clear();
        if (string.IsNullOrWhiteSpace(Action!.ArgumentsJson)) return;
        // Malformed JSON throws from Parse before any row is added, so the catch leaves the list
        // empty and the card shows only the description and warnings.
        try
        {
            // Only a top-level object yields rows; an array or scalar root leaves the list empty.
            // For example, {"name":"report","count":2} gives the rows name → report and count → 2.
            // String values lose their quotes, and nested objects show as their JSON text.
            using var doc = JsonDocument.Parse(Action.ArgumentsJson);
            if (doc.RootElement.ValueKind == JsonValueKind.Object)
                foreach (var p in doc.RootElement.EnumerateObject())
                    _fields.Add(new(p.Name, p.Value.ToString()));
        }
        catch { /* ignore malformed args */ }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var action = Action!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qtl-confirm");
        builder.AddMarkupContent(2,
            "<div class=\"qtl-confirm__head\"><span class=\"qtl-confirm__icon\" aria-hidden=\"true\">⚠\uFE0F</span>\n        <span class=\"qtl-confirm__title\">Confirm action</span></div>\n    ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "qtl-confirm__desc");
        builder.AddContent(5, action.Description);
        builder.CloseElement();

        // A preview, when present, replaces the argument rows entirely, even if rows were parsed.
        if (!string.IsNullOrWhiteSpace(action.Preview))
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "qtl-confirm__preview");
            builder.AddContent(8, action.Preview);
            builder.CloseElement();
        }
        else if (_fields.Count > 0)
        {
            builder.OpenElement(9, "dl");
            builder.AddAttribute(10, "class", "qtl-confirm__fields");
            foreach (var field in _fields)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "qtl-confirm__row");
                builder.OpenElement(13, "dt");
                builder.AddContent(14, field.Key);
                builder.CloseElement();
                builder.AddMarkupContent(15, "\n                    ");
                builder.OpenElement(16, "dd");
                builder.AddContent(17, field.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // A null or empty warning list renders nothing.
        var warnings = action.Warnings;
        if (warnings != null && warnings.Count > 0)
        {
            builder.OpenElement(18, "ul");
            builder.AddAttribute(19, "class", "qtl-confirm__warnings");
            foreach (var warning in warnings)
            {
                builder.OpenElement(20, "li");
                builder.AddContent(21, warning);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "qtl-confirm__actions");
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", "qtl-confirm__btn qtl-confirm__btn--cancel");
        // Cancel comes before Approve, and each button only forwards the click to the parent's
        // callback.
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(28, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n        ");
        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "button");
        builder.AddAttribute(32, "class", "qtl-confirm__btn qtl-confirm__btn--approve");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnApprove));
        builder.AddContent(34, "Approve");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
