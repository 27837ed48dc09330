// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The store reads the shell makes at start-up (setup status, store detail, store settings).
// They answer whether or not the store is paid; the rest of the store area is gated.
namespace ApiStandIn.Endpoints;

public static class StoreEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        // StoreSetupStatus of the signed-in user's store. The store counts as set up when it has a
        // name and an address, or once the owner has finished or dismissed the wizard.
        app.MapGet("api/store/SetupStatus", (HttpContext context, Users users, Stores stores) =>
        {
            var store = CurrentStore(context, users, stores);
            if (store is null) return Api.NotFound("Your account has no store.");
            var missingAddress = string.IsNullOrWhiteSpace(store.Address);
            var complete = !string.IsNullOrWhiteSpace(store.StoreName) && !missingAddress;
            return Api.Ok(new
            {
                setupSeen = store.SetupSeen,
                needsSetup = !store.SetupSeen && !complete,
                hasOpeningBalance = false,
                missingAddress,
                store,
            });
        }).Ungated();

        app.MapGet("api/store/ViewStoreDetail/{id:guid}", (Guid id, Stores stores) =>
            stores.Find(id) is { } store ? Api.Ok(store) : Api.NotFound("Store not found."))
            .Ungated();

        // StoreSettingsResponse { storeId, settings: { key: text }, lastUpdated }.
        app.MapGet("api/storesettings/ViewStoreSettings/{id:guid}", (Guid id, Stores stores) =>
            stores.Find(id) is { } store
                ? Api.Ok(new
                {
                    storeId = store.Id,
                    settings = new SortedDictionary<string, string>(store.Settings),
                    lastUpdated = store.SettingsUpdated,
                })
                : Api.NotFound("Store not found."))
            .Ungated();
    }

    public static Store? CurrentStore(HttpContext context, Users users, Stores stores) =>
        users.Current(context.User) is { } user ? stores.Find(user.StoreId) : null;
}
