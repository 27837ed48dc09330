/*
 * Blazor page for editing one store's settings, its document numbering sequences and its invoice
 * message templates, built in C# render-tree code with MudBlazor and the standard form inputs. On
 * start it loads the store list, picks a store from the user's storeId claim or else the first
 * listed store, and then fetches that store's settings and sequences. Every control writes
 * straight into _settingsModel or into the SequenceItemDto objects in _sequenceItems, and nothing
 * is sent until the user presses one of the two save buttons. Each button posts its own data.
 * Choosing another store reloads both sets and drops any edits not yet saved.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Settings;

/// <summary>
/// Both attributes apply. The user must be signed in and must also satisfy the
/// StoreSettingsFeature.View policy before the router renders this page at /settings.
/// </summary>
[Authorize]
[Authorize(Policy = "StoreSettingsFeature.View")]
[Route("/settings")]
public class Settings : BaseComponent
{
    /// <summary>
    /// The framework assigns injected properties before OnInitializedAsync runs; the null!
    /// initialisers only satisfy nullable analysis.
    /// </summary>
    [Inject]
    IAPIService ApiService { get; set; } = null!;
    [Inject]
    NavigationManager Navigation { get; set; } = null!;
    [Inject]
    IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Holds the editable settings of the selected store and is the EditForm model. LoadSettings
    /// replaces the whole instance. EditForm builds a fresh EditContext when its Model changes, so
    /// field state from the previous store does not carry over.
    /// </summary>
    private StoreSettingsModel _settingsModel = new();
    /// <summary>
    /// Holds the rows of the Document Sequences table. The table edits these objects in place, and
    /// SaveSequences sends the list back as it stands.
    /// </summary>
    private List<SequenceItemDto> _sequenceItems = new();
    /// <summary>
    /// Holds the store being edited. Null means nothing is loaded: LoadSettings and both save
    /// methods return early, and RenderShellContent shows the warning instead of the form.
    /// </summary>
    private Guid? _selectedStoreId;
    /// <summary>
    /// Filled by LoadStores. The selector is drawn only when there are two or more stores, and the
    /// first entry is the fallback when the user has no usable storeId claim.
    /// </summary>
    private List<GetStore> _stores = new();
    /// <summary>
    /// Holds the fixed currency choices from LoadSupportedCurrencies. The Currency select stores
    /// the Code of the chosen entry, not its symbol or name.
    /// </summary>
    private List<CurrencyInfo> _supportedCurrencies = new();
    /// <summary>
    /// Holds the active tab index set by the tab buttons: 0 shows General, 1 shows Transaction, and
    /// any other value shows Notifications.
    /// </summary>
    private int _tab = 0;
    /// <summary>
    /// Placeholders offered as insert chips and treated as recognised by GetUnknownWhatsAppTokens.
    /// The help paragraph in RenderNotificationsTab lists the same names as separate literal text,
    /// so adding or renaming a token means changing both places.
    /// </summary>
    private static readonly List<string> _knownWhatsAppTokens = new()
        {
            "{{CustomerName}}", "{{InvoiceNumber}}", "{{Amount}}", "{{Paid}}",
            "{{Due}}", "{{DueText}}", "{{StoreName}}", "{{PartyBalance}}",
            "{{PartyBalanceText}}", "{{PaymentLink}}", "{{PaymentLinkText}}"
        };

    /// <summary>
    /// RenderNotificationsTab walks this to draw one insert chip per known placeholder, in list
    /// order.
    /// </summary>
    private IEnumerable<string> GetKnownWhatsAppTokens() => _knownWhatsAppTokens;

    /// <summary>
    /// Bound to the Reset to default link. It overwrites any edited template, and the click
    /// re-renders the component, so the textarea, warning and preview show the default text.
    /// </summary>
    private void ResetWhatsAppTemplateToDefault()
    {
        _settingsModel.WhatsAppInvoiceTemplate = WhatsAppHelper.GetDefaultTemplate();
    }

    /// <summary>
    /// Appends a placeholder at the end of the template, not at the caret. A separating space is
    /// added only when the template has visible text that does not already end in a space or
    /// newline. "Hi" plus {{Amount}} gives "Hi {{Amount}}", "Hi\n" gives "Hi\n{{Amount}}", and an
    /// empty or all-whitespace template just gains the token. A blank token does nothing.
    /// </summary>
    private void InsertWhatsAppToken(string token)
    {
        if (string.IsNullOrWhiteSpace(token)) return;
        // Turns a null template into an empty string so the EndsWith checks and appends below work
        // on a string.
        _settingsModel.WhatsAppInvoiceTemplate ??= string.Empty;
        if (!string.IsNullOrWhiteSpace(_settingsModel.WhatsAppInvoiceTemplate) && !_settingsModel.WhatsAppInvoiceTemplate.EndsWith(" ") && !_settingsModel.WhatsAppInvoiceTemplate.EndsWith("\n"))
        {
            _settingsModel.WhatsAppInvoiceTemplate += " ";
        }
        _settingsModel.WhatsAppInvoiceTemplate += token;
    }

    /// <summary>
    /// Returns the placeholders written as {{...}} that are not in _knownWhatsAppTokens. Matching
    /// is case-insensitive, and duplicates collapse to their first spelling, so "{{Name}} {{name}}
    /// {{amount}}" yields only {{Name}}. A token with inner spaces, such as {{ Amount }}, is
    /// reported as unknown because the text must match exactly apart from case. A null, empty or
    /// whitespace template gives an empty list.
    /// </summary>
    private List<string> GetUnknownWhatsAppTokens(string template)
    {
        if (string.IsNullOrWhiteSpace(template)) return new List<string>();

        // The pattern needs two opening braces, one or more characters other than a closing brace,
        // then two closing braces. Unbalanced text such as {{Amount} matches nothing and so is
        // never reported.
        return System.Text.RegularExpressions.Regex.Matches(template, @"\{\{[^}]+\}\}")
            .Select(m => m.Value)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList()
            .Where(m => !_knownWhatsAppTokens.Contains(m, StringComparer.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Runs the template through WhatsAppHelper.BuildInvoiceMessage with fixed sample data, so the
    /// live preview shows real substitutions. A null template falls back to the default template.
    /// Paid is derived as 1250 - 250 = 1000. The balance of -500 is labelled "Due" because it is
    /// negative; a zero or positive sample balance would be labelled "Advance". The currency symbol
    /// comes from the base component.
    /// </summary>
    private string BuildWhatsAppTemplatePreview(string? template)
    {
        var sampleCustomer = "Sample Customer";
        var sampleInvoice = "INV-00001";
        var sampleAmount = 1250m;
        var sampleDue = 250m;
        var sampleStore = "Sample Store";
        var sampleBalance = -500m;
        var samplePaymentLink = "https://pay.example.com/INV-00001";

        return WhatsAppHelper.BuildInvoiceMessage(
            template ?? WhatsAppHelper.GetDefaultTemplate(),
            sampleCustomer,
            sampleInvoice,
            sampleAmount,
            sampleAmount - sampleDue,
            sampleStore,
            CurrencySymbol,
            sampleBalance,
            sampleBalance < 0 ? "Due" : "Advance",
            samplePaymentLink,
            null);
    }

    /// <summary>
    /// The order of calls matters. Stores must be loaded before LoadCurrentStoreId so that its
    /// fallback to the first store has data. Settings are fetched only once a store id is known.
    /// When no store resolves, the page shows the no-store warning once it is not busy.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadStores();
        LoadSupportedCurrencies();
        await LoadCurrentStoreId();
        if (_selectedStoreId.HasValue)
        {
            await LoadSettings();
        }
    }

    private async Task LoadCurrentStoreId()
    {
        // Reads the current user from AuthStateTask to look up the storeId claim.
        var authState = await AuthStateTask;
        var user = authState.User;

        // A storeId claim that parses as a Guid takes priority and ends the method. A missing or
        // malformed claim, or a user who is not signed in, falls through to the first loaded
        // store. If no stores were loaded either, the id stays null.
        if (user?.Identity?.IsAuthenticated == true)
        {
            var storeIdClaim = user.FindFirst("storeId")?.Value;
            if (!string.IsNullOrWhiteSpace(storeIdClaim) && Guid.TryParse(storeIdClaim, out var storeId))
            {
                _selectedStoreId = storeId;
                return;
            }
        }

        if (!_selectedStoreId.HasValue && _stores.Any())
        {
            _selectedStoreId = _stores.First().Id;
        }
    }

    private async Task LoadStores()
    {
        // Asks for page 1 with a size of 100, and only that page is used. If the call fails or
        // returns no items, _stores keeps its previous value, which on start-up is the empty list.
        var response = await ApiService.GetAsync<ResponseModel<PagedResult<List<GetStore>>>>("api/store/ViewStoreList?page=1&size=100");
        if (response?.IsSuccess == true)
        {
            if (response.Data?.Items != null)
            {
                _stores = response.Data.Items;
            }
        }
    }

    /// <summary>
    /// Builds the fixed set of six currencies offered in the General tab. It is synchronous and
    /// makes no request, which is why OnInitializedAsync does not await it.
    /// </summary>
    private void LoadSupportedCurrencies()
    {
        _supportedCurrencies = new List<CurrencyInfo>
        {
            new() { Code = "INR", Symbol = "₹", Name = "Indian Rupee" },
            new() { Code = "USD", Symbol = "$", Name = "US Dollar" },
            new() { Code = "EUR", Symbol = "€", Name = "Euro" },
            new() { Code = "GBP", Symbol = "£", Name = "British Pound" },
            new() { Code = "AED", Symbol = "د.إ", Name = "UAE Dirham" },
            new() { Code = "SAR", Symbol = "﷼", Name = "Saudi Riyal" }
        };
    }

    /// <summary>
    /// Handles changes from the store selector. A Guid selects a store and reloads its settings and
    /// sequences, discarding unsaved edits for the previous store. Null clears the selection, which
    /// hides the form.
    /// </summary>
    private async Task OnStoreChanged(Guid? storeId)
    {
        _selectedStoreId = storeId;
        if (_selectedStoreId.HasValue)
        {
            await LoadSettings();
        }
    }

    /// <summary>
    /// The select posts its value as a string. The placeholder option has an empty value, which
    /// fails Guid.TryParse and so clears the selection.
    /// </summary>
    private async Task OnStoreSelectChanged(ChangeEventArgs e)
    {
        var val = e.Value?.ToString();
        if (Guid.TryParse(val, out var guid))
            await OnStoreChanged(guid);
        else
            await OnStoreChanged(null);
    }

    /// <summary>
    /// The two requests run one after the other inside a single busy scope. Both fields are cleared
    /// first. If the settings call fails or returns no data, the store selection is cleared; a
    /// failed sequence call leaves the list empty.
    /// </summary>
    private async Task LoadSettings()
    {
        // Guards the .Value reads below so the method can be called without a selection.
        if (!_selectedStoreId.HasValue) return;

        await RunBusy(async () =>
        {
            // Both fields are reset before the request, so a failed load cannot leave the previous
            // store's values on screen under the new selection.
            _settingsModel = new();
            _sequenceItems = new();

            var response = await ApiService.GetAsync<ResponseModel<StoreSettingsResponse>>(
                $"api/storesettings/ViewStoreSettings/{_selectedStoreId.Value}");

            // StoreSettingsConverter.ToModel turns the server's settings payload into the flat
            // model bound by the form; SaveSettings uses ToDictionary to convert the other way.
            if (response?.IsSuccess == true && response.Data != null)
            {
                _settingsModel = StoreSettingsConverter.ToModel(response.Data.Settings);
            }
            else
            {
                // Clearing the id hides the form and skips the sequence request. Once IsBusy is
                // false, the no-store warning appears.
                _selectedStoreId = null;
                return;
            }

            // This request is made only after the settings load succeeds. The failure branch
            // returned early, so _selectedStoreId still has a value here.
            var sequenceResponse = await ApiService.GetAsync<ResponseModel<SequenceListResponse>>(
                $"api/sequence/ViewSequences/{_selectedStoreId.Value}?fresh=true");

            if (sequenceResponse?.IsSuccess == true)
            {
                if (sequenceResponse.Data?.Items != null)
                {
                    _sequenceItems = sequenceResponse.Data.Items;
                }
            }
        });
    }

    /// <summary>
    /// Saves the Document Sequences table separately from Save All Settings. It sends every row
    /// with the prefix and next number the user typed. On success it fetches the list again, so the
    /// Preview column, which is not recomputed while editing, shows the server's values. If that
    /// reload fails, the edited rows stay on screen.
    /// </summary>
    private async Task SaveSequences()
    {
        if (!_selectedStoreId.HasValue) return;

        await RunBusy(async () =>
        {
            // The null fallback sends an empty item list rather than a null one.
            var request = new UpdateSequencesRequest
            {
                StoreId = _selectedStoreId.Value,
                Items = _sequenceItems ?? new List<SequenceItemDto>()
            };

            var response = await ApiService.PutAsync<ResponseModel<object>>("api/sequence/UpdateSequences", request);

            if (response?.IsSuccess == true)
            {
                ShowSuccess("Sequence details saved successfully");
                var reload = await ApiService.GetAsync<ResponseModel<SequenceListResponse>>(
                    $"api/sequence/ViewSequences/{_selectedStoreId.Value}?fresh=true");
                if (reload?.IsSuccess == true)
                {
                    if (reload.Data?.Items != null)
                    {
                        _sequenceItems = reload.Data.Items;
                    }
                }
            }
            else
            {
                // Shows the server's message when there is one, otherwise a fixed text. The edited
                // rows stay on screen so the user can try again.
                ShowError(response?.Message ?? "Failed to save sequence details");
            }
        });
    }

    /// <summary>
    /// Runs from the EditForm's OnValidSubmit, so data-annotation validation on _settingsModel has
    /// already passed. With online collection on, the provider, key id, key secret and webhook
    /// secret are checked in that order. Only the first blank one is reported, and nothing is sent
    /// until all four are filled. Sequences are not part of this save.
    /// </summary>
    private async Task SaveSettings()
    {
        if (!_selectedStoreId.HasValue) return;

        // Validate payment gateway settings if online collection is enabled
        if (_settingsModel.CollectPaymentOnline)
        {
            if (string.IsNullOrWhiteSpace(_settingsModel.PaymentProvider))
            {
                ShowError("Please select a payment provider");
                return;
            }
            if (string.IsNullOrWhiteSpace(_settingsModel.PaymentGatewayKeyId))
            {
                ShowError("Payment Gateway Key ID is required when online payment collection is enabled");
                return;
            }
            if (string.IsNullOrWhiteSpace(_settingsModel.PaymentGatewayKeySecret))
            {
                ShowError("Payment Gateway Key Secret is required when online payment collection is enabled");
                return;
            }
            if (string.IsNullOrWhiteSpace(_settingsModel.PaymentGatewayWebhookSecret))
            {
                ShowError("Payment Gateway Webhook Secret is required when online payment collection is enabled");
                return;
            }
        }

        await RunBusy(async () =>
        {
            // StoreSettingsConverter.ToDictionary flattens the model into a key-value map, which
            // goes to the server in one bulk request for the selected store.
            var settings = StoreSettingsConverter.ToDictionary(_settingsModel);
            var request = new BulkUpdateStoreSettingsRequest
            {
                StoreId = _selectedStoreId.Value,
                Settings = settings
            };

            var response = await ApiService.PutAsync<ResponseModel<object>>("api/storesettings/BulkUpdateSettings", request);

            if (response?.IsSuccess == true)
            {
                // The longer success message appears only when online collection is switched on at
                // the time of saving.
                ShowSuccess(_settingsModel.CollectPaymentOnline ? "Settings saved successfully. Payment gateway is now active." : "Settings saved successfully");
            }
            else
            {
                ShowError(response?.Message ?? "Failed to save settings");
            }
        });
    }

    private void Cancel()
    {
        // Goes to the root page without a full reload. Unsaved edits are discarded, because
        // nothing is stored until a save request succeeds.
        Navigation.NavigateTo("/", false);
    }

    /// <summary>
    /// Called from the online-payment checkbox. Switching it on with no provider set picks the
    /// first provider in the list, which is the only one not disabled in the provider select.
    /// Switching it off leaves the provider and credential values in the model as they are.
    /// </summary>
    private void OnCollectPaymentOnlineChanged(bool value)
    {
        _settingsModel.CollectPaymentOnline = value;
        if (value && string.IsNullOrEmpty(_settingsModel.PaymentProvider))
        {
            _settingsModel.PaymentProvider = "Razorpay";
        }
    }

    /// <summary>
    /// Maps the provider name to help text for the Key ID field. Matching is exact and
    /// case-sensitive, and any other value, including null, gets the generic text.
    /// </summary>
    private string GetKeyIdTooltip()
    {
        return _settingsModel.PaymentProvider switch
        {
            "Razorpay" => "Get from Razorpay Dashboard → Settings → API Keys. Format: rzp_test_xxxxx (test) or rzp_live_xxxxx (live)",
            "Stripe" => "Get from Stripe Dashboard → Developers → API Keys. Format: pk_test_xxxxx (test) or pk_live_xxxxx (live)",
            "PhonePe" => "Get from PhonePe Merchant Dashboard → API Credentials",
            _ => "Get API Key ID from your payment gateway dashboard"
        };
    }

    /// <summary>
    /// Opens the chosen provider's dashboard with a forced load, which leaves this app for an
    /// external page, so unsaved form edits are lost. Any unrecognised provider maps to "#", and
    /// the method then does nothing.
    /// </summary>
    private void OpenPaymentGatewayDashboard()
    {
        var url = _settingsModel.PaymentProvider switch
        {
            "Razorpay" => "https://dashboard.razorpay.com/",
            "Stripe" => "https://dashboard.stripe.com/",
            "PhonePe" => "https://business.phonepe.com/",
            _ => "#"
        };

        if (url != "#")
        {
            Navigation.NavigateTo(url, true);
        }
    }

    /// <summary>
    /// Root render: the page title, then a full-width grid cell holding a paper whose content comes
    /// from RenderShellContent. The numeric arguments are fixed sequence numbers that the renderer
    /// uses to match frames between renders, so each call site must keep the same number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Settings")));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(3);
        builder.AddAttribute(4, "Spacing", 1);
        builder.AddAttribute(5, "Class", "settings-page-shell");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(7);
            grid.AddAttribute(8, "xs", 12);
            grid.AddAttribute(9, "md", 12);
            grid.AddAttribute(10, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(11);
                item.AddAttribute(12, "Elevation", 0);
                item.AddAttribute(13, "Class", "pa-2 pa-md-3 border bg-light settings-shell");
                item.AddAttribute(14, "ChildContent", (RenderFragment)RenderShellContent);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Chooses what the page body shows. A progress bar appears while IsBusy is true, and a store
    /// dropdown appears when there is more than one store. After that comes either the settings
    /// form for the selected store or, when no store is selected and nothing is running, a warning.
    /// The warning is held back while busy so that it does not flash during loading.
    /// </summary>
    private void RenderShellContent(RenderTreeBuilder builder)
    {
        if (IsBusy)
        {
            builder.OpenComponent<MudProgressLinear>(0);
            builder.AddAttribute(1, "Color", Color.Primary);
            builder.AddAttribute(2, "Indeterminate", true);
            builder.AddAttribute(3, "Class", "my-2");
            builder.CloseComponent();
        }

        // With zero or one store there is nothing to choose, so the selector is left out and the
        // store comes from the claim or from the single loaded store.
        if (_stores != null && _stores.Count > 1)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "mb-3");
            builder.AddMarkupContent(6, "<label class=\"form-label form-label-sm\">Select Store</label>");
            builder.OpenElement(7, "select");
            builder.AddAttribute(8, "class", "form-select form-select-sm");
            // The select's value follows _selectedStoreId, and null maps to the empty placeholder
            // option.
            builder.AddAttribute(9, "value", _selectedStoreId?.ToString() ?? string.Empty);
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnStoreSelectChanged));
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", string.Empty);
            builder.AddContent(13, "-- Select Store --");
            builder.CloseElement();
            // The option frames reuse the same sequence numbers on every pass of the loop, which
            // is how the renderer expects repeated content to be emitted.
            foreach (var store in _stores)
            {
                builder.OpenElement(14, "option");
                builder.AddAttribute(15, "value", store.Id);
                builder.AddContent(16, store.StoreName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_selectedStoreId.HasValue)
        {
            // EditForm handles submit and validation. Its child content ignores the EditContext
            // argument, because each input binds to _settingsModel through its own
            // ValueExpression.
            builder.OpenComponent<EditForm>(17);
            builder.AddAttribute(18, "Model", _settingsModel);
            builder.AddAttribute(19, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveSettings));
            builder.AddAttribute(20, "Class", "settings-edit-form");
            builder.AddAttribute(21, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
            // Returning here keeps the no-store warning from being added while a store is
            // selected.
            return;
        }

        if (!IsBusy)
        {
            builder.OpenComponent<MudAlert>(22);
            builder.AddAttribute(23, "Severity", Severity.Warning);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(alert => alert.AddContent(25, "No store selected. Please select a store to configure settings.")));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds the form body: validators, the three tab buttons, the fields of the active tab only,
    /// and the Cancel and Save buttons. Each tab sits in its own region, so switching tabs replaces
    /// one subtree. Fields on hidden tabs are not rendered, but their values stay in _settingsModel
    /// and are still saved.
    /// </summary>
    private void RenderFormContent(RenderTreeBuilder builder)
    {
        // DataAnnotationsValidator applies the attributes on the model type to the EditContext,
        // and ValidationSummary lists any messages. A failure there stops OnValidSubmit, so
        // SaveSettings does not run.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "btn-group btn-group-sm mb-3");
        builder.AddAttribute(4, "role", "group");
        RenderTabButton(builder, 5, 0, "General");
        RenderTabButton(builder, 6, 1, "Transaction");
        RenderTabButton(builder, 7, 2, "Notifications");
        builder.CloseElement();

        if (_tab == 0)
        {
            builder.OpenRegion(8);
            RenderGeneralTab(builder);
            builder.CloseRegion();
        }
        else if (_tab == 1)
        {
            builder.OpenRegion(9);
            RenderTransactionTab(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(10);
            RenderNotificationsTab(builder);
            builder.CloseRegion();
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "d-flex justify-content-end gap-2 mt-4");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "btn btn-outline-secondary btn-sm");
        // The Cancel button has type button, so clicking it does not submit the form.
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(17, "Cancel");
        builder.CloseElement();
        // This submit button triggers EditForm validation and then SaveSettings. It is disabled
        // and shows a spinner while IsBusy is true.
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "submit");
        builder.AddAttribute(20, "class", "btn btn-primary btn-sm");
        builder.AddAttribute(21, "disabled", IsBusy);
        if (IsBusy)
        {
            builder.AddMarkupContent(22, "<span class=\"spinner-border spinner-border-sm me-1\" role=\"status\" aria-hidden=\"true\"></span><span>Saving...</span>");
        }
        else
        {
            builder.AddMarkupContent(23, "<span>Save All Settings</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one tab button. The region gives the helper its own sequence-number space, so the
    /// inner numbers 0 to 4 can repeat across the three calls. The click lambda captures the tab
    /// value of this call, and because the callback targets this component, a click re-renders it
    /// with the new tab.
    /// </summary>
    private void RenderTabButton(RenderTreeBuilder builder, int sequence, int tab, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "btn " + (_tab == tab ? "btn-primary" : "btn-outline-secondary"));
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _tab = tab));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// General tab: the inventory and sales switches, the currency dropdown and the default tax
    /// rate.
    /// </summary>
    private void RenderGeneralTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12");
        builder.AddMarkupContent(4, "<h6 class=\"fw-medium mb-2\">Inventory</h6>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "row g-2");
        RenderSwitch(builder, 7, "enableInventory", "Enable Inventory Tracking", _settingsModel.EnableInventoryTracking, value => _settingsModel.EnableInventoryTracking = value);
        RenderSwitch(builder, 8, "allowNegStock", "Allow Negative Stock", _settingsModel.AllowNegativeStock, value => _settingsModel.AllowNegativeStock = value);
        // The hint argument adds explanatory text under this one switch; the other switches pass
        // none.
        RenderSwitch(builder, 9, "batchExpiry", "Enable Batch & Expiry Tracking", _settingsModel.EnableBatchExpiryTracking, value => _settingsModel.EnableBatchExpiryTracking = value,
            hint: "On = new items start with batch & expiry tracking (medicines). Off = no batch fields unless you switch it on for a particular item.");
        RenderSwitch(builder, 10, "barcodeScanning", "Enable Barcode Scanning", _settingsModel.EnableBarcodeScanning, value => _settingsModel.EnableBarcodeScanning = value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col-12");
        builder.AddMarkupContent(13, "<h6 class=\"fw-medium mb-2\">Sales &amp; Pricing</h6>");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "row g-2");
        RenderSwitch(builder, 16, "custCredit", "Enable Customer Credit", _settingsModel.EnableCustomerCredit, value => _settingsModel.EnableCustomerCredit = value);
        RenderSwitch(builder, 17, "dispPurchPrice", "Display Purchase Price of Items", _settingsModel.DisplayPurchasePriceOfItems, value => _settingsModel.DisplayPurchasePriceOfItems = value);
        RenderSwitch(builder, 18, "last5Sale", "Show Last 5 Sale Prices of Items", _settingsModel.ShowLast5SalePriceOfItems, value => _settingsModel.ShowLast5SalePriceOfItems = value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "col-12");
        builder.AddMarkupContent(21, "<h6 class=\"fw-medium mb-2\">Currency &amp; Tax</h6>");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "row g-2");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "col-12 col-md-6");
        builder.AddMarkupContent(26, "<label class=\"form-label form-label-sm\">Currency</label>");
        builder.OpenElement(27, "select");
        builder.AddAttribute(28, "class", "form-select form-select-sm");
        // Currency uses a plain select bound by hand. FormatValue writes the current code,
        // CreateBinder converts the change event back to a string and stores it, and
        // SetUpdatesAttributeName tells the renderer that the browser updates value, so its diff
        // stays in step.
        builder.AddAttribute(29, "value", BindConverter.FormatValue(_settingsModel.Currency));
        builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _settingsModel.Currency = value, _settingsModel.Currency));
        builder.SetUpdatesAttributeName("value");
        foreach (var currency in _supportedCurrencies)
        {
            builder.OpenElement(31, "option");
            builder.AddAttribute(32, "value", currency.Code);
            builder.AddContent(33, $"{currency.Symbol} {currency.Name} ({currency.Code})");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "col-12 col-md-6");
        builder.AddMarkupContent(36, "<label class=\"form-label form-label-sm\">Default Tax Rate (%)</label>");
        // InputNumber needs Value, ValueChanged and ValueExpression together, and the expression
        // names the model field for validation. min and max reach the input element only as
        // attributes; this code does not clamp DefaultTaxRate.
        builder.OpenComponent<InputNumber<decimal>>(37);
        builder.AddAttribute(38, "class", "form-control form-control-sm");
        builder.AddAttribute(39, "min", "0");
        builder.AddAttribute(40, "max", "100");
        builder.AddAttribute(41, "Value", _settingsModel.DefaultTaxRate);
        builder.AddAttribute(42, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal value) => _settingsModel.DefaultTaxRate = value));
        builder.AddAttribute(43, "ValueExpression", (Expression<Func<decimal>>)(() => _settingsModel.DefaultTaxRate));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Transaction tab: behaviour switches, optional rounding options, billing type and invoice
    /// appearance, followed by the sequence table and the online payment section, each in its own
    /// region.
    /// </summary>
    private void RenderTransactionTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12");
        builder.AddMarkupContent(4, "<h6 class=\"fw-medium mb-2\">Transaction Behaviour</h6>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "row g-2");
        RenderSwitch(builder, 7, "invBillNo", "Invoice / Bill No.", _settingsModel.InvoiceBillNo, value => _settingsModel.InvoiceBillNo = value);
        RenderSwitch(builder, 8, "incExcTax", "Inclusive / Exclusive Tax on Rate", _settingsModel.InclusiveExclusiveTaxOnRate, value => _settingsModel.InclusiveExclusiveTaxOnRate = value);
        RenderSwitch(builder, 9, "txnTax", "Transaction-wise Tax", _settingsModel.TransactionWiseTax, value => _settingsModel.TransactionWiseTax = value);
        RenderSwitch(builder, 10, "txnDisc", "Transaction-wise Discount", _settingsModel.TransactionWiseDiscount, value => _settingsModel.TransactionWiseDiscount = value);
        RenderSwitch(builder, 11, "roundOff", "Round Off Total", _settingsModel.RoundOffTotal, value => _settingsModel.RoundOffTotal = value);
        // The Nearest and To dropdowns appear only while rounding is on. Turning rounding off
        // hides them but leaves their values in the model.
        if (_settingsModel.RoundOffTotal)
        {
            RenderOptionSelect(builder, 12, "Nearest", _settingsModel.RoundOffNearest, value => _settingsModel.RoundOffNearest = value, "Nearest", "Up", "Down");
            RenderOptionSelect(builder, 13, "To", _settingsModel.RoundOffTo, value => _settingsModel.RoundOffTo = value, "1", "5", "10");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-12");
        builder.AddMarkupContent(16, "<h6 class=\"fw-medium mb-2\">Billing Type</h6>");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "d-flex gap-3");
        // Billing type is a pair of radios. Each one writes its fixed string, so the model holds
        // "LiteSale" or "FullSale".
        RenderBillingTypeOption(builder, 19, "liteSale", "LiteSale", "Lite Sale");
        RenderBillingTypeOption(builder, 20, "fullSale", "FullSale", "Full Sale");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "col-12");
        builder.AddMarkupContent(23, "<h6 class=\"fw-medium mb-2\">Invoice Appearance</h6>");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "row g-2");
        RenderSwitch(builder, 26, "taxBreakdown", "Include Tax Breakdown", _settingsModel.IncludeTaxBreakdown, value => _settingsModel.IncludeTaxBreakdown = value);
        RenderSwitch(builder, 27, "bankOnInv", "Show Bank Details on Invoice", _settingsModel.ShowBankDetailsOnInvoice, value => _settingsModel.ShowBankDetailsOnInvoice = value);
        RenderSwitch(builder, 28, "contactOnInv", "Show Contact No. on Invoice", _settingsModel.ShowContactNoOnInvoice, value => _settingsModel.ShowContactNoOnInvoice = value);
        RenderSwitch(builder, 29, "gstinOnInv", "Show GSTIN on Invoice", _settingsModel.ShowGSTINOnInvoice, value => _settingsModel.ShowGSTINOnInvoice = value);
        RenderSwitch(builder, 30, "statusSeal", "Show PAID / CANCELLED seal on Invoice", _settingsModel.ShowStatusSeal, value => _settingsModel.ShowStatusSeal = value);
        // The row count is passed as text and forwarded as the HTML rows attribute, so this area
        // gets 3 rows and the footer area 2.
        RenderTextArea(builder, 31, "Default Payment Terms", "3", _settingsModel.DefaultPaymentTerms, value => _settingsModel.DefaultPaymentTerms = value, () => _settingsModel.DefaultPaymentTerms);
        RenderTextArea(builder, 32, "Invoice Footer Text", "2", _settingsModel.InvoiceFooterText, value => _settingsModel.InvoiceFooterText = value, () => _settingsModel.InvoiceFooterText);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenRegion(33);
        RenderSequenceSection(builder);
        builder.CloseRegion();

        builder.OpenRegion(34);
        RenderOnlinePaymentSection(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the Document Sequences table. Each row binds its prefix and next number directly onto
    /// its SequenceItemDto, so edits live in _sequenceItems until Save Sequence Details calls
    /// SaveSequences. Type and Preview are read-only, and Preview keeps the server value until the
    /// reload that follows a save.
    /// </summary>
    private void RenderSequenceSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");
        builder.AddMarkupContent(2, "<h6 class=\"fw-medium mb-2\">Document Sequences</h6>");
        builder.AddMarkupContent(3, "<p class=\"text-muted\" style=\"font-size:0.8rem;\">Configure document prefixes and next numbers for the selected store.</p>");

        builder.OpenComponent<MudTable<SequenceItemDto>>(4);
        builder.AddAttribute(5, "Items", _sequenceItems);
        builder.AddAttribute(6, "Dense", true);
        builder.AddAttribute(7, "Hover", true);
        builder.AddAttribute(8, "Bordered", true);
        builder.AddAttribute(9, "HeaderContent", (RenderFragment)(header =>
        {
            RenderHeaderCell(header, 0, "Type");
            RenderHeaderCell(header, 1, "Prefix");
            RenderHeaderCell(header, 2, "Next");
            RenderHeaderCell(header, 3, "Preview");
        }));
        // RowTemplate runs once per item. The outer lambda receives the row's SequenceItemDto and
        // the inner one renders its cells, so each ValueChanged closure writes to that row's own
        // object.
        builder.AddAttribute(10, "RowTemplate", (RenderFragment<SequenceItemDto>)(sequenceItem => row =>
        {
            row.OpenComponent<MudTd>(0);
            row.AddAttribute(1, "DataLabel", "Type");
            row.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(3, sequenceItem.SequenceType)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(4);
            row.AddAttribute(5, "DataLabel", "Prefix");
            row.AddAttribute(6, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTextField<string>>(7);
                cell.AddAttribute(8, "Variant", Variant.Outlined);
                cell.AddAttribute(9, "Margin", Margin.None);
                cell.AddAttribute(10, "Value", sequenceItem.Prefix);
                cell.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => sequenceItem.Prefix = value));
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(12);
            row.AddAttribute(13, "DataLabel", "Next");
            row.AddAttribute(14, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudNumericField<int>>(15);
                // Min 1 limits the values the numeric field accepts for the next number. The
                // prefix field has no limit here.
                cell.AddAttribute(16, "Min", 1);
                cell.AddAttribute(17, "Variant", Variant.Outlined);
                cell.AddAttribute(18, "Margin", Margin.None);
                cell.AddAttribute(19, "Value", sequenceItem.NextNumber);
                cell.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => sequenceItem.NextNumber = value));
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(21);
            row.AddAttribute(22, "DataLabel", "Preview");
            row.AddAttribute(23, "ChildContent", (RenderFragment)(cell => cell.AddContent(24, sequenceItem.Preview)));
            row.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "d-flex justify-content-end mt-2");
        builder.OpenComponent<MudButton>(13);
        builder.AddAttribute(14, "Variant", Variant.Filled);
        builder.AddAttribute(15, "Color", Color.Primary);
        builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSequences));
        // Disabled while IsBusy is true, so a sequence save is not started while the page reports
        // it is busy.
        builder.AddAttribute(17, "Disabled", IsBusy);
        builder.AddAttribute(18, "Size", Size.Small);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(button => button.AddContent(20, "Save Sequence Details")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Online payment section: an on/off switch and, when it is on, a provider select, a test-mode
    /// switch, three credential inputs, webhook instructions and a dashboard button. The four
    /// values that SaveSettings requires are entered here.
    /// </summary>
    private void RenderOnlinePaymentSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");
        builder.AddMarkupContent(2, "<h6 class=\"fw-medium mb-2\">Online Payment Collection</h6>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row g-2");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-12");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "form-check form-switch");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "class", "form-check-input");
        builder.AddAttribute(11, "type", "checkbox");
        builder.AddAttribute(12, "checked", _settingsModel.CollectPaymentOnline);
        // A checkbox change event carries a bool in Value. It is cast and passed to
        // OnCollectPaymentOnlineChanged, so a default provider is applied when the switch is
        // turned on.
        builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnCollectPaymentOnlineChanged((bool)e.Value!)));
        builder.AddAttribute(14, "id", "collectOnline");
        builder.CloseElement();
        builder.AddMarkupContent(15, "<label class=\"form-check-label\" for=\"collectOnline\">Enable Online Payment Collection</label>");
        builder.CloseElement();
        builder.AddMarkupContent(16, "<small class=\"text-muted\">Generate payment links for invoices that customers can pay via UPI, Cards, Net Banking, etc.</small>");
        builder.CloseElement();

        if (_settingsModel.CollectPaymentOnline)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col-12");
            builder.OpenComponent<MudAlert>(19);
            builder.AddAttribute(20, "Severity", Severity.Info);
            builder.AddAttribute(21, "Dense", true);
            builder.AddAttribute(22, "Class", "my-2");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(alert => alert.AddContent(24, "Configure your payment gateway credentials below. Money goes directly to your payment gateway account.")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col-12 col-md-6");
            // The select lists three providers. All but the first are disabled and tagged Coming
            // Soon, so only the first can be picked.
            builder.OpenComponent<MudSelect<string>>(27);
            builder.AddAttribute(28, "Label", "Payment Provider");
            builder.AddAttribute(29, "Variant", Variant.Outlined);
            builder.AddAttribute(30, "Margin", Margin.None);
            builder.AddAttribute(31, "Required", true);
            builder.AddAttribute(32, "RequiredError", "Payment provider is required");
            builder.AddAttribute(33, "Value", _settingsModel.PaymentProvider);
            builder.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _settingsModel.PaymentProvider = value));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(select =>
            {
                RenderProviderItem(select, 0, "Razorpay", false, ("India", Color.Success));
                RenderProviderItem(select, 1, "Stripe", true, ("Global", Color.Info), ("Coming Soon", Color.Warning));
                RenderProviderItem(select, 2, "PhonePe", true, ("India", Color.Success), ("Coming Soon", Color.Warning));
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // A different wrapper class adds top margin. Test mode also switches the Key ID
            // placeholder between the test and live prefixes.
            RenderSwitch(builder, 36, "pgTestMode", "Test Mode", _settingsModel.PaymentGatewayTestMode, value => _settingsModel.PaymentGatewayTestMode = value, "form-check form-switch mt-2");

            RenderTextInput(builder, 37, "Key ID", null, _settingsModel.PaymentGatewayTestMode ? "rzp_test_xxxxx" : "rzp_live_xxxxx",
                _settingsModel.PaymentGatewayKeyId, value => _settingsModel.PaymentGatewayKeyId = value, () => _settingsModel.PaymentGatewayKeyId);
            // Both secret fields use the password input type, so typed values are masked on
            // screen.
            RenderTextInput(builder, 38, "Key Secret", "password", "Your secret key",
                _settingsModel.PaymentGatewayKeySecret, value => _settingsModel.PaymentGatewayKeySecret = value, () => _settingsModel.PaymentGatewayKeySecret);
            RenderTextInput(builder, 39, "Webhook Secret", "password", "whsec_xxxxx",
                _settingsModel.PaymentGatewayWebhookSecret, value => _settingsModel.PaymentGatewayWebhookSecret = value, () => _settingsModel.PaymentGatewayWebhookSecret);

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "col-12");
            builder.OpenComponent<MudAlert>(42);
            builder.AddAttribute(43, "Severity", Severity.Warning);
            builder.AddAttribute(44, "Dense", true);
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddMarkupContent(0, "<strong>Important:</strong> Setup webhook in your payment gateway dashboard:");
                alert.OpenElement(1, "ul");
                alert.AddAttribute(2, "class", "my-2");
                alert.OpenElement(3, "li");
                alert.AddContent(4, "Webhook URL: ");
                alert.OpenElement(5, "code");
                // The webhook address shown is fixed text followed by the provider name in lower
                // case.
                alert.AddContent(6, "https://yourdomain.com/api/paymentgateway/webhook/");
                alert.AddContent(7, _settingsModel.PaymentProvider.ToLower());
                alert.CloseElement();
                alert.CloseElement();
                alert.AddMarkupContent(8, "<li>Events: payment_link.paid, payment_link.cancelled, payment_link.expired</li>");
                alert.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "col-12");
            builder.OpenComponent<MudButton>(48);
            builder.AddAttribute(49, "Variant", Variant.Outlined);
            builder.AddAttribute(50, "Color", Color.Primary);
            builder.AddAttribute(51, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>");
            builder.AddAttribute(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPaymentGatewayDashboard));
            builder.AddAttribute(53, "Size", Size.Small);
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(button => button.AddContent(55, $"Open {_settingsModel.PaymentProvider} Dashboard")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Notifications tab: the WhatsApp number, the WhatsApp invoice template with insert chips, a
    /// reset link, a warning for unknown placeholders, a live preview, and then the SMS template.
    /// </summary>
    private void RenderNotificationsTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row g-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-12");
        builder.AddMarkupContent(4, "<h6 class=\"fw-medium mb-2\">WhatsApp</h6>");
        builder.OpenComponent<MudAlert>(5);
        builder.AddAttribute(6, "Severity", Severity.Info);
        builder.AddAttribute(7, "Dense", true);
        builder.AddAttribute(8, "Class", "mb-3");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(alert => alert.AddContent(10, "Configure your WhatsApp Business number to send invoices via WhatsApp Web/App using wa.me links. No API integration required.")));
        builder.CloseComponent();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row g-2");
        RenderTextInput(builder, 13, "WhatsApp Business Number", null, "+919876543210",
            _settingsModel.StoreWhatsAppNumber, value => _settingsModel.StoreWhatsAppNumber = value, () => _settingsModel.StoreWhatsAppNumber,
            "Include country code (e.g., +91 for India)");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-12");
        builder.AddMarkupContent(16, "<h6 class=\"fw-medium mb-2\">Message Templates</h6>");
        builder.AddMarkupContent(17, "<p class=\"text-muted\" style=\"font-size:0.8rem;\">Use placeholders: {{CustomerName}}, {{InvoiceNumber}}, {{Amount}}, {{Paid}}, {{Due}}, {{DueText}}, {{StoreName}}, {{PartyBalance}}, {{PartyBalanceText}}, {{PaymentLink}}, {{PaymentLinkText}}</p>");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "row g-2");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-12");
        builder.AddMarkupContent(22, "<label class=\"form-label form-label-sm\">WhatsApp Invoice Message Template</label>");
        builder.OpenComponent<MudTextField<string>>(23);
        builder.AddAttribute(24, "Variant", Variant.Outlined);
        builder.AddAttribute(25, "Margin", Margin.None);
        builder.AddAttribute(26, "Lines", 8);
        // Immediate pushes each keystroke into the model, so the unknown-placeholder warning and
        // the live preview below update while the user types.
        builder.AddAttribute(27, "Immediate", true);
        builder.AddAttribute(28, "HelperText", "This template will be used when sending invoices via WhatsApp");
        builder.AddAttribute(29, "Value", _settingsModel.WhatsAppInvoiceTemplate);
        builder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _settingsModel.WhatsAppInvoiceTemplate = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "col-12");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "d-flex justify-content-between align-items-center mt-1 mb-1");
        builder.AddMarkupContent(35, "<small class=\"text-muted\">Tip: Use the chips below to insert placeholders.</small>");
        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "type", "button");
        builder.AddAttribute(38, "class", "btn btn-link btn-sm p-0");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetWhatsAppTemplateToDefault));
        builder.AddContent(40, "Reset to default");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "d-flex flex-wrap gap-1");
        // Draws one chip per known token. The loop variable is captured per pass, so each chip
        // inserts its own token.
        foreach (var token in GetKnownWhatsAppTokens())
        {
            builder.OpenComponent<MudChip<string>>(43);
            builder.AddAttribute(44, "Size", Size.Small);
            builder.AddAttribute(45, "Variant", Variant.Outlined);
            builder.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsertWhatsAppToken(token)));
            builder.AddAttribute(47, "Style", "cursor:pointer;");
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(chip => chip.AddContent(49, token)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Recomputed on every render of this tab. The warning appears only when at least one
        // unrecognised placeholder is present.
        var unknown = GetUnknownWhatsAppTokens(_settingsModel.WhatsAppInvoiceTemplate);
        if (unknown.Count > 0)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "col-12");
            builder.OpenComponent<MudAlert>(52);
            builder.AddAttribute(53, "Severity", Severity.Warning);
            builder.AddAttribute(54, "Dense", true);
            builder.AddAttribute(55, "Variant", Variant.Outlined);
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(0, "Unknown placeholders detected: ");
                alert.OpenElement(1, "strong");
                alert.AddContent(2, string.Join(", ", unknown));
                alert.CloseElement();
                alert.AddContent(3, ". These will remain as-is in messages.");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "col-12");
        builder.OpenComponent<MudPaper>(59);
        builder.AddAttribute(60, "Elevation", 0);
        builder.AddAttribute(61, "Class", "pa-3 border bg-white");
        builder.AddAttribute(62, "Style", "border-radius:10px;");
        builder.AddAttribute(63, "ChildContent", (RenderFragment)(preview =>
        {
            preview.AddMarkupContent(0, "<p class=\"fw-medium mb-1\" style=\"font-size:0.85rem;\">Live preview</p>");
            preview.AddMarkupContent(1, "<small class=\"text-muted d-block mb-2\">Preview uses sample values.</small>");
            preview.OpenElement(2, "p");
            preview.AddAttribute(3, "style", "white-space: pre-wrap; font-size:0.85rem;");
            // The preview is built from the current template text with sample values through
            // BuildWhatsAppTemplatePreview.
            preview.AddContent(4, BuildWhatsAppTemplatePreview(_settingsModel.WhatsAppInvoiceTemplate));
            preview.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "col-12");
        builder.AddMarkupContent(66, "<label class=\"form-label form-label-sm\">SMS Invoice Message Template</label>");
        builder.OpenComponent<MudTextField<string>>(67);
        builder.AddAttribute(68, "Variant", Variant.Outlined);
        builder.AddAttribute(69, "Margin", Margin.None);
        builder.AddAttribute(70, "Lines", 4);
        builder.AddAttribute(71, "Immediate", true);
        // Counter shows the current template length next to the MaxLength of 160 set on the same
        // field.
        builder.AddAttribute(72, "Counter", (int?)_settingsModel.SmsInvoiceTemplate.Length);
        builder.AddAttribute(73, "MaxLength", 160);
        builder.AddAttribute(74, "HelperText", "Keep SMS under 160 characters to avoid multiple messages");
        builder.AddAttribute(75, "Value", _settingsModel.SmsInvoiceTemplate);
        builder.AddAttribute(76, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _settingsModel.SmsInvoiceTemplate = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders a labelled checkbox switch in a half-width column, with optional hint text under it.
    /// The id must be unique on the page because the label's for attribute points to it.
    /// CreateBinder converts the change event to a bool and calls setValue, and
    /// SetUpdatesAttributeName("checked") keeps the renderer's copy of checked in line with what
    /// the browser changed.
    /// </summary>
    private void RenderSwitch(RenderTreeBuilder builder, int sequence, string id, string label, bool value, Action<bool> setValue,
        string switchClass = "form-check form-switch", string? hint = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 col-md-6");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", switchClass);
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "class", "form-check-input");
        builder.AddAttribute(6, "type", "checkbox");
        builder.AddAttribute(7, "id", id);
        builder.AddAttribute(8, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "form-check-label");
        builder.AddAttribute(12, "for", id);
        builder.AddContent(13, label);
        builder.CloseElement();
        builder.CloseElement();
        if (hint != null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "form-text small text-muted");
            builder.AddAttribute(16, "style", "margin-left:2.5em");
            builder.AddContent(17, hint);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a small labelled select whose option values equal their visible text, bound through
    /// CreateBinder to a nullable string. It is used for the two rounding choices.
    /// </summary>
    private void RenderOptionSelect(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string?> setValue, params string[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-6 col-md-3");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label form-label-sm");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "class", "form-select form-select-sm");
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        foreach (var option in options)
        {
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", option);
            builder.AddContent(11, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one radio of the billing-type group. All options share the name billingType, so the
    /// browser allows only one choice. The checked state is computed from the model on each render,
    /// and the change handler writes this option's fixed value and ignores the event payload.
    /// </summary>
    private void RenderBillingTypeOption(RenderTreeBuilder builder, int sequence, string id, string billingType, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-check");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "form-check-input");
        builder.AddAttribute(4, "type", "radio");
        builder.AddAttribute(5, "name", "billingType");
        builder.AddAttribute(6, "id", id);
        builder.AddAttribute(7, "value", billingType);
        builder.AddAttribute(8, "checked", _settingsModel.BillingType == billingType);
        builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _settingsModel.BillingType = billingType));
        builder.CloseElement();
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "form-check-label");
        builder.AddAttribute(12, "for", id);
        builder.AddContent(13, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a labelled InputTextArea bound to a string field. The ValueExpression ties it to the
    /// EditContext, so validation messages and field state apply to the right property.
    /// </summary>
    private void RenderTextArea(RenderTreeBuilder builder, int sequence, string label, string rows, string? value, Action<string?> setValue, Expression<Func<string?>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label form-label-sm");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenComponent<InputTextArea>(5);
        builder.AddAttribute(6, "class", "form-control form-control-sm");
        builder.AddAttribute(7, "rows", rows);
        builder.AddAttribute(8, "Value", value);
        builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string?>(this, setValue));
        builder.AddAttribute(10, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a labelled InputText in a half-width column. A null type leaves the input's default
    /// type, while "password" masks the text. The optional hint appears as small muted text under
    /// the field.
    /// </summary>
    private void RenderTextInput(RenderTreeBuilder builder, int sequence, string label, string? type, string placeholder, string? value,
        Action<string?> setValue, Expression<Func<string?>> valueExpression, string? hint = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 col-md-6");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "form-label form-label-sm");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenComponent<InputText>(5);
        builder.AddAttribute(6, "class", "form-control form-control-sm");
        if (type != null)
        {
            builder.AddAttribute(7, "type", type);
        }
        builder.AddAttribute(8, "placeholder", placeholder);
        builder.AddAttribute(9, "Value", value);
        builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string?>(this, setValue));
        builder.AddAttribute(11, "ValueExpression", valueExpression);
        builder.CloseComponent();
        if (hint != null)
        {
            builder.OpenElement(12, "small");
            builder.AddAttribute(13, "class", "text-muted");
            builder.AddContent(14, hint);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one header cell of the sequence table. The region keeps its inner sequence numbers
    /// separate from the caller's.
    /// </summary>
    private static void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(2, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one entry in the provider select. The provider name is both its value and its visible
    /// text, and the entry is disabled when asked. A small coloured chip follows for each tuple in
    /// chips, in order.
    /// </summary>
    private static void RenderProviderItem(RenderTreeBuilder builder, int sequence, string provider, bool disabled, params (string Text, Color Color)[] chips)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<string>>(0);
        builder.AddAttribute(1, "Value", provider);
        if (disabled)
        {
            builder.AddAttribute(2, "Disabled", true);
        }
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudStack>(4);
            item.AddAttribute(5, "Row", true);
            item.AddAttribute(6, "AlignItems", AlignItems.Center);
            item.AddAttribute(7, "Spacing", 1);
            item.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(9);
                stack.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, provider)));
                stack.CloseComponent();
                foreach (var chip in chips)
                {
                    stack.OpenComponent<MudChip<string>>(12);
                    stack.AddAttribute(13, "Size", Size.Small);
                    stack.AddAttribute(14, "Color", chip.Color);
                    stack.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(16, chip.Text)));
                    stack.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
