/*
 * Renders a MudBlazor dialog that creates or edits a store, with its form built by hand through
 * RenderTreeBuilder instead of Razor markup. OnInitialized takes the Store parameter as the model.
 * BuildRenderTree wraps an EditForm whose body, BuildForm, shows one of two tabs picked by
 * _activeTabIndex and is assembled from AddTabButton, AddTextField and AddSelectField. Each input
 * writes straight back into _model through its ValueChanged callback, so the form edits the object
 * the caller passed in. A valid submit runs Save, which posts or puts the model depending on
 * IsEdit and its runtime type, reports the outcome in a snackbar and closes the dialog on success.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class StoreDialog : BaseComponent
    {
        /// <summary>
        /// Supplied by the enclosing MudBlazor dialog; Save closes it with an Ok(true) result and
        /// Cancel dismisses it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        [Inject] private IAPIService ApiService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }

        /// <summary>
        /// Typed as object so one dialog can take either a CreateStore or an UpdateStore;
        /// OnInitialized checks which one arrived.
        /// </summary>
        [Parameter] public object Store { get; set; }
        [Parameter] public bool IsEdit { get; set; }

        /// <summary>
        /// Starts as an empty CreateStore with BankDetails already set, so the form can render even
        /// when Store is null or of another type.
        /// </summary>
        private BaseStoreDto _model = new CreateStore { BankDetails = new BankDetails() };
        private bool IsSaving { get; set; }
        /// <summary>
        /// 0 shows the basic-details tab; any other value shows the bank tab.
        /// </summary>
        private int _activeTabIndex;

        /// <summary>
        /// Attributes passed to this component that match no declared parameter land here and are
        /// applied to the inner MudDialog.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? UserAttributes { get; set; }

        /// <summary>
        /// Adopts the passed object itself rather than a copy, so edits made in the dialog also
        /// change the caller's object, even if the user cancels.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Store is CreateStore createStore)
            {
                _model = createStore;
                // BankDetails must not be null because the bank tab reads its properties directly
                // while rendering.
                _model.BankDetails ??= new BankDetails();
            }
            else if (Store is UpdateStore updateStore)
            {
                _model = updateStore;
                _model.BankDetails ??= new BankDetails();
            }
        }

        /// <summary>
        /// Clears GSTIN when registration is switched off, then asks for a re-render so the GSTIN
        /// field is added or removed.
        /// </summary>
        private void OnGSTStatusChanged(bool isGSTRegistered)
        {
            if (!isGSTRegistered)
            {
                _model.GSTIN = string.Empty;
            }
            StateHasChanged();           // Force UI refresh
        }

        /// <summary>
        /// Bound to the checkbox's onclick, so it reads IsGSTRegistered as it stands when the click
        /// handler runs, separately from the ValueChanged binding that stores the new value.
        /// </summary>
        private void OnGSTToggled()
        {
            // Clear GSTIN immediately when user toggles off GST
            if (_model.IsGSTRegistered)
            {
                _model.GSTIN = string.Empty;
            }
        }

        /// <summary>
        /// Called from OnValidSubmit, so it only runs after the data-annotation checks pass.
        /// </summary>
        private async Task Save()
        {
            // The spinner appears when the event pipeline re-renders after the first await yields
            // during the API call.
            IsSaving = true;

            try
            {
                ResponseModel<object>? response;

                // An UpdateStore is sent with PUT only when IsEdit is also true; with IsEdit true
                // but a CreateStore model, the next branch posts it as a new store.
                if (IsEdit && _model is UpdateStore updateStore)
                {
                    response = await ApiService.PutAsync<ResponseModel<object>>("api/store/EditStore", updateStore);
                }
                else if (_model is CreateStore createStore)
                {
                    response = await ApiService.PostAsync<ResponseModel<object>>("api/store/AddStore", createStore);
                }
                else
                {
                    Snackbar.Add("Invalid store data", Severity.Error);
                    return;
                }

                // A null response counts as failure, just like IsSuccess being false.
                if (response?.IsSuccess == true)
                {
                    Snackbar.Add(IsEdit ? "Store updated successfully" : "Store created successfully", Severity.Success);
                    MudDialog.Close(DialogResult.Ok(true));
                }
                else
                {
                    // The server's message is shown when there is one; otherwise a generic text.
                    // The dialog stays open so the user can retry.
                    Snackbar.Add(response?.Message ?? "Operation failed", Severity.Error);
                }
            }
            finally
            {
                // Runs on success, failure, the invalid-data return and any exception from the API
                // call, so the Save button never stays disabled.
                IsSaving = false;
            }
        }

        private void Cancel()
        {
            MudDialog.Cancel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers in this method and in BuildForm are fixed literals so Blazor can
            // match the tree between renders; they must stay constant for each call site.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            // Adds the captured unmatched attributes to the MudDialog component.
            builder.AddMultipleAttributes(1, UserAttributes);
            builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenElement(3, "div");
                title.AddAttribute(4, "class", "fw-medium");
                title.AddContent(5, IsEdit ? "Edit Store" : "Add Store");
                title.CloseElement();
            }));
            builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<EditForm>(7);
                content.AddComponentParameter(8, "Model", _model);
                content.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
                // The EditContext argument is ignored; BuildForm reads _model directly.
                content.AddComponentParameter(10, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildForm(form)));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            // Validates _model's data annotations on submit and as fields change;
            // ValidationSummary below lists the messages.
            builder.OpenComponent<DataAnnotationsValidator>(11);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(13);
            builder.CloseComponent();

            builder.OpenElement(15, "ul");
            builder.AddAttribute(16, "class", "nav detail-tabs mb-3 mt-2");
            // Each helper opens its own region, so its inner sequence numbers restart at 0. Only
            // the region's sequence has to be unique here, which is why the values passed jump by
            // about ten.
            AddTabButton(builder, 17, 0, "Basic Details");
            AddTabButton(builder, 25, 1, "Bank Details");
            builder.CloseElement();

            // Only the active tab's inputs are rendered; the other tab's values remain in _model
            // and are still sent by Save.
            if (_activeTabIndex == 0)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "row g-2");

                AddTextField<InputText>(builder, 34, "col-12 col-sm-6", "Store Name", "Enter Store Name",
                    _model.StoreName, value => _model.StoreName = value, () => _model.StoreName);

                AddSelectField(builder, 44, "Industry Type", _model.IndustryType,
                    value => _model.IndustryType = value, () => _model.IndustryType,
                    options =>
                    {
                        // Lists every IndustryTypeEnum member. Each option's value is the enum
                        // value, and its text comes from IndustryTypeLabels.
                        foreach (IndustryTypeEnum industryType in Enum.GetValues(typeof(IndustryTypeEnum)))
                        {
                            options.OpenElement(53, "option");
                            options.AddAttribute(54, "value", industryType);
                            options.AddContent(55, IndustryTypeLabels.For(industryType));
                            options.CloseElement();
                        }
                    });

                // The label is inserted as raw markup by AddSelectField, so the span produces a
                // red asterisk rather than literal text.
                AddSelectField(builder, 57, "State <span class=\"text-danger\">*</span>", _model.StateCode,
                    value => _model.StateCode = value, () => _model.StateCode,
                    options =>
                    {
                        // An empty-valued first option serves as the placeholder when no state is
                        // chosen yet.
                        options.AddMarkupContent(66, "<option value>-- Select State --</option>");
                        // Sorted by map key, and each option shows the key and the name, as in
                        // "key - name".
                        foreach (var state in GSTHelper.IndianStateCodeMap.OrderBy(s => s.Key))
                        {
                            options.OpenElement(67, "option");
                            options.AddAttribute(68, "value", state.Key);
                            options.AddContent(69, state.Key);
                            options.AddContent(70, " - ");
                            options.AddContent(71, state.Value);
                            options.CloseElement();
                        }
                    });

                // rows applies only to this textarea; text inputs pass no rows.
                AddTextField<InputTextArea>(builder, 73, "col-12", "Address", "Enter Address",
                    _model.Address, value => _model.Address = value, () => _model.Address, rows: "2");

                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "col-12 col-sm-6");
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "form-check form-switch mt-1");
                builder.OpenComponent<InputCheckbox>(88);
                builder.AddComponentParameter(89, "class", "form-check-input");
                builder.AddComponentParameter(90, "id", "gstRegistered");
                // The onclick handler and the ValueChanged callback are separate events on the
                // same checkbox, and each can trigger a re-render.
                builder.AddComponentParameter(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGSTToggled));
                builder.AddComponentParameter(92, "Value", _model.IsGSTRegistered);
                builder.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _model.IsGSTRegistered = value));
                builder.AddComponentParameter(94, "ValueExpression", (Expression<Func<bool>>)(() => _model.IsGSTRegistered));
                builder.CloseComponent();
                builder.AddMarkupContent(96, "<label class=\"form-check-label\" for=\"gstRegistered\">GST Registered</label>");
                builder.CloseElement();
                builder.CloseElement();

                // The GSTIN field exists only while the flag is true; a GSTIN typed before
                // switching the flag off stays unless a handler clears it.
                if (_model.IsGSTRegistered)
                {
                    AddTextField<InputText>(builder, 97, "col-12 col-sm-6", "GSTIN", "Enter GSTIN",
                        _model.GSTIN, value => _model.GSTIN = value, () => _model.GSTIN);
                }

                AddTextField<InputText>(builder, 106, "col-12 col-sm-6", "PAN", "Enter PAN",
                    _model.PAN, value => _model.PAN = value, () => _model.PAN);

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "row g-2");

                AddTextField<InputText>(builder, 117, "col-12 col-sm-6", "Bank Name", "Enter Bank Name",
                    _model.BankDetails.BankName, value => _model.BankDetails.BankName = value, () => _model.BankDetails.BankName);

                AddTextField<InputText>(builder, 127, "col-12 col-sm-6", "Account Holder Name", "Enter Account Holder Name",
                    _model.BankDetails.AccountHolderName, value => _model.BankDetails.AccountHolderName = value, () => _model.BankDetails.AccountHolderName);

                AddTextField<InputText>(builder, 137, "col-12 col-sm-6", "Account Number", "Enter Account Number",
                    _model.BankDetails.AccountNo, value => _model.BankDetails.AccountNo = value, () => _model.BankDetails.AccountNo);

                AddTextField<InputText>(builder, 147, "col-12 col-sm-6", "IFSC Code", "Enter IFSC Code",
                    _model.BankDetails.IFSC, value => _model.BankDetails.IFSC = value, () => _model.BankDetails.IFSC);

                AddTextField<InputText>(builder, 157, "col-12", "UPI ID", "Enter UPI ID",
                    _model.BankDetails.UPIID, value => _model.BankDetails.UPIID = value, () => _model.BankDetails.UPIID);

                builder.CloseElement();
            }

            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "d-flex justify-content-end mt-3 gap-2");
            builder.OpenElement(168, "button");
            builder.AddAttribute(169, "type", "button");
            builder.AddAttribute(170, "class", "btn btn-outline-secondary btn-sm");
            builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(172, "Cancel");
            builder.CloseElement();
            builder.OpenElement(174, "button");
            builder.AddAttribute(175, "type", "submit");
            builder.AddAttribute(176, "class", "btn btn-primary btn-sm");
            // Disabling the submit button while a save is running stops repeated clicks from
            // sending the request again.
            builder.AddAttribute(177, "disabled", IsSaving);
            if (IsSaving)
            {
                builder.AddMarkupContent(178, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>");
                builder.AddMarkupContent(179, "<span>Saving...</span>");
            }
            else
            {
                builder.AddMarkupContent(180, "<span>Save</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Clicking sets _activeTabIndex to this tab's captured index. The EventCallback targets
        /// this component, so it re-renders and BuildForm switches tabs.
        /// </summary>
        private void AddTabButton(RenderTreeBuilder builder, int sequence, int tabIndex, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "nav-item");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            // Only the button whose index equals _activeTabIndex gets the active class.
            builder.AddAttribute(4, "class", "nav-link " + (_activeTabIndex == tabIndex ? "active" : ""));
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeTabIndex = tabIndex));
            builder.AddContent(6, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a labelled input bound to a string. TInput must be an InputBase&lt;string&gt;,
        /// such as InputText or InputTextArea.
        /// </summary>
        private void AddTextField<TInput>(RenderTreeBuilder builder, int sequence, string columnClass, string label, string placeholder,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression, string? rows = null)
            where TInput : InputBase<string>
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);
            // The label is inserted as markup without encoding, so HTML in the label text is
            // rendered.
            builder.AddMarkupContent(2, $"<label class=\"form-label form-label-sm\">{label}</label>");
            builder.OpenComponent<TInput>(3);
            builder.AddComponentParameter(4, "class", "form-control");
            if (rows != null)
            {
                builder.AddComponentParameter(5, "rows", rows);
            }
            builder.AddComponentParameter(6, "placeholder", placeholder);
            builder.AddComponentParameter(7, "Value", value);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            // InputBase needs ValueExpression to identify the field for validation messages and
            // CSS state; without it the component throws.
            builder.AddComponentParameter(9, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same layout as AddTextField but with InputSelect&lt;TValue&gt;, which converts the
        /// selected option's string back to TValue. The options fragment supplies the option
        /// elements.
        /// </summary>
        private void AddSelectField<TValue>(RenderTreeBuilder builder, int sequence, string label, TValue value,
            Action<TValue> setValue, Expression<Func<TValue>> valueExpression, RenderFragment options)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-sm-6");
            builder.AddMarkupContent(2, $"<label class=\"form-label form-label-sm\">{label}</label>");
            builder.OpenComponent<InputSelect<TValue>>(3);
            builder.AddComponentParameter(4, "class", "form-select");
            builder.AddComponentParameter(5, "Value", value);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddComponentParameter(7, "ValueExpression", valueExpression);
            builder.AddComponentParameter(8, "ChildContent", options);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
