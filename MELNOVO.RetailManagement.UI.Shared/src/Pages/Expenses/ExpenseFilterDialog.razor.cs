/*
 * Shows a dialog where the user picks expense filters (category, payment mode, date range) and
 * hands the choice back to the caller through the cascaded dialog instance. The markup is built by
 * hand: BuildRenderTree passes three fragments to MudDialog, and the filter fragment binds each
 * control to one of the parameter properties through a setter callback, so user edits overwrite
 * those properties on this component. Apply closes with the current values, ClearAll closes with
 * only Cleared set, and Cancel cancels the dialog. Each of the three goes through the
 * null-conditional MudDialog, so none of them does anything when the component is not hosted in a
 * dialog.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Expenses
{
    public class ExpenseFilterDialog : BaseComponent
    {
        /// <summary>
        /// Supplied by the hosting dialog; it stays null when the component is rendered elsewhere.
        /// </summary>
        [CascadingParameter]
        private IMudDialogInstance? MudDialog { get; set; }

        /// <summary>
        /// Each string becomes both the value and the text of one select item; an empty list
        /// renders no items.
        /// </summary>
        [Parameter]
        public List<string> Categories { get; set; } = [];

        [Parameter]
        public string? SelectedCategory { get; set; }

        [Parameter]
        public PaymentMode? SelectedPaymentMode { get; set; }

        [Parameter]
        public DateTime? FromDate { get; set; }

        [Parameter]
        public DateTime? ToDate { get; set; }

        private void Cancel() => MudDialog?.Cancel();

        private void ClearAll()
        {
            // Only Cleared is set; every filter field stays null. This lets the caller tell "clear
            // all" apart from an Apply where every filter happens to be null.
            MudDialog?.Close(DialogResult.Ok(new ExpenseFilterDialogResult { Cleared = true }));
        }

        private void Apply()
        {
            // Reads the properties as last written by the controls' ValueChanged and DateChanged
            // callbacks; any of them may be null because the selects are clearable and the pickers
            // may be left empty.
            MudDialog?.Close(DialogResult.Ok(new ExpenseFilterDialogResult
            {
                SelectedCategory = SelectedCategory,
                SelectedPaymentMode = SelectedPaymentMode,
                FromDate = FromDate,
                ToDate = ToDate,
                Cleared = false
            }));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per call site so Blazor's diffing can match frames
            // between renders.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
                title.AddMarkupContent(0, "<h6 class=\"mb-0\">Filter Expenses</h6>")));
            builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderFilters);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        private void RenderFilters(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Spacing", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                // Each helper restarts its sequence numbers at 0, so every call is wrapped in its
                // own region to keep those numbers from colliding inside the stack's child
                // content.
                stack.OpenRegion(0);
                RenderSelect(stack, "Category", "All Categories", SelectedCategory,
                    value => SelectedCategory = value,
                    items =>
                    {
                        foreach (var category in Categories)
                        {
                            // Every item uses sequence 0 because they all come from the same call
                            // site inside the loop, which Blazor allows.
                            RenderSelectItem(items, 0, category, category);
                        }
                    });
                stack.CloseRegion();

                stack.OpenRegion(1);
                RenderSelect(stack, "Payment Mode", "All Modes", SelectedPaymentMode,
                    value => SelectedPaymentMode = value,
                    items =>
                    {
                        // The explicit PaymentMode? argument makes the items
                        // MudSelectItem<PaymentMode?>, matching the MudSelect<PaymentMode?>
                        // inferred from SelectedPaymentMode; without it T would be PaymentMode and
                        // the item type would not match the select.
                        RenderSelectItem<PaymentMode?>(items, 0, PaymentMode.Cash, "Cash");
                        RenderSelectItem<PaymentMode?>(items, 1, PaymentMode.Online, "Online");
                    });
                stack.CloseRegion();

                stack.OpenRegion(2);
                RenderDatePicker(stack, "From Date", FromDate, value => FromDate = value);
                stack.CloseRegion();

                stack.OpenRegion(3);
                RenderDatePicker(stack, "To Date", ToDate, value => ToDate = value);
                stack.CloseRegion();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// T is inferred from value, so the items fragment must render MudSelectItem&lt;T&gt; of
        /// exactly the same type.
        /// </summary>
        private void RenderSelect<T>(RenderTreeBuilder builder, string label, string placeholder, T value, Action<T> setValue, RenderFragment items)
        {
            builder.OpenComponent<MudSelect<T>>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "Placeholder", placeholder);
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            builder.AddComponentParameter(4, "Margin", Margin.None);
            builder.AddComponentParameter(5, "Clearable", true);
            builder.AddComponentParameter(6, "FullWidth", true);
            builder.AddComponentParameter(7, "ShrinkLabel", true);
            builder.AddComponentParameter(8, "Value", value);
            // The callback uses this component as its receiver; setValue writes the chosen value
            // back into the property, and the next render passes it in as Value.
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(10, "ChildContent", items);
            builder.CloseComponent();
        }

        private static void RenderSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
        {
            // The region scopes the inner sequence numbers so that several items can share the
            // caller's sequence.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddComponentParameter(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderDatePicker(RenderTreeBuilder builder, string label, DateTime? date, Action<DateTime?> setDate)
        {
            builder.OpenComponent<MudDatePicker>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Margin", Margin.None);
            builder.AddComponentParameter(4, "FullWidth", true);
            builder.AddComponentParameter(5, "ShrinkLabel", true);
            builder.AddComponentParameter(6, "Date", date);
            // Same write-back pattern as the selects: the picked date goes into FromDate or ToDate
            // through setDate.
            builder.AddComponentParameter(7, "DateChanged", EventCallback.Factory.Create(this, setDate));
            builder.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            RenderButton(builder, Cancel, Variant.Text, null, "Cancel");
            builder.CloseRegion();

            builder.OpenRegion(1);
            RenderButton(builder, ClearAll, Variant.Text, Color.Error, "Clear All");
            builder.CloseRegion();

            builder.OpenRegion(2);
            RenderButton(builder, Apply, Variant.Filled, Color.Primary, "Apply");
            builder.CloseRegion();
        }

        private void RenderButton(RenderTreeBuilder builder, Action onClick, Variant variant, Color? color, string text)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddComponentParameter(2, "Variant", variant);
            // When no colour is given the parameter is left out entirely, so MudButton keeps its
            // own default colour.
            if (color.HasValue)
            {
                builder.AddComponentParameter(3, "Color", color.Value);
            }
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returned as the dialog result's data: Cleared true means reset every filter, false means
        /// use the four values as given.
        /// </summary>
        public class ExpenseFilterDialogResult
        {
            public string? SelectedCategory { get; set; }
            public PaymentMode? SelectedPaymentMode { get; set; }
            public DateTime? FromDate { get; set; }
            public DateTime? ToDate { get; set; }
            public bool Cleared { get; set; }
        }
    }
}
