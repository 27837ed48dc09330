/*
 * Shows a modal asking a signed-in user to set a password, but only when their claims carry
 * must_set_password with the exact value "true". OnInitializedAsync decides that once, and
 * BuildRenderTree draws the overlay and an EditForm bound to _passwordModel. A valid submit goes
 * to HandlePasswordSubmit, which posts both fields to the API, records a success or error message,
 * and hides the modal after a two-second wait on success. The close button, an overlay click and
 * Skip all go through DismissBanner. The handlers change the private fields, and BuildRenderTree
 * reads them on the next render.
 */
#nullable enable

using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Layout;

/// <summary>
/// Builds its markup by hand in BuildRenderTree and keeps all of its state in private fields, not
/// parameters.
/// </summary>
public class SetPasswordBanner : BaseComponent
{
    // Dependency Injection
    [Inject]
    private IAPIService ApiService { get; set; } = null!;

    /// <summary>
    /// Read once, in OnInitializedAsync, to decide whether the modal opens.
    /// </summary>
    [Inject]
    private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;

    // State
    private bool _showModal;
    /// <summary>
    /// While true, both buttons are disabled and the submit label becomes a spinner with "Setting
    /// Password...".
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// An empty or whitespace value hides the red alert. It holds the server's message or a local
    /// fallback.
    /// </summary>
    private string _errorMessage = string.Empty;
    /// <summary>
    /// Shown as a green alert when not blank. DismissBanner leaves it alone; HandlePasswordSubmit
    /// clears it at its next start.
    /// </summary>
    private string _successMessage = string.Empty;
    /// <summary>
    /// Replaced with a new instance rather than cleared. Because EditForm's Model changes, the form
    /// builds a fresh EditContext and drops old validation messages.
    /// </summary>
    private PasswordSetModel _passwordModel = new();

    /// <summary>
    /// Emitted as raw markup after the modal, so these class rules are present on every render,
    /// even when the modal is hidden.
    /// </summary>
    private const string ModalStyles = """
        <style>
            .pw-modal-overlay {
                position: fixed;
                top: 0;
                left: 0;
                right: 0;
                bottom: 0;
                background: rgba(0, 0, 0, 0.5);
                display: flex;
                align-items: center;
                justify-content: center;
                z-index: 2001;
                backdrop-filter: blur(2px);
            }

            .pw-modal-container {
                background: white;
                border-radius: 12px;
                box-shadow: 0 10px 40px rgba(0, 0, 0, 0.2);
                width: 90%;
                max-width: 420px;
                animation: slideUp 0.3s ease;
            }

            .pw-modal-header {
                display: flex;
                align-items: center;
                justify-content: space-between;
                padding: 24px 24px 16px;
                border-bottom: 1px solid #e0e0e0;
            }

            .pw-modal-title {
                margin: 0;
                font-size: 18px;
                font-weight: 600;
                color: #0c5460;
            }

            .pw-modal-close {
                background: none;
                border: none;
                font-size: 24px;
                cursor: pointer;
                color: #666;
                padding: 0;
                transition: color 0.2s;
            }

            .pw-modal-close:hover {
                color: #000;
            }

            .pw-modal-body {
                padding: 24px;
            }

            .pw-modal-description {
                font-size: 14px;
                color: #666;
                margin: 0 0 20px;
                line-height: 1.5;
            }

            .form-group {
                margin-bottom: 16px;
            }

            .form-label {
                font-size: 13px;
                font-weight: 600;
                color: #333;
                margin-bottom: 6px;
                display: block;
            }

            .form-control {
                width: 100%;
                padding: 10px 12px;
                border: 1px solid #d0d0d0;
                border-radius: 6px;
                font-size: 14px;
                transition: border-color 0.2s;
            }

            .form-control:focus {
                outline: none;
                border-color: #0c5460;
                box-shadow: 0 0 0 3px rgba(12, 84, 96, 0.1);
            }

            .invalid-feedback {
                font-size: 12px;
                color: #dc3545;
                margin-top: 4px;
            }

            .alert {
                padding: 12px;
                border-radius: 6px;
                font-size: 13px;
                margin-bottom: 16px;
            }

            .alert-danger {
                background: #f8d7da;
                color: #721c24;
                border: 1px solid #f5c6cb;
            }

            .alert-success {
                background: #d4edda;
                color: #155724;
                border: 1px solid #c3e6cb;
            }

            .pw-modal-actions {
                display: flex;
                gap: 12px;
                justify-content: flex-end;
            }

            .btn {
                padding: 10px 16px;
                border: none;
                border-radius: 6px;
                font-size: 14px;
                font-weight: 600;
                cursor: pointer;
                transition: all 0.2s;
            }

            .btn-primary {
                background: #0c5460;
                color: white;
            }

            .btn-primary:hover:not(:disabled) {
                background: #0a4350;
            }

            .btn-secondary {
                background: #e0e0e0;
                color: #333;
            }

            .btn-secondary:hover:not(:disabled) {
                background: #d0d0d0;
            }

            .btn:disabled {
                opacity: 0.6;
                cursor: not-allowed;
            }

            .spinner-border-sm {
                width: 1rem;
                height: 1rem;
                border-width: 0.2em;
            }

            .d-block {
                display: block;
            }

            .me-2 {
                margin-right: 0.5rem;
            }

            @keyframes slideUp {
                from {
                    opacity: 0;
                    transform: translateY(20px);
                }
                to {
                    opacity: 1;
                    transform: translateY(0);
                }
            }
        </style>
        """;

    /// <summary>
    /// Form model for password setup
    /// </summary>
    public class PasswordSetModel
    {
        /// <summary>
        /// Both properties start as null; Required reports the missing value until the user types.
        /// </summary>
        [Required(ErrorMessage = "New password is required")]
        [StringLength(100, MinimumLength = 8, ErrorMessage = "Password must be at least {2} characters long.")]
        [RegularExpression(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{8,}$", 
            ErrorMessage = "Password must contain uppercase, lowercase, numbers, and special characters")]
        public string NewPassword { get; set; } = null!;

        /// <summary>
        /// Compare puts the mismatch error on ConfirmPassword, so it shows under the second input.
        /// </summary>
        [Required(ErrorMessage = "Please confirm your password")]
        [Compare("NewPassword", ErrorMessage = "Passwords do not match")]
        public string ConfirmPassword { get; set; } = null!;
    }

    /// <summary>
    /// Sequence numbers are fixed per source position because the renderer diffs frames by them.
    /// New frames need new, unchanging numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When the modal is hidden, only the style block at the end is emitted.
        if (_showModal)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pw-modal-overlay");
            // A click anywhere on the dimmed backdrop dismisses the modal, the same as Skip.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOverlayClick));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pw-modal-container");
            // Stops clicks inside the dialog from bubbling up to the overlay's onclick, which
            // would otherwise dismiss the modal on every field click.
            builder.AddEventStopPropagationAttribute(78, "onclick", true);

            // Header
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pw-modal-header");
            builder.AddMarkupContent(7, "<h5 class=\"pw-modal-title\">🔐 Secure Your Account</h5>");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "pw-modal-close");
            // The close button discards any typed input through DismissBanner.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissBanner));
            builder.AddMarkupContent(11, "✕");
            builder.CloseElement();
            builder.CloseElement();

            // Body
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "pw-modal-body");
            builder.AddMarkupContent(15,
                "<p class=\"pw-modal-description\">Please set a strong password to secure your data. " +
                "Use at least 8 characters with uppercase, lowercase, numbers, and special characters.</p>");

            // OnValidSubmit fires only when DataAnnotationsValidator finds no errors, so
            // HandlePasswordSubmit never sees a model that fails the attributes.
            builder.OpenComponent<EditForm>(16);
            builder.AddComponentParameter(17, "Model", _passwordModel);
            builder.AddComponentParameter(18, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandlePasswordSubmit));
            // The EditContext argument is unused; the fragment reads and writes _passwordModel
            // directly.
            builder.AddAttribute(19, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Hooks the attribute rules on PasswordSetModel into the EditForm's EditContext.
                form.OpenComponent<DataAnnotationsValidator>(20);
                form.CloseComponent();

                // New password
                form.OpenElement(22, "div");
                form.AddAttribute(23, "class", "form-group");
                form.AddMarkupContent(24, "<label for=\"newPassword\" class=\"form-label\">New Password</label>");
                form.OpenComponent<InputText>(25);
                form.AddAttribute(26, "type", "password");
                form.AddAttribute(27, "class", "form-control");
                form.AddAttribute(28, "id", "newPassword");
                // Value, ValueChanged and ValueExpression together are what a two-way binding
                // expands to. InputText needs ValueExpression to find the field it validates.
                form.AddComponentParameter(29, "Value", _passwordModel.NewPassword);
                form.AddComponentParameter(30, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _passwordModel.NewPassword = value));
                form.AddComponentParameter(31, "ValueExpression",
                    (Expression<Func<string>>)(() => _passwordModel.NewPassword));
                form.CloseComponent();
                // Shows only the messages whose field matches the For expression, here
                // NewPassword.
                form.OpenComponent<ValidationMessage<string>>(33);
                form.AddComponentParameter(34, "For", (Expression<Func<string>>)(() => _passwordModel.NewPassword));
                form.AddAttribute(35, "class", "invalid-feedback d-block");
                form.CloseComponent();
                form.CloseElement();

                // Confirm password
                form.OpenElement(37, "div");
                form.AddAttribute(38, "class", "form-group");
                form.AddMarkupContent(39, "<label for=\"confirmPassword\" class=\"form-label\">Confirm Password</label>");
                form.OpenComponent<InputText>(40);
                form.AddAttribute(41, "type", "password");
                form.AddAttribute(42, "class", "form-control");
                form.AddAttribute(43, "id", "confirmPassword");
                // Same binding pattern as the first input, aimed at ConfirmPassword.
                form.AddComponentParameter(44, "Value", _passwordModel.ConfirmPassword);
                form.AddComponentParameter(45, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _passwordModel.ConfirmPassword = value));
                form.AddComponentParameter(46, "ValueExpression",
                    (Expression<Func<string>>)(() => _passwordModel.ConfirmPassword));
                form.CloseComponent();
                form.OpenComponent<ValidationMessage<string>>(48);
                form.AddComponentParameter(49, "For", (Expression<Func<string>>)(() => _passwordModel.ConfirmPassword));
                form.AddAttribute(50, "class", "invalid-feedback d-block");
                form.CloseComponent();
                form.CloseElement();

                // Messages
                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    // The error text may come from the server, and AddContent renders it as text
                    // rather than markup.
                    form.OpenElement(51, "div");
                    form.AddAttribute(52, "class", "alert alert-danger");
                    form.AddAttribute(53, "role", "alert");
                    form.AddMarkupContent(54, "<span>❌</span> ");
                    form.AddContent(55, _errorMessage);
                    form.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(_successMessage))
                {
                    form.OpenElement(56, "div");
                    form.AddAttribute(57, "class", "alert alert-success");
                    form.AddAttribute(58, "role", "alert");
                    form.AddMarkupContent(59, "<span>✓</span> ");
                    form.AddContent(60, _successMessage);
                    form.CloseElement();
                }

                // Actions
                form.OpenElement(61, "div");
                form.AddAttribute(62, "class", "pw-modal-actions");

                // A submit-type button makes the EditForm run validation and then OnValidSubmit.
                form.OpenElement(63, "button");
                form.AddAttribute(64, "type", "submit");
                form.AddAttribute(65, "class", "btn btn-primary");
                // A false boolean leaves the disabled attribute out of the rendered element.
                form.AddAttribute(66, "disabled", _isLoading);
                if (_isLoading)
                {
                    form.AddMarkupContent(67, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>");
                    form.AddMarkupContent(68, "<span>Setting Password...</span>");
                }
                else
                {
                    form.AddMarkupContent(69, "<span>Set Password</span>");
                }
                form.CloseElement();

                // The type is button so that Skip does not trigger form submission or validation.
                form.OpenElement(71, "button");
                form.AddAttribute(72, "type", "button");
                form.AddAttribute(73, "class", "btn btn-secondary");
                form.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissBanner));
                form.AddAttribute(75, "disabled", _isLoading);
                form.AddMarkupContent(76, "Skip for Now");
                form.CloseElement();

                form.CloseElement();
            }));
            builder.CloseComponent();

            // Closes the body, the container and the overlay, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Outside the if, so the styles are emitted whether or not the modal shows.
        builder.AddMarkupContent(77, ModalStyles);
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            // For an anonymous user, or one without an identity, _showModal keeps its default of
            // false.
            if (authState.User.Identity?.IsAuthenticated == true)
            {
                // Check if user must set password
                var mustSetClaim = authState.User.FindFirst("must_set_password");
                // The comparison is ordinal, so a claim value of "True" or "1" leaves the modal
                // hidden, as does a missing claim.
                _showModal = mustSetClaim?.Value == "true";
            }
        }
        catch (Exception)
        {
            // If authentication fails, do not show modal
        }
    }

    /// <summary>
    /// Reached only through OnValidSubmit, so both fields have passed the model's rules before any
    /// request is made.
    /// </summary>
    private async Task HandlePasswordSubmit()
    {
        try
        {
            // Resets both messages first so that an alert from an earlier attempt does not stay
            // next to the new result.
            _isLoading = true;
            _errorMessage = string.Empty;
            _successMessage = string.Empty;

            // The anonymous object's property names, NewPassword and ConfirmPassword, are inferred
            // from the member accesses.
            APIResponseDTO<object>? response =
                await ApiService.PostAsync<APIResponseDTO<object>>("api/auth/SetPassword",
                    new { _passwordModel.NewPassword, _passwordModel.ConfirmPassword });

            // A null response and IsSuccess false both take the else branch.
            if (response?.IsSuccess == true)
            {
                _successMessage = "Password set successfully! Your account is now secure.";
                // A new model empties both inputs and, through EditForm, resets its validation
                // state.
                _passwordModel = new PasswordSetModel();
                
                // Delay dismissal for user to see success
                await Task.Delay(2000);
                // The modal is hidden only after the two-second delay finishes.
                _showModal = false;
            }
            else
            {
                // Falls back to the generic text when there is no response or it carries no
                // message.
                _errorMessage = response?.Message ?? "Failed to set password. Please try again.";
            }
        }
        catch (Exception)
        {
            // Any exception, including from PostAsync or the delay, ends here, and the modal stays
            // open so the user can retry.
            _errorMessage = "An error occurred while setting password. Please try again.";
        }
        finally
        {
            // Runs on success, failure and exception alike, so the buttons are enabled again in
            // every case.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Shared by the close button, the overlay and Skip. Typed passwords and any error are
    /// discarded.
    /// </summary>
    private void DismissBanner()
    {
        _showModal = false;
        _passwordModel = new PasswordSetModel();
        _errorMessage = string.Empty;
    }

    /// <summary>
    /// The mouse event data is not used; any backdrop click dismisses.
    /// </summary>
    private void HandleOverlayClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
    {
        DismissBanner();
    }
}
