/*
 * Signs the user out as soon as the /logout page initializes. It removes the stored token, clears
 * the dashboard cache when one is injected, and tells the authentication state provider that the
 * user has left. It then reloads the app at /login.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

/// <summary>
/// Logout page component
/// Clears authentication state and redirects to login
/// </summary>
[AllowAnonymous]
[Route("/logout")]
public class Logout : BaseComponent
{
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    [Inject] private IStorageService Storage { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    /// <summary>
    /// Declared nullable, so the check below skips cache clearing whenever this has no value.
    /// </summary>
    [Inject] private IDashboardCacheService? DashboardCache { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Remove token from storage
        await Storage.RemoveTokenAsync();
        
        // Clear dashboard cache
        if (DashboardCache != null)
        {
            await DashboardCache.ClearAsync();
        }
        
        // Notify authentication state has changed
        ((CustomAuthenticationStateProvider)AuthStateProvider).NotifyUserLogout();
        
        // Redirect to login
        Nav.NavigateTo("/login", true);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // This is shown only while the awaited steps above run, before the navigation replaces the
        // page.
        __builder.AddMarkupContent(0, @"<p>Signing out...</p>");
    }
}
