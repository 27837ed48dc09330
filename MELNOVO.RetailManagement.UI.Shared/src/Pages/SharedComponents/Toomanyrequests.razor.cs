/*
 * A static page at /toomanyrequests that shows a fixed alert telling the user to try again later
 * and to contact support if the problem continues. It has no parameters, state or calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    [Route("/toomanyrequests")]
    public class Toomanyrequests : BaseComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0,
                "<div class=\"alert alert-danger\"><h4 class=\"alert-heading\">Too Many Requests</h4>" +
                "<p>We are currently experiencing a high volume of requests. Please try again later.</p>" +
                "<hr>" +
                "<p class=\"mb-0\">If the issue persists, please contact support.</p></div>");
        }
    }
}
