/*
 * Builds the app's root render tree in code: an authentication-state cascade wraps a Router that
 * finds pages in MainLayout's assembly. Each matched page gets either a plain RouteView in
 * LoginLayout, when it carries AllowAnonymous, or an AuthorizeRouteView in MainLayout that shows a
 * spinner while authorizing and AccessDenied or a login redirect when refused. Both branches are
 * followed by focus handling. After the first render it calls the hideSplash script function once.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Layout;
using MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

namespace MELNOVO.RetailManagement.UI.Shared
{
    public class Routes : Common.BaseComponent
    {
        /// <summary>
        /// The base lifecycle runs first. The splash call then happens once per instance, because
        /// firstRender is true only on the first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                // Ask the host to remove its native splash overlay now
                // that the first frame has rendered.
                await InvokeJsSafeAsync("hideSplash");
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The cascade supplies the authentication state that AuthorizeRouteView and the
            // NotAuthorized fragment read, so the Router must stay nested inside it. Sequence
            // numbers are fixed literals per call site so the renderer can match frames when it
            // diffs renders.
            builder.OpenComponent<CascadingAuthenticationState>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(stateBuilder =>
            {
                stateBuilder.OpenComponent<Router>(2);
                // Only pages in the assembly that contains MainLayout get routes.
                stateBuilder.AddComponentParameter(3, "AppAssembly", typeof(MainLayout).Assembly);
                stateBuilder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => routeBuilder =>
                {
                    // Inherit is true, so AllowAnonymous on a base page class also makes a page
                    // public.
                    var allowsAnonymous = routeData.PageType
                        .GetCustomAttributes(typeof(AllowAnonymousAttribute), true).Length != 0;

                    if (allowsAnonymous)
                    {
                        // Public pages skip authorization and render in LoginLayout, so the
                        // sign-in page can show before anyone is signed in.
                        routeBuilder.OpenComponent<RouteView>(5);
                        routeBuilder.AddComponentParameter(6, "RouteData", routeData);
                        routeBuilder.AddComponentParameter(7, "DefaultLayout", typeof(LoginLayout));
                        routeBuilder.CloseComponent();
                    }
                    else
                    {
                        routeBuilder.OpenComponent<AuthorizeRouteView>(8);
                        routeBuilder.AddComponentParameter(9, "RouteData", routeData);
                        routeBuilder.AddComponentParameter(10, "DefaultLayout", typeof(MainLayout));
                        // Shown while the authentication state is still pending: a large
                        // indeterminate spinner centred in at least 60% of the viewport height.
                        routeBuilder.AddAttribute(11, "Authorizing", (RenderFragment)(waitBuilder =>
                        {
                            waitBuilder.OpenElement(12, "div");
                            waitBuilder.AddAttribute(13, "class", "d-flex align-center justify-center");
                            waitBuilder.AddAttribute(14, "style", "min-height:60vh");
                            waitBuilder.OpenComponent<MudProgressCircular>(15);
                            waitBuilder.AddComponentParameter(16, "Indeterminate", true);
                            waitBuilder.AddComponentParameter(17, "Size", Size.Large);
                            waitBuilder.CloseComponent();
                            waitBuilder.CloseElement();
                        }));
                        routeBuilder.AddAttribute(18, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => deniedBuilder =>
                        {
                            // A signed-in user who fails the page's policy or role check sees
                            // AccessDenied, inside the default layout that AuthorizeRouteView
                            // already puts around this fragment (LoginLayout inside it would add
                            // MudBlazor's providers a second time, which throws). Anyone not
                            // signed in, or a null context, is redirected to login instead.
                            if (context?.User?.Identity?.IsAuthenticated ?? false)
                            {
                                deniedBuilder.OpenComponent<AccessDenied>(22);
                                deniedBuilder.CloseComponent();
                                return;
                            }

                            deniedBuilder.OpenComponent<RedirectToLogin>(23);
                            deniedBuilder.CloseComponent();
                        }));
                        routeBuilder.CloseComponent();
                    }

                    // Added after either route view, so each navigation moves focus to the page's
                    // first h1.
                    routeBuilder.OpenComponent<FocusOnNavigate>(24);
                    routeBuilder.AddComponentParameter(25, "RouteData", routeData);
                    routeBuilder.AddComponentParameter(26, "Selector", "h1");
                    routeBuilder.CloseComponent();
                }));
                stateBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
