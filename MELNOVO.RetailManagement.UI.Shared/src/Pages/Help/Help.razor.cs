/*
 * Renders an authorized help page at /help with a static contact card and a validated contact
 * form, built by hand through RenderTreeBuilder rather than Razor markup. The _submitted flag
 * chooses between the form and a success panel. SubmitForm posts _form to the help API and sets
 * the flag on success, and ResetForm replaces the model and clears the flag to bring the form
 * back. RenderFormBody lays out the fields, each drawn by RenderInputField, which wires Value,
 * ValueChanged and ValueExpression the way a two-way binding would. Validation comes from the
 * DataAnnotations attributes on ContactFormModel.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Help;

[Authorize]
[Route("/help")]
public class Help : BaseComponent
{
    [Inject] private IAPIService ApiService { get; set; }

    /// <summary>
    /// Bound as the EditForm Model. The input callbacks in RenderFormBody write its properties
    /// directly, and ResetForm replaces it rather than clearing it.
    /// </summary>
    private ContactFormModel _form = new();
    /// <summary>
    /// Chooses which branch BuildRenderTree draws: false shows the form and true shows the success
    /// panel.
    /// </summary>
    private bool _submitted;

    /// <summary>
    /// Constant HTML added as one raw markup frame. It holds no dynamic values, so it never changes
    /// between renders.
    /// </summary>
    private const string ContactCardMarkup =
        "<div class=\"card mb-3\"><div class=\"card-body p-3\"><h6 class=\"card-title fw-medium mb-3\">Contact Us</h6>" +
        "<div class=\"d-flex flex-column gap-2\">" +
        "<div class=\"d-flex align-items-center gap-2\"><span class=\"material-symbols-outlined text-primary\" style=\"font-size:20px;\">phone</span>" +
        "<div><div class=\"text-muted\" style=\"font-size:0.75rem;\">Phone</div>" +
        "<a href=\"tel:+919000000000\" class=\"fw-medium text-decoration-none\">+91 9000000000</a></div></div>" +
        "<div class=\"d-flex align-items-center gap-2\"><span class=\"material-symbols-outlined text-success\" style=\"font-size:20px;\">mail</span>" +
        "<div><div class=\"text-muted\" style=\"font-size:0.75rem;\">Email</div>" +
        "<a href=\"mailto:support@retail-help.example\" class=\"fw-medium text-decoration-none\">support@retail-help.example</a></div></div>" +
        "<div class=\"d-flex align-items-center gap-2\"><span class=\"material-symbols-outlined text-success\" style=\"font-size:20px;\">chat</span>" +
        "<div><div class=\"text-muted\" style=\"font-size:0.75rem;\">WhatsApp</div>" +
        "<a href=\"https://wa.me/919000000000\" target=\"_blank\" class=\"fw-medium text-decoration-none\">Chat on WhatsApp</a></div></div>" +
        "</div></div></div>";

    /// <summary>
    /// Wired to OnValidSubmit, so it runs only after the DataAnnotationsValidator has passed every
    /// rule on ContactFormModel.
    /// </summary>
    private async Task SubmitForm()
    {
        // The post runs inside RunBusy, and the submit button reads IsBusy to disable itself and
        // show the spinner.
        await RunBusy(async () =>
        {
            var response = await ApiService.PostAsync<ResponseModel<bool>>("api/help/SubmitContactForm", _form);
            // A null response, or an IsSuccess that is false or null, counts as failure. Only an
            // explicit true switches the page to the success panel.
            if (response?.IsSuccess == true)
            {
                _submitted = true;
            }
            else
            {
                // Falls back to fixed text when the response or its Message is null. The form
                // keeps its values, so the user can retry.
                ShowError(response?.Message ?? "Failed to send message. Please try again.", 2500);
            }
        });
    }

    /// <summary>
    /// Runs from the success panel's button. The fresh model has empty Name, Email and Message and
    /// a null Phone. Setting _submitted back to false makes BuildRenderTree create the EditForm
    /// again, so earlier input and validation messages do not come back.
    /// </summary>
    private void ResetForm()
    {
        _form = new ContactFormModel();
        _submitted = false;
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position, so the diff can match
    /// frames between renders. The two branches use separate ranges, 12–21 and 22–25.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Help & Support")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "container-fluid px-0 py-2");
        builder.AddAttribute(4, "style", "max-width: 700px;");
        builder.AddMarkupContent(5, "<h6 class=\"fw-medium mb-3\">Help &amp; Support</h6>");
        builder.AddMarkupContent(6, ContactCardMarkup);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card-body p-3");
        builder.AddMarkupContent(11, "<h6 class=\"card-title fw-medium mb-3\">Send us a Message</h6>");

        if (_submitted)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "text-center py-4");
            builder.AddMarkupContent(14, "<span class=\"material-symbols-outlined text-success\" style=\"font-size:48px;\">check_circle</span>");
            builder.AddMarkupContent(15, "<p class=\"fw-medium mt-2 mb-1\">Message sent!</p>");
            builder.AddMarkupContent(16, "<p class=\"text-muted\" style=\"font-size:0.85rem;\">We'll get back to you within 24 hours.</p>");
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "btn btn-outline-primary btn-sm mt-2");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetForm));
            builder.AddContent(21, "Send another message");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<EditForm>(22);
            builder.AddComponentParameter(23, "Model", _form);
            builder.AddComponentParameter(24, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitForm));
            // The EditContext argument is ignored. The method group RenderFormBody is itself a
            // RenderFragment, so the lambda just returns it.
            builder.AddAttribute(25, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormBody));
            builder.CloseComponent();
        }

        // Closes card-body, then card, then the outer container, in reverse order of opening.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Child content of the EditForm. DataAnnotationsValidator links the cascading EditContext to
    /// the attributes on ContactFormModel, and ValidationSummary lists the resulting messages above
    /// the fields.
    /// </summary>
    private void RenderFormBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row g-2");

        // Each field sits in its own region, so RenderInputField can start its sequence numbers at
        // 0 without clashing with this method's numbers.
        builder.OpenRegion(4);
        RenderInputField<InputText>(builder, "col-12 col-sm-6", "Your Name", _form.Name,
            value => _form.Name = value, () => _form.Name,
            new Dictionary<string, object>
            {
                ["class"] = "form-control form-control-sm",
                ["placeholder"] = "Enter your name",
            });
        builder.CloseRegion();

        builder.OpenRegion(5);
        RenderInputField<InputText>(builder, "col-12 col-sm-6", "Email", _form.Email,
            value => _form.Email = value, () => _form.Email,
            new Dictionary<string, object>
            {
                ["class"] = "form-control form-control-sm",
                ["type"] = "email",
                ["placeholder"] = "Enter your email",
            });
        builder.CloseRegion();

        builder.OpenRegion(6);
        // Phone has no Required attribute, so leaving it empty passes validation. Only its
        // 20-character limit applies.
        RenderInputField<InputText>(builder, "col-12 col-sm-6", "Phone (optional)", _form.Phone,
            value => _form.Phone = value, () => _form.Phone,
            new Dictionary<string, object>
            {
                ["class"] = "form-control form-control-sm",
                ["placeholder"] = "+91 XXXXX XXXXX",
            });
        builder.CloseRegion();

        builder.OpenRegion(7);
        RenderInputField<InputTextArea>(builder, "col-12", "Message", _form.Message,
            value => _form.Message = value, () => _form.Message,
            new Dictionary<string, object>
            {
                ["class"] = "form-control form-control-sm",
                ["rows"] = "2",
                ["placeholder"] = "Describe your issue or question...",
            });
        builder.CloseRegion();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-12 d-flex justify-content-end");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "submit");
        builder.AddAttribute(12, "class", "btn btn-primary btn-sm");
        // When the value is false, Blazor leaves out the disabled attribute. While it is true, a
        // second click cannot submit the form again.
        builder.AddAttribute(13, "disabled", IsBusy);
        if (IsBusy)
        {
            builder.AddMarkupContent(14, "<span class=\"spinner-border spinner-border-sm me-1\" role=\"status\" aria-hidden=\"true\"></span>");
            builder.AddMarkupContent(15, "<span>Sending...</span>");
        }
        else
        {
            builder.AddMarkupContent(16, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;vertical-align:middle;margin-right:4px;\">send</span>");
            builder.AddMarkupContent(17, "<span>Send Message</span>");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderInputField<TInput>(RenderTreeBuilder builder, string columnClass, string label, string value,
        Action<string> setValue, Expression<Func<string>> valueExpression, IReadOnlyDictionary<string, object> attributes)
        where TInput : IComponent
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.AddMarkupContent(2, $"<label class=\"form-label form-label-sm\">{label}</label>");
        builder.OpenComponent<TInput>(3);
        // The input components collect unmatched attributes such as class, type, rows and
        // placeholder and place them on the rendered element.
        builder.AddMultipleAttributes(4, attributes);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    public class ContactFormModel
    {
        /// <summary>
        /// Required rejects empty strings as well as null, so the string.Empty defaults still fail
        /// until the user types something.
        /// </summary>
        [Required(ErrorMessage = "Name is required")]
        [MaxLength(100)]
        public string Name { get; set; } = string.Empty;

        [Required(ErrorMessage = "Email is required")]
        [EmailAddress(ErrorMessage = "Enter a valid email")]
        [MaxLength(200)]
        public string Email { get; set; } = string.Empty;

        [MaxLength(20)]
        public string Phone { get; set; }

        [Required(ErrorMessage = "Message is required")]
        [MaxLength(2000)]
        public string Message { get; set; } = string.Empty;
    }
}
