/*
 * Builds the cells of one sales line as hand-written render fragments: an item search box with its
 * results dropdown, a batch picker or free-text batch entry with expiry, unit, second-unit and
 * pack-size inputs, a tax select, a delete button, and catalog suggestions. Each method returns a
 * closure over the AddSalesDetail line, so every DOM event is sent to a handler elsewhere in the
 * class together with that line (and, for search, its row index). The mobile flag only drops the
 * small-size CSS classes and hides some secondary notes. The fragments read shared form state:
 * search results, catalog suggestions, the importing id, the store industry and the per-line
 * new-item drafts in _newItemDrafts.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using System.Linq;
using Unit = MELNOVO.RetailManagement.Domain.UOMEnum;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales
{
    public partial class SalesForm : BaseComponent
    {
        /// <summary>
        /// The input shows GetProductDisplayForItem(item) and sends focus, input and blur events to
        /// the async item handlers. The dropdown is built only for the row that IsItemDropdownOpen
        /// picks.
        /// </summary>
        private RenderFragment ItemSearchFor(AddSalesDetail item, int lineIndex, bool mobile) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "position-relative tax-inv-search-wrap");

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-control " + (mobile ? "" : "form-control-sm"));
            builder.AddAttribute(4, "style", "width:100%");
            builder.AddAttribute(5, "placeholder", "Search item...");
            builder.AddAttribute(6, "autocomplete", "off");
            builder.AddAttribute(7, "value", GetProductDisplayForItem(item));
            // The row index goes with focus and input, so the handlers can tie the shared result
            // list and the open dropdown to this row, not to another line.
            builder.AddAttribute(8, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, async () => await OnItemFocusAsync(item, lineIndex)));
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, async (ChangeEventArgs e) => await OnItemInputChangedAsync(item, lineIndex, e)));
            builder.AddAttribute(10, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, async () => await OnItemBlurAsync(item)));
            builder.CloseElement();

            // _itemSearchResults is one list shared by all rows, so only the row whose index
            // counts as open renders it; every other row renders just its input.
            if (IsItemDropdownOpen(lineIndex))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "tax-inv-dropdown rm-item-dropdown");
                // The browser moves focus on mousedown by default. Preventing that keeps the input
                // focused while an entry is clicked, so OnItemBlurAsync does not run before the
                // entry's onclick reaches SelectItemFromDropdown.
                builder.AddEventPreventDefaultAttribute(13, "onmousedown", true);

                foreach (var pr in _itemSearchResults)
                {
                    // p is the product this entry's click handler closes over and passes to
                    // SelectItemFromDropdown along with the line.
                    var p = pr;
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "tax-inv-dropdown-item");
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SelectItemFromDropdown(item, p)));

                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "tax-inv-dropdown-name");
                    builder.AddContent(19, p.ProductName);
                    builder.CloseElement();

                    // The sub-row div is always emitted, even when it ends up empty. The barcode
                    // and category spans below each appear only when their text is not blank.
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "tax-inv-dropdown-sub");
                    if (!string.IsNullOrWhiteSpace(p.Barcode))
                    {
                        builder.OpenElement(22, "span");
                        builder.AddContent(23, p.Barcode);
                        builder.CloseElement();
                    }
                    // Category is null-checked first, because a product may have no category at
                    // all.
                    if (p.Category is not null && !string.IsNullOrWhiteSpace(p.Category.Name))
                    {
                        builder.OpenElement(24, "span");
                        builder.AddAttribute(25, "class", "ms-2");
                        builder.AddContent(26, p.Category.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // Suggestions sit inside the same dropdown after the results.
                // CatalogSuggestionsFor emits nothing unless the result list is empty.
                builder.AddContent(27, CatalogSuggestionsFor(item));
                builder.CloseElement();
            }

            builder.CloseElement();
        };

        /// <summary>
        /// UsesBatchTextInput chooses the mode. Either a free-text batch number goes into
        /// OpeningBatchNo, or a select lists the existing batches for the line's product.
        /// </summary>
        private RenderFragment BatchInputFor(AddSalesDetail item, bool mobile) => builder =>
        {
            builder.OpenElement(0, "div");
            if (UsesBatchTextInput(item))
            {
                builder.OpenElement(1, "input");
                builder.AddAttribute(2, "type", "text");
                builder.AddAttribute(3, "class", "form-control " + (mobile ? "" : "form-control-sm"));
                builder.AddAttribute(4, "maxlength", "100");
                builder.AddAttribute(5, "autocomplete", "off");
                builder.AddAttribute(6, "placeholder", "Batch no.");
                builder.AddAttribute(7, "aria-label", "Batch no.");
                builder.AddAttribute(8, "value", item.OpeningBatchNo);
                // Using oninput writes OpeningBatchNo on every keystroke. BatchExtraFor depends on
                // that value to decide whether the expiry field appears.
                builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnOpeningBatchNoChanged(item, e.Value?.ToString())));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(10, "select");
                builder.AddAttribute(11, "class", "form-select " + (mobile ? "" : "form-select-sm"));
                builder.AddAttribute(12, "aria-label", "Batch");
                builder.AddAttribute(13, "value", (object?)item.BatchId);
                // ParseNullableGuid turns the selected option's value back into the id passed to
                // OnBatchSelectedForItem.
                builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnBatchSelectedForItem(item, ParseNullableGuid(e.Value))));

                builder.OpenElement(15, "option");
                // The placeholder option gets a value attribute with no content, so choosing it
                // posts an empty value rather than the text "Select batch".
                builder.AddAttribute(16, "value");
                builder.AddContent(17, "Select batch");
                builder.CloseElement();

                // Batches with stock are kept, and so is the line's current batch even at zero.
                // Example: if A has 0 and is selected, B has 0 and C has 5, the options are A and
                // C. This keeps the select able to show what the line already holds.
                foreach (var b in GetAvailableBatches(item.ProductId)
                                  .Where(x => x.Quantity > 0 || x.Id == item.BatchId))
                {
                    builder.OpenElement(18, "option");
                    builder.AddAttribute(19, "value", (object)b.Id);
                    builder.AddContent(20, b.BatchNo);
                    builder.AddContent(21, " (");
                    // N0 shows the quantity with culture group separators and no decimals. For
                    // example, 1234 appears as "(1,234)" under an English culture.
                    builder.AddContent(22, b.Quantity.ToString("N0"));
                    builder.AddContent(23, ")");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseElement();
        };

        /// <summary>
        /// This is the row under the batch input. In text mode it shows an expiry field once a
        /// batch number is typed, or, on desktop only, a no-stock hint. In select mode it shows
        /// SelectedBatchNote when that returns text.
        /// </summary>
        private RenderFragment BatchExtraFor(AddSalesDetail item, bool mobile) => builder =>
        {
            builder.OpenElement(0, "div");
            if (UsesBatchTextInput(item))
            {
                if (!string.IsNullOrWhiteSpace(item.OpeningBatchNo))
                {
                    builder.OpenComponent<ExpiryField>(1);
                    // Compact is true on desktop and false on mobile.
                    builder.AddComponentParameter(2, "Compact", !mobile);
                    builder.AddComponentParameter(3, "Label", "Expiry");
                    builder.AddComponentParameter(4, "Value", item.OpeningBatchExpiry);
                    builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? v) => OnOpeningBatchExpiryChanged(item, v)));
                    // ExpiryField gets the business date from BusinessClock rather than a value it
                    // reads for itself.
                    builder.AddComponentParameter(6, "Today", BusinessClock.Today);
                    builder.CloseComponent();
                }
                else if (!mobile)
                {
                    // A null hint means no note div is rendered. The wrapping div is still
                    // emitted.
                    var hint = NoStockHint(item);
                    if (hint is not null)
                    {
                        builder.OpenElement(7, "div");
                        builder.AddAttribute(8, "class", "rm-cell-note");
                        builder.AddContent(9, hint);
                        builder.CloseElement();
                    }
                }
            }
            else
            {
                var note = SelectedBatchNote(item);
                if (note is not null)
                {
                    builder.OpenElement(10, "div");
                    // Mobile adds bottom padding to the note. Desktop adds no extra class.
                    builder.AddAttribute(11, "class", "rm-cell-note " + (mobile ? "pb-2" : ""));
                    builder.AddContent(12, note);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        };

        private RenderFragment UnitSelectFor(AddSalesDetail item, bool mobile) => builder =>
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-select " + (mobile ? "" : "form-select-sm"));
            builder.AddAttribute(2, "aria-label", "Unit");
            // GetUnitDisplayForItem gives the current option value, and GetUomOptionsForLine gives
            // the options, both per line.
            builder.AddAttribute(3, "value", GetUnitDisplayForItem(item));
            // A missing value falls back to the name of Unit.None, so SetUnitForItem always gets a
            // string.
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetUnitForItem(item, e.Value?.ToString() ?? Unit.None.ToString())));
            foreach (var o in GetUomOptionsForLine(item))
            {
                builder.OpenElement(5, "option");
                builder.AddAttribute(6, "value", o.ToString());
                // The value stays the enum name, and only the label of None is replaced by "NONE".
                builder.AddContent(7, o == Unit.None ? "NONE" : o.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        // The optional second unit a catalog item is also sold in, inside the inline
        // form (blank = the item is only counted one way — the common case).
        // onchange, not a two-way binding, on the mobile copy of this select.
        private RenderFragment SmallerUnitSelectFor(AddSalesDetail item, bool mobile) => builder =>
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-select " + (mobile ? "" : "form-select-sm"));
            builder.AddAttribute(2, "aria-label", "Also sold loose as");
            // A null SoldUnit maps to the empty string, which matches the "Not loose" option's
            // empty value. This lookup, like the draft lookups below, expects _newItemDrafts to
            // already hold an entry for this line.
            builder.AddAttribute(3, "value", _newItemDrafts[item].SoldUnit?.ToString() ?? string.Empty);
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnSmallerUnitChanged(item, e)));

            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value");
            builder.AddContent(7, "Not loose");
            builder.CloseElement();

            // The entry unit is filtered out, so the second unit offered is always different from
            // the unit the item is counted in.
            foreach (var u in UnitConversions.UnitsForIndustry(_storeIndustry)
                                              .Where(x => x != _newItemDrafts[item].EntryUnit))
            {
                builder.OpenElement(8, "option");
                builder.AddAttribute(9, "value", u.ToString());
                builder.AddContent(10, UnitConversions.Name(u));
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        /// <summary>
        /// The caption reads "&lt;sold unit&gt; per &lt;entry unit&gt;" using UnitConversions.Name.
        /// It needs SoldUnit to be set, because .Value on a null nullable throws
        /// InvalidOperationException.
        /// </summary>
        private static string PackCaption(NewItemDraft d)
            => $"{UnitConversions.Name(d.SoldUnit!.Value)} per {UnitConversions.Name(d.EntryUnit)}";

        // Pack size: only with a second unit chosen. Committed when the cashier leaves the
        // field — the math re-runs and the pack is persisted then (see OnPackSizeChanged).
        private RenderFragment PackSizeFor(AddSalesDetail item, bool mobile) => builder =>
        {
            builder.OpenElement(0, "div");

            builder.OpenElement(1, "input");
            builder.AddAttribute(2, "type", "number");
            builder.AddAttribute(3, "inputmode", "decimal");
            builder.AddAttribute(4, "min", "0");
            builder.AddAttribute(5, "step", "any");
            builder.AddAttribute(6, "class", "form-control " + (mobile ? "" : "form-control-sm"));
            builder.AddAttribute(7, "placeholder", "e.g. 10");
            // The caption serves as the input's accessible name, since there is no visible label.
            builder.AddAttribute(8, "aria-label", PackCaption(_newItemDrafts[item]));
            // The format uses InvariantCulture and "0.####", so a dot is the decimal separator and
            // trailing zeros are dropped. For example, 10 shows as "10", 2.5 as "2.5" and 0.33333
            // as "0.3333". A null PackSize gives no value.
            builder.AddAttribute(9, "value", _newItemDrafts[item].PackSize?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnPackSizeChanged(item, e)));
            builder.CloseElement();

            // When PackMissing is set, the error replaces the caption on both layouts. Otherwise
            // the caption note appears on desktop only.
            if (_newItemDrafts[item].PackMissing)
            {
                builder.AddMarkupContent(11, "<div class=\"rm-line-error\" role=\"alert\">Enter how many.</div>");
            }
            else if (!mobile)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "rm-cell-note");
                builder.AddContent(14, PackCaption(_newItemDrafts[item]));
                builder.CloseElement();
            }

            builder.CloseElement();
        };

        /// <summary>
        /// The options are a fixed list of "Select" and four GST rates, each with a value equal to
        /// its label. The current value comes from GetTaxTypeForItem.
        /// </summary>
        private RenderFragment TaxSelectFor(AddSalesDetail item, bool mobile) => builder =>
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-select " + (mobile ? "" : "form-select-sm"));
            builder.AddAttribute(2, "aria-label", "Tax");
            builder.AddAttribute(3, "value", GetTaxTypeForItem(item));
            // A missing value falls back to "Select", the placeholder's own value, so OnTaxChanged
            // always gets one of the option strings.
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnTaxChanged(item, e.Value?.ToString() ?? "Select")));

            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value", "Select");
            builder.AddContent(7, "Select");
            builder.CloseElement();

            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value", "GST@5%");
            builder.AddContent(10, "GST@5%");
            builder.CloseElement();

            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", "GST@12%");
            builder.AddContent(13, "GST@12%");
            builder.CloseElement();

            builder.OpenElement(14, "option");
            builder.AddAttribute(15, "value", "GST@18%");
            builder.AddContent(16, "GST@18%");
            builder.CloseElement();

            builder.OpenElement(17, "option");
            builder.AddAttribute(18, "value", "GST@28%");
            builder.AddContent(19, "GST@28%");
            builder.CloseElement();

            builder.CloseElement();
        };


        private RenderFragment DeleteButtonFor(AddSalesDetail item) => builder =>
        {
            builder.OpenElement(0, "button");
            // type="button" stops the button from acting as a submit button for an enclosing form,
            // so a click only removes the line.
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "btn btn-sm tax-inv-delete-btn");
            // The handler closes over the line object itself, not its index, so RemoveSalesDetail
            // receives the exact AddSalesDetail that was rendered.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSalesDetail(item)));
            builder.AddAttribute(4, "aria-label", "Delete");
            builder.AddAttribute(5, "title", "Delete");
            // The SVG is aria-hidden, so screen readers take the button's name from aria-label.
            builder.AddMarkupContent(6,
                "<svg class=\"tax-inv-delete-icon\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\" aria-hidden=\"true\">" +
                "<path fill=\"currentColor\" d=\"M5.5 5.5A.5.5 0 0 1 6 6v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m2.5 0A.5.5 0 0 1 8.5 6v6a.5.5 0 0 1-1 0V6A.5.5 0 0 1 8 5.5m3 .5a.5.5 0 0 0-1 0v6a.5.5 0 0 0 1 0z\"></path>" +
                "<path fill=\"currentColor\" d=\"M14 3.5a1 1 0 0 1-1 1h-1v8A2.5 2.5 0 0 1 9.5 15h-3A2.5 2.5 0 0 1 4 12.5v-8H3a1 1 0 0 1 0-2h3.086a1.5 1.5 0 0 1 1.414-1h1a1.5 1.5 0 0 1 1.414 1H13a1 1 0 0 1 1 1m-9-1a.5.5 0 0 0 0 1h6a.5.5 0 0 0 0-1z\"></path>" +
                "</svg>");
            builder.CloseElement();
        };

        // Catalog import hint in the phone-search dropdown when the shelf has no
        // match for what's been typed (Open books path).
        private RenderFragment CatalogSuggestionsFor(AddSalesDetail item) => builder =>
        {
            // Nothing renders if there are search results or if there are no catalog suggestions.
            // The "No items found" and "From catalog" headings appear only when both conditions
            // hold.
            if (!_itemSearchResults.Any() && _catalogSuggestions.Any())
            {
                builder.AddMarkupContent(0, "<div class=\"tax-inv-dropdown-empty\">No items found</div>");
                builder.AddMarkupContent(1, "<div class=\"rm-catalog-suggest-head\">From catalog</div>");
                foreach (var cat in _catalogSuggestions)
                {
                    var captured = cat;
                    builder.OpenElement(2, "div");
                    // Entries already added are greyed out, but they keep their click handler. The
                    // decision about what happens then is left to OnCatalogSuggestionSelected.
                    builder.AddAttribute(3, "class", "tax-inv-dropdown-item " + (captured.AlreadyAdded ? "text-muted" : ""));
                    // A null attribute value makes Blazor leave the attribute out, so
                    // aria-disabled is present only for entries already added.
                    builder.AddAttribute(4, "aria-disabled", captured.AlreadyAdded ? "true" : null);
                    builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCatalogSuggestionSelected(captured, item)));

                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "tax-inv-dropdown-name");
                    builder.AddContent(8, captured.Name);
                    if (captured.AlreadyAdded)
                    {
                        builder.AddMarkupContent(9, "<span class=\"badge text-bg-secondary ms-1\">Added</span>");
                    }
                    // The spinner marks only the suggestion whose Id equals _catalogImportingId,
                    // the one that id names as being imported.
                    if (_catalogImportingId == captured.Id)
                    {
                        builder.AddMarkupContent(10, "<span class=\"spinner-border spinner-border-sm ms-1\" aria-hidden=\"true\"></span>");
                    }
                    builder.CloseElement();

                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "tax-inv-dropdown-sub");
                    // CatalogApi.DescribeLine supplies the second line of text for the entry.
                    builder.AddContent(13, CatalogApi.DescribeLine(captured));
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
        };
    }
}
