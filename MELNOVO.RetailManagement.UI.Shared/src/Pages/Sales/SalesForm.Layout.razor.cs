/*
 * Builds the sales entry page for tax invoices, credit notes and proformas by writing the Blazor
 * render tree by hand instead of through Razor markup. BuildRenderTree draws the title, a busy
 * bar, and either a loading spinner for an edited sale or an EditForm. It then adds two sets of
 * Cancel and Save buttons that sit outside the form and submit it through its id. The form body is
 * split into a party card, batch warnings, line items, and notes with totals, and each part is
 * emitted inside its own region so every helper can number its frames from zero. The render
 * methods read the component's state (_salesModel, _payment, search results, new-item drafts) and
 * wire each input's events to handlers of the same partial class; the elements they emit carry the
 * CssScope attribute so scoped styles apply.
 */
using AutoMapper;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.Common.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Components;
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Sales;
/// <summary>
/// Three ordering choices for item lists, declared beside the form component in the same namespace.
/// </summary>
public enum ItemSortOption
{
    Newest,
    Oldest,
    Alphabetical
}

/// <summary>
/// Sales invoice and credit note capture form.
/// </summary>
public partial class SalesForm : BaseComponent
{
    /// <summary>
    /// Added as a bare attribute to the emitted elements so that scoped stylesheet rules keyed on
    /// this attribute name match them; a different value would leave the page unstyled by those
    /// rules.
    /// </summary>
    private const string CssScope = "b-j9yh5qc9m2";
    /// <summary>
    /// Used as the id of the rendered form element and as the form attribute of both Save buttons,
    /// so the two values must stay equal for the buttons to submit the form.
    /// </summary>
    private const string FormId = "sales-form-submit";

    /// <summary>
    /// Inline SVG magnifier icon shown at the start of the party search box; fill="currentColor"
    /// makes it take the surrounding text colour, and aria-hidden with focusable="false" keeps it
    /// out of screen readers and tab order.
    /// </summary>
    private const string SearchIconMarkup =
        $"<svg class=\"tax-inv-input-icon\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\" aria-hidden=\"true\" focusable=\"false\" {CssScope}><path fill=\"currentColor\" d=\"M11.742 10.344a6.5 6.5 0 1 0-1.397 1.398h-.001q.044.06.098.115l3.85 3.85a1 1 0 0 0 1.415-1.414l-3.85-3.85a1 1 0 0 0-.115-.1zM12 6.5a5.5 5.5 0 1 1-11 0 5.5 5.5 0 0 1 11 0\" {CssScope}></path></svg>";

    /// <summary>
    /// Sequence numbers here are fixed literals, one per source position, so the renderer's diff
    /// can pair frames across renders; frames inside an if keep their own numbers whether or not
    /// the branch runs, and a new frame needs a number not used elsewhere in this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title; the same GetPageTitle text is also shown as the
        // visible heading below.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, GetPageTitle())));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tax-inv-page bg-light");
        builder.AddAttribute(5, CssScope);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tax-inv-content");
        builder.AddAttribute(8, CssScope);

        builder.OpenElement(9, "h5");
        builder.AddAttribute(10, "class", "my-2 fw-bold tax-inv-title");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, GetPageTitle());
        builder.CloseElement();

        // The thin animated bar is shown while IsBusy is true, and the same flag also disables
        // both Save buttons further down.
        if (IsBusy)
        {
            builder.AddMarkupContent(13, $"<div class=\"progress mb-2\" style=\"height:3px\" {CssScope}><div class=\"progress-bar bg-danger w-100 progress-bar-striped progress-bar-animated\" {CssScope}></div></div>");
        }

        // When editing, the form is replaced by a spinner until the existing sale has loaded, so
        // the user never sees or submits an empty model; new documents go straight to the form.
        if (_isEdit && !_salesLoadComplete)
        {
            builder.AddMarkupContent(14, $"<div class=\"d-flex justify-content-center py-5\" {CssScope}><div class=\"spinner-border text-danger\" role=\"status\" {CssScope}></div></div>");
        }
        else
        {
            // HandleSubmit runs only on a valid submit, after the DataAnnotationsValidator inside
            // the form has checked _salesModel.
            builder.OpenComponent<EditForm>(15);
            // EditForm captures attributes it does not declare and passes them to its form
            // element, so this id reaches the markup where the external Save buttons can point at
            // it.
            builder.AddComponentParameter(16, "id", FormId);
            builder.AddComponentParameter(17, "Model", _salesModel);
            builder.AddComponentParameter(18, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The EditContext argument is ignored; EditForm cascades its context to the validator
            // and summary inside RenderFormContent, so the method group needs no parameter.
            builder.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
        }

        // Closes the content wrapper; the action bars below sit inside the page div but outside
        // both the content and the form element.
        builder.CloseElement();

        // Both Save buttons share this flag, so they are disabled while busy or whenever CanSubmit
        // reports false.
        var submitDisabled = IsBusy || !CanSubmit();
        // Only credit notes get their own wording; tax invoices and proformas both show "Save
        // Invoice".
        var saveLabel = _salesModel.SalesType == SalesTypeEnum.CreditNote ? "Save Credit Note" : "Save Invoice";

        // Desktop action bar, hidden below the md breakpoint by d-none d-md-flex; the mobile bar
        // below uses the opposite classes, so exactly one bar shows at a time.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-none d-md-flex align-items-center justify-content-end");
        builder.AddAttribute(22, CssScope);
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "btn btn-link btn-sm text-secondary text-decoration-none px-2");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(27, CssScope);
        builder.AddContent(28, "Cancel");
        builder.CloseElement();
        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "type", "submit");
        builder.AddAttribute(31, "class", "btn btn-primary btn-sm px-3");
        builder.AddAttribute(32, "disabled", submitDisabled);
        // The HTML form attribute lets a submit button outside the form element still submit it;
        // it must match FormId.
        builder.AddAttribute(33, "form", FormId);
        builder.AddAttribute(34, CssScope);
        builder.AddContent(35, saveLabel);
        builder.CloseElement();
        builder.CloseElement();

        // Mobile action bar, shown only below the md breakpoint, with the same Cancel handler,
        // disabled state and label as the desktop bar.
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "rm-mobile-form-actions d-md-none");
        builder.AddAttribute(38, CssScope);
        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "type", "button");
        builder.AddAttribute(41, "class", "btn btn-outline-secondary btn-sm");
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(43, CssScope);
        builder.AddContent(44, "Cancel");
        builder.CloseElement();
        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "type", "submit");
        builder.AddAttribute(47, "class", "btn btn-primary btn-sm");
        builder.AddAttribute(48, "disabled", submitDisabled);
        builder.AddAttribute(49, "form", FormId);
        builder.AddAttribute(50, CssScope);
        builder.AddContent(51, saveLabel);
        builder.CloseElement();
        builder.CloseElement();

        // Empty block shown only on small screens alongside the mobile action bar.
        builder.AddMarkupContent(52, $"<div class=\"rm-mobile-form-actions-spacer d-md-none\" {CssScope}></div>");
        builder.CloseElement();
    }

    /// <summary>
    /// The text is inserted as raw markup without HTML encoding, so callers pass fixed strings; the
    /// mobile "ALSO LOOSE AS" label relies on this to embed a span.
    /// </summary>
    private static void AddFieldLabel(RenderTreeBuilder builder, int sequence, string text)
        => builder.AddMarkupContent(sequence, $"<label class=\"tax-inv-label\" {CssScope}>{text}</label>");

    /// <summary>
    /// Same raw-markup insertion as AddFieldLabel, wrapped in a span styled as a summary label.
    /// </summary>
    private static void AddSummaryLabel(RenderTreeBuilder builder, int sequence, string text)
        => builder.AddMarkupContent(sequence, $"<span class=\"tax-inv-summary-label\" {CssScope}>{text}</span>");

    /// <summary>
    /// Draws the form body in four parts. Each part runs inside OpenRegion, which gives the helper
    /// a fresh sequence space, so helpers can start at 0 without clashing with each other or with
    /// this method.
    /// </summary>
    private void RenderFormContent(RenderTreeBuilder builder)
    {
        // DataAnnotationsValidator hooks data-annotation rules on _salesModel into the cascaded
        // EditContext, and ValidationSummary lists the messages it produces.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();

        builder.OpenRegion(2);
        RenderPartyCard(builder);
        builder.CloseRegion();

        builder.OpenRegion(3);
        RenderBatchWarnings(builder);
        builder.CloseRegion();

        builder.OpenRegion(4);
        RenderLinesCard(builder);
        builder.CloseRegion();

        builder.OpenRegion(5);
        RenderNotesAndSummary(builder);
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws the header card: party search, an original-invoice search for credit notes, the
    /// document date, the read-only number, and the place of supply below them.
    /// </summary>
    private void RenderPartyCard(RenderTreeBuilder builder)
    {
        // For an invoice the three columns are 5 + 4 + 3 = 12 grid units on md screens; for a
        // credit note they shrink to 4, 3 and 2 to make room for the 5-unit original-invoice
        // column.
        var isCreditNote = _salesModel.SalesType == SalesTypeEnum.CreditNote;
        var partyColumnClass = isCreditNote ? "col-12 col-md-4" : "col-12 col-md-5";
        var dateColumnClass = isCreditNote ? "col-12 col-md-3" : "col-12 col-md-4";
        var numberColumnClass = isCreditNote ? "col-12 col-md-2" : "col-12 col-md-3";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card border shadow-none mb-2");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body p-3");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row g-2");
        builder.AddAttribute(8, CssScope);

        builder.OpenRegion(9);
        RenderPartyColumn(builder, partyColumnClass, isCreditNote);
        builder.CloseRegion();

        if (isCreditNote)
        {
            builder.OpenRegion(10);
            RenderOriginalInvoiceColumn(builder);
            builder.CloseRegion();
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", dateColumnClass);
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "label");
        builder.AddAttribute(15, "class", "tax-inv-label");
        builder.AddAttribute(16, CssScope);
        // Labels come from GetInvoiceDateLabel and GetInvoiceNumberLabel and are upper-cased with
        // the invariant culture, so the result does not depend on the user's culture.
        builder.AddContent(17, GetInvoiceDateLabel().ToUpperInvariant());
        builder.CloseElement();
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "position-relative");
        builder.AddAttribute(20, CssScope);
        builder.OpenElement(21, "input");
        builder.AddAttribute(22, "type", "date");
        builder.AddAttribute(23, "class", "form-control pe-5");
        // A date input only accepts the yyyy-MM-dd form; "-" is a literal in this custom format,
        // so InvoiceDate 5 March 2024 is rendered as "2024-03-05".
        builder.AddAttribute(24, "value", _salesModel.InvoiceDate.ToString("yyyy-MM-dd"));
        // The max attribute stops the browser date picker from offering days after
        // BusinessClock.Today; the chosen value is passed to OnInvoiceDateInputChanged.
        builder.AddAttribute(25, "max", BusinessClock.Today.ToString("yyyy-MM-dd"));
        builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInvoiceDateInputChanged));
        builder.AddAttribute(27, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", numberColumnClass);
        builder.AddAttribute(30, CssScope);
        builder.OpenElement(31, "label");
        builder.AddAttribute(32, "class", "tax-inv-label");
        builder.AddAttribute(33, CssScope);
        builder.AddContent(34, GetInvoiceNumberLabel().ToUpperInvariant());
        builder.CloseElement();
        builder.OpenElement(35, "input");
        builder.AddAttribute(36, "type", "text");
        builder.AddAttribute(37, "class", "form-control");
        builder.AddAttribute(38, "readonly");
        // Shows prefix and number joined with no separator, e.g. prefix "INV-" and number 42 give
        // "INV-42"; a null part is treated as empty by string concatenation. The field is
        // read-only.
        builder.AddAttribute(39, "value", _invoicePrefix + _invoiceNumber);
        builder.AddAttribute(40, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Place of supply sits below the three-column row, still inside the card body.
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "mt-2");
        builder.AddAttribute(43, CssScope);
        AddFieldLabel(builder, 44, "PLACE OF SUPPLY");
        builder.OpenElement(45, "select");
        builder.AddAttribute(46, "class", "form-select");
        // Together, FormatValue, CreateBinder and SetUpdatesAttributeName form a two-way binding:
        // the change writes the chosen option's value into _stateOfSupply, and the renderer knows
        // that onchange updates the value attribute.
        builder.AddAttribute(47, "value", BindConverter.FormatValue(_stateOfSupply));
        builder.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this, value => _stateOfSupply = value, _stateOfSupply));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(49, CssScope);
        // Placeholder option with an empty value; it matches an empty _stateOfSupply and, being
        // disabled, cannot be picked by the user.
        builder.OpenElement(50, "option");
        builder.AddAttribute(51, "value");
        builder.AddAttribute(52, "disabled");
        builder.AddAttribute(53, CssScope);
        builder.AddContent(54, "Select state...");
        builder.CloseElement();
        // Options are sorted by the map's value, and each option uses "key-value" as both its
        // value and its text, so _stateOfSupply holds the combined string, e.g. key K with value V
        // gives "K-V".
        foreach (var state in GSTHelper.IndianStateCodeMap.OrderBy(kv => kv.Value))
        {
            var stateOption = state.Key + "-" + state.Value;
            builder.OpenElement(55, "option");
            builder.AddAttribute(56, "value", stateOption);
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, stateOption);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the party search box with its suggestion dropdown, an extra optional field for a party
    /// being added inline, and the link to the detailed add-party dialog. For credit notes the box
    /// is disabled and the dropdown, extra field and link are all left out.
    /// </summary>
    private void RenderPartyColumn(RenderTreeBuilder builder, string columnClass, bool isCreditNote)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.AddAttribute(2, CssScope);
        AddFieldLabel(builder, 3, "PARTY");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "position-relative tax-inv-search-wrap");
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, SearchIconMarkup);
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "class", "form-control tax-inv-input-with-icon-start");
        builder.AddAttribute(10, "placeholder", "Type mobile or name");
        builder.AddAttribute(11, "autocomplete", "off");
        // The value is written one way from _partySearchText; typing is reported through oninput
        // to OnPartyInputChangedAsync, and focus and blur go to their own handlers that drive
        // _showPartyDropdown.
        builder.AddAttribute(12, "value", _partySearchText);
        builder.AddAttribute(13, "disabled", isCreditNote);
        builder.AddAttribute(14, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnPartyFocusAsync));
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPartyInputChangedAsync));
        builder.AddAttribute(16, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnPartyBlurAsync));
        builder.AddAttribute(17, CssScope);
        builder.CloseElement();

        // The dropdown needs both the visibility flag and a non-credit-note document, so switching
        // to a credit note hides it even if the flag is still set.
        if (_showPartyDropdown && !isCreditNote)
        {
            builder.OpenRegion(18);
            RenderPartyDropdown(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();

        // Shown only when the chosen dropdown option is the "add new party" entry; a null
        // _selectedPartyOption counts as not new.
        if ((_selectedPartyOption?.IsNew ?? false) && !isCreditNote)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "mt-2");
            builder.AddAttribute(21, CssScope);
            // Asks for whichever detail the search text did not supply: if the text looks like a
            // mobile number the user is offered a name field, otherwise a mobile field. Both are
            // optional and bound two-way to their fields.
            if (LooksLikeMobile(_partySearchText))
            {
                AddFieldLabel(builder, 22, "PARTY NAME (optional)");
                builder.OpenElement(23, "input");
                builder.AddAttribute(24, "class", "form-control");
                builder.AddAttribute(25, "placeholder", "Enter party name");
                builder.AddAttribute(26, "value", BindConverter.FormatValue(_newPartyName));
                builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => _newPartyName = value, _newPartyName));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(28, CssScope);
                builder.CloseElement();
            }
            else
            {
                AddFieldLabel(builder, 29, "MOBILE NUMBER (optional)");
                builder.OpenElement(30, "input");
                builder.AddAttribute(31, "class", "form-control");
                builder.AddAttribute(32, "placeholder", "Enter mobile number");
                builder.AddAttribute(33, "inputmode", "numeric");
                builder.AddAttribute(34, "value", BindConverter.FormatValue(_newPartyMobile));
                builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => _newPartyMobile = value, _newPartyMobile));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(36, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Opens the detailed party dialog; it is not offered for credit notes.
        if (!isCreditNote)
        {
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "btn btn-link p-0 mt-1 small text-danger text-decoration-none");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddPartyDialog));
            builder.AddAttribute(41, CssScope);
            builder.AddContent(42, "+ Add Detailed Party");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the party suggestions: an "add new" entry when nothing matched typed text, a hint when
    /// nothing was typed, or the matches followed by an "add new" entry when none of them equals
    /// the typed text.
    /// </summary>
    private void RenderPartyDropdown(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tax-inv-dropdown");
        // Preventing the default on mousedown keeps focus in the search box while an option is
        // pressed, so its onblur does not fire, and possibly hide the list, before the option's
        // onclick runs.
        builder.AddEventPreventDefaultAttribute(2, "onmousedown", true);
        builder.AddAttribute(3, CssScope);

        // Empty results split on the search text: non-blank text offers to add it, trimmed, as a
        // new party; blank or whitespace-only text just shows "Type to search...".
        if (!_partySearchResults.Any())
        {
            if (!string.IsNullOrWhiteSpace(_partySearchText))
            {
                builder.OpenRegion(4);
                RenderNewPartyOption(builder, _partySearchText.Trim());
                builder.CloseRegion();
            }
            else
            {
                builder.AddMarkupContent(5, $"<div class=\"tax-inv-dropdown-empty\" {CssScope}>Type to search...</div>");
            }
        }
        else
        {
            // Each foreach iteration has its own party variable, so each option's click lambda
            // selects the party it was drawn for. Options carry no key, so the renderer pairs them
            // with earlier frames by position.
            foreach (var party in _partySearchResults)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tax-inv-dropdown-item");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPartyFromDropdown(party)));
                builder.AddAttribute(9, CssScope);

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tax-inv-dropdown-name");
                builder.AddAttribute(12, CssScope);
                // Parties with a blank name are listed by mobile number instead; the sub-line then
                // shows mobile and email when each is non-blank.
                builder.AddContent(13, string.IsNullOrWhiteSpace(party.Name) ? party.Mobile : party.Name);
                builder.CloseElement();

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tax-inv-dropdown-sub");
                builder.AddAttribute(16, CssScope);
                if (!string.IsNullOrWhiteSpace(party.Mobile))
                {
                    builder.OpenElement(17, "span");
                    builder.AddAttribute(18, CssScope);
                    builder.AddContent(19, party.Mobile);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(party.Email))
                {
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "ms-2");
                    builder.AddAttribute(22, CssScope);
                    builder.AddContent(23, party.Email);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            // The "add new" entry is suppressed when the trimmed text equals some result's mobile
            // or name, ignoring case. Typing " Ravi " with a result named "RAVI" gives no new
            // entry; typing "Rav" does.
            if (!string.IsNullOrWhiteSpace(_partySearchText))
            {
                var typed = _partySearchText.Trim();
                var exactMatch = _partySearchResults.Any(s =>
                    string.Equals(s.Mobile, typed, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(s.Name, typed, StringComparison.OrdinalIgnoreCase));
                if (!exactMatch)
                {
                    builder.OpenRegion(24);
                    RenderNewPartyOption(builder, typed);
                    builder.CloseRegion();
                }
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the clickable "+ Add new party" entry for the typed text, which it passes on to
    /// SelectNewPartyFromDropdown.
    /// </summary>
    private void RenderNewPartyOption(RenderTreeBuilder builder, string typed)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tax-inv-dropdown-item tax-inv-dropdown-item--new");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectNewPartyFromDropdown(typed)));
        builder.AddAttribute(3, CssScope);
        // The text goes in through AddContent in three pieces, so the typed value is HTML-encoded
        // and shown in quotes, e.g. + Add new party "Ravi".
        builder.AddContent(4, "+ Add new party \"");
        builder.AddContent(5, typed);
        builder.AddContent(6, "\"");
        builder.CloseElement();
    }

    /// <summary>
    /// Credit-note column for picking the invoice being reversed; it mirrors the party search with
    /// its own text, focus, input and blur handlers and its own dropdown flag.
    /// </summary>
    private void RenderOriginalInvoiceColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 col-md-5");
        builder.AddAttribute(2, CssScope);
        AddFieldLabel(builder, 3, "ORIGINAL INVOICE*");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "position-relative tax-inv-search-wrap");
        builder.AddAttribute(6, CssScope);
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "class", "form-control");
        builder.AddAttribute(9, "placeholder", "Search invoice no...");
        builder.AddAttribute(10, "autocomplete", "off");
        builder.AddAttribute(11, "value", _originalInvoiceSearchText);
        builder.AddAttribute(12, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnInvoiceFocusAsync));
        builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInvoiceInputChangedAsync));
        builder.AddAttribute(14, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnInvoiceBlurAsync));
        builder.AddAttribute(15, CssScope);
        builder.CloseElement();

        // The same mousedown trick as the party list keeps focus in the box while an invoice is
        // clicked; an empty result list shows "No invoices found" rather than an add option.
        if (_showInvoiceDropdown)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tax-inv-dropdown");
            builder.AddEventPreventDefaultAttribute(18, "onmousedown", true);
            builder.AddAttribute(19, CssScope);
            if (!_invoiceSearchResults.Any())
            {
                builder.AddMarkupContent(20, $"<div class=\"tax-inv-dropdown-empty\" {CssScope}>No invoices found</div>");
            }
            else
            {
                foreach (var invoice in _invoiceSearchResults)
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "tax-inv-dropdown-item");
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectInvoiceFromDropdown(invoice)));
                    builder.AddAttribute(24, CssScope);

                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tax-inv-dropdown-name");
                    builder.AddAttribute(27, CssScope);
                    builder.AddContent(28, invoice.InvoiceNo);
                    builder.CloseElement();

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "tax-inv-dropdown-sub");
                    builder.AddAttribute(31, CssScope);
                    // The date is shown as day, abbreviated month and year, e.g. "05-Mar-2024" in
                    // an English culture; the month name follows the current culture.
                    builder.AddContent(32, invoice.InvoiceDate.ToString("dd-MMM-yyyy"));
                    // The party name is appended only when the invoice has a party object and its
                    // name is not blank.
                    if (invoice.Party is not null && !string.IsNullOrWhiteSpace(invoice.Party.Name))
                    {
                        builder.OpenElement(33, "span");
                        builder.AddAttribute(34, "class", "ms-2");
                        builder.AddAttribute(35, CssScope);
                        builder.AddContent(36, invoice.Party.Name);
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
    /// Renders nothing when there are no batch warnings; otherwise each warning string is shown,
    /// HTML-encoded, in its own warning alert.
    /// </summary>
    private void RenderBatchWarnings(RenderTreeBuilder builder)
    {
        if (!_batchWarnings.Any())
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-2");
        builder.AddAttribute(2, CssScope);
        foreach (var warning in _batchWarnings)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "alert alert-warning py-2 px-3 mb-1 small");
            builder.AddAttribute(5, CssScope);
            builder.AddContent(6, warning);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the line-items card: a desktop table and a mobile card list built from the same lines,
    /// the "+ Add Row" button, and a notice when some line blocks saving.
    /// </summary>
    private void RenderLinesCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card border shadow-none mb-2");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body p-3");
        builder.AddAttribute(5, CssScope);

        // The three column flags are computed once per render and shared by the header and every
        // row, so all desktop rows have the same number of cells as the header.
        var hasBatchColumn = AnyBatchCell();
        var hasTypedColumns = AnyTypedCells();
        var hasPackColumn = AnyPackCells();

        // Both layouts are always rendered; display classes hide the table below md and the cards
        // from md up, so edits in either layout update the same SalesDetails objects.
        builder.OpenRegion(6);
        RenderDesktopLines(builder, hasBatchColumn, hasTypedColumns, hasPackColumn);
        builder.CloseRegion();

        builder.OpenRegion(7);
        RenderMobileLines(builder);
        builder.CloseRegion();

        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "class", "btn btn-outline-primary btn-sm mt-3");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewRow));
        builder.AddAttribute(12, CssScope);
        builder.AddContent(13, "+ Add Row");
        builder.CloseElement();

        // Shown when HasBlockedLine reports a line that must be corrected; the message sits under
        // the Add Row button.
        if (HasBlockedLine())
        {
            builder.AddMarkupContent(14, $"<div class=\"rm-line-block-note\" role=\"alert\" {CssScope}>Fix the items marked in red before saving.</div>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the desktop table. Optional columns appear only when the matching flag is set, and
    /// each optional header has a body cell under the same flag; that cell may be left empty for a
    /// given line, so the column still lines up.
    /// </summary>
    private void RenderDesktopLines(RenderTreeBuilder builder, bool hasBatchColumn, bool hasTypedColumns, bool hasPackColumn)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-responsive d-none d-md-block tax-inv-desktop-lines");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "table");
        // Lines with new-item fields add two extra columns, so the rm-lines-dense class is applied
        // to the table when any such line exists.
        builder.AddAttribute(4, "class", "table mb-0 tax-inv-table " + (hasTypedColumns ? "rm-lines-dense" : ""));
        builder.AddAttribute(5, CssScope);

        builder.OpenElement(6, "thead");
        builder.AddAttribute(7, CssScope);
        builder.OpenElement(8, "tr");
        builder.AddAttribute(9, CssScope);
        builder.AddMarkupContent(10, $"<th class=\"rm-c-idx\" style=\"width:32px\" {CssScope}>#</th>");
        builder.AddMarkupContent(11, $"<th class=\"tax-inv-item-col rm-c-item\" {CssScope}>ITEM</th>");
        // Header cells are emitted in the same order as the body cells below: index, item, batch,
        // quantity, unit, loose unit, pack size, price, discount, tax, amount, delete.
        if (hasBatchColumn)
        {
            builder.AddMarkupContent(12, $"<th class=\"tax-inv-col-batch rm-c-batch\" {CssScope}>BATCH</th>");
        }
        builder.AddMarkupContent(13, $"<th class=\"rm-c-num\" style=\"width:76px\" {CssScope}>QTY</th>");
        builder.OpenElement(14, "th");
        builder.AddAttribute(15, "class", "tax-inv-col-unit rm-c-sel");
        builder.AddAttribute(16, "title", "The unit this line is sold in");
        builder.AddAttribute(17, CssScope);
        // When any line is a new item the unit column is titled "SOLD AS" to pair with the "ALSO
        // LOOSE AS" column; otherwise it is just "UNIT".
        builder.AddContent(18, hasTypedColumns ? "SOLD AS" : "UNIT");
        builder.CloseElement();
        if (hasTypedColumns)
        {
            builder.AddMarkupContent(19, $"<th class=\"tax-inv-col-unit rm-c-sel\" title=\"Optional: a smaller unit you also sell loose, e.g. Tablet for a Strip\" {CssScope}>ALSO LOOSE AS</th>");
        }
        if (hasPackColumn)
        {
            builder.AddMarkupContent(20, $"<th class=\"rm-c-money\" title=\"How many of the smaller unit are in one pack\" {CssScope}>PACK SIZE</th>");
        }
        builder.AddMarkupContent(21, $"<th class=\"rm-c-money\" style=\"width:108px\" {CssScope}>PRICE/UNIT</th>");
        builder.AddMarkupContent(22, $"<th class=\"rm-c-disc\" style=\"width:84px\" {CssScope}>DISC %</th>");
        builder.AddMarkupContent(23, $"<th class=\"tax-inv-col-tax rm-c-tax\" {CssScope}>TAX</th>");
        builder.AddMarkupContent(24, $"<th class=\"text-end rm-c-amt\" style=\"width:96px\" {CssScope}>AMOUNT</th><th class=\"rm-c-del\" style=\"width:40px\" {CssScope}></th>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(25, "tbody");
        builder.AddAttribute(26, CssScope);
        // Rows are emitted with the same sequence numbers on every iteration and no key, so the
        // renderer matches them to the previous render by position.
        for (var index = 0; index < _salesModel.SalesDetails.Count; index++)
        {
            var line = _salesModel.SalesDetails[index];
            // line and lineIndex are fresh locals each pass, so the onchange lambdas and fragments
            // created for this row refer to this row's detail and position, not to the shared loop
            // counter.
            var lineIndex = index;
            var isNewItem = ShowTypedCells(line, lineIndex);

            builder.OpenElement(27, "tr");
            // Concatenating null adds nothing, so plain lines get "rm-line " and new-item lines
            // "rm-line rm-line-new".
            builder.AddAttribute(28, "class", "rm-line " + (isNewItem ? "rm-line-new" : null));
            builder.AddAttribute(29, CssScope);

            builder.OpenElement(30, "td");
            builder.AddAttribute(31, "class", "text-muted small");
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, index + 1);
            builder.CloseElement();

            builder.OpenElement(34, "td");
            builder.AddAttribute(35, "class", "tax-inv-item-col");
            builder.AddAttribute(36, CssScope);
            builder.AddContent(37, ItemSearchFor(line, lineIndex, false));
            builder.CloseElement();

            // The batch column exists when any line needs it, but the input and extra batch
            // content are drawn only for lines where ShowBatchCell is true.
            if (hasBatchColumn)
            {
                builder.OpenElement(38, "td");
                builder.AddAttribute(39, "class", "tax-inv-col-batch");
                builder.AddAttribute(40, CssScope);
                if (ShowBatchCell(line, lineIndex))
                {
                    builder.AddContent(41, BatchInputFor(line, false));
                    builder.AddContent(42, BatchExtraFor(line, false));
                }
                builder.CloseElement();
            }

            builder.OpenElement(43, "td");
            builder.AddAttribute(44, CssScope);
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "type", "number");
            // The min, max and step attributes guide the browser's number spinner and validity
            // state; on credit notes the tooltip also shows the maximum returnable quantity for
            // the line.
            builder.AddAttribute(47, "min", "0.001");
            builder.AddAttribute(48, "step", "any");
            builder.AddAttribute(49, "max", GetMaxReturnableQuantity(line));
            builder.AddAttribute(50, "class", "form-control form-control-sm");
            builder.AddAttribute(51, "style", "width:70px");
            builder.AddAttribute(52, "value", line.Quantity);
            builder.AddAttribute(53, "title", _salesModel.SalesType == SalesTypeEnum.CreditNote ? $"Max returnable: {GetMaxReturnableQuantity(line)}" : "");
            // Each input passes its own parsed value in its slot of UpdateSalesDetail and null in
            // the other two. Quantity text that ParseDecimal cannot read falls back to 1, while
            // price and discount fall back to 0.
            builder.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateSalesDetail(line, ParseDecimal(e.Value, 1m), null, null)));
            builder.AddAttribute(55, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(56, "td");
            builder.AddAttribute(57, "class", "tax-inv-col-unit");
            builder.AddAttribute(58, CssScope);
            builder.AddContent(59, UnitSelectFor(line, false));
            builder.CloseElement();

            if (hasTypedColumns)
            {
                builder.OpenElement(60, "td");
                builder.AddAttribute(61, "class", "tax-inv-col-unit");
                builder.AddAttribute(62, CssScope);
                if (isNewItem)
                {
                    builder.AddContent(63, SmallerUnitSelectFor(line, false));
                }
                builder.CloseElement();
            }

            // Pack size is drawn only for new-item lines whose draft has a smaller unit.
            if (hasPackColumn)
            {
                builder.OpenElement(64, "td");
                builder.AddAttribute(65, CssScope);
                // The && keeps the draft lookup to lines where isNewItem is true, so
                // ShowTypedCells returning true for a line needs a matching entry in
                // _newItemDrafts, or the indexer throws.
                if (isNewItem && _newItemDrafts[line].HasSmallerUnit)
                {
                    builder.AddContent(66, PackSizeFor(line, false));
                }
                builder.CloseElement();
            }

            builder.OpenElement(67, "td");
            builder.AddAttribute(68, CssScope);
            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "type", "number");
            builder.AddAttribute(71, "min", "0");
            builder.AddAttribute(72, "step", "0.01");
            builder.AddAttribute(73, "class", "form-control form-control-sm");
            builder.AddAttribute(74, "style", "width:100px");
            builder.AddAttribute(75, "value", line.UnitPrice);
            // The price input has min 0 and step 0.01; an unreadable value is passed as 0 through
            // the price slot only.
            builder.AddAttribute(76, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateSalesDetail(line, null, ParseDecimal(e.Value, 0m), null)));
            builder.AddAttribute(77, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(78, "td");
            builder.AddAttribute(79, "class", "rm-c-disc");
            builder.AddAttribute(80, CssScope);
            builder.OpenElement(81, "input");
            builder.AddAttribute(82, "type", "number");
            builder.AddAttribute(83, "min", "0");
            builder.AddAttribute(84, "max", "100");
            builder.AddAttribute(85, "step", "0.01");
            builder.AddAttribute(86, "class", "form-control form-control-sm");
            builder.AddAttribute(87, "style", "width:76px");
            builder.AddAttribute(88, "value", line.DiscountPercentage);
            builder.AddAttribute(89, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateSalesDetail(line, null, null, ParseDecimal(e.Value, 0m))));
            builder.AddAttribute(90, CssScope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(91, "td");
            builder.AddAttribute(92, "class", "tax-inv-col-tax");
            builder.AddAttribute(93, CssScope);
            builder.AddContent(94, TaxSelectFor(line, false));
            builder.CloseElement();

            builder.OpenElement(95, "td");
            builder.AddAttribute(96, "class", "text-end fw-semibold text-nowrap");
            builder.AddAttribute(97, CssScope);
            // N2 gives two decimals with group separators from the current culture, e.g. a line
            // total of 1234.5 shows as the symbol followed by "1,234.50".
            builder.AddContent(98, $"{CurrencySymbol}{GetLineTotal(line):N2}");
            builder.CloseElement();

            builder.OpenElement(99, "td");
            builder.AddAttribute(100, CssScope);
            builder.AddContent(101, DeleteButtonFor(line));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the small-screen card per line with the same inputs and handlers as the table, but
    /// laid out in labelled two-column rows; here the new-item decision is made per line rather
    /// than per table.
    /// </summary>
    private void RenderMobileLines(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-md-none tax-inv-mobile-lines tax-inv-mobile-lines-wrap");
        builder.AddAttribute(2, CssScope);

        for (var index = 0; index < _salesModel.SalesDetails.Count; index++)
        {
            var line = _salesModel.SalesDetails[index];
            var lineIndex = index;
            var isNewItem = ShowTypedCells(line, lineIndex);

            builder.OpenElement(3, "div");
            // New-item cards get the extra rm-line-new class, the same as table rows.
            builder.AddAttribute(4, "class", "tax-inv-mobile-line-card rm-line " + (isNewItem ? "rm-line-new" : ""));
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tax-inv-mobile-line-header");
            builder.AddAttribute(8, CssScope);
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "tax-inv-mobile-line-index");
            builder.AddAttribute(11, CssScope);
            builder.AddContent(12, "#");
            builder.AddContent(13, index + 1);
            builder.CloseElement();
            builder.AddContent(14, DeleteButtonFor(line));
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mb-2");
            builder.AddAttribute(17, CssScope);
            AddFieldLabel(builder, 18, "ITEM");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "d-flex align-items-stretch gap-1");
            builder.AddAttribute(21, CssScope);
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "flex-grow-1");
            builder.AddAttribute(24, CssScope);
            builder.AddContent(25, ItemSearchFor(line, lineIndex, true));
            builder.CloseElement();
            // The scan button appears only when IsPhoneForScan is true and starts
            // ScanBarcodeForItem for this card's line; its fixed 48 by 48 pixel size gives a large
            // touch target.
            if (IsPhoneForScan)
            {
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "class", "btn btn-sm btn-outline-secondary d-flex align-items-center justify-content-center flex-shrink-0 px-0");
                builder.AddAttribute(29, "style", "min-width:48px;min-height:48px;width:48px;");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScanBarcodeForItem(line)));
                builder.AddAttribute(31, "aria-label", "Scan barcode");
                builder.AddAttribute(32, CssScope);
                builder.AddMarkupContent(33, $"<span class=\"material-symbols-outlined\" style=\"font-size:22px;line-height:1\" {CssScope}>qr_code_scanner</span>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The batch row appears only when ShowBatchCell holds for the line, with the batch
            // input and extra batch content side by side.
            if (ShowBatchCell(line, lineIndex))
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "row g-2 mb-2 align-items-end");
                builder.AddAttribute(36, CssScope);
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "col-6");
                builder.AddAttribute(39, CssScope);
                AddFieldLabel(builder, 40, "BATCH");
                builder.AddContent(41, BatchInputFor(line, true));
                builder.CloseElement();
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "col-6");
                builder.AddAttribute(44, CssScope);
                builder.AddContent(45, BatchExtraFor(line, true));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "row g-2 mb-2");
            builder.AddAttribute(48, CssScope);
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "col-6");
            builder.AddAttribute(51, CssScope);
            AddFieldLabel(builder, 52, "QTY");
            builder.OpenElement(53, "input");
            builder.AddAttribute(54, "type", "number");
            builder.AddAttribute(55, "min", "0.001");
            builder.AddAttribute(56, "step", "any");
            builder.AddAttribute(57, "max", GetMaxReturnableQuantity(line));
            builder.AddAttribute(58, "class", "form-control");
            builder.AddAttribute(59, "value", line.Quantity);
            builder.AddAttribute(60, "title", _salesModel.SalesType == SalesTypeEnum.CreditNote ? $"Max returnable: {GetMaxReturnableQuantity(line)}" : "");
            builder.AddAttribute(61, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateSalesDetail(line, ParseDecimal(e.Value, 1m), null, null)));
            builder.AddAttribute(62, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "col-6");
            builder.AddAttribute(65, CssScope);
            builder.OpenElement(66, "label");
            builder.AddAttribute(67, "class", "tax-inv-label");
            builder.AddAttribute(68, CssScope);
            // Unlike the desktop header, which switches on any new item in the table, this label
            // says "SOLD AS" only for cards whose own line is a new item.
            builder.AddContent(69, isNewItem ? "SOLD AS" : "UNIT");
            builder.CloseElement();
            builder.AddContent(70, UnitSelectFor(line, true));
            builder.CloseElement();
            builder.CloseElement();

            if (isNewItem)
            {
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "row g-2 mb-2 align-items-end");
                builder.AddAttribute(73, CssScope);
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "col-6");
                builder.AddAttribute(76, CssScope);
                // The label text carries a span, which works because AddFieldLabel inserts its
                // text as raw markup.
                AddFieldLabel(builder, 77, $"ALSO LOOSE AS <span class=\"text-muted fw-normal\" {CssScope}>(optional)</span>");
                builder.AddContent(78, SmallerUnitSelectFor(line, true));
                builder.CloseElement();
                // The pack-size field, captioned by PackCaption for the line's draft, appears only
                // once the draft has a smaller unit chosen.
                if (_newItemDrafts[line].HasSmallerUnit)
                {
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "col-6");
                    builder.AddAttribute(81, CssScope);
                    builder.OpenElement(82, "label");
                    builder.AddAttribute(83, "class", "tax-inv-label");
                    builder.AddAttribute(84, CssScope);
                    builder.AddContent(85, PackCaption(_newItemDrafts[line]));
                    builder.CloseElement();
                    builder.AddContent(86, PackSizeFor(line, true));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "row g-2 mb-2");
            builder.AddAttribute(89, CssScope);
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "col-6");
            builder.AddAttribute(92, CssScope);
            AddFieldLabel(builder, 93, "PRICE");
            builder.OpenElement(94, "input");
            builder.AddAttribute(95, "type", "number");
            builder.AddAttribute(96, "min", "0");
            builder.AddAttribute(97, "step", "0.01");
            builder.AddAttribute(98, "class", "form-control");
            builder.AddAttribute(99, "value", line.UnitPrice);
            builder.AddAttribute(100, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateSalesDetail(line, null, ParseDecimal(e.Value, 0m), null)));
            builder.AddAttribute(101, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "col-6");
            builder.AddAttribute(104, CssScope);
            AddFieldLabel(builder, 105, "DISCOUNT %");
            builder.OpenElement(106, "input");
            builder.AddAttribute(107, "type", "number");
            builder.AddAttribute(108, "min", "0");
            builder.AddAttribute(109, "max", "100");
            builder.AddAttribute(110, "step", "0.01");
            builder.AddAttribute(111, "class", "form-control");
            builder.AddAttribute(112, "value", line.DiscountPercentage);
            builder.AddAttribute(113, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => UpdateSalesDetail(line, null, null, ParseDecimal(e.Value, 0m))));
            builder.AddAttribute(114, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "row g-2 mb-2");
            builder.AddAttribute(117, CssScope);
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "col-6");
            builder.AddAttribute(120, CssScope);
            AddFieldLabel(builder, 121, "TAX");
            builder.AddContent(122, TaxSelectFor(line, true));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "tax-inv-mobile-amount-row");
            builder.AddAttribute(125, CssScope);
            builder.AddMarkupContent(126, $"<span class=\"tax-inv-label mb-0\" {CssScope}>AMOUNT</span>");
            builder.OpenElement(127, "strong");
            builder.AddAttribute(128, "class", "text-dark");
            builder.AddAttribute(129, CssScope);
            builder.AddContent(130, $"{CurrencySymbol}{GetLineTotal(line):N2}");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the bottom row: a left card with payment type and notes, and a right card with totals
    /// and then either the refund section (credit notes), the payment section (tax invoices and any
    /// other non-proforma type), or nothing more (proformas).
    /// </summary>
    private void RenderNotesAndSummary(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-2 mb-2");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col-12 col-md-5");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card border shadow-none h-100");
        builder.AddAttribute(8, CssScope);
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card-body p-3");
        builder.AddAttribute(11, CssScope);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "mb-3");
        builder.AddAttribute(14, CssScope);
        AddFieldLabel(builder, 15, "PAYMENT TYPE");
        builder.OpenElement(16, "select");
        builder.AddAttribute(17, "class", "form-select");
        // Option values are the enum member names Cash and Online, matching
        // PaymentMode.ToString(), so the select shows the current mode and OnPaymentModeChanged
        // receives a name it can map back.
        builder.AddAttribute(18, "value", _payment.PaymentMode.ToString());
        builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaymentModeChanged));
        builder.AddAttribute(20, CssScope);
        builder.OpenElement(21, "option");
        builder.AddAttribute(22, "value", PaymentMode.Cash.ToString());
        builder.AddAttribute(23, CssScope);
        builder.AddContent(24, "Cash");
        builder.CloseElement();
        builder.OpenElement(25, "option");
        builder.AddAttribute(26, "value", PaymentMode.Online.ToString());
        builder.AddAttribute(27, CssScope);
        builder.AddContent(28, "Online");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, CssScope);
        AddFieldLabel(builder, 31, "NOTES");
        builder.OpenElement(32, "textarea");
        builder.AddAttribute(33, "class", "form-control");
        builder.AddAttribute(34, "rows", "2");
        builder.AddAttribute(35, "placeholder", "Add any notes for this invoice...");
        // Notes are bound two-way through the same binder pattern as the place of supply, writing
        // straight into _salesModel.Notes on change.
        builder.AddAttribute(36, "value", BindConverter.FormatValue(_salesModel.Notes));
        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, value => _salesModel.Notes = value, _salesModel.Notes));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(38, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "col-12 col-md-7");
        builder.AddAttribute(41, CssScope);
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "card border shadow-none h-100");
        builder.AddAttribute(44, CssScope);
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "card-body p-3 tax-inv-summary-panel");
        builder.AddAttribute(47, CssScope);

        builder.OpenRegion(48);
        RenderTotals(builder);
        builder.CloseRegion();

        // Proformas get totals only; credit notes get the refund breakdown; every other type gets
        // the received-amount section.
        if (_salesModel.SalesType == SalesTypeEnum.CreditNote)
        {
            builder.OpenRegion(49);
            RenderRefundSection(builder);
            builder.CloseRegion();
        }
        else if (_salesModel.SalesType != SalesTypeEnum.Proforma)
        {
            builder.OpenRegion(50);
            RenderPaymentSection(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the totals panel in three sections. Items Total comes from Subtotal() on each render,
    /// while Tax and Grand Total are read from the stored _totalTax and _finalAmount fields, so
    /// they show whatever was last stored there.
    /// </summary>
    private void RenderTotals(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "tax-inv-summary-section");
        builder.AddAttribute(2, "aria-label", "Summary");
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tax-inv-summary-row");
        builder.AddAttribute(6, CssScope);
        AddSummaryLabel(builder, 7, "Items Total");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "tax-inv-summary-value");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, $"{CurrencySymbol}{_salesModel.Subtotal():N2}");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tax-inv-summary-row");
        builder.AddAttribute(14, CssScope);
        AddSummaryLabel(builder, 15, "Tax");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "tax-inv-summary-value");
        builder.AddAttribute(18, CssScope);
        builder.AddContent(19, $"{CurrencySymbol}{_totalTax:N2}");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "section");
        builder.AddAttribute(21, "class", "tax-inv-summary-section");
        builder.AddAttribute(22, "aria-label", "Adjustments");
        builder.AddAttribute(23, CssScope);
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "tax-inv-summary-row");
        builder.AddAttribute(26, CssScope);
        AddSummaryLabel(builder, 27, "Additional Discount");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "d-flex align-items-center justify-content-end gap-1 tax-inv-summary-value");
        builder.AddAttribute(30, CssScope);
        builder.OpenElement(31, "input");
        builder.AddAttribute(32, "type", "number");
        builder.AddAttribute(33, "min", "0");
        builder.AddAttribute(34, "max", "100");
        builder.AddAttribute(35, "step", "0.01");
        builder.AddAttribute(36, "class", "tax-inv-discount-input");
        // The additional discount is entered as a percentage (min 0, max 100) and handled by
        // OnAdditionalDiscountInputChanged.
        builder.AddAttribute(37, "value", _salesModel.AdditionalDiscount);
        builder.AddAttribute(38, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAdditionalDiscountInputChanged));
        builder.AddAttribute(39, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(40, $"<span class=\"tax-inv-summary-unit\" {CssScope}>%</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "tax-inv-summary-row");
        builder.AddAttribute(43, CssScope);
        AddSummaryLabel(builder, 44, "Round Off");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "d-flex align-items-center justify-content-end gap-2 tax-inv-summary-value");
        builder.AddAttribute(47, CssScope);
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "form-check form-switch m-0");
        builder.AddAttribute(50, CssScope);
        builder.OpenElement(51, "input");
        builder.AddAttribute(52, "class", "form-check-input");
        builder.AddAttribute(53, "type", "checkbox");
        // The switch turns rounding on or off through OnApplyRoundOffInputChanged, and the amount
        // beside it is recomputed by CalculateRoundOff on every render.
        builder.AddAttribute(54, "checked", _salesModel.ApplyRoundOff);
        builder.AddAttribute(55, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnApplyRoundOffInputChanged));
        builder.AddAttribute(56, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(57, "span");
        builder.AddAttribute(58, CssScope);
        builder.AddContent(59, $"{CurrencySymbol}{_salesModel.CalculateRoundOff():N2}");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(60, "section");
        builder.AddAttribute(61, "class", "tax-inv-summary-section bg-light tax-inv-summary-final");
        builder.AddAttribute(62, "aria-label", "Final Amount");
        builder.AddAttribute(63, CssScope);
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "tax-inv-summary-row tax-inv-grand-total");
        builder.AddAttribute(66, CssScope);
        AddSummaryLabel(builder, 67, "Grand Total");
        builder.OpenElement(68, "span");
        builder.AddAttribute(69, "class", "tax-inv-summary-value");
        builder.AddAttribute(70, CssScope);
        builder.AddContent(71, $"{CurrencySymbol}{_finalAmount:N2}");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Breaks down where a credit note's value goes: a cash refund capped by what was paid,
    /// cancellation of any amount still due on the original invoice, and any rest added to the
    /// customer's balance.
    /// </summary>
    private void RenderRefundSection(RenderTreeBuilder builder)
    {
        var originalDue = GetCnOriginalInvoiceDue();
        var adjustedToBalance = GetCnAdjustedToBalance();
        var netAdjustment = GetCnNetBalanceAdjustment();
        // Refund is capped by both the amount paid on the original and the part of the credit left
        // after cancelling the original due. Example: final 1000, due 300, paid 500 gives min(500,
        // 700) = 500; final 200 with due 300 gives max(0, -100) = 0, so nothing is refundable.
        var maxRefund = Math.Min(_originalInvoicePaidAmount, Math.Max(0m, _finalAmount - originalDue));

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "tax-inv-summary-section tax-inv-summary-payment");
        builder.AddAttribute(2, "aria-label", "Refund");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tax-inv-summary-row");
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, $"<span class=\"tax-inv-summary-label fw-semibold\" {CssScope}>Refund Amount</span>");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex align-items-center justify-content-end gap-2 tax-inv-summary-value");
        builder.AddAttribute(10, CssScope);
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "form-check form-switch m-0");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "input");
        builder.AddAttribute(15, "class", "form-check-input");
        builder.AddAttribute(16, "type", "checkbox");
        // The switch shows as on only when a positive refund is possible and the entered amount
        // already reaches the cap; with a cap of 0 it always shows off.
        builder.AddAttribute(17, "checked", _payment.Amount >= maxRefund && maxRefund > 0m);
        builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // The change value can arrive as a bool or as text, so both forms are accepted; any
            // other value counts as unchecked.
            var refundAll = e.Value is bool isChecked
                ? isChecked
                : string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            // Turning the switch on refunds the full cap and turning it off refunds nothing;
            // partial amounts are entered in the box beside it.
            _payment.Amount = refundAll ? maxRefund : 0m;
            // The document is marked fully paid when the refund covers the whole final amount,
            // e.g. final 500 with a 500 refund.
            _salesModel.IsFullyPaid = _payment.Amount >= _finalAmount;
            StateHasChanged();
        }));
        builder.AddAttribute(19, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "input-group d-flex align-items-center gap-1 input-group-sm tax-inv-received-input-group");
        builder.AddAttribute(22, CssScope);
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, CssScope);
        builder.AddContent(25, CurrencySymbol);
        builder.CloseElement();
        builder.OpenElement(26, "input");
        builder.AddAttribute(27, "type", "number");
        builder.AddAttribute(28, "min", "0");
        builder.AddAttribute(29, "step", "0.01");
        // The refund box shares OnPaymentAmountInputChanged with the invoice payment section; its
        // max attribute is the same cap that the switch uses.
        builder.AddAttribute(30, "max", maxRefund);
        builder.AddAttribute(31, "class", "form-control");
        builder.AddAttribute(32, "value", _payment.Amount);
        builder.AddAttribute(33, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaymentAmountInputChanged));
        builder.AddAttribute(34, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The "Amount to Adjust" and "Due Adjustment" rows are each shown only when their amount
        // is positive.
        if (adjustedToBalance > 0m)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tax-inv-summary-row text-muted small");
            builder.AddAttribute(37, CssScope);
            AddSummaryLabel(builder, 38, "Amount to Adjust");
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "tax-inv-summary-value");
            builder.AddAttribute(41, CssScope);
            builder.AddContent(42, $"{CurrencySymbol}{adjustedToBalance:N2}");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (originalDue > 0m)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tax-inv-summary-row text-muted small");
            builder.AddAttribute(45, CssScope);
            AddSummaryLabel(builder, 46, "Due Adjustment");
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "tax-inv-summary-value");
            builder.AddAttribute(49, CssScope);
            builder.AddContent(50, $"{CurrencySymbol}{originalDue:N2}");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "tax-inv-summary-row border-top pt-2 mt-1");
        builder.AddAttribute(53, CssScope);
        // A positive net adjustment is shown in green as "+" and "credit", a negative one in red
        // with the minus sign from N2 formatting (e.g. -150 shows as the symbol then "-150.00"),
        // and zero as "0.00 balanced".
        if (netAdjustment > 0m)
        {
            builder.AddMarkupContent(54, $"<span class=\"tax-inv-summary-label text-success fw-semibold\" {CssScope}>Net Adjustment</span>");
            builder.OpenElement(55, "strong");
            builder.AddAttribute(56, "class", "tax-inv-summary-value text-success");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, "+");
            builder.AddContent(59, $"{CurrencySymbol}{netAdjustment:N2}");
            builder.AddContent(60, " credit");
            builder.CloseElement();
        }
        else if (netAdjustment < 0m)
        {
            builder.AddMarkupContent(61, $"<span class=\"tax-inv-summary-label text-danger fw-semibold\" {CssScope}>Net Adjustment</span>");
            builder.OpenElement(62, "strong");
            builder.AddAttribute(63, "class", "tax-inv-summary-value text-danger");
            builder.AddAttribute(64, CssScope);
            builder.AddContent(65, $"{CurrencySymbol}{netAdjustment:N2}");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(66, $"<span class=\"tax-inv-summary-label fw-semibold\" {CssScope}>Net Adjustment</span>");
            builder.OpenElement(67, "strong");
            builder.AddAttribute(68, "class", "tax-inv-summary-value text-success");
            builder.AddAttribute(69, CssScope);
            builder.AddContent(70, CurrencySymbol + "0.00");
            builder.AddContent(71, " balanced");
            builder.CloseElement();
        }
        builder.CloseElement();

        // Builds one sentence about the cash and balance split, then appends the due-cancellation
        // sentence with a leading space; when no amount is positive, the info box stays empty.
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "alert alert-info py-1 px-2 mt-2 mb-0 small");
        builder.AddAttribute(74, CssScope);
        // The three branches cover cash and balance together, cash only, and balance only; these
        // messages print the ₹ sign directly rather than CurrencySymbol.
        if (_payment.Amount > 0m && adjustedToBalance > 0m)
        {
            builder.AddContent(75, $"₹{_payment.Amount:N2} refunded in cash + ₹{adjustedToBalance:N2} added to customer balance.");
        }
        else if (_payment.Amount > 0m)
        {
            builder.AddContent(76, $"₹{_payment.Amount:N2} refunded in cash. No balance adjustment.");
        }
        else if (adjustedToBalance > 0m)
        {
            builder.AddContent(77, $"No cash refund. ₹{adjustedToBalance:N2} added to customer's advance balance.");
        }
        if (originalDue > 0m)
        {
            builder.AddContent(78, $" Customer's due of ₹{originalDue:N2} on original invoice is cancelled.");
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the received-amount controls for non-credit, non-proforma documents: a fully-paid
    /// switch, an amount box, an optional advance-balance checkbox, and the resulting due.
    /// </summary>
    private void RenderPaymentSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "tax-inv-summary-section tax-inv-summary-payment");
        builder.AddAttribute(2, "aria-label", "Payment");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tax-inv-summary-row");
        builder.AddAttribute(6, CssScope);
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "tax-inv-summary-label");
        builder.AddAttribute(9, CssScope);
        builder.AddContent(10, GetPaymentLabel());
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "d-flex align-items-center justify-content-end gap-2 tax-inv-summary-value");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "form-check form-switch m-0");
        builder.AddAttribute(16, CssScope);
        builder.OpenElement(17, "input");
        builder.AddAttribute(18, "class", "form-check-input");
        builder.AddAttribute(19, "type", "checkbox");
        // When the fully-paid switch is on, the amount box below is disabled;
        // OnPaymentStatusInputChanged handles the toggle.
        builder.AddAttribute(20, "checked", _salesModel.IsFullyPaid);
        builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaymentStatusInputChanged));
        builder.AddAttribute(22, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "input-group d-flex align-center gap-1 input-group-sm tax-inv-received-input-group");
        builder.AddAttribute(25, CssScope);
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, CssScope);
        builder.AddContent(28, CurrencySymbol);
        builder.CloseElement();
        builder.OpenElement(29, "input");
        builder.AddAttribute(30, "type", "number");
        builder.AddAttribute(31, "min", "0");
        builder.AddAttribute(32, "step", "0.01");
        // The amount box is bounded by _finalAmount for the browser spinner and goes through the
        // same change handler as the refund box.
        builder.AddAttribute(33, "max", _finalAmount);
        builder.AddAttribute(34, "class", "form-control");
        builder.AddAttribute(35, "value", _payment.Amount);
        builder.AddAttribute(36, "disabled", _salesModel.IsFullyPaid);
        builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaymentAmountInputChanged));
        builder.AddAttribute(38, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The advance option appears only on tax invoices whose selected party has a positive
        // balance; the null-conditional check also covers having no party or a new party without a
        // Party object.
        if (_salesModel.SalesType == SalesTypeEnum.TaxInvoice
            && _selectedPartyOption?.Party is not null
            && _selectedPartyOption.Party.Balance > 0m)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "tax-inv-summary-row");
            builder.AddAttribute(41, CssScope);
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "form-check m-0");
            builder.AddAttribute(44, CssScope);
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "class", "form-check-input");
            builder.AddAttribute(47, "type", "checkbox");
            // The fixed id links the label to the checkbox so clicking the text toggles it; the id
            // assumes one such checkbox on the page.
            builder.AddAttribute(48, "id", "useAdvanceChk");
            builder.AddAttribute(49, "checked", _salesModel.UsePartyBalance);
            builder.AddAttribute(50, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnUsePartyBalanceInput));
            builder.AddAttribute(51, CssScope);
            builder.CloseElement();
            builder.OpenElement(52, "label");
            builder.AddAttribute(53, "class", "form-check-label");
            builder.AddAttribute(54, "for", "useAdvanceChk");
            builder.AddAttribute(55, CssScope);
            builder.AddContent(56, $"Use available advance ({CurrencySymbol}{_selectedPartyOption.Party.Balance:N2})");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "tax-inv-summary-row tax-inv-due-row");
        builder.AddAttribute(59, CssScope);
        AddSummaryLabel(builder, 60, "Due");
        builder.OpenElement(61, "strong");
        builder.AddAttribute(62, "class", "tax-inv-summary-value");
        builder.AddAttribute(63, CssScope);
        // The due figure comes from GetAdjustedDueAmount, the method that accounts for any advance
        // balance the user chose to apply.
        builder.AddContent(64, $"{CurrencySymbol}{GetAdjustedDueAmount():N2}");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
