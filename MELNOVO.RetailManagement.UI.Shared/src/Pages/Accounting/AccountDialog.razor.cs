/*
 * A MudBlazor dialog for creating or editing an account, built in BuildRenderTree instead of
 * markup. OnInitialized checks the runtime type of the Account parameter once and stores it as
 * either the create model or the update model. Whichever model is set decides which form is
 * rendered. The form's valid submit runs Save, which sends that model to the API, reports the
 * outcome in a snackbar and closes the dialog with Ok(true) on success. Each field writes edits
 * straight into the selected model through its ValueChanged callback. IsSaving is shared by Save
 * and RenderButtons to disable the submit button and show a spinner while a request is in flight.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.Common.Domain.APIs;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    public class AccountDialog : BaseComponent
    {
        /// <summary>
        /// At most one of these two fields is set, chosen by the runtime type of Account. If
        /// Account is neither type, both stay null and the dialog body renders nothing.
        /// </summary>
        private CreateAccount? _createModel;
        private UpdateAccount? _updateModel;

        [CascadingParameter]
        private IMudDialogInstance? MudDialog { get; set; }

        [Inject]
        private IAPIService ApiService { get; set; } = default!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = default!;

        /// <summary>
        /// Typed as object so one dialog serves both flows; only a CreateAccount or an
        /// UpdateAccount instance produces a form.
        /// </summary>
        [Parameter]
        public object? Account { get; set; }

        /// <summary>
        /// Picks the PUT path only when an UpdateAccount was also supplied; with a CreateAccount
        /// the model is posted whatever this says, while the title and success text still follow
        /// this flag.
        /// </summary>
        [Parameter]
        public bool IsEdit { get; set; }

        private bool IsSaving { get; set; }

        /// <summary>
        /// Attributes that match no declared parameter are gathered here and passed through to the
        /// MudDialog in BuildRenderTree.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? UserAttributes { get; set; }

        /// <summary>
        /// Runs only once, so a later change to the Account parameter does not switch models.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Account is CreateAccount createModel)
            {
                _createModel = createModel;
            }
            else if (Account is UpdateAccount updateModel)
            {
                _updateModel = updateModel;
            }
        }

        /// <summary>
        /// Runs only through the EditForm's OnValidSubmit, so DataAnnotations validation has
        /// already passed when it starts.
        /// </summary>
        private async Task Save()
        {
            // Set before the first await, so the re-render that happens when the handler yields
            // shows the disabled button and the spinner during the request.
            IsSaving = true;
            try
            {
                ResponseModel<object?>? result;

                if (IsEdit && _updateModel is not null)
                {
                    result = await ApiService.PutAsync<ResponseModel<object?>>(
                        "api/account/EditAccount", _updateModel);
                }
                else if (_createModel is not null)
                {
                    result = await ApiService.PostAsync<ResponseModel<object?>>(
                        "api/account/AddAccount", _createModel);
                }
                else
                {
                    // Reached only when neither model is set; the return still passes through
                    // finally, which resets IsSaving.
                    Snackbar.Add("Invalid account data", Severity.Error);
                    return;
                }

                // A null response counts as failure; the null-conditional makes the value bool?,
                // hence the comparison with true.
                if (result?.IsSuccess == true)
                {
                    Snackbar.Add(
                        IsEdit ? "Account updated successfully" : "Account created successfully",
                        Severity.Success);
                    // Relies on the dialog host cascading MudDialog; the caller awaiting the
                    // dialog gets Ok(true), which tells success apart from Cancel.
                    MudDialog!.Close(DialogResult.Ok(true));
                }
                else
                {
                    // Prefers the server's message and falls back to generic text when the
                    // response or its message is null.
                    Snackbar.Add(result?.Message ?? "Operation failed", Severity.Error);
                }
            }
            finally
            {
                // Re-enables the button even if the API call throws; the exception itself still
                // propagates.
                IsSaving = false;
            }
        }

        /// <summary>
        /// Closes the dialog with a canceled result and sends nothing to the API.
        /// </summary>
        private void Cancel() => MudDialog!.Cancel();

        /// <summary>
        /// Each RenderFragment lambda gets its own builder, so its sequence numbers restart at 0
        /// without clashing with the outer ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddMultipleAttributes(1, UserAttributes);
            builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(0);
                title.AddComponentParameter(1, "Typo", Typo.body1);
                title.AddComponentParameter(2, "Class", "font-weight-medium");
                title.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(0, IsEdit ? "Edit Account" : "Add Account")));
                title.CloseComponent();
            }));
            // The two forms use region sequences 0 and 1, so the diff treats them as different
            // content rather than patching one into the other.
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
            {
                if (_createModel is not null)
                {
                    RenderForm(content, 0, _createModel, RenderCreateFields);
                }
                else if (_updateModel is not null)
                {
                    RenderForm(content, 1, _updateModel, RenderUpdateFields);
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the fields in an EditForm bound to model, adding a validator, a validation
        /// summary, the field stack and the button row. The region isolates the internal numbering,
        /// so callers pass a single sequence number.
        /// </summary>
        private void RenderForm(RenderTreeBuilder builder, int sequence, object model, RenderFragment fields)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "Model", model);
            // The Submit-type Save button submits this form; on valid input the form calls Save.
            builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            // The EditContext argument is not used here; fields link to validation through their
            // For expressions.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(0);
                form.CloseComponent();
                form.OpenComponent<ValidationSummary>(1);
                form.CloseComponent();
                form.OpenComponent<MudStack>(2);
                form.AddComponentParameter(3, "Spacing", 2);
                form.AddComponentParameter(4, "Class", "pa-2");
                form.AddAttribute(5, "ChildContent", fields);
                form.CloseComponent();
                form.OpenComponent<MudStack>(6);
                form.AddComponentParameter(7, "Row", true);
                form.AddComponentParameter(8, "Justify", (Justify?)Justify.FlexEnd);
                form.AddComponentParameter(9, "Class", "pa-2 mt-2");
                form.AddAttribute(10, "ChildContent", (RenderFragment)RenderButtons);
                form.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each helper call gets its own region sequence, 0 to 5, so parameters a helper adds only
        /// conditionally cannot shift its siblings' numbering.
        /// </summary>
        private void RenderCreateFields(RenderTreeBuilder builder)
        {
            RenderTextField(builder, 0, "Account Code", () => _createModel!.Code, _createModel!.Code,
                value => _createModel!.Code = value, helperText: "Hierarchical code (e.g., 1.1.01)");
            RenderTextField(builder, 1, "Account Name", () => _createModel!.Name, _createModel!.Name,
                value => _createModel!.Name = value);
            RenderSelect(builder, 2, "Account Type", true, true, () => _createModel!.Type, _createModel!.Type,
                value => _createModel!.Type = value, RenderAccountTypes);
            RenderTextField(builder, 3, "Description", () => _createModel!.Description, _createModel!.Description,
                value => _createModel!.Description = value, lines: 2);

            builder.OpenRegion(4);
            builder.OpenComponent<MudNumericField<decimal>>(0);
            builder.AddComponentParameter(1, "Label", "Opening Balance");
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "FullWidth", true);
            // The For expression lets MudBlazor look up this property's validation messages in the
            // form's EditContext.
            builder.AddComponentParameter(4, "For", (Expression<Func<decimal>>)(() => _createModel!.OpeningBalance));
            // Values below zero are not accepted; whether the balance is debit or credit is chosen
            // by the select below.
            builder.AddComponentParameter(5, "Min", 0m);
            builder.AddComponentParameter(6, "Format", "N2");
            builder.AddComponentParameter(7, "Value", _createModel!.OpeningBalance);
            builder.AddComponentParameter(8, "ValueChanged",
                EventCallback.Factory.Create<decimal>(this, value => _createModel!.OpeningBalance = value));
            builder.CloseComponent();
            builder.CloseRegion();

            RenderSelect(builder, 5, "Opening Balance Type", true, false, () => _createModel!.OpeningBalanceType,
                _createModel!.OpeningBalanceType, value => _createModel!.OpeningBalanceType = value, RenderBalanceTypes);
        }

        /// <summary>
        /// Differs from the create form in two ways: Account Type is not marked required, and an
        /// Active switch replaces the two opening-balance fields.
        /// </summary>
        private void RenderUpdateFields(RenderTreeBuilder builder)
        {
            RenderTextField(builder, 0, "Account Code", () => _updateModel!.Code, _updateModel!.Code,
                value => _updateModel!.Code = value, helperText: "Hierarchical code (e.g., 1.1.01)");
            RenderTextField(builder, 1, "Account Name", () => _updateModel!.Name, _updateModel!.Name,
                value => _updateModel!.Name = value);
            RenderSelect(builder, 2, "Account Type", false, true, () => _updateModel!.Type, _updateModel!.Type,
                value => _updateModel!.Type = value, RenderAccountTypes);
            RenderTextField(builder, 3, "Description", () => _updateModel!.Description, _updateModel!.Description,
                value => _updateModel!.Description = value, lines: 2);

            builder.OpenRegion(4);
            builder.OpenComponent<MudSwitch<bool>>(0);
            builder.AddComponentParameter(1, "Label", "Active");
            builder.AddComponentParameter(2, "For", (Expression<Func<bool>>)(() => _updateModel!.IsActive));
            builder.AddComponentParameter(3, "Value", _updateModel!.IsActive);
            builder.AddComponentParameter(4, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => _updateModel!.IsActive = value));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Lines and HelperText are added only when supplied. Their sequence numbers 4 and 6 stay
        /// the same whether present or not, which Blazor's diff requires.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string label,
            Expression<Func<string>> field, string value, Action<string> setValue,
            string? helperText = null, int? lines = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "FullWidth", true);
            builder.AddComponentParameter(2, "Label", label);
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            if (lines is not null)
            {
                builder.AddComponentParameter(4, "Lines", lines.Value);
            }
            builder.AddComponentParameter(5, "For", field);
            if (helperText is not null)
            {
                builder.AddComponentParameter(6, "HelperText", helperText);
            }
            builder.AddComponentParameter(7, "Value", value);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Required and FullWidth are added only when their flags are true; otherwise MudSelect's
        /// own defaults apply.
        /// </summary>
        private void RenderSelect<TValue>(RenderTreeBuilder builder, int sequence, string label, bool required,
            bool fullWidth, Expression<Func<TValue>> field, TValue value, Action<TValue> setValue, RenderFragment items)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelect<TValue>>(0);
            builder.AddComponentParameter(1, "Label", label);
            if (required)
            {
                builder.AddComponentParameter(2, "Required", true);
            }
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            builder.AddComponentParameter(4, "For", field);
            if (fullWidth)
            {
                builder.AddComponentParameter(5, "FullWidth", true);
            }
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddAttribute(8, "ChildContent", items);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds one item per defined AccountType value, labelled with its enum name. Reusing
        /// sequence 0 inside the loop is the usual Blazor pattern, since each item sits in its own
        /// region.
        /// </summary>
        private static void RenderAccountTypes(RenderTreeBuilder builder)
        {
            foreach (var type in Enum.GetValues<AccountType>())
            {
                RenderSelectItem(builder, 0, type, type.ToString());
            }
        }

        /// <summary>
        /// A fixed pair of options with literal labels; a new BalanceType member would not appear
        /// here unless added by hand.
        /// </summary>
        private static void RenderBalanceTypes(RenderTreeBuilder builder)
        {
            RenderSelectItem(builder, 0, BalanceType.Debit, "Debit");
            RenderSelectItem(builder, 1, BalanceType.Credit, "Credit");
        }

        /// <summary>
        /// The region gives each item its own numbering scope, so repeated calls with the same
        /// sequence still diff correctly.
        /// </summary>
        private static void RenderSelectItem<TValue>(RenderTreeBuilder builder, int sequence, TValue value, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudSelectItem<TValue>>(0);
            builder.AddComponentParameter(1, "Value", value);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The Cancel button only calls Cancel. The Save button is a submit button, so it goes
        /// through form validation before Save runs.
        /// </summary>
        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddComponentParameter(2, "Size", Size.Small);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "Color", Color.Secondary);
            builder.AddComponentParameter(6, "Variant", Variant.Filled);
            // Prevents a second submit while a request is in flight; Save resets the flag in its
            // finally block.
            builder.AddComponentParameter(7, "Disabled", IsSaving);
            builder.AddComponentParameter(8, "Size", Size.Small);
            builder.AddComponentParameter(9, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(label =>
            {
                if (IsSaving)
                {
                    label.OpenComponent<MudProgressCircular>(0);
                    label.AddComponentParameter(1, "Indeterminate", true);
                    label.AddComponentParameter(2, "Size", Size.Small);
                    label.AddComponentParameter(3, "Class", "me-2 mr-5");
                    label.CloseComponent();
                    // The two branches use different sequences, 4 and 5, so switching between
                    // saving and idle replaces the label instead of editing it in place.
                    label.AddMarkupContent(4, "<span>Saving...</span>");
                }
                else
                {
                    label.AddMarkupContent(5, "<span>Save</span>");
                }
            }));
            builder.CloseComponent();
        }
    }
}
