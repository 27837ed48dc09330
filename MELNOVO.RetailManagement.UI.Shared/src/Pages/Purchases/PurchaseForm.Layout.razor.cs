/*
 * Builds the purchase entry form by hand with RenderTreeBuilder. It serves purchase invoices,
 * purchase orders and purchase returns. BuildRenderTree walks the page top to bottom. It emits a
 * header card (supplier, original invoice for returns, bill date, bill number, place of supply), a
 * lines card and a footer with payment, notes and totals. It then adds two action bars outside the
 * form. Each line is rendered twice, once as a desktop table row and once as a mobile card, and
 * CSS classes decide which one is visible. Every value shown is read from component state kept
 * elsewhere in the class, and changes flow back through event callbacks or binders.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Pages.Sales;
using MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents;
using System;
using System.Linq;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Purchases
{
    public partial class PurchaseForm : BaseComponent
    {
        /// <summary>
        /// Scope token added as a valueless attribute to the elements built here, so rules in the
        /// component's isolated stylesheet match them. The same token is also written inside every
        /// literal markup string in this file, so changing it here means changing all those strings
        /// too.
        /// </summary>
        private const string CssScope = "b-05hyozrqfo";

        /// <summary>
        /// Frame sequence numbers are fixed constants for each call site, and the renderer's diff
        /// uses them to pair frames between renders. They must stay unique and in ascending source
        /// order within a parent. Loops reuse the same numbers on each pass, which the diff
        /// handles. Numbers are spaced so that helper methods can claim ranges of their own; a new
        /// frame needs an unused number that fits its position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle writes its child content into the document title. The same GetPageTitle
            // text is used again for the visible heading just below, so both always agree.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GetPageTitle())));
            builder.CloseComponent();

            // Outer page wrapper. It stays open until the last CloseElement of this method, so
            // both action bars and the spacer become its children rather than children of the
            // content div.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tax-inv-page bg-light");
            builder.AddAttribute(6, CssScope);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tax-inv-content");
            builder.AddAttribute(9, CssScope);

            builder.OpenElement(10, "h5");
            builder.AddAttribute(11, "class", "mb-0 fw-bold ");
            builder.AddAttribute(12, CssScope);
            builder.AddContent(13, GetPageTitle());
            builder.CloseElement();

            // The thin striped bar appears above the form only while IsBusy is true. The form
            // itself stays rendered underneath it.
            if (IsBusy)
            {
                builder.AddMarkupContent(14, "<div class=\"progress mb-2\" style=\"height:3px\" b-05hyozrqfo><div class=\"progress-bar bg-danger w-100 progress-bar-striped progress-bar-animated\" b-05hyozrqfo></div></div>");
            }

            // The id is passed through to the rendered form element. Both submit buttons name this
            // id in their form attribute, because they are rendered after this component closes
            // and sit outside the form. Here HandleSubmit is wired to OnValidSubmit, so a submit
            // from this form reaches it only after validation reports no errors.
            builder.OpenComponent<EditForm>(15);
            builder.AddAttribute(16, "id", "purchase-form-submit");
            builder.AddAttribute(17, "Model", _purchaseModel);
            builder.AddAttribute(18, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The EditContext argument is ignored and RenderFormBody is returned as the fragment.
            // The validators inside it still find the context because EditForm cascades it to its
            // children.
            builder.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(_ => RenderFormBody));
            builder.CloseComponent();

            // Closes only the content div. The outer page div stays open so the action bars
            // rendered next land inside it.
            builder.CloseElement();

            // Both bars are always emitted. Their CSS classes (d-md-none and d-none d-md-flex)
            // decide which one shows at a given width, so any change to buttons must be made in
            // both methods.
            RenderMobileActions(builder);
            RenderDesktopActions(builder);

            // Empty block shown only on small screens, placed after the mobile action bar.
            // Sequence 840 is one above the last number used by RenderDesktopActions (839).
            builder.AddMarkupContent(840, "<div class=\"rm-mobile-form-actions-spacer d-md-none\" b-05hyozrqfo></div>");
            builder.CloseElement();
        }

        /// <summary>
        /// Fills the EditForm. DataAnnotationsValidator hooks the model's data-annotation rules
        /// into the cascaded EditContext, and ValidationSummary lists the resulting messages. Both
        /// depend on that context, so they must stay inside the form.
        /// </summary>
        private void RenderFormBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(20);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(22);
            builder.CloseComponent();

            RenderHeaderCard(builder);
            RenderLinesCard(builder);
            RenderFooterRow(builder);
        }

        /// <summary>
        /// Header card: a Bootstrap row holding the supplier column, the original invoice column
        /// for returns, the bill date and the read-only bill number. Below the row comes the
        /// place-of-supply select. IsReturnDocument is read once and used both for the widths and
        /// for the extra column.
        /// </summary>
        private void RenderHeaderCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "card border shadow-none mb-2");
            builder.AddAttribute(26, CssScope);
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "card-body p-3");
            builder.AddAttribute(29, CssScope);
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row g-2");
            builder.AddAttribute(32, CssScope);

            // Column widths are chosen so the row always fills twelve Bootstrap columns at md and
            // wider. For a return: 4 supplier + 3 original invoice + 3 date + 2 bill = 12.
            // Otherwise: 5 + 4 + 3 = 12. Changing one width means adjusting another.
            var isReturn = IsReturnDocument();
            var supplierColumnClass = isReturn ? "col-12 col-md-4" : "col-12 col-md-5";
            var dateColumnClass = isReturn ? "col-12 col-md-3" : "col-12 col-md-4";
            var billColumnClass = isReturn ? "col-12 col-md-2" : "col-12 col-md-3";

            RenderSupplierColumn(builder, supplierColumnClass, isReturn);

            // The original invoice column exists only for returns and sits between the supplier
            // and the date.
            if (isReturn)
            {
                RenderOriginalInvoiceColumn(builder);
            }

            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", dateColumnClass);
            builder.AddAttribute(168, CssScope);
            builder.OpenElement(169, "label");
            builder.AddAttribute(170, "class", "tax-inv-label");
            builder.AddAttribute(171, CssScope);
            // GetBillDateLabel's text is upper-cased here with invariant culture, so the helper
            // can return any casing.
            builder.AddContent(172, GetBillDateLabel().ToUpperInvariant());
            builder.CloseElement();
            builder.OpenElement(174, "div");
            builder.AddAttribute(175, "class", "position-relative");
            builder.AddAttribute(176, CssScope);
            builder.OpenElement(177, "input");
            builder.AddAttribute(178, "type", "date");
            builder.AddAttribute(179, "class", "form-control pe-5");
            // HTML date inputs accept only the yyyy-MM-dd form, so the model date is formatted
            // that way. The max of BusinessClock.Today keeps later dates out of the browser's
            // picker. Changes go to OnInvoiceDateInputChanged rather than a binder, so turning the
            // text back into a date happens there.
            builder.AddAttribute(180, "value", _purchaseModel.InvoiceDate.ToString("yyyy-MM-dd"));
            builder.AddAttribute(181, "max", BusinessClock.Today.ToString("yyyy-MM-dd"));
            builder.AddAttribute(182, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInvoiceDateInputChanged));
            builder.AddAttribute(183, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Bill number column. It shows _billPrefix followed by _billNumber in a readonly box
            // with no change handler, so the number cannot be edited from this form.
            builder.OpenElement(185, "div");
            builder.AddAttribute(186, "class", billColumnClass);
            builder.AddAttribute(187, CssScope);
            builder.OpenElement(188, "label");
            builder.AddAttribute(189, "class", "tax-inv-label");
            builder.AddAttribute(190, CssScope);
            builder.AddContent(191, GetBillNumberLabel().ToUpperInvariant());
            builder.CloseElement();
            builder.OpenElement(193, "input");
            builder.AddAttribute(194, "type", "text");
            builder.AddAttribute(195, "class", "form-control");
            builder.AddAttribute(196, "readonly");
            builder.AddAttribute(197, "value", _billPrefix + _billNumber);
            builder.AddAttribute(198, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "mt-3");
            builder.AddAttribute(202, CssScope);
            builder.AddMarkupContent(203, "<label class=\"tax-inv-label\" b-05hyozrqfo>PLACE OF SUPPLY</label>");
            // Manual two-way binding. BindConverter formats _stateOfSupply into the value, and the
            // binder writes the chosen option back. SetUpdatesAttributeName tells the renderer
            // that this onchange updates the value attribute, so the browser's current selection
            // is not overwritten when the frame is diffed.
            builder.OpenElement(204, "select");
            builder.AddAttribute(205, "class", "form-select tax-inv-place-select");
            builder.AddAttribute(206, "value", BindConverter.FormatValue(_stateOfSupply));
            builder.AddAttribute(207, "onchange", EventCallback.Factory.CreateBinder(this, value => _stateOfSupply = value, _stateOfSupply));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(208, CssScope);
            // Placeholder option with an empty value, disabled so it cannot be picked. It is
            // marked selected only while _stateOfSupply is null or white space; a false selected
            // drops the attribute entirely.
            builder.OpenElement(209, "option");
            builder.AddAttribute(210, "value");
            builder.AddAttribute(211, "disabled");
            builder.AddAttribute(212, "selected", string.IsNullOrWhiteSpace(_stateOfSupply));
            builder.AddAttribute(213, CssScope);
            builder.AddContent(214, "Select state...");
            builder.CloseElement();
            // States are ordered by the map's value, not its key. Each option uses the same text,
            // key then a hyphen then value, for both its value and its label. A key K with value V
            // gives "K-V", and _stateOfSupply stores that combined text rather than the key alone.
            foreach (var state in GSTHelper.IndianStateCodeMap.OrderBy(kv => kv.Value))
            {
                var stateText = state.Key + "-" + state.Value;
                builder.OpenElement(215, "option");
                builder.AddAttribute(216, "value", stateText);
                builder.AddAttribute(217, CssScope);
                builder.AddContent(218, stateText);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Supplier column of the header row: search box, dropdown, fields for an unknown supplier,
        /// the chosen party's details and the add button. isReturn disables the search and hides
        /// the dropdown, the new-supplier fields and the add button. The selected party's details
        /// still show.
        /// </summary>
        private void RenderSupplierColumn(RenderTreeBuilder builder, string columnClass, bool isReturn)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", columnClass);
            builder.AddAttribute(35, CssScope);
            builder.AddMarkupContent(36, "<label class=\"tax-inv-label\" b-05hyozrqfo>SUPPLIER*</label>");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "position-relative tax-inv-search-wrap");
            builder.AddAttribute(39, CssScope);
            builder.AddMarkupContent(40, "<svg class=\"tax-inv-input-icon\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\" aria-hidden=\"true\" focusable=\"false\" b-05hyozrqfo><path fill=\"currentColor\" d=\"M11.742 10.344a6.5 6.5 0 1 0-1.397 1.398h-.001q.044.06.098.115l3.85 3.85a1 1 0 0 0 1.415-1.414l-3.85-3.850a1 1 0 0 0-.115-.1zM12 6.5a5.5 5.5 0 1 1-11 0 5.5 5.5 0 0 1 11 0\" b-05hyozrqfo></path></svg>");
            // The input is not bound. value shows _supplierSearchText, and each keystroke goes to
            // OnSupplierInputChangedAsync through oninput, so that handler owns the text. A false
            // disabled drops the attribute, so the box is editable for every document that is not
            // a return.
            builder.OpenElement(41, "input");
            builder.AddAttribute(42, "class", "form-control tax-inv-input-with-icon-start");
            builder.AddAttribute(43, "placeholder", "Type mobile or name");
            builder.AddAttribute(44, "autocomplete", "off");
            builder.AddAttribute(45, "value", _supplierSearchText);
            builder.AddAttribute(46, "disabled", isReturn);
            builder.AddAttribute(47, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnSupplierFocusAsync));
            builder.AddAttribute(48, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSupplierInputChangedAsync));
            builder.AddAttribute(49, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnSupplierBlurAsync));
            builder.AddAttribute(50, CssScope);
            builder.CloseElement();

            // The dropdown is rendered inside the position-relative wrapper next to the input. It
            // appears only while _showSupplierDropdown is set and the document is not a return.
            if (_showSupplierDropdown && !isReturn)
            {
                RenderSupplierDropdown(builder);
            }

            builder.CloseElement();

            // Extra field for a supplier not yet on file. SalesForm.LooksLikeMobile decides what
            // the typed text already supplies. Text that looks like a mobile number gets an
            // optional name field; any other text is treated as the name and gets an optional
            // mobile field. Each box writes back through a binder on change.
            if (_isNewSupplier && !isReturn)
            {
                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "mt-2");
                builder.AddAttribute(91, CssScope);
                if (SalesForm.LooksLikeMobile(_supplierSearchText))
                {
                    builder.AddMarkupContent(92, "<label class=\"tax-inv-label\" b-05hyozrqfo>SUPPLIER NAME (optional)</label>");
                    builder.OpenElement(93, "input");
                    builder.AddAttribute(94, "class", "form-control");
                    builder.AddAttribute(95, "placeholder", "Enter supplier name");
                    builder.AddAttribute(96, "value", BindConverter.FormatValue(_newSupplierName));
                    builder.AddAttribute(97, "onchange", EventCallback.Factory.CreateBinder(this, value => _newSupplierName = value, _newSupplierName));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(98, CssScope);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(99, "<label class=\"tax-inv-label\" b-05hyozrqfo>MOBILE NUMBER (optional)</label>");
                    builder.OpenElement(100, "input");
                    builder.AddAttribute(101, "class", "form-control");
                    builder.AddAttribute(102, "placeholder", "Enter mobile number");
                    builder.AddAttribute(103, "inputmode", "numeric");
                    builder.AddAttribute(104, "value", BindConverter.FormatValue(_newSupplierMobile));
                    builder.AddAttribute(105, "onchange", EventCallback.Factory.CreateBinder(this, value => _newSupplierMobile = value, _newSupplierMobile));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(106, CssScope);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Shown whenever a party is selected, returns included. The due amount is red when
            // _partyBalance is above zero and green at zero or below. A balance of 250 shows red;
            // 0 and -40 show green, the latter as -40.00.
            if (_selectedParty != null)
            {
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "mt-2 small text-muted");
                builder.AddAttribute(109, CssScope);
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, CssScope);
                builder.AddContent(112, "Mobile: ");
                builder.AddContent(113, Helpers.Helpers.FormatMobileWithCountryCode(_selectedParty.CountryCode, _selectedParty.Mobile));
                builder.CloseElement();
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, CssScope);
                builder.AddContent(117, "Due: ");
                builder.OpenElement(118, "span");
                builder.AddAttribute(119, "class", _partyBalance > 0m ? "text-danger" : "text-success");
                builder.AddAttribute(120, CssScope);
                builder.AddContent(121, $"{CurrencySymbol}{_partyBalance:N2}");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Hidden on returns. type button is needed because this button sits inside the
            // EditForm, where a button without a type would submit the form.
            if (!isReturn)
            {
                builder.OpenElement(122, "button");
                builder.AddAttribute(123, "type", "button");
                builder.AddAttribute(124, "class", "btn btn-link p-0 mt-1 small text-danger text-decoration-none");
                builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddPartyDialog));
                builder.AddAttribute(126, CssScope);
                builder.AddContent(127, "+ Add New Supplier");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Supplier dropdown with three outcomes. No results and blank text shows a "Type to
        /// search..." hint. No results with some text offers only the add-new row. Otherwise every
        /// result is listed, followed by an add-new row unless a result already matches the typed
        /// text.
        /// </summary>
        private void RenderSupplierDropdown(RenderTreeBuilder builder)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "tax-inv-dropdown");
            // Preventing the default of mousedown keeps focus in the search input while an item is
            // pressed. The input therefore does not blur, and OnSupplierBlurAsync does not run,
            // between the press and the item's click.
            builder.AddEventPreventDefaultAttribute(53, "onmousedown", true);
            builder.AddAttribute(54, CssScope);

            if (!_supplierSearchResults.Any())
            {
                if (!string.IsNullOrWhiteSpace(_supplierSearchText))
                {
                    RenderNewSupplierOption(builder, 55, _supplierSearchText.Trim());
                }
                else
                {
                    builder.AddMarkupContent(62, "<div class=\"tax-inv-dropdown-empty\" b-05hyozrqfo>Type to search...</div>");
                }
            }
            else
            {
                // foreach gives each iteration its own supplier variable, so each row's click
                // lambda selects the supplier of that row and not the last one listed.
                foreach (var supplier in _supplierSearchResults)
                {
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "tax-inv-dropdown-item");
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectSupplierFromDropdown(supplier)));
                    builder.AddAttribute(66, CssScope);
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "tax-inv-dropdown-name");
                    builder.AddAttribute(69, CssScope);
                    // The name is shown, or the mobile when the name is blank. The second line
                    // adds the mobile and the email only when they are not blank.
                    builder.AddContent(70, string.IsNullOrWhiteSpace(supplier.Name) ? supplier.Mobile : supplier.Name);
                    builder.CloseElement();
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "tax-inv-dropdown-sub");
                    builder.AddAttribute(74, CssScope);
                    if (!string.IsNullOrWhiteSpace(supplier.Mobile))
                    {
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, CssScope);
                        builder.AddContent(77, supplier.Mobile);
                        builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(supplier.Email))
                    {
                        builder.OpenElement(78, "span");
                        builder.AddAttribute(79, "class", "ms-2");
                        builder.AddAttribute(80, CssScope);
                        builder.AddContent(81, supplier.Email);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The add-new row appears only when no result equals the trimmed text by mobile or
                // by name, ignoring case. Typing " abc " with a result named "ABC" hides it; a
                // result named "abcd" alone does not.
                if (!string.IsNullOrWhiteSpace(_supplierSearchText)
                    && !_supplierSearchResults.Any(sp =>
                        string.Equals(sp.Mobile, _supplierSearchText.Trim(), StringComparison.OrdinalIgnoreCase)
                        || string.Equals(sp.Name, _supplierSearchText.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    RenderNewSupplierOption(builder, 82, _supplierSearchText.Trim());
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Shared by both add-new cases, so it takes its base sequence and uses base through base +
        /// 6. Callers pass 55, using 55 to 61 just below the hint at 62, and 82, using 82 to 88
        /// just below 89. Adding a frame here needs a free number after each range. The trimmed
        /// text is captured by the click lambda and shown in quotes.
        /// </summary>
        private void RenderNewSupplierOption(RenderTreeBuilder builder, int sequence, string typedText)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "tax-inv-dropdown-item tax-inv-dropdown-item--new");
            builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectNewSupplierFromDropdown(typedText)));
            builder.AddAttribute(sequence + 3, CssScope);
            builder.AddContent(sequence + 4, "+ Add new supplier \"");
            builder.AddContent(sequence + 5, typedText);
            builder.AddContent(sequence + 6, "\"");
            builder.CloseElement();
        }

        /// <summary>
        /// Column for choosing the invoice a return refers to. It follows the supplier search
        /// pattern: an unbound input with focus, input and blur handlers, and a dropdown whose
        /// mousedown default is prevented so a click lands before blur. Unlike the supplier list,
        /// an empty result always shows "No invoices found", whatever the text.
        /// </summary>
        private void RenderOriginalInvoiceColumn(RenderTreeBuilder builder)
        {
            builder.OpenElement(128, "div");
            // Fixed md width of 3, one of the four widths that add to twelve in RenderHeaderCard.
            builder.AddAttribute(129, "class", "col-12 col-md-3");
            builder.AddAttribute(130, CssScope);
            builder.AddMarkupContent(131, "<label class=\"tax-inv-label\" b-05hyozrqfo>ORIGINAL INVOICE*</label>");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "position-relative tax-inv-search-wrap");
            builder.AddAttribute(134, CssScope);
            builder.OpenElement(135, "input");
            builder.AddAttribute(136, "class", "form-control");
            builder.AddAttribute(137, "placeholder", "Search invoice no...");
            builder.AddAttribute(138, "autocomplete", "off");
            builder.AddAttribute(139, "value", _originalInvoiceSearchText);
            builder.AddAttribute(140, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnInvoiceFocusAsync));
            builder.AddAttribute(141, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInvoiceInputChangedAsync));
            builder.AddAttribute(142, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnInvoiceBlurAsync));
            builder.AddAttribute(143, CssScope);
            builder.CloseElement();

            if (_showInvoiceDropdown)
            {
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "tax-inv-dropdown");
                builder.AddEventPreventDefaultAttribute(146, "onmousedown", true);
                builder.AddAttribute(147, CssScope);
                if (!_invoiceSearchResults.Any())
                {
                    builder.AddMarkupContent(148, "<div class=\"tax-inv-dropdown-empty\" b-05hyozrqfo>No invoices found</div>");
                }
                else
                {
                    foreach (var invoice in _invoiceSearchResults)
                    {
                        builder.OpenElement(149, "div");
                        builder.AddAttribute(150, "class", "tax-inv-dropdown-item");
                        // Each iteration has its own invoice variable, so each row's click selects
                        // the invoice shown in that row.
                        builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectInvoiceFromDropdown(invoice)));
                        builder.AddAttribute(152, CssScope);
                        builder.OpenElement(153, "div");
                        builder.AddAttribute(154, "class", "tax-inv-dropdown-name");
                        builder.AddAttribute(155, CssScope);
                        builder.AddContent(156, invoice.InvoiceNo);
                        builder.CloseElement();
                        builder.OpenElement(158, "div");
                        builder.AddAttribute(159, "class", "tax-inv-dropdown-sub");
                        builder.AddAttribute(160, CssScope);
                        // The second line shows the invoice date as dd-MMM-yyyy. The party name is
                        // added only when the invoice has a party with a non-blank name.
                        builder.AddContent(161, invoice.InvoiceDate.ToString("dd-MMM-yyyy"));
                        if (invoice.Party != null && !string.IsNullOrWhiteSpace(invoice.Party.Name))
                        {
                            builder.OpenElement(162, "span");
                            builder.AddAttribute(163, "class", "ms-2");
                            builder.AddAttribute(164, CssScope);
                            builder.AddContent(165, invoice.Party.Name);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Lines card: the desktop table, the mobile cards, the add-row button and a warning when
        /// some line is blocked.
        /// </summary>
        private void RenderLinesCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "card border shadow-none mb-2");
            builder.AddAttribute(222, CssScope);
            builder.OpenElement(223, "div");
            builder.AddAttribute(224, "class", "card-body p-3");
            builder.AddAttribute(225, CssScope);

            // Column flags are worked out once for the whole table, not per line, so the header
            // and every row emit the same set of cells. A line that does not need a visible column
            // still gets an empty cell there. The setup columns show when any line has typed cells
            // or existing extras. The pack column shows when any line has pack cells of either
            // kind.
            var showBatchColumn = AnyBatchCell();
            var showSetupColumns = AnyTypedCells() || AnyExistingExtras();
            var showPackColumn = AnyPackCells() || AnyExistingPack();

            // Both layouts are always built from the same lines, and CSS picks the table at md and
            // wider and the cards below that. Inputs in both call the same handlers, so an edit in
            // one shows in the other on the next render.
            RenderDesktopLines(builder, showBatchColumn, showSetupColumns, showPackColumn);
            RenderMobileLines(builder);

            builder.OpenElement(583, "button");
            builder.AddAttribute(584, "type", "button");
            builder.AddAttribute(585, "class", "btn tax-inv-add-row-btn mt-3");
            // Also type button, so adding a row never submits the surrounding form.
            builder.AddAttribute(586, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewRow));
            builder.AddAttribute(587, CssScope);
            builder.AddContent(588, "+ Add Row");
            builder.CloseElement();

            // The red note appears whenever HasBlockedLine returns true. The save buttons are
            // governed separately through CanSubmit.
            if (HasBlockedLine())
            {
                builder.AddMarkupContent(589, "<div class=\"rm-line-block-note\" role=\"alert\" b-05hyozrqfo>Fix the items marked in red before saving.</div>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Desktop table: a header row shaped by the three column flags, then one row per line from
        /// RenderDesktopLine with the same flags.
        /// </summary>
        private void RenderDesktopLines(RenderTreeBuilder builder, bool showBatchColumn, bool showSetupColumns, bool showPackColumn)
        {
            builder.OpenElement(226, "div");
            builder.AddAttribute(227, "class", "table-responsive d-none d-md-block tax-inv-desktop-lines");
            builder.AddAttribute(228, CssScope);
            builder.OpenElement(229, "table");
            // rm-lines-dense is added only with the setup columns. Otherwise the class string
            // keeps a trailing space, which the browser ignores.
            builder.AddAttribute(230, "class", "table mb-0 align-middle tax-inv-table " + (showSetupColumns ? "rm-lines-dense" : ""));
            builder.AddAttribute(231, CssScope);

            builder.OpenElement(232, "thead");
            builder.AddAttribute(233, CssScope);
            builder.OpenElement(234, "tr");
            builder.AddAttribute(235, CssScope);
            // Header order must match RenderDesktopLine cell for cell: #, item, batch?, qty, unit,
            // sold in?, pack?, buy price, sell price?, discount, tax, amount, delete. With every
            // flag off that is 9 columns; with all on, 13. A new column has to be added at the
            // same position in both places.
            builder.AddMarkupContent(236, "<th class=\"rm-c-idx\" b-05hyozrqfo>#</th>");
            builder.AddMarkupContent(237, "<th class=\"rm-c-item\" b-05hyozrqfo>ITEM</th>");
            if (showBatchColumn)
            {
                builder.AddMarkupContent(238, "<th class=\"tax-inv-col-batch rm-c-batch\" b-05hyozrqfo>BATCH</th>");
            }
            builder.AddMarkupContent(239, "<th class=\"rm-c-num\" b-05hyozrqfo>QTY</th>");
            builder.OpenElement(240, "th");
            builder.AddAttribute(241, "class", "tax-inv-col-unit rm-c-sel");
            builder.AddAttribute(242, "title", "The unit you buy it in (as on the supplier's bill)");
            builder.AddAttribute(243, CssScope);
            // Headings shorten when the setup columns widen the table. UNIT becomes BOUGHT IN, the
            // price heading becomes BUY PRICE, and DISCOUNT % becomes DISC %.
            builder.AddContent(244, showSetupColumns ? "BOUGHT IN" : "UNIT");
            builder.CloseElement();
            if (showSetupColumns)
            {
                builder.AddMarkupContent(245, "<th class=\"tax-inv-col-unit rm-c-sel\" title=\"The unit you sell it in. This is the unit stock is counted in\" b-05hyozrqfo>SOLD IN</th>");
            }
            if (showPackColumn)
            {
                builder.AddMarkupContent(246, "<th class=\"rm-c-money\" title=\"How many of the smaller unit are in one pack\" b-05hyozrqfo>PACK SIZE</th>");
            }
            builder.OpenElement(247, "th");
            builder.AddAttribute(248, "class", "rm-c-money");
            builder.AddAttribute(249, "title", "Purchase price per unit");
            builder.AddAttribute(250, CssScope);
            builder.AddContent(251, showSetupColumns ? "BUY PRICE" : "PURCHASE PRICE / UNIT");
            builder.CloseElement();
            if (showSetupColumns)
            {
                builder.AddMarkupContent(252, "<th class=\"rm-c-money\" title=\"Selling price per unit\" b-05hyozrqfo>SELL PRICE</th>");
            }
            builder.OpenElement(253, "th");
            builder.AddAttribute(254, "class", "d-none d-md-table-cell rm-c-disc");
            builder.AddAttribute(255, "title", "Discount %");
            builder.AddAttribute(256, CssScope);
            builder.AddContent(257, showSetupColumns ? "DISC %" : "DISCOUNT %");
            builder.CloseElement();
            builder.AddMarkupContent(259, "<th class=\"d-none d-md-table-cell tax-inv-col-tax rm-c-tax\" b-05hyozrqfo>TAX</th>");
            // The amount heading and the empty heading over the delete buttons are emitted as one
            // markup frame.
            builder.AddMarkupContent(260, "<th class=\"text-end rm-c-amt\" b-05hyozrqfo>AMOUNT</th><th class=\"rm-c-del\" b-05hyozrqfo></th>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(262, "tbody");
            builder.AddAttribute(263, CssScope);
            // Rows are rendered by index because both the row number and the index handed to the
            // per-line helpers come from it.
            for (var index = 0; index < _purchaseModel.PurchaseDetails.Count; index++)
            {
                RenderDesktopLine(builder, _purchaseModel.PurchaseDetails[index], index, showBatchColumn, showSetupColumns, showPackColumn);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One table row per purchase line. ShowTypedCells and ShowExistingExtras decide which
        /// editors fill the setup cells, and only typed lines get the rm-line-new class. Each cell
        /// is emitted whenever its column flag is on, even if empty, so the row stays aligned with
        /// the header.
        /// </summary>
        private void RenderDesktopLine(RenderTreeBuilder builder, AddPurchaseDetail item, int index, bool showBatchColumn, bool showSetupColumns, bool showPackColumn)
        {
            var showTyped = ShowTypedCells(item, index);
            var showExisting = ShowExistingExtras(item, index);

            builder.OpenElement(264, "tr");
            // When showTyped is false, null is concatenated, leaving "rm-line " with a harmless
            // trailing space.
            builder.AddAttribute(265, "class", "rm-line " + (showTyped ? "rm-line-new" : null));
            builder.AddAttribute(266, CssScope);

            builder.OpenElement(267, "td");
            builder.AddAttribute(268, CssScope);
            builder.AddContent(269, index + 1);
            builder.CloseElement();

            builder.OpenElement(271, "td");
            builder.AddAttribute(272, "class", "tax-inv-item-col");
            builder.AddAttribute(273, CssScope);
            // ItemSearchFor builds the item search fragment. false selects the desktop form, while
            // the mobile card passes true for the same line and index.
            builder.AddContent(274, ItemSearchFor(item, index, false));
            builder.CloseElement();

            if (showBatchColumn)
            {
                builder.OpenElement(275, "td");
                builder.AddAttribute(276, "class", "tax-inv-col-batch");
                builder.AddAttribute(277, CssScope);
                // Within the batch column the cell stays empty unless this line has a batch cell.
                // Otherwise it shows the batch combo, a "New batch" tag for a new batch and an
                // optional hint. Then comes either an expiry picker for a new batch or a note on
                // the existing batch, never both.
                if (ShowBatchCell(item, index))
                {
                    builder.AddContent(278, BatchComboFor(item, index, false));
                    if (IsNewBatchForItem(item))
                    {
                        builder.AddMarkupContent(279, "<small class=\"tax-inv-new-batch\" b-05hyozrqfo>New batch</small>");
                    }
                    var batchHint = OptionalBatchHint(item);
                    if (batchHint != null)
                    {
                        builder.OpenElement(280, "div");
                        builder.AddAttribute(281, "class", "rm-cell-note");
                        builder.AddAttribute(282, CssScope);
                        builder.AddContent(283, batchHint);
                        builder.CloseElement();
                    }
                    if (ShowNewBatchExpiry(item))
                    {
                        // Compact expiry picker. Its value comes from GetNewBatchExpiry, changes
                        // go back through SetNewBatchExpiry for this line, and Today hands it the
                        // business date.
                        builder.OpenComponent<ExpiryField>(284);
                        builder.AddAttribute(285, "Compact", true);
                        builder.AddAttribute(286, "Label", "Expiry");
                        builder.AddAttribute(287, "Value", GetNewBatchExpiry(item));
                        builder.AddAttribute(288, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => SetNewBatchExpiry(item, value)));
                        builder.AddAttribute(289, "Today", BusinessClock.Today);
                        builder.CloseComponent();
                    }
                    else
                    {
                        var batchNote = ExistingBatchNote(item);
                        if (batchNote != null)
                        {
                            builder.OpenElement(290, "div");
                            builder.AddAttribute(291, "class", "rm-cell-note");
                            builder.AddAttribute(292, CssScope);
                            builder.AddContent(293, batchNote);
                            builder.CloseElement();
                        }
                    }
                }
                builder.CloseElement();
            }

            builder.OpenElement(294, "td");
            builder.AddAttribute(295, CssScope);
            // min 0.001 with step any allows fractional quantities but not zero in the browser's
            // checks. The raw value is parsed with 1 given as the fallback. UpdatePurchaseDetail
            // receives only the quantity, with null for price and discount.
            builder.OpenElement(296, "input");
            builder.AddAttribute(297, "type", "number");
            builder.AddAttribute(298, "min", "0.001");
            builder.AddAttribute(299, "step", "any");
            builder.AddAttribute(300, "class", "form-control form-control-sm");
            builder.AddAttribute(301, "value", item.Quantity);
            builder.AddAttribute(302, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, ParseDecimal(e.Value, 1m), null, null)));
            builder.AddAttribute(303, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(305, "td");
            builder.AddAttribute(306, "class", "tax-inv-col-unit");
            builder.AddAttribute(307, CssScope);
            // Options come from GetUomOptionsForLine for this line. Each option's value is the
            // enum value and its text is the UnitConversions name. The chosen string goes to
            // SetUnitForItem, or an empty string when the event value is null.
            builder.OpenElement(308, "select");
            builder.AddAttribute(309, "class", "form-select form-select-sm");
            builder.AddAttribute(310, "value", GetUnitDisplayForItem(item));
            builder.AddAttribute(311, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetUnitForItem(item, e.Value?.ToString() ?? string.Empty)));
            builder.AddAttribute(312, CssScope);
            foreach (UOMEnum unit in GetUomOptionsForLine(item))
            {
                builder.OpenElement(313, "option");
                builder.AddAttribute(314, "value", unit);
                builder.AddAttribute(315, CssScope);
                builder.AddContent(316, UnitConversions.Name(unit));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Sold-in cell: a select for typed lines, the existing-item editor otherwise when
            // extras apply, and empty for other lines.
            if (showSetupColumns)
            {
                builder.OpenElement(317, "td");
                builder.AddAttribute(318, "class", "tax-inv-col-unit");
                builder.AddAttribute(319, CssScope);
                if (showTyped)
                {
                    builder.AddContent(320, SoldInSelectFor(item, false));
                }
                else if (showExisting)
                {
                    builder.AddContent(321, ExistingSoldInFor(item, false));
                }
                builder.CloseElement();
            }

            // The _newItemDrafts lookup runs only when showTyped is true, because && stops at a
            // false first operand. A typed line whose draft has no smaller unit, or an existing
            // item for which ExistingNeedsPack is false, leaves the cell empty.
            if (showPackColumn)
            {
                builder.OpenElement(322, "td");
                builder.AddAttribute(323, CssScope);
                if (showTyped && _newItemDrafts[item].HasSmallerUnit)
                {
                    builder.AddContent(324, PackSizeFor(item, false));
                }
                else if (showExisting && ExistingNeedsPack(item))
                {
                    builder.AddContent(325, ExistingPackFor(item, false));
                }
                builder.CloseElement();
            }

            builder.OpenElement(326, "td");
            builder.AddAttribute(327, CssScope);
            builder.OpenElement(328, "input");
            builder.AddAttribute(329, "type", "number");
            builder.AddAttribute(330, "min", "0");
            builder.AddAttribute(331, "step", "0.01");
            builder.AddAttribute(332, "class", "form-control form-control-sm");
            builder.AddAttribute(333, "value", item.UnitPrice);
            // Same pattern as quantity, but the price fallback is 0 rather than 1. Only the price
            // slot is non-null.
            builder.AddAttribute(334, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, null, ParseDecimal(e.Value, 0m), null)));
            builder.AddAttribute(335, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            if (showSetupColumns)
            {
                builder.OpenElement(336, "td");
                builder.AddAttribute(337, CssScope);
                if (showTyped)
                {
                    // Selling price editor: SellingPriceFor for typed lines,
                    // ExistingSellingPriceFor for existing ones, empty otherwise.
                    builder.AddContent(338, SellingPriceFor(item, false));
                }
                else if (showExisting)
                {
                    builder.AddContent(339, ExistingSellingPriceFor(item, false));
                }
                builder.CloseElement();
            }

            builder.OpenElement(340, "td");
            // The d-none d-md-table-cell classes match the discount header so both hide together.
            // max 100 keeps the browser's checks within a percentage. The parsed value falls back
            // to 0 and goes in the discount slot only.
            builder.AddAttribute(341, "class", "d-none d-md-table-cell rm-c-disc");
            builder.AddAttribute(342, CssScope);
            builder.OpenElement(343, "input");
            builder.AddAttribute(344, "type", "number");
            builder.AddAttribute(345, "min", "0");
            builder.AddAttribute(346, "max", "100");
            builder.AddAttribute(347, "step", "0.01");
            builder.AddAttribute(348, "class", "form-control form-control-sm");
            builder.AddAttribute(349, "value", item.DiscountPercentage);
            builder.AddAttribute(350, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, null, null, ParseDecimal(e.Value, 0m))));
            builder.AddAttribute(351, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(353, "td");
            builder.AddAttribute(354, "class", "d-none d-md-table-cell tax-inv-col-tax");
            builder.AddAttribute(355, CssScope);
            builder.AddContent(356, TaxSelectFor(item, false));
            builder.CloseElement();

            builder.OpenElement(358, "td");
            builder.AddAttribute(359, "class", "text-end fw-bold");
            builder.AddAttribute(360, CssScope);
            // Line amount from GetLineTotal, formatted with two decimals after the currency
            // symbol; it is recomputed on every render.
            builder.AddContent(361, $"{CurrencySymbol}{GetLineTotal(item):N2}");
            builder.CloseElement();

            builder.OpenElement(363, "td");
            builder.AddAttribute(364, "class", "text-end");
            builder.AddAttribute(365, CssScope);
            builder.AddContent(366, DeleteButtonFor(item));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Mobile card list, shown only below md. It walks the same PurchaseDetails list by index
        /// as the desktop table.
        /// </summary>
        private void RenderMobileLines(RenderTreeBuilder builder)
        {
            builder.OpenElement(368, "div");
            builder.AddAttribute(369, "class", "d-md-none tax-inv-mobile-lines tax-inv-mobile-lines-wrap");
            builder.AddAttribute(370, CssScope);
            for (var index = 0; index < _purchaseModel.PurchaseDetails.Count; index++)
            {
                RenderMobileLine(builder, _purchaseModel.PurchaseDetails[index], index);
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Card form of one line for small screens. There are no shared column flags here: each
        /// block appears only when this line needs it, so cards can differ in length. The same
        /// helpers are called with true to get their mobile forms.
        /// </summary>
        private void RenderMobileLine(RenderTreeBuilder builder, AddPurchaseDetail item, int index)
        {
            var showTyped = ShowTypedCells(item, index);
            var showExisting = ShowExistingExtras(item, index);

            builder.OpenElement(371, "div");
            builder.AddAttribute(372, "class", "tax-inv-mobile-line-card rm-line " + (showTyped ? "rm-line-new" : ""));
            builder.AddAttribute(373, CssScope);

            builder.OpenElement(374, "div");
            builder.AddAttribute(375, "class", "tax-inv-mobile-line-header");
            builder.AddAttribute(376, CssScope);
            builder.OpenElement(377, "span");
            builder.AddAttribute(378, "class", "tax-inv-mobile-line-index");
            builder.AddAttribute(379, CssScope);
            builder.AddContent(380, "#");
            builder.AddContent(381, index + 1);
            builder.CloseElement();
            // The delete button sits in the card header beside the 1-based number, unlike the
            // table where it is the last cell.
            builder.AddContent(383, DeleteButtonFor(item));
            builder.CloseElement();

            builder.OpenElement(385, "div");
            builder.AddAttribute(386, "class", "mb-3");
            builder.AddAttribute(387, CssScope);
            builder.AddMarkupContent(388, "<label class=\"tax-inv-label\" b-05hyozrqfo>ITEM</label>");
            builder.AddContent(389, ItemSearchFor(item, index, true));
            builder.CloseElement();

            // Batch row only when this line has a batch cell. Batch, tag and hint go in the left
            // half; the right half holds the expiry picker for a new batch or the existing batch
            // note.
            if (ShowBatchCell(item, index))
            {
                builder.OpenElement(390, "div");
                builder.AddAttribute(391, "class", "row g-3 mb-3 align-items-end");
                builder.AddAttribute(392, CssScope);
                builder.OpenElement(393, "div");
                builder.AddAttribute(394, "class", "col-6");
                builder.AddAttribute(395, CssScope);
                builder.AddMarkupContent(396, "<label class=\"tax-inv-label\" b-05hyozrqfo>BATCH</label>");
                builder.AddContent(397, BatchComboFor(item, index, true));
                if (IsNewBatchForItem(item))
                {
                    builder.AddMarkupContent(398, "<small class=\"tax-inv-new-batch\" b-05hyozrqfo>New batch</small>");
                }
                var batchHint = OptionalBatchHint(item);
                if (batchHint != null)
                {
                    builder.OpenElement(399, "div");
                    builder.AddAttribute(400, "class", "rm-cell-note");
                    builder.AddAttribute(401, CssScope);
                    builder.AddContent(402, batchHint);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(404, "div");
                builder.AddAttribute(405, "class", "col-6");
                builder.AddAttribute(406, CssScope);
                if (ShowNewBatchExpiry(item))
                {
                    // Same expiry field as the table but without Compact, so it uses the
                    // component's default layout.
                    builder.OpenComponent<ExpiryField>(407);
                    builder.AddAttribute(408, "Label", "Expiry");
                    builder.AddAttribute(409, "Value", GetNewBatchExpiry(item));
                    builder.AddAttribute(410, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => SetNewBatchExpiry(item, value)));
                    builder.AddAttribute(411, "Today", BusinessClock.Today);
                    builder.CloseComponent();
                }
                else
                {
                    var batchNote = ExistingBatchNote(item);
                    if (batchNote != null)
                    {
                        builder.OpenElement(412, "div");
                        builder.AddAttribute(413, "class", "rm-cell-note pb-2");
                        builder.AddAttribute(414, CssScope);
                        builder.AddContent(415, batchNote);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(416, "div");
            builder.AddAttribute(417, "class", "row g-3 mb-3");
            builder.AddAttribute(418, CssScope);
            builder.OpenElement(419, "div");
            builder.AddAttribute(420, "class", "col-6");
            builder.AddAttribute(421, CssScope);
            builder.AddMarkupContent(422, "<label class=\"tax-inv-label\" b-05hyozrqfo>QTY</label>");
            builder.OpenElement(423, "input");
            builder.AddAttribute(424, "type", "number");
            builder.AddAttribute(425, "min", "0.001");
            builder.AddAttribute(426, "step", "any");
            builder.AddAttribute(427, "class", "form-control");
            builder.AddAttribute(428, "value", item.Quantity);
            builder.AddAttribute(429, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, ParseDecimal(e.Value, 1m), null, null)));
            builder.AddAttribute(430, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(432, "div");
            builder.AddAttribute(433, "class", "col-6");
            builder.AddAttribute(434, CssScope);
            builder.OpenElement(435, "label");
            builder.AddAttribute(436, "class", "tax-inv-label");
            builder.AddAttribute(437, CssScope);
            // The unit label reads BOUGHT IN whenever this line has typed or existing setup
            // fields, and plain UNIT otherwise.
            builder.AddContent(438, showTyped || showExisting ? "BOUGHT IN" : "UNIT");
            builder.CloseElement();
            builder.OpenElement(440, "select");
            builder.AddAttribute(441, "class", "form-select");
            builder.AddAttribute(442, "value", GetUnitDisplayForItem(item));
            builder.AddAttribute(443, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetUnitForItem(item, e.Value?.ToString() ?? string.Empty)));
            builder.AddAttribute(444, CssScope);
            foreach (UOMEnum unit in GetUomOptionsForLine(item))
            {
                builder.OpenElement(445, "option");
                builder.AddAttribute(446, "value", unit);
                builder.AddAttribute(447, CssScope);
                builder.AddContent(448, UnitConversions.Name(unit));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // showExisting and showTyped are tested separately, not as if/else, so a line for
            // which both were true would get both groups of fields.
            if (showExisting)
            {
                builder.OpenElement(449, "div");
                builder.AddAttribute(450, "class", "row g-3 mb-3 align-items-end");
                builder.AddAttribute(451, CssScope);
                builder.OpenElement(452, "div");
                builder.AddAttribute(453, "class", "col-6");
                builder.AddAttribute(454, CssScope);
                builder.AddMarkupContent(455, "<label class=\"tax-inv-label\" b-05hyozrqfo>SOLD IN</label>");
                builder.AddContent(456, ExistingSoldInFor(item, true));
                builder.CloseElement();
                // Pack size appears beside sold-in only when ExistingNeedsPack is true. Its
                // caption comes from ExistingPackCaption rather than a fixed label.
                if (ExistingNeedsPack(item))
                {
                    builder.OpenElement(457, "div");
                    builder.AddAttribute(458, "class", "col-6");
                    builder.AddAttribute(459, CssScope);
                    builder.OpenElement(460, "label");
                    builder.AddAttribute(461, "class", "tax-inv-label");
                    builder.AddAttribute(462, CssScope);
                    builder.AddContent(463, ExistingPackCaption(item));
                    builder.CloseElement();
                    builder.AddContent(465, ExistingPackFor(item, true));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(467, "div");
                builder.AddAttribute(468, "class", "row g-3 mb-3 align-items-end");
                builder.AddAttribute(469, CssScope);
                builder.OpenElement(470, "div");
                builder.AddAttribute(471, "class", "col-6");
                builder.AddAttribute(472, CssScope);
                builder.AddMarkupContent(473, "<label class=\"tax-inv-label\" b-05hyozrqfo>SELLING PRICE <span class=\"text-muted fw-normal\" b-05hyozrqfo>(optional)</span></label>");
                builder.AddContent(474, ExistingSellingPriceFor(item, true));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Typed lines get sold-in, an optional pack size taken from their draft, then price
            // beside selling price, then discount beside tax.
            if (showTyped)
            {
                builder.OpenElement(475, "div");
                builder.AddAttribute(476, "class", "row g-3 mb-3 align-items-end");
                builder.AddAttribute(477, CssScope);
                builder.OpenElement(478, "div");
                builder.AddAttribute(479, "class", "col-6");
                builder.AddAttribute(480, CssScope);
                builder.AddMarkupContent(481, "<label class=\"tax-inv-label\" b-05hyozrqfo>SOLD IN</label>");
                builder.AddContent(482, SoldInSelectFor(item, true));
                builder.CloseElement();
                // The draft is read from _newItemDrafts only inside the showTyped branch, and
                // PackCaption takes that same draft.
                if (_newItemDrafts[item].HasSmallerUnit)
                {
                    builder.OpenElement(483, "div");
                    builder.AddAttribute(484, "class", "col-6");
                    builder.AddAttribute(485, CssScope);
                    builder.OpenElement(486, "label");
                    builder.AddAttribute(487, "class", "tax-inv-label");
                    builder.AddAttribute(488, CssScope);
                    builder.AddContent(489, PackCaption(_newItemDrafts[item]));
                    builder.CloseElement();
                    builder.AddContent(491, PackSizeFor(item, true));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(493, "div");
                builder.AddAttribute(494, "class", "row g-3 mb-3");
                builder.AddAttribute(495, CssScope);
                builder.OpenElement(496, "div");
                builder.AddAttribute(497, "class", "col-6");
                builder.AddAttribute(498, CssScope);
                builder.AddMarkupContent(499, "<label class=\"tax-inv-label\" b-05hyozrqfo>Purchase price / unit</label>");
                builder.OpenElement(500, "input");
                builder.AddAttribute(501, "type", "number");
                builder.AddAttribute(502, "min", "0");
                builder.AddAttribute(503, "step", "0.01");
                builder.AddAttribute(504, "class", "form-control");
                builder.AddAttribute(505, "value", item.UnitPrice);
                builder.AddAttribute(506, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, null, ParseDecimal(e.Value, 0m), null)));
                builder.AddAttribute(507, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(509, "div");
                builder.AddAttribute(510, "class", "col-6");
                builder.AddAttribute(511, CssScope);
                builder.AddMarkupContent(512, "<label class=\"tax-inv-label\" b-05hyozrqfo>SELLING PRICE</label>");
                builder.AddContent(513, SellingPriceFor(item, true));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(515, "div");
                builder.AddAttribute(516, "class", "row g-3 mb-3");
                builder.AddAttribute(517, CssScope);
                builder.OpenElement(518, "div");
                builder.AddAttribute(519, "class", "col-6");
                builder.AddAttribute(520, CssScope);
                builder.AddMarkupContent(521, "<label class=\"tax-inv-label\" b-05hyozrqfo>DISCOUNT</label>");
                builder.OpenElement(522, "input");
                builder.AddAttribute(523, "type", "number");
                builder.AddAttribute(524, "min", "0");
                builder.AddAttribute(525, "max", "100");
                builder.AddAttribute(526, "step", "0.01");
                builder.AddAttribute(527, "class", "form-control");
                builder.AddAttribute(528, "value", item.DiscountPercentage);
                builder.AddAttribute(529, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, null, null, ParseDecimal(e.Value, 0m))));
                builder.AddAttribute(530, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(532, "div");
                builder.AddAttribute(533, "class", "col-6");
                builder.AddAttribute(534, CssScope);
                builder.AddMarkupContent(535, "<label class=\"tax-inv-label\" b-05hyozrqfo>TAX</label>");
                builder.AddContent(536, TaxSelectFor(item, true));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Lines that are not typed get price beside discount, then tax alone in a
                // half-width column. Any selling price field for them comes only from the
                // existing-item block above.
                builder.OpenElement(537, "div");
                builder.AddAttribute(538, "class", "row g-3 mb-3 align-items-end");
                builder.AddAttribute(539, CssScope);
                builder.OpenElement(540, "div");
                builder.AddAttribute(541, "class", "col-6");
                builder.AddAttribute(542, CssScope);
                builder.AddMarkupContent(543, "<label class=\"tax-inv-label\" b-05hyozrqfo>Purchase price / unit</label>");
                builder.OpenElement(544, "input");
                builder.AddAttribute(545, "type", "number");
                builder.AddAttribute(546, "min", "0");
                builder.AddAttribute(547, "step", "0.01");
                builder.AddAttribute(548, "class", "form-control");
                builder.AddAttribute(549, "value", item.UnitPrice);
                builder.AddAttribute(550, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, null, ParseDecimal(e.Value, 0m), null)));
                builder.AddAttribute(551, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(553, "div");
                builder.AddAttribute(554, "class", "col-6");
                builder.AddAttribute(555, CssScope);
                builder.AddMarkupContent(556, "<label class=\"tax-inv-label\" b-05hyozrqfo>DISCOUNT</label>");
                builder.OpenElement(557, "input");
                builder.AddAttribute(558, "type", "number");
                builder.AddAttribute(559, "min", "0");
                builder.AddAttribute(560, "max", "100");
                builder.AddAttribute(561, "step", "0.01");
                builder.AddAttribute(562, "class", "form-control");
                builder.AddAttribute(563, "value", item.DiscountPercentage);
                builder.AddAttribute(564, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdatePurchaseDetail(item, null, null, ParseDecimal(e.Value, 0m))));
                builder.AddAttribute(565, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(567, "div");
                builder.AddAttribute(568, "class", "row g-3 mb-3");
                builder.AddAttribute(569, CssScope);
                builder.OpenElement(570, "div");
                builder.AddAttribute(571, "class", "col-6");
                builder.AddAttribute(572, CssScope);
                builder.AddMarkupContent(573, "<label class=\"tax-inv-label\" b-05hyozrqfo>TAX</label>");
                builder.AddContent(574, TaxSelectFor(item, true));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Line amount row at the bottom of the card, the same GetLineTotal value the table
            // shows.
            builder.OpenElement(575, "div");
            builder.AddAttribute(576, "class", "tax-inv-mobile-amount-row");
            builder.AddAttribute(577, CssScope);
            builder.AddMarkupContent(578, "<span class=\"tax-inv-label mb-0\" b-05hyozrqfo>AMOUNT</span>");
            builder.OpenElement(579, "strong");
            builder.AddAttribute(580, CssScope);
            builder.AddContent(581, $"{CurrencySymbol}{GetLineTotal(item):N2}");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Footer row: payment type and notes in a 5-column card, totals and payment in a 7-column
        /// card; they stack on small screens.
        /// </summary>
        private void RenderFooterRow(RenderTreeBuilder builder)
        {
            builder.OpenElement(591, "div");
            builder.AddAttribute(592, "class", "row g-2 mb-2");
            builder.AddAttribute(593, CssScope);

            builder.OpenElement(594, "div");
            builder.AddAttribute(595, "class", "col-12 col-md-5");
            builder.AddAttribute(596, CssScope);
            builder.OpenElement(597, "div");
            builder.AddAttribute(598, "class", "card border shadow-none h-100");
            builder.AddAttribute(599, CssScope);
            builder.OpenElement(600, "div");
            builder.AddAttribute(601, "class", "card-body p-3");
            builder.AddAttribute(602, CssScope);

            builder.OpenElement(603, "div");
            builder.AddAttribute(604, "class", "mb-3");
            builder.AddAttribute(605, CssScope);
            builder.AddMarkupContent(606, "<label class=\"tax-inv-label\" b-05hyozrqfo>PAYMENT TYPE</label>");
            builder.OpenElement(607, "select");
            builder.AddAttribute(608, "class", "form-select");
            // Both the value and each option use the enum name. OnPaymentModeChanged therefore
            // receives a name string, and the list holds every PaymentMode value in the order
            // Enum.GetValues returns them.
            builder.AddAttribute(609, "value", _payment.PaymentMode.ToString());
            builder.AddAttribute(610, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaymentModeChanged));
            builder.AddAttribute(611, CssScope);
            foreach (var mode in Enum.GetValues<PaymentMode>())
            {
                builder.OpenElement(612, "option");
                builder.AddAttribute(613, "value", mode.ToString());
                builder.AddAttribute(614, CssScope);
                builder.AddContent(615, mode.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(617, "div");
            builder.AddAttribute(618, CssScope);
            builder.AddMarkupContent(619, "<label class=\"tax-inv-label\" b-05hyozrqfo>NOTES</label>");
            builder.OpenElement(620, "textarea");
            builder.AddAttribute(621, "class", "form-control tax-inv-notes");
            builder.AddAttribute(622, "rows", "2");
            builder.AddAttribute(623, "placeholder", "Add any notes for this purchase...");
            // Notes use a manual binder like the place-of-supply select, writing straight into
            // _purchaseModel.Notes on change.
            builder.AddAttribute(624, "value", BindConverter.FormatValue(_purchaseModel.Notes));
            builder.AddAttribute(625, "onchange", EventCallback.Factory.CreateBinder(this, value => _purchaseModel.Notes = value, _purchaseModel.Notes));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(626, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(628, "div");
            builder.AddAttribute(629, "class", "col-12 col-md-7");
            builder.AddAttribute(630, CssScope);
            builder.OpenElement(631, "div");
            builder.AddAttribute(632, "class", "card border shadow-none h-100");
            builder.AddAttribute(633, CssScope);
            builder.OpenElement(634, "div");
            builder.AddAttribute(635, "class", "card-body p-3 tax-inv-summary-panel");
            builder.AddAttribute(636, CssScope);

            RenderSummarySections(builder);
            RenderPaymentSection(builder);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Only shows totals. Subtotal and CalculateRoundOff are called on each render, while
        /// _totalTax and _finalAmount are read as they stand, so they must already be up to date
        /// when rendering runs.
        /// </summary>
        private void RenderSummarySections(RenderTreeBuilder builder)
        {
            builder.OpenElement(637, "section");
            builder.AddAttribute(638, "class", "tax-inv-summary-section");
            builder.AddAttribute(639, "aria-label", "Summary");
            builder.AddAttribute(640, CssScope);
            builder.OpenElement(641, "div");
            builder.AddAttribute(642, "class", "tax-inv-summary-row");
            builder.AddAttribute(643, CssScope);
            builder.AddMarkupContent(644, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Items Total</span>");
            builder.OpenElement(645, "span");
            builder.AddAttribute(646, "class", "tax-inv-summary-value");
            builder.AddAttribute(647, CssScope);
            builder.AddContent(648, $"{CurrencySymbol}{_purchaseModel.Subtotal():N2}");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(650, "div");
            builder.AddAttribute(651, "class", "tax-inv-summary-row");
            builder.AddAttribute(652, CssScope);
            builder.AddMarkupContent(653, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Tax</span>");
            builder.OpenElement(654, "span");
            builder.AddAttribute(655, "class", "tax-inv-summary-value");
            builder.AddAttribute(656, CssScope);
            builder.AddContent(657, $"{CurrencySymbol}{_totalTax:N2}");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(659, "section");
            builder.AddAttribute(660, "class", "tax-inv-summary-section");
            builder.AddAttribute(661, "aria-label", "Adjustments");
            builder.AddAttribute(662, CssScope);
            builder.OpenElement(663, "div");
            builder.AddAttribute(664, "class", "tax-inv-summary-row");
            builder.AddAttribute(665, CssScope);
            builder.AddMarkupContent(666, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Additional Discount</span>");
            builder.OpenElement(667, "div");
            builder.AddAttribute(668, "class", "d-flex align-items-center justify-content-end gap-1 tax-inv-summary-value");
            builder.AddAttribute(669, CssScope);
            builder.OpenElement(670, "input");
            builder.AddAttribute(671, "type", "number");
            builder.AddAttribute(672, "min", "0");
            builder.AddAttribute(673, "max", "100");
            builder.AddAttribute(674, "step", "0.01");
            builder.AddAttribute(675, "class", "tax-inv-discount-input");
            // The additional discount is entered as a percentage (0 to 100 in the browser's
            // checks), and OnAdditionalDiscountInputChanged handles the new value.
            builder.AddAttribute(676, "value", _purchaseModel.AdditionalDiscount);
            builder.AddAttribute(677, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAdditionalDiscountInputChanged));
            builder.AddAttribute(678, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(680, "<span class=\"tax-inv-summary-unit\" b-05hyozrqfo>%</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(682, "div");
            builder.AddAttribute(683, "class", "tax-inv-summary-row");
            builder.AddAttribute(684, CssScope);
            builder.AddMarkupContent(685, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Round Off</span>");
            builder.OpenElement(686, "div");
            builder.AddAttribute(687, "class", "d-flex align-items-center justify-content-end gap-2 tax-inv-summary-value");
            builder.AddAttribute(688, CssScope);
            builder.OpenElement(689, "div");
            builder.AddAttribute(690, "class", "form-check form-switch m-0");
            builder.AddAttribute(691, CssScope);
            builder.OpenElement(692, "input");
            builder.AddAttribute(693, "class", "form-check-input");
            builder.AddAttribute(694, "type", "checkbox");
            // checked is a boolean attribute, so the switch shows on only while ApplyRoundOff is
            // true. The amount beside it is recomputed by CalculateRoundOff on every render,
            // whether or not the switch is on.
            builder.AddAttribute(695, "checked", _purchaseModel.ApplyRoundOff);
            builder.AddAttribute(696, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnApplyRoundOffInputChanged));
            builder.AddAttribute(697, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(699, "span");
            builder.AddAttribute(700, CssScope);
            builder.AddContent(701, $"{CurrencySymbol}{_purchaseModel.CalculateRoundOff():N2}");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(703, "section");
            builder.AddAttribute(704, "class", "tax-inv-summary-section tax-inv-summary-final");
            builder.AddAttribute(705, "aria-label", "Final Amount");
            builder.AddAttribute(706, CssScope);
            builder.OpenElement(707, "div");
            builder.AddAttribute(708, "class", "tax-inv-summary-row tax-inv-grand-total");
            builder.AddAttribute(709, CssScope);
            builder.AddMarkupContent(710, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Grand Total</span>");
            builder.OpenElement(711, "span");
            builder.AddAttribute(712, "class", "tax-inv-summary-value");
            builder.AddAttribute(713, CssScope);
            builder.AddContent(714, $"{CurrencySymbol}{_finalAmount:N2}");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Payment part of the summary. Its content depends on the document kind: purchase order,
        /// return or plain purchase.
        /// </summary>
        private void RenderPaymentSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(716, "section");
            builder.AddAttribute(717, "class", "tax-inv-summary-section tax-inv-summary-payment");
            builder.AddAttribute(718, "aria-label", "Payment");
            builder.AddAttribute(719, CssScope);

            // A purchase order shows a fixed payment of 0.00 with no input and no due row,
            // whatever _payment holds.
            if (_purchaseModel.PurchaseType == PurchaseTypeEnum.PurchaseOrder)
            {
                builder.OpenElement(720, "div");
                builder.AddAttribute(721, "class", "tax-inv-summary-row tax-inv-due-row");
                builder.AddAttribute(722, CssScope);
                builder.AddMarkupContent(723, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Payment</span>");
                builder.OpenElement(724, "strong");
                builder.AddAttribute(725, "class", "tax-inv-summary-value");
                builder.AddAttribute(726, CssScope);
                builder.AddContent(727, CurrencySymbol + "0.00");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                var isReturn = IsReturnDocument();
                // For a return the refund can be at most what was paid on the original invoice,
                // and at most the part of this return left after clearing the original invoice's
                // due. For example, total 1000, original due 300 and paid 800 give min(800, 700) =
                // 700. A total of 200 against a due of 300 gives 0. For other documents the limit
                // is the whole final amount.
                var maxPayment = isReturn
                    ? Math.Min(_originalInvoicePaidAmount, Math.Max(0m, _finalAmount - GetReturnOriginalInvoiceDue()))
                    : _finalAmount;

                builder.OpenElement(728, "div");
                builder.AddAttribute(729, "class", "tax-inv-summary-row");
                builder.AddAttribute(730, CssScope);
                builder.OpenElement(731, "span");
                builder.AddAttribute(732, "class", "tax-inv-summary-label");
                builder.AddAttribute(733, CssScope);
                builder.AddContent(734, isReturn ? "Refund Received" : "Paid");
                builder.CloseElement();
                builder.OpenElement(736, "div");
                builder.AddAttribute(737, "class", "d-flex align-items-center justify-content-end gap-2 tax-inv-summary-value");
                builder.AddAttribute(738, CssScope);
                builder.OpenElement(739, "div");
                builder.AddAttribute(740, "class", "form-check form-switch m-0");
                builder.AddAttribute(741, CssScope);
                builder.OpenElement(742, "input");
                builder.AddAttribute(743, "class", "form-check-input");
                builder.AddAttribute(744, "type", "checkbox");
                // The switch reflects IsFullyPaid, and toggling it goes to
                // OnPaymentStatusInputChanged.
                builder.AddAttribute(745, "checked", _purchaseModel.IsFullyPaid);
                builder.AddAttribute(746, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaymentStatusInputChanged));
                builder.AddAttribute(747, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(749, "div");
                builder.AddAttribute(750, "class", "input-group d-flex align-items-center gap-1 input-group-sm tax-inv-received-input-group");
                builder.AddAttribute(751, CssScope);
                builder.OpenElement(752, "span");
                builder.AddAttribute(753, CssScope);
                builder.AddContent(754, CurrencySymbol);
                builder.CloseElement();
                builder.OpenElement(756, "input");
                builder.AddAttribute(757, "type", "number");
                builder.AddAttribute(758, "min", "0");
                builder.AddAttribute(759, "step", "0.01");
                // max only guides the browser's spinner and validity checks; the typed amount
                // still reaches OnPaymentAmountInputChanged. The box is disabled while IsFullyPaid
                // is true.
                builder.AddAttribute(760, "max", maxPayment);
                builder.AddAttribute(761, "class", "form-control");
                builder.AddAttribute(762, "value", _payment.Amount);
                builder.AddAttribute(763, "disabled", _purchaseModel.IsFullyPaid);
                builder.AddAttribute(764, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaymentAmountInputChanged));
                builder.AddAttribute(765, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                if (isReturn)
                {
                    // The payable adjustment row shows only when GetReturnAdjustedToBalance is
                    // above zero, and the same value is then subtracted in the due figure below.
                    var adjustedToBalance = GetReturnAdjustedToBalance();
                    if (adjustedToBalance > 0m)
                    {
                        builder.OpenElement(766, "div");
                        builder.AddAttribute(767, "class", "tax-inv-summary-row text-muted small");
                        builder.AddAttribute(768, CssScope);
                        builder.AddMarkupContent(769, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Payable Adjustment</span>");
                        builder.OpenElement(770, "span");
                        builder.AddAttribute(771, "class", "tax-inv-summary-value");
                        builder.AddAttribute(772, CssScope);
                        builder.AddContent(773, $"{CurrencySymbol}{adjustedToBalance:N2}");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(774, "div");
                    builder.AddAttribute(775, "class", "tax-inv-summary-row tax-inv-due-row");
                    builder.AddAttribute(776, CssScope);
                    builder.AddMarkupContent(777, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Refund/Claim Due</span>");
                    builder.OpenElement(778, "strong");
                    builder.AddAttribute(779, "class", "tax-inv-summary-value");
                    builder.AddAttribute(780, CssScope);
                    // Refund due is the final amount less the refund received and the adjustment,
                    // never below zero. Total 1000, received 500 and adjusted 300 give 200.
                    // Received 800 with adjusted 300 would give -100, shown as 0.00.
                    builder.AddContent(781, $"{CurrencySymbol}{Math.Max(0m, _finalAmount - _payment.Amount - adjustedToBalance):N2}");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(782, "div");
                    builder.AddAttribute(783, "class", "tax-inv-summary-row tax-inv-due-row");
                    builder.AddAttribute(784, CssScope);
                    builder.AddMarkupContent(785, "<span class=\"tax-inv-summary-label\" b-05hyozrqfo>Due</span>");
                    builder.OpenElement(786, "strong");
                    builder.AddAttribute(787, "class", "tax-inv-summary-value");
                    builder.AddAttribute(788, CssScope);
                    // For a plain purchase the due figure comes entirely from
                    // GetAdjustedDueAmount.
                    builder.AddContent(789, $"{CurrencySymbol}{GetAdjustedDueAmount():N2}");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Return is checked first, so a return is labelled Save Return even if its purchase type
        /// is PurchaseOrder. Everything else that is not an order reads Save Invoice.
        /// </summary>
        private string GetSaveButtonText() =>
            IsReturnDocument() ? "Save Return"
            : _purchaseModel.PurchaseType == PurchaseTypeEnum.PurchaseOrder ? "Save Order"
            : "Save Invoice";

        /// <summary>
        /// Bottom action bar shown only below md. Cancel, Void when editing, and the submit button.
        /// </summary>
        private void RenderMobileActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(791, "div");
            builder.AddAttribute(792, "class", "rm-mobile-form-actions d-md-none");
            builder.AddAttribute(793, CssScope);

            // type button keeps Cancel from submitting the form and sends it straight to Cancel.
            builder.OpenElement(794, "button");
            builder.AddAttribute(795, "type", "button");
            builder.AddAttribute(796, "class", "btn btn-outline-secondary btn-sm");
            builder.AddAttribute(797, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(798, CssScope);
            builder.AddContent(799, "Cancel");
            builder.CloseElement();

            // Void appears only when editing an existing document and is disabled while busy, so
            // CancelPurchaseDocumentAsync is not started twice from here.
            if (_isEdit)
            {
                builder.OpenElement(800, "button");
                builder.AddAttribute(801, "type", "button");
                builder.AddAttribute(802, "class", "btn btn-outline-danger btn-sm");
                builder.AddAttribute(803, "disabled", IsBusy);
                builder.AddAttribute(804, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelPurchaseDocumentAsync));
                builder.AddAttribute(805, CssScope);
                builder.AddContent(806, "Void");
                builder.CloseElement();
            }

            // This button is outside the form element, so the form attribute ties it to the
            // EditForm's id. The browser raises click before the resulting submit, which sets
            // _pendingStatus to Confirmed before HandleSubmit runs. It is disabled while busy or
            // when CanSubmit returns false.
            builder.OpenElement(807, "button");
            builder.AddAttribute(808, "type", "submit");
            builder.AddAttribute(809, "class", "btn btn-primary btn-sm");
            builder.AddAttribute(810, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pendingStatus = StatusEnum.Confirmed));
            builder.AddAttribute(811, "disabled", IsBusy || !CanSubmit());
            builder.AddAttribute(812, "form", "purchase-form-submit");
            builder.AddAttribute(813, CssScope);
            builder.AddContent(814, GetSaveButtonText());
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Desktop counterpart of RenderMobileActions with the same buttons and handlers but
        /// different styling and sequences 816 to 839. It is hidden below md. Changes to one bar
        /// should be mirrored in the other.
        /// </summary>
        private void RenderDesktopActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(816, "div");
            builder.AddAttribute(817, "class", "d-none d-md-flex align-items-center gap-2 justify-content-end");
            builder.AddAttribute(818, CssScope);

            builder.OpenElement(819, "button");
            builder.AddAttribute(820, "type", "button");
            builder.AddAttribute(821, "class", "btn btn-link btn-sm text-secondary text-decoration-none px-2");
            builder.AddAttribute(822, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddAttribute(823, CssScope);
            builder.AddContent(824, "Cancel");
            builder.CloseElement();

            if (_isEdit)
            {
                builder.OpenElement(825, "button");
                builder.AddAttribute(826, "type", "button");
                builder.AddAttribute(827, "class", "btn btn-outline-danger btn-sm px-3");
                builder.AddAttribute(828, "disabled", IsBusy);
                builder.AddAttribute(829, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelPurchaseDocumentAsync));
                builder.AddAttribute(830, CssScope);
                builder.AddContent(831, "Void");
                builder.CloseElement();
            }

            builder.OpenElement(832, "button");
            builder.AddAttribute(833, "type", "submit");
            builder.AddAttribute(834, "class", "btn btn-primary btn-sm px-3");
            // Same ordering as the mobile submit: the click sets _pendingStatus to Confirmed
            // before the form submit reaches HandleSubmit.
            builder.AddAttribute(835, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pendingStatus = StatusEnum.Confirmed));
            builder.AddAttribute(836, "disabled", IsBusy || !CanSubmit());
            builder.AddAttribute(837, "form", "purchase-form-submit");
            builder.AddAttribute(838, CssScope);
            builder.AddContent(839, GetSaveButtonText());
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
