/*
 * Renders an optional label and a Bootstrap-styled select that works as a bindable input for
 * TItem. Each item in Items becomes an option whose value attribute is the item itself and whose
 * text comes from ItemText. The select's value is Value formatted with ToString. On change, the
 * browser's string is converted back to TItem with BindConverter in the current culture, and only
 * a successful conversion reaches ValueChanged.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Forms;
using System.Globalization;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{

    public class Select<TItem> : BaseComponent
    {
        [Parameter] public string Label { get; set; } = string.Empty;
        [Parameter] public TItem Value { get; set; }
        [Parameter] public EventCallback<TItem> ValueChanged { get; set; }
        [Parameter] public IEnumerable<TItem> Items { get; set; }
        /// <summary>
        /// The default text is the item's ToString, or an empty string for a null item.
        /// </summary>
        [Parameter] public Func<TItem, string> ItemText { get; set; } = o => o?.ToString() ?? string.Empty;
        [Parameter] public RenderFragment ChildContent { get; set; }


        private string GetCurrentValueString() => Value?.ToString() ?? string.Empty;

        private async Task OnValueChangedAsync(ChangeEventArgs e)
        {
            // A failed conversion is dropped silently, so ValueChanged is not raised and the
            // parent keeps its old Value.
            if (BindConverter.TryConvertTo<TItem>(e.Value, CultureInfo.CurrentCulture, out var parsed))
            {
                await ValueChanged.InvokeAsync(parsed);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrWhiteSpace(Label))
            {
                builder.OpenElement(0, "label");
                builder.AddAttribute(1, "class", "form-label form-label-sm");
                builder.AddContent(2, Label);
                builder.CloseElement();
            }

            builder.OpenElement(3, "select");
            builder.AddAttribute(4, "class", "form-select form-select-sm");
            // The browser selects the option whose value string equals this one, so it must match
            // the form each option's value is rendered in.
            builder.AddAttribute(5, "value", GetCurrentValueString());
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnValueChangedAsync));

            if (Items != null)
            {
                foreach (var item in Items)
                {
                    builder.OpenElement(7, "option");
                    // Conversion back to TItem in OnValueChangedAsync depends on this rendered
                    // string form being parseable as TItem.
                    builder.AddAttribute(8, "value", (object)item);
                    builder.AddContent(9, ItemText(item));
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }
    }
}
