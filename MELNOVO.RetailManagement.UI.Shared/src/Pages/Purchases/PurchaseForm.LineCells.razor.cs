using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases;

#region ── Razor fragments ──
// The line-item render fragments: the row markup for the desktop grid and the mobile cards alike.

public partial class PurchaseForm
{
    /// <summary>The "Sold in" cell for items we're CREATING. "Same as bought" leaves the sale unit unset, meaning it's
    /// the same unit the buy is figured out per; the other units this kind of store sells in follow it.</summary>
    private RenderFragment SoldInSelectFor(AddPurchaseDetail item, bool mobile) => b =>
    {
        // Sequence numbers must stay constant for each place in this code. A loop reuses the same
        // numbers on every pass, which lets the renderer match rows between renders.
        b.OpenElement(916, "select");
        b.AddAttribute(917, "class", "form-select " + (mobile ? "" : "form-select-sm"));
        b.AddAttribute(918, "aria-label", "Sold in");
        // Every line passed here needs an entry in _newItemDrafts; the indexer throws for a line
        // without one. The same holds for every fragment that reads a draft.
        b.AddAttribute(919, "value", _newItemDrafts[item].SoldUnit?.ToString() ?? string.Empty);
        b.AddAttribute(920, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnSoldInChanged(item, e)));
        // "Same as bought" — the sale unit is left unset, meaning it's the same unit the buy is figured out per.
        b.OpenElement(922, "option");
        // Giving "value" no argument renders it as an empty value. That matches the empty string
        // written for an unset sale unit, so this option shows as chosen when SoldUnit is null.
        b.AddAttribute(923, "value");
        b.AddContent(925, "Same as bought");
        b.CloseElement();
        // …then the other units this kind of item is usually sold in. The one being bought is left out: picking that
        // is what "Same as bought" already means.
        foreach (UOMEnum u in UnitConversions.UnitsForIndustry(_storeIndustry).Where(x => x != _newItemDrafts[item].EntryUnit))
        {
            b.OpenElement(926, "option");
            b.AddAttribute(927, "value", u.ToString());
            b.AddContent(929, UnitConversions.Name(u));
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>The selling price for an item we're CREATING, per unit it's sold in, with a note under it naming
    /// that unit.</summary>
    private RenderFragment SellingPriceFor(AddPurchaseDetail item, bool mobile) => b =>
    {
        b.OpenElement(930, "div");
        b.OpenElement(932, "input");
        b.AddAttribute(933, "type", "number");
        b.AddAttribute(934, "inputmode", "decimal"); // the phone shows a number pad rather than a full keyboard
        b.AddAttribute(935, "min", "0");
        b.AddAttribute(936, "step", "0.01");
        b.AddAttribute(937, "class", "form-control " + (mobile ? "" : "form-control-sm"));
        // selling price per sold unit, entered as a number; the note below names the unit.
        b.AddAttribute(938, "aria-label", "Selling price");
        b.AddAttribute(939, "value", _newItemDrafts[item].SellingPrice);
        b.AddAttribute(940, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnSellingPriceChanged(item, e)));
        b.CloseElement();
        // With no note there is no empty note div either; the input stands alone inside the
        // wrapper.
        var soldNote = SellingPricePerSoldUnitNote(item);
        if (soldNote is not null)
        {
            b.OpenElement(942, "div");
            b.AddAttribute(943, "class", "rm-cell-note");
            b.AddContent(945, soldNote);
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>"Kg per Bag": the sold unit per the unit it's bought in.</summary>
    private static string PackCaption(NewItemDraft d) =>
        UnitConversions.Name(d.SoldUnit.Value) + " per " + UnitConversions.Name(d.EntryUnit);

    /// <summary>The "size of one pack" box for an item you're CREATING in packs: how many sold units one bought unit
    /// holds. It reads the draft's pack size back and writes it via <see cref="OnPackSizeChanged"/>. On desktop the
    /// caption under it names both units.</summary>
    private RenderFragment PackSizeFor(AddPurchaseDetail item, bool mobile) => b =>
    {
        b.OpenElement(1001, "div");
        b.OpenElement(1003, "input");
        b.AddAttribute(1004, "type", "number");
        b.AddAttribute(1005, "inputmode", "decimal"); // the phone shows a number pad rather than a full keyboard
        b.AddAttribute(1006, "min", "0");
        b.AddAttribute(1007, "step", "any");
        b.AddAttribute(1008, "class", "form-control " + (mobile ? "" : "form-control-sm"));
        b.AddAttribute(1009, "placeholder", "e.g. 10");
        // The aria-label carries both unit names on every layout, including mobile, where the
        // visible caption below is not drawn.
        b.AddAttribute(1010, "aria-label", PackCaption(_newItemDrafts[item]));
        // The invariant culture keeps the decimal point a '.', which a number input needs.
        // "0.####" drops trailing zeros, so 10 shows as "10" and 2.5 as "2.5". A null pack size
        // leaves the box empty.
        b.AddAttribute(1011, "value", _newItemDrafts[item].PackSize?.ToString("0.####", CultureInfo.InvariantCulture));
        b.AddAttribute(1012, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnPackSizeChanged(item, e)));
        b.CloseElement();
        // The "Enter how many" error takes the caption's place. The caption appears only on
        // desktop, and only when nothing is missing.
        if (_newItemDrafts[item].PackMissing)
            b.AddMarkupContent(1014, "<div class=\"rm-line-error\" role=\"alert\">Enter how many.</div>");
        else if (!mobile)
        {
            b.OpenElement(1015, "div");
            b.AddAttribute(1016, "class", "rm-cell-note");
            b.AddContent(1018, PackCaption(_newItemDrafts[item]));
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>The pack-size box for an EXISTING item bought in a non-pack unit: how many base units one bought unit
    /// holds. It reads <c>NewItem.PackSize</c> back and writes it via <see cref="OnExistingPackChanged"/>.</summary>
    private RenderFragment ExistingPackFor(AddPurchaseDetail item, bool mobile) => b =>
    {
        b.OpenElement(1101, "div");
        b.OpenElement(1103, "input");
        b.AddAttribute(1104, "type", "number");
        b.AddAttribute(1105, "inputmode", "decimal");
        b.AddAttribute(1106, "min", "0");
        b.AddAttribute(1107, "step", "any");
        b.AddAttribute(1108, "class", "form-control " + (mobile ? "" : "form-control-sm"));
        b.AddAttribute(1109, "placeholder", "e.g. 10");
        b.AddAttribute(1110, "aria-label", ExistingPackCaption(item));
        b.AddAttribute(1111, "value", item.NewItem is { PackSize: > 0 } n ? n.PackSize.ToString("0.####", CultureInfo.InvariantCulture) : null);
        b.AddAttribute(1112, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnExistingPackChanged(item, e)));
        b.CloseElement();
        if (!mobile)
        {
            b.OpenElement(1115, "div");
            b.AddAttribute(1116, "class", "rm-cell-note");
            b.AddContent(1118, ExistingPackCaption(item));
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>The <option> list for an existing item's "Sold in" — its base unit first, then the other units this
    /// kind of store sells in.</summary>
    private IEnumerable<UOMEnum> SoldInOptionsFor(AddPurchaseDetail item)
    {
        var options = new List<UOMEnum> { EffectiveBase(item) };
        // Units already in the list are skipped, so the base unit never appears twice. With base
        // Kg and store units Piece, Kg and Litre, the list is Kg, Piece, Litre.
        options.AddRange(UnitConversions.UnitsForIndustry(_storeIndustry).Where(u => !options.Contains(u)));
        return options;
    }

    /// <summary>The cell that changes the unit an existing item is sold by.
    /// WRITABLE when the selling unit may still change: a select with its current base unit. FROZEN otherwise — a
    /// static name, because the item already has stock or history.</summary>
    private RenderFragment ExistingSoldInFor(AddPurchaseDetail item, bool mobile) => b =>
    {
        b.OpenElement(964, "div");
        // A frozen unit is drawn as a grey, form-like box on mobile and as a small note on
        // desktop; both show the base unit's name.
        if (CanEditSellingUnit(item))
        {
            b.OpenElement(966, "select");
            b.AddAttribute(967, "class", "form-select " + (mobile ? "" : "form-select-sm"));
            b.AddAttribute(968, "aria-label", "Sold in");
            b.AddAttribute(969, "value", EffectiveBase(item).ToString());
            b.AddAttribute(970, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnExistingSoldInChanged(item, e)));
            foreach (UOMEnum u in SoldInOptionsFor(item))
            {
                b.OpenElement(972, "option");
                b.AddAttribute(973, "value", u.ToString());
                b.AddContent(975, UnitConversions.Name(u));
                b.CloseElement();
            }
            b.CloseElement();
        }
        else if (mobile)
        {
            b.OpenElement(976, "div");
            b.AddAttribute(977, "class", "form-control bg-light");
            b.AddAttribute(978, "aria-label", "Sold in");
            b.AddAttribute(979, "title", "Fixed — this item already has stock or history");
            b.AddContent(981, ExistingBaseUnitName(item));
            b.CloseElement();
        }
        else
        {
            b.OpenElement(982, "span");
            b.AddAttribute(983, "class", "rm-cell-note");
            b.AddAttribute(984, "title", "Fixed — this item already has stock or history, so its selling unit cannot change");
            b.AddContent(986, ExistingBaseUnitName(item));
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>An existing item's selling price — always shown, whatever unit the line is bought in. When there's a
    /// reference price but no current one, the reference figure is shown GREYED as the placeholder; type a price of
    /// your own to override it.</summary>
    private RenderFragment ExistingSellingPriceFor(AddPurchaseDetail item, bool mobile) => b =>
    {
        b.OpenElement(987, "div");
        b.OpenElement(989, "input");
        b.AddAttribute(990, "type", "number");
        b.AddAttribute(991, "inputmode", "decimal"); // the phone shows a number pad rather than a full keyboard
        b.AddAttribute(992, "min", "0");
        b.AddAttribute(993, "step", "0.01");
        b.AddAttribute(994, "class", "form-control " + (mobile ? "" : "form-control-sm"));
        // The reference price is the placeholder only while there is no current price. "0.##"
        // shows 12.5 as "12.5" and 12.40 as "12.4"; with no reference the placeholder is a dash.
        b.AddAttribute(995, "placeholder", ReferenceSellPrice(item) is decimal reference && CurrentSellPrice(item) is null
            ? reference.ToString("0.##", CultureInfo.InvariantCulture) : "–");
        b.AddAttribute(996, "title", ReferenceSellPrice(item) is not null && CurrentSellPrice(item) is null
            ? "Leave empty and this new batch is priced like your latest batch (the greyed figure). Type a price to override."
            : "Optional: the price you will sell this at");
        b.AddAttribute(997, "aria-label", "Selling price (optional)");
        // A shown price of zero or less leaves the box empty, so the greyed placeholder stays
        // visible instead of a 0.
        b.AddAttribute(998, "value", ShownSellPrice(item) > 0 ? ShownSellPrice(item).ToString("0.##", CultureInfo.InvariantCulture) : "");
        b.AddAttribute(999, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnExistingSellingPriceChanged(item, e)));
        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>The tax rate <select>.</summary>
    private RenderFragment TaxSelectFor(AddPurchaseDetail item, bool mobile) => b =>
    {
        b.OpenElement(1019, "select");
        b.AddAttribute(1020, "class", "form-select " + (mobile ? "" : "form-select-sm"));
        b.AddAttribute(1021, "aria-label", "Tax");
        // The value must match one of the option strings below exactly, or the select shows no
        // option as chosen.
        b.AddAttribute(1022, "value", GetTaxTypeForItem(item));
        // A change event with no value falls back to "Select", the same string as the first
        // option.
        b.AddAttribute(1023, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnTaxChanged(item, e.Value?.ToString() ?? "Select")));
        b.OpenElement(1025, "option");
        b.AddAttribute(1026, "value", "Select");
        b.AddContent(1028, "Select");
        b.CloseElement();
        b.AddMarkupContent(1029, "\r\n        ");
        b.OpenElement(1030, "option");
        b.AddAttribute(1031, "value", "GST@5%");
        b.AddContent(1033, "GST@5%");
        b.CloseElement();
        b.AddMarkupContent(1034, "\r\n        ");
        b.OpenElement(1035, "option");
        b.AddAttribute(1036, "value", "GST@12%");
        b.AddContent(1038, "GST@12%");
        b.CloseElement();
        b.AddMarkupContent(1039, "\r\n        ");
        b.OpenElement(1040, "option");
        b.AddAttribute(1041, "value", "GST@18%");
        b.AddContent(1043, "GST@18%");
        b.CloseElement();
        b.AddMarkupContent(1044, "\r\n        ");
        b.OpenElement(1045, "option");
        b.AddAttribute(1046, "value", "GST@28%");
        b.AddContent(1048, "GST@28%");
        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>The SVG delete button for a line item.</summary>
    private RenderFragment DeleteButtonFor(AddPurchaseDetail item) => b =>
    {
        b.OpenElement(1049, "button");
        b.AddAttribute(1050, "type", "button");
        b.AddAttribute(1051, "class", "btn btn-sm tax-inv-delete-btn");
        b.AddAttribute(1052, "onclick", EventCallback.Factory.Create(this, () => RemovePurchaseDetail(item)));
        b.AddAttribute(1053, "aria-label", "Delete line item");
        b.AddAttribute(1054, "title", "Delete line item");
        // The icon is hidden from assistive technology, so the button's aria-label is its only
        // accessible name.
        b.AddMarkupContent(1056, """
                                         <svg class="tax-inv-delete-icon" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 16 16" aria-hidden="true" focusable="false"><path fill="currentColor" d="M5.5 5.5A.5.5 0 0 1 6 6v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m2.5 0A.5.5 0 0 1 8.5 6v6a.5.5 0 0 1-1 0V6A.5.5 0 0 1 8 5.5m3 .5a.5.5 0 0 0-1 0v6a.5.5 0 0 0 1 0z"></path>
                                            <path fill="currentColor" d="M14 3.5a1 1 0 0 1-1 1h-1v8A2.5 2.5 0 0 1 9.5 15h-3A2.5 2.5 0 0 1 4 12.5v-8H3a1 1 0 0 1 0-2h3.086a1.5 1.5 0 0 1 1.414-1h1a1.5 1.5 0 0 1 1.414 1H13a1 1 0 0 1 1 1m-9-1a.5.5 0 0 0 0 1h6a.5.5 0 0 0 0-1z"></path></svg>
                                         """);
        b.CloseElement();
    };

    /// <summary>Item search combobox: the input searches as you type, and the matching items drop down under it,
    /// followed by the catalog suggestions.</summary>
    private RenderFragment ItemSearchFor(AddPurchaseDetail item, int lineIndex, bool mobile) => b =>
    {
        b.OpenElement(841, "div");
        b.AddAttribute(842, "class", "position-relative tax-inv-search-wrap");
        b.OpenElement(844, "input");
        b.AddAttribute(845, "class", "form-control " + (mobile ? "" : "form-control-sm"));
        b.AddAttribute(846, "style", "width:100%");
        b.AddAttribute(847, "placeholder", "Search item...");
        b.AddAttribute(848, "autocomplete", "off");
        b.AddAttribute(849, "value", GetProductDisplayForItem(item));
        b.AddAttribute(850, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, async () => await OnItemFocusAsync(item, lineIndex)));
        b.AddAttribute(851, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, async e => await OnItemInputChangedAsync(item, lineIndex, e)));
        b.AddAttribute(852, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnItemBlurAsync));
        b.CloseElement();

        if (IsItemDropdownOpen(lineIndex))
        {
            b.OpenElement(854, "div");
            b.AddAttribute(855, "class", "tax-inv-dropdown rm-item-dropdown");
            // Preventing the default on mousedown keeps focus in the search input, so its blur
            // handler does not run before a choice's click lands. Without it the click could
            // arrive after the list has already gone.
            b.AddEventPreventDefaultAttribute(856, "onmousedown", true);
            foreach (var product in _itemSearchResults)
            {
                b.OpenElement(858, "div");
                b.AddAttribute(859, "class", "tax-inv-dropdown-item");
                // Each pass of foreach has its own product variable, so each row's click selects
                // the product shown in that row.
                b.AddAttribute(860, "onclick", EventCallback.Factory.Create(this, async () => await SelectItemFromDropdown(item, product)));
                b.OpenElement(862, "div");
                b.AddAttribute(863, "class", "tax-inv-dropdown-name");
                b.AddContent(865, product.ProductName);
                b.CloseElement();
                b.AddMarkupContent(866, "\r\n                        ");
                b.OpenElement(867, "div");
                b.AddAttribute(868, "class", "tax-inv-dropdown-sub");
                if (!string.IsNullOrWhiteSpace(product.Barcode))
                {
                    b.OpenElement(870, "span");
                    b.AddContent(872, product.Barcode);
                    b.CloseElement();
                }
                if (product.Category != null && !string.IsNullOrWhiteSpace(product.Category.Name))
                {
                    b.OpenElement(873, "span");
                    b.AddAttribute(874, "class", "ms-2");
                    b.AddContent(876, product.Category.Name);
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
            }
            // The catalog suggestions render inside the same dropdown div. That way they share its
            // mousedown handling and close along with it.
            b.AddContent(877, CatalogSuggestionsFor(item));
            b.CloseElement();
        }

        b.CloseElement();
    };

    /// <summary>Batch no combobox for an existing product (pick an existing batch or type a new one). Focusing or
    /// clicking the input opens the list of the item's batches with their stock and expiry.</summary>
    private RenderFragment BatchComboFor(AddPurchaseDetail item, int lineIndex, bool mobile) => b =>
    {
        b.OpenElement(878, "div");
        b.AddAttribute(879, "class", "position-relative tax-inv-search-wrap");
        b.OpenElement(881, "input");
        b.AddAttribute(882, "class", "form-control " + (mobile ? "" : "form-control-sm"));
        b.AddAttribute(883, "placeholder", mobile ? "Pick or type a batch" : "Batch no");
        b.AddAttribute(884, "autocomplete", "off");
        b.AddAttribute(885, "value", GetSelectedBatchDisplay(item));
        // Focus alone is not enough. A browser fires no second focus event on an input that
        // already has focus, so the click handler below is what reopens the list after it was
        // closed.
        b.AddAttribute(886, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnBatchFocus(lineIndex)));
        b.AddAttribute(887, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBatchFocus(lineIndex)));
        b.AddAttribute(888, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnBatchInput(item, lineIndex, e)));
        b.AddAttribute(889, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBatchBlurAsync));
        b.CloseElement();

        // The list opens only for the line marked active and only when it has suggestions, so an
        // item without batches never gets an empty dropdown.
        if (_activeBatchLineIndex == lineIndex && GetBatchSuggestions(item).Any())
        {
            b.OpenElement(891, "div");
            b.AddAttribute(892, "class", "tax-inv-dropdown rm-item-dropdown");
            // Mousedown's default is prevented here for the same reason as the item list: the
            // batch input keeps focus until the click on a batch is handled.
            b.AddEventPreventDefaultAttribute(893, "onmousedown", true);
            foreach (var batch in GetBatchSuggestions(item))
            {
                b.OpenElement(895, "div");
                b.AddAttribute(896, "class", "tax-inv-dropdown-item");
                // Each batch row captures its own batch, so a click picks the batch it shows.
                b.AddAttribute(897, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectBatchFromDropdown(item, batch)));
                b.OpenElement(899, "div");
                b.AddAttribute(900, "class", "tax-inv-dropdown-name");
                b.AddContent(902, batch.BatchNo);
                b.CloseElement();
                b.AddMarkupContent(903, "\r\n                        ");
                b.OpenElement(904, "div");
                b.AddAttribute(905, "class", "tax-inv-dropdown-sub");
                b.OpenElement(907, "span");
                b.AddContent(909, "In stock ");
                // This quantity is formatted in the current culture and to at most three decimals,
                // so 2.5 shows as "2.5". It is for display only.
                b.AddContent(910, batch.Quantity.ToString("0.###"));
                b.CloseElement();
                if (batch.ExpiryDate.HasValue)
                {
                    b.OpenElement(911, "span");
                    b.AddAttribute(912, "class", "ms-2");
                    b.AddContent(914, "Exp ");
                    // The month name follows the current culture. The date only appears when the
                    // batch has an expiry.
                    b.AddContent(915, batch.ExpiryDate.Value.ToString("MMM yyyy"));
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        b.CloseElement();
    };
}
#endregion
