/*
 * A date input bound to a nullable DateTime, with an optional label and an ExpiryHint beneath it.
 * The input shows Value in the yyyy-MM-dd form that native date inputs use. OnDateChanged parses
 * the browser's string, stores it, and raises ValueChanged for two-way binding. Today is passed
 * through to the hint.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    /// Expiry date input (native `type="date"`) with an adjacent expiry hint.
    public class ExpiryField : BaseComponent
    {
        // unique per instance -> associated label
        private readonly string _id = "exp-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Parameter] public DateTime? Value { get; set; }
        [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }
        /// <summary>
        /// Even when Compact hides the visible label, this text is still used for aria-label and
        /// title.
        /// </summary>
        [Parameter] public string Label { get; set; } = "Expiry";
        // inline editor row: no visible label, small input
        [Parameter] public bool Compact { get; set; } = false;
        /// <summary>
        /// Passed straight to ExpiryHint as the reference day for its checks.
        /// </summary>
        [Parameter, EditorRequired] public DateTime Today { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rm-expiry-field");

            if (!Compact)
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "class", "rm-line-label");
                builder.AddAttribute(4, "for", _id);
                builder.AddContent(5, Label);
                builder.CloseElement();
            }

            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "id", _id);
            builder.AddAttribute(8, "type", "date");
            builder.AddAttribute(9, "class", "form-control " + (Compact ? "form-control-sm" : ""));
            builder.AddAttribute(10, "aria-label", Label);
            builder.AddAttribute(11, "title", Label);
            // A null Value leaves the input empty.
            builder.AddAttribute(12, "value", Value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDateChanged));
            builder.CloseElement();

            builder.OpenComponent<ExpiryHint>(14);
            builder.AddComponentParameter(15, "Date", Value);
            builder.AddComponentParameter(16, "Today", Today);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private async Task OnDateChanged(ChangeEventArgs e)
        {
            // A cleared input sends an empty string, which fails the parse and becomes null. A
            // valid value gives midnight of that day.
            DateTime? parsed = DateTime.TryParseExact(
                e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d) ? d : (DateTime?)null;
            // Storing the value locally keeps the input and the hint current even when the parent
            // does not bind ValueChanged.
            Value = parsed;
            await ValueChanged.InvokeAsync(parsed);
        }
    }
}
