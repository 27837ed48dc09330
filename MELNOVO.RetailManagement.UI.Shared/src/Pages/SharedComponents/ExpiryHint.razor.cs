/*
 * Shows a hint under an expiry date, chosen by ExpiryRules against the caller's Today. The expired
 * check runs first and returns early, so an expired date never also shows the "soon" note.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    /// Adjacent expiry hint for intake/correction screens: an alert when the
    /// date has passed, a note when it expires soon.
    public class ExpiryHint : BaseComponent
    {
        [Parameter] public DateTime? Date { get; set; }
        // the caller's local today
        [Parameter, EditorRequired] public DateTime Today { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An expired date gets an alert role so assistive technology announces it.
            if (ExpiryRules.IsExpired(Date, Today))
            {
                builder.AddMarkupContent(0, "<div class=\"rm-expiry-hint rm-expiry-hint--expired\" role=\"alert\">Already expired &mdash; check the date</div>");
                return;
            }

            // When neither rule matches, the component renders nothing.
            if (ExpiryRules.ExpiresSoon(Date, Today))
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "rm-expiry-hint rm-expiry-hint--soon");
                builder.AddContent(3, "Expires within ");
                // The day count in this text is a literal in this component.
                builder.AddContent(4, 30);
                builder.AddContent(5, " days");
                builder.CloseElement();
            }
        }
    }
}
