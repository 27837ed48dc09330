/*
 * Renders a plain HTML button only for users who pass the named authorization policy, by building
 * it inside the Authorized fragment of an AuthorizeView. A Condition callback can hide it further.
 * Clicks go through HandleClick, which drops clicks while the parent's IsBusy flag or the
 * component's own _isRunning flag is set, and sets _isRunning while the OnClick callback is
 * awaited. While either flag is set, the button is disabled and shows a spinner with a
 * "Processing.." label in place of the icon and child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class SecureButton : BaseComponent
    {
        [Parameter] public string Permission { get; set; }
        [Parameter] public string ButtonClass { get; set; } = "btn btn-primary btn-sm";
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public Func<bool> Condition { get; set; } = null;
        [Parameter] public RenderFragment ChildContent { get; set; } = null;
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public string IconClass { get; set; } // e.g. "bi bi-save", "mdi mdi-content-save"
        [Parameter] public string Class { get; set; } // extra classes
        [Parameter] public string Style { get; set; } // custom styles
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }

        // Optional busy flag that can come from parent
        [Parameter] public bool IsBusy { get; set; }

        /// <summary>
        /// Set only by HandleClick around the awaited callback; together with IsBusy it disables
        /// the button and swaps its content for the spinner.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Evaluated inside the Authorized fragment, so it is checked again each time that fragment
        /// renders rather than being cached.
        /// </summary>
        private bool IsVisible => Condition?.Invoke() ?? true; // Default to true if no condition is set

        private async Task HandleClick(MouseEventArgs e)
        {
            if (IsBusy || _isRunning) return; // ignore when busy (safety)
            if (OnClick.HasDelegate)
            {
                // Set before awaiting so that a second click arriving while the callback runs is
                // dropped by the check above; the finally block clears it even if the callback
                // throws, otherwise the button would stay disabled.
                _isRunning = true;
                try
                {
                    await OnClick.InvokeAsync(e);
                }
                finally
                {
                    _isRunning = false;
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", Permission);
            // The fragment ignores the authentication state it receives, and no NotAuthorized
            // fragment is given, so users who fail the policy see nothing at all.
            builder.AddComponentParameter(2, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                if (!IsVisible) return;

                content.OpenElement(3, "button");
                content.AddAttribute(4, "type", "button");
                content.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
                content.AddAttribute(6, "disabled", Disabled || IsBusy || _isRunning);
                // When Class is null the result is ButtonClass followed by a trailing space, for
                // example "btn btn-primary btn-sm ".
                content.AddAttribute(7, "class", ButtonClass + " " + Class);
                content.AddAttribute(8, "style", Style);
                // Added after the built-in attributes, so captured attributes with the same names,
                // such as class or style, replace the values set above.
                content.AddMultipleAttributes(9, AdditionalAttributes);

                if (IsBusy || _isRunning)
                {
                    content.AddMarkupContent(10, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>\r\n                    ");
                    content.AddMarkupContent(11, "<span>Processing..</span>");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(IconClass))
                    {
                        content.OpenElement(12, "span");
                        content.AddAttribute(13, "class", IconClass + " me-1");
                        content.AddAttribute(14, "aria-hidden", "true");
                        content.CloseElement();
                    }
                    content.AddContent(15, ChildContent);
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
