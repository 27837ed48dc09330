/*
 * Shows a MudBlazor dialog, built by hand in a render tree, where the user enters a new password
 * and repeats it. Data-annotation rules on the nested model check both fields, and only a valid
 * form reaches HandleSubmit, which posts both values to the SetPassword endpoint. BuildRenderTree
 * reads _model, _showPw, _error and IsBusy, and HandleSubmit changes them and calls
 * StateHasChanged so the dialog redraws. On success the cascaded dialog instance closes with an
 * Ok(true) result; on failure the dialog stays open and shows an error alert above the form.
 */
#nullable enable

using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

public class SetPasswordDialog : BaseComponent
{
    // Dependency Injection
    [Inject]
    private IAPIService ApiService { get; set; } = null!;

    /// <summary>
    /// Set by the dialog host when the component is shown through MudBlazor's dialog service;
    /// HandleSubmit uses it to close the dialog and return the result.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// Callers can pass their own text; it is added with AddContent, so it renders as plain text,
    /// not markup.
    /// </summary>
    [Parameter]
    public string Intro { get; set; } =
        "Welcome! Your account was just created. Please set a password to secure your account. " +
        "You can use this to log in from any device.";

    /// <summary>
    /// The EditForm validates this model through DataAnnotationsValidator before OnValidSubmit can
    /// fire.
    /// </summary>
    private class SetPasswordModel
    {
        /// <summary>
        /// Required rejects empty and whitespace-only strings by default, and MinLength(8) rejects,
        /// for example, a 7-character value.
        /// </summary>
        [Required(ErrorMessage = "New password is required.")]
        [MinLength(8, ErrorMessage = "Password must be at least 8 characters.")]
        public string NewPassword { get; set; } = string.Empty;

        /// <summary>
        /// Compare fails unless the value equals NewPassword exactly, and the message appears under
        /// the confirm field.
        /// </summary>
        [Required(ErrorMessage = "Please confirm your password.")]
        [Compare(nameof(NewPassword), ErrorMessage = "Passwords do not match.")]
        public string ConfirmPassword { get; set; } = string.Empty;
    }

    /// <summary>
    /// One instance lives for the component's lifetime, so the EditForm keeps a single EditContext
    /// bound to the same object across renders.
    /// </summary>
    private readonly SetPasswordModel _model = new();
    /// <summary>
    /// Changes only the first input's type; the confirm field always stays masked.
    /// </summary>
    private bool _showPw;
    /// <summary>
    /// Null or whitespace hides the alert; HandleSubmit sets it on failure and clears it on each
    /// new attempt.
    /// </summary>
    private string? _error;
    /// <summary>
    /// While true, the submit button is disabled and shows a spinner, which blocks a second submit
    /// during the request.
    /// </summary>
    private bool IsBusy;

    /// <summary>
    /// The sequence numbers are fixed literals so Blazor's diffing can match frames between
    /// renders; gaps in the numbering are allowed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Style", "max-width:420px;width:100%");

        builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
        {
            title.AddMarkupContent(3,
                "<div class=\"d-flex align-items-center gap-2\">" +
                "<span class=\"material-symbols-outlined\" style=\"color:var(--color-primary);font-size:22px\">lock</span>" +
                "<span style=\"font-weight:700;font-size:16px;color:var(--color-text-primary)\">Set Your Password</span></div>");
        }));

        builder.AddAttribute(4, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(5, "p");
            content.AddAttribute(6, "style", "font-size:13px;color:var(--color-text-secondary);margin-bottom:1.25rem;line-height:1.6");
            content.AddContent(7, Intro);
            content.CloseElement();

            // Shown only after a failed submit, because _error starts null.
            if (!string.IsNullOrWhiteSpace(_error))
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "alert alert-danger py-2 px-3 mb-3");
                content.AddAttribute(10, "style", "font-size:13px;border-radius:8px");
                content.AddMarkupContent(11, "<span class=\"material-symbols-outlined\" style=\"font-size:15px;vertical-align:middle;margin-right:4px\">error</span>");
                // AddContent HTML-encodes the text, so a server message is shown as text and not
                // parsed as markup.
                content.AddContent(12, _error);
                content.CloseElement();
            }

            content.OpenComponent<EditForm>(13);
            content.AddComponentParameter(14, "Model", _model);
            // EditForm calls this only after every validation rule passes, so HandleSubmit never
            // sees an invalid model.
            content.AddComponentParameter(15, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleSubmit));
            // The EditContext argument is not used; the fields bind straight to _model.
            content.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(17);
                form.CloseComponent();

                // New password with visibility toggle
                form.OpenElement(19, "div");
                form.AddAttribute(20, "class", "mb-3");
                form.AddMarkupContent(21, "<label class=\"form-label\" style=\"font-size:13px;font-weight:500;color:var(--color-text-primary)\">New Password</label>");
                form.OpenElement(22, "div");
                form.AddAttribute(23, "class", "input-group");
                form.OpenElement(24, "input");
                form.AddAttribute(25, "type", _showPw ? "text" : "password");
                form.AddAttribute(26, "class", "form-control radius-right-0");
                form.AddAttribute(27, "placeholder", "Minimum 8 characters");
                form.AddAttribute(28, "style", "font-size:13px;border-color:var(--color-border);border-right:none");
                // These three steps repeat what @bind with oninput does: the model updates on each
                // keystroke, and SetUpdatesAttributeName tells the renderer this handler owns the
                // value attribute so the DOM stays in sync.
                form.AddAttribute(29, "value", BindConverter.FormatValue(_model.NewPassword));
                form.AddAttribute(30, "oninput",
                    EventCallback.Factory.CreateBinder(this, value => _model.NewPassword = value, _model.NewPassword));
                form.SetUpdatesAttributeName("value");
                form.CloseElement();
                form.OpenElement(32, "button");
                form.AddAttribute(33, "type", "button");
                form.AddAttribute(34, "class", "btn btn-outline-secondary radius-left-0");
                form.AddAttribute(35, "style", "border-color:var(--color-border);background:#fff;padding:0 10px");
                // A callback created with this as receiver makes the component re-render after the
                // toggle, which swaps the input type and icon.
                form.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showPw = !_showPw; }));
                form.OpenElement(37, "span");
                form.AddAttribute(38, "class", "material-symbols-outlined");
                form.AddAttribute(39, "style", "font-size:18px;vertical-align:middle;color:var(--color-text-secondary)");
                form.AddContent(40, _showPw ? "visibility_off" : "visibility");
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();
                // The For expression names the model property whose errors this element shows.
                form.OpenComponent<ValidationMessage<string>>(42);
                form.AddComponentParameter(43, "For", (Expression<Func<string>>)(() => _model.NewPassword));
                form.AddAttribute(44, "style", "font-size:12px;color:var(--color-danger)");
                form.CloseComponent();
                form.CloseElement();

                // Confirm password
                form.OpenElement(46, "div");
                form.AddAttribute(47, "class", "mb-1");
                form.AddMarkupContent(48, "<label class=\"form-label\" style=\"font-size:13px;font-weight:500;color:var(--color-text-primary)\">Confirm Password</label>");
                form.OpenElement(49, "input");
                form.AddAttribute(50, "type", "password");
                form.AddAttribute(51, "class", "form-control");
                form.AddAttribute(52, "placeholder", "Re-enter your password");
                form.AddAttribute(53, "style", "font-size:13px;border-color:var(--color-border)");
                form.AddAttribute(54, "value", BindConverter.FormatValue(_model.ConfirmPassword));
                form.AddAttribute(55, "oninput",
                    EventCallback.Factory.CreateBinder(this, value => _model.ConfirmPassword = value, _model.ConfirmPassword));
                form.SetUpdatesAttributeName("value");
                form.CloseElement();
                form.OpenComponent<ValidationMessage<string>>(57);
                form.AddComponentParameter(58, "For", (Expression<Func<string>>)(() => _model.ConfirmPassword));
                form.AddAttribute(59, "style", "font-size:12px;color:var(--color-danger)");
                form.CloseComponent();
                form.CloseElement();

                form.AddMarkupContent(61, "<p style=\"font-size:12px;color:var(--color-text-muted);margin:6px 0 20px\">Minimum 8 characters.</p>");

                // Submit
                form.OpenElement(62, "button");
                form.AddAttribute(63, "type", "submit");
                form.AddAttribute(64, "class", "btn w-100 fw-semibold");
                form.AddAttribute(65, "style",
                    "background:var(--color-primary);color:#fff;border:none;padding:10px;font-size:14px;border-radius:8px;opacity:" +
                    (IsBusy ? "0.7" : "1"));
                // Disabled while a request is running, so repeated clicks do not start another
                // post.
                form.AddAttribute(66, "disabled", IsBusy);
                if (IsBusy)
                {
                    form.AddMarkupContent(67, "<span class=\"spinner-border spinner-border-sm me-2\" style=\"width:14px;height:14px;border-width:2px\"></span>");
                    form.AddMarkupContent(68, "<span>Saving…</span>");
                }
                else
                {
                    form.AddMarkupContent(69, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;margin-right:4px\">check_circle</span>");
                    form.AddMarkupContent(70, "<span>Set Password &amp; Continue</span>");
                }
                form.CloseElement();
            }));
            content.CloseComponent();
        }));

        builder.CloseComponent();
    }

    /// <summary>
    /// Sets the busy state, posts the model, then closes the dialog or records an error; the
    /// finally block always clears the busy state.
    /// </summary>
    private async Task HandleSubmit()
    {
        IsBusy    = true;
        _error    = null;
        // Render before the await so the spinner and cleared error appear while the request runs.
        StateHasChanged();

        try
        {
            // The anonymous object serializes with the property names NewPassword and
            // ConfirmPassword.
            var response = await ApiService.PostAsync<ResponseModel<object>>(
                "api/auth/SetPassword",
                new { _model.NewPassword, _model.ConfirmPassword });

            // Comparing to true treats a null response the same as a failure.
            if (response?.IsSuccess == true)
            {
                MudDialog!.Close(DialogResult.Ok(true));
            }
            else
            {
                // The server's message is used when present; otherwise a generic text is shown.
                _error = response?.Message ?? "Failed to set password. Please try again.";
            }
        }
        catch
        {
            _error = "Network error. Please try again.";
        }
        finally
        {
            // Runs after success as well, so the flag resets even once the dialog has been closed.
            IsBusy = false;
            StateHasChanged();
        }
    }
}
