/*
 * Records money the owner puts into the shop (capital) or takes out for personal use (drawings).
 * The dialog form is built by hand with a RenderTreeBuilder instead of markup. Every field writes
 * straight into one CreateOwnerTransaction model, except the date, which is kept apart until
 * saving. On valid submit, Save stamps the type and date into the model. For drawings it first
 * asks CashBankWarning about a low cash or bank balance and lets the user go back. It then posts
 * the model to the API inside RunBusy. Success closes the dialog with Ok(true); failure shows the
 * server message and keeps it open.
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
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Accounting
{
    public class OwnerMoneyDialog : BaseComponent
    {
        [CascadingParameter] public IMudDialogInstance MudDialog { get; set; } = null!;
        /// <summary>
        /// Defaults to Capital when the caller passes nothing. It picks the help text and the "Put
        /// into"/"Taken from" label, and decides whether the low-balance check runs.
        /// </summary>
        [Parameter] public OwnerTransactionType Type { get; set; } = OwnerTransactionType.Capital;

        [Inject] private IAPIService ApiService { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;

        /// <summary>
        /// Created once per dialog instance. Each ValueChanged and button click mutates it in
        /// place, and EditForm validates this same object.
        /// </summary>
        private CreateOwnerTransaction _model = new();
        /// <summary>
        /// Held outside the model because the date picker binds a nullable DateTime. Save replaces
        /// a cleared value with today.
        /// </summary>
        private DateTime? _date = BusinessClock.Today;

        protected override async Task OnInitializedAsync()
        {
            // Store settings load before the model defaults are set. PaymentMode starts as Cash,
            // so the "Cash in shop" button is highlighted on first render.
            await LoadStoreSettingsAsync(ApiService);
            _model.Type = Type;
            _model.PaymentMode = PaymentMode.Cash;
        }

        private async Task Save()
        {
            // Reassigned at save time so the posted model matches the current Type parameter, even
            // if it changed after initialization.
            _model.Type = Type;
            _model.TransactionDate = _date ?? BusinessClock.Today;

            // Low-balance warning when taking money out of cash or bank.
            if (Type == OwnerTransactionType.Drawings)
            {
                var warning = await CashBankWarning.CheckAsync(ApiService, _model.PaymentMode,
                    _model.Amount, FormatAmount, 0m);
                // A null warning means no prompt. The message box returns true only for "Save
                // anyway", so "Go back" or dismissing it returns without posting.
                if (warning != null &&
                    await DialogService.ShowMessageBox("Low balance", warning,
                        yesText: "Save anyway", cancelText: "Go back") != true)
                    return;
            }

            // The Save button's Disabled state is bound to IsBusy.
            await RunBusy(async () =>
            {
                var resp = await ApiService.PostAsync<ResponseModel<GetOwnerTransaction>>(
                    "api/ownermoney/AddOwnerTransaction", _model);
                // A null response counts as a failure. The error then falls back to "Could not
                // save" when the response or its message is missing.
                if (resp?.IsSuccess == true)
                {
                    ShowSuccess("Saved", 1500);
                    MudDialog.Close(DialogResult.Ok(true));
                }
                else ShowError(resp?.Message ?? "Could not save", 2500);
            });
        }

        /// <summary>
        /// Closes the dialog as cancelled, so the caller gets no Ok result and nothing is posted.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// The numeric sequence arguments are fixed literals that the renderer uses to match
        /// elements between renders. They must stay constant and unique within each builder, gaps
        /// are allowed, and every Open call needs its matching Close.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<EditForm>(2);
                dialog.AddComponentParameter(3, "Model", _model);
                // Save is reached only through OnValidSubmit. It runs after
                // DataAnnotationsValidator passes, never on an invalid form.
                dialog.AddComponentParameter(4, "OnValidSubmit",
                    EventCallback.Factory.Create<EditContext>(this, Save));
                dialog.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(6);
                    form.CloseComponent();

                    form.OpenComponent<MudStack>(8);
                    form.AddComponentParameter(9, "Spacing", 3);
                    form.AddAttribute(10, "ChildContent", (RenderFragment)(stack => BuildFields(stack)));
                    form.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders, in order, the help text, amount, date, cash/bank toggle, note and the action
        /// buttons inside the MudStack.
        /// </summary>
        private void BuildFields(RenderTreeBuilder stack)
        {
            stack.OpenElement(11, "div");
            stack.AddAttribute(12, "class", "small text-muted");
            if (Type == OwnerTransactionType.Capital)
            {
                stack.AddContent(13, "Money you put into the shop or the bank account. It adds to your cash or bank balance.");
            }
            else
            {
                stack.AddContent(14, "Money you took for personal use. It lowers your cash or bank balance. It is ");
                // Markup content is inserted as raw HTML, so the b tag renders bold. AddContent
                // would have escaped it as text.
                stack.AddMarkupContent(15, "<b>not</b> counted as a business expense.");
            }
            stack.CloseElement();

            stack.OpenComponent<MudNumericField<decimal>>(17);
            // The For expression ties validation messages to _model.Amount, so errors from the
            // model's annotations show under this field.
            stack.AddComponentParameter(18, "For", (Expression<Func<decimal>>)(() => _model.Amount));
            stack.AddComponentParameter(19, "Label", "Amount (₹)");
            stack.AddComponentParameter(20, "ShrinkLabel", true);
            stack.AddComponentParameter(21, "Variant", Variant.Outlined);
            // A minimum of 0.01 keeps the field from accepting zero or negative amounts.
            stack.AddComponentParameter(22, "Min", 0.01m);
            stack.AddComponentParameter(23, "Required", true);
            stack.AddComponentParameter(24, "HideSpinButtons", true);
            stack.AddComponentParameter(25, "Value", _model.Amount);
            stack.AddComponentParameter(26, "ValueChanged",
                EventCallback.Factory.Create<decimal>(this, value => _model.Amount = value));
            stack.CloseComponent();

            stack.OpenComponent<MudDatePicker>(28);
            stack.AddComponentParameter(29, "Label", "Date");
            stack.AddComponentParameter(30, "ShrinkLabel", true);
            stack.AddComponentParameter(31, "Variant", Variant.Outlined);
            stack.AddComponentParameter(32, "DateFormat", "dd/MM/yyyy");
            stack.AddComponentParameter(33, "Required", true);
            stack.AddComponentParameter(34, "Date", _date);
            stack.AddComponentParameter(35, "DateChanged",
                EventCallback.Factory.Create<DateTime?>(this, value => _date = value));
            stack.CloseComponent();

            stack.OpenElement(37, "div");
            stack.OpenElement(38, "div");
            stack.AddAttribute(39, "class", "small fw-semibold mb-1");
            stack.AddContent(40, Type == OwnerTransactionType.Capital ? "Put into" : "Taken from");
            stack.CloseElement();

            stack.OpenElement(42, "div");
            stack.AddAttribute(43, "class", "btn-group w-100");
            stack.AddAttribute(44, "role", "group");

            stack.OpenElement(45, "button");
            // Type "button" stops these toggles from submitting the surrounding EditForm when
            // clicked.
            stack.AddAttribute(46, "type", "button");
            // The class is recomputed on every render. A click sets PaymentMode, the event
            // callback re-renders the component, and the highlight moves to the chosen button.
            stack.AddAttribute(47, "class", "btn " + (_model.PaymentMode == PaymentMode.Cash ? "btn-primary" : "btn-outline-primary"));
            stack.AddAttribute(48, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _model.PaymentMode = PaymentMode.Cash));
            stack.AddContent(49, "Cash in shop");
            stack.CloseElement();

            stack.OpenElement(51, "button");
            stack.AddAttribute(52, "type", "button");
            stack.AddAttribute(53, "class", "btn " + (_model.PaymentMode == PaymentMode.Online ? "btn-primary" : "btn-outline-primary"));
            stack.AddAttribute(54, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _model.PaymentMode = PaymentMode.Online));
            stack.AddContent(55, "Bank account");
            stack.CloseElement();

            stack.CloseElement();
            stack.CloseElement();

            stack.OpenComponent<MudTextField<string>>(57);
            stack.AddComponentParameter(58, "Label", "Note (optional)");
            stack.AddComponentParameter(59, "ShrinkLabel", true);
            stack.AddComponentParameter(60, "Variant", Variant.Outlined);
            stack.AddComponentParameter(61, "Lines", 2);
            // Caps the note at 500 characters in the input itself. A null note stays null if the
            // user never types.
            stack.AddComponentParameter(62, "MaxLength", 500);
            stack.AddComponentParameter(63, "Value", _model.Notes);
            stack.AddComponentParameter(64, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _model.Notes = value));
            stack.CloseComponent();

            stack.OpenComponent<MudStack>(66);
            stack.AddComponentParameter(67, "Row", true);
            stack.AddComponentParameter(68, "Justify", (Justify?)Justify.FlexEnd);
            stack.AddComponentParameter(69, "Spacing", 2);
            stack.AddAttribute(70, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<MudButton>(71);
                buttons.AddComponentParameter(72, "Variant", Variant.Text);
                buttons.AddComponentParameter(73, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                buttons.AddAttribute(74, "ChildContent", (RenderFragment)(text => text.AddContent(75, "Cancel")));
                buttons.CloseComponent();

                buttons.OpenComponent<MudButton>(77);
                // A submit-type button triggers EditForm's submission rather than calling Save
                // directly, so validation always runs first.
                buttons.AddComponentParameter(78, "ButtonType", ButtonType.Submit);
                buttons.AddComponentParameter(79, "Variant", Variant.Filled);
                buttons.AddComponentParameter(80, "Color", Color.Primary);
                buttons.AddComponentParameter(81, "Disabled", IsBusy);
                buttons.AddAttribute(82, "ChildContent", (RenderFragment)(text => text.AddContent(83, "Save")));
                buttons.CloseComponent();
            }));
            stack.CloseComponent();
        }
    }
}
