/*
 * Relays a more-menu open request to its subscriber; without one, nothing happens.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Services;

public class MobileNavService
{
    public event Func<Task>? MoreMenuRequested;

    public async Task OpenMoreMenuAsync()
    {
        if (MoreMenuRequested != null)
            await MoreMenuRequested.Invoke();
    }
}
