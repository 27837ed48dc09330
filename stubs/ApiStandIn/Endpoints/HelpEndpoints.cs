// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The help page's contact form: the message is kept in memory. It answers whether or not the
// store is paid, so a shop whose plan has ended can still write to support.
namespace ApiStandIn.Endpoints;

public sealed record ContactForm(string? Name, string? Email, string? Phone, string? Message);

public static class HelpEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        app.MapPost("api/help/SubmitContactForm", (ContactForm form, HttpContext context, HelpMessages messages, Users users) =>
        {
            messages.Add(new ContactMessage(form.Name, form.Email, form.Phone, form.Message,
                users.Current(context.User)?.Email, DateTime.UtcNow));
            return Api.Ok(true, "Your message has been sent.");
        }).Ungated();
    }
}
