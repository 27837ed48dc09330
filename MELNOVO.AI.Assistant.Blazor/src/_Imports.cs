/*
 * Brings the Blazor forms, routing, web, virtualization, dependency-injection and JS-interop
 * namespaces into scope for the library, alongside a class with one empty method.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MELNOVO.AI.Assistant.Blazor;

namespace MELNOVO.AI.Assistant.Blazor
{
    public class _Imports
    {
        /// <summary>
        /// Empty body, so calling Execute has no effect.
        /// </summary>
        protected void Execute()
        {
        }
    }
}
