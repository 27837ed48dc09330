using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Subscription
{
    // Forwards to the unified page so any stale link or bookmark still lands in the right place.
    [Authorize]
    [Route("/subscription/upgrade")]
    public class SubscriptionUpgrade : BaseComponent
    {
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// replace: true swaps the history entry, so Back skips this address instead of landing on
        /// it and being forwarded again.
        /// </summary>
        protected override void OnInitialized()
            => Navigation.NavigateTo("/purchase/renew-or-upgrade", replace: true);
    }
}
