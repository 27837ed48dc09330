// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The store area: the reads the shell makes at start-up (setup status, store detail, store
// settings), which answer whether or not the store is paid, and the gated rest: the store list,
// add and edit, setup done, settings save, document sequences and the opening money.
namespace ApiStandIn.Endpoints;

public static class StoreEndpoints
{
    public static void Map(IEndpointRouteBuilder app)
    {
        // StoreSetupStatus of the signed-in user's store. The store counts as set up when it has a
        // name and an address, or once the owner has finished or dismissed the wizard.
        app.MapGet("api/store/SetupStatus", (HttpContext context, Users users, Stores stores, OpeningBalances openingBalances) =>
        {
            var store = CurrentStore(context, users, stores);
            if (store is null) return Api.NotFound("Your account has no store.");
            var missingAddress = string.IsNullOrWhiteSpace(store.Address);
            var complete = !string.IsNullOrWhiteSpace(store.StoreName) && !missingAddress;
            return Api.Ok(new
            {
                setupSeen = store.SetupSeen,
                needsSetup = !store.SetupSeen && !complete,
                hasOpeningBalance = openingBalances.Find(store.Id) is not null,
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

        app.MapGet("api/store/ViewStoreList", (Stores stores, int? page, int? size) =>
            Api.Ok(Paging.Page(stores.All, page, size)));

        app.MapPost("api/store/AddStore", (StoreInput input, HttpContext context, Users users, Stores stores) =>
        {
            var by = users.Current(context.User)?.Email;
            var store = stores.Add(input.StoreName?.Trim() ?? "", input.Address?.Trim() ?? "", input.IndustryType, by);
            stores.Update(store, input, by);
            return Api.Ok(store, "Store created.");
        });

        app.MapPut("api/store/EditStore", (StoreInput input, HttpContext context, Users users, Stores stores) =>
        {
            if (stores.Find(input.Id) is not { } store) return Api.NotFound("Store not found.");
            stores.Update(store, input, users.Current(context.User)?.Email);
            return Api.Ok(store, "Store updated.");
        });

        // The owner has finished or dismissed the setup wizard: SetupStatus stops asking.
        app.MapPost("api/store/CompleteSetup", (HttpContext context, Users users, Stores stores) =>
        {
            if (CurrentStore(context, users, stores) is not { } store) return Api.NotFound("Your account has no store.");
            store.SetupSeen = true;
            return Api.Ok(null);
        });

        // Stores the dictionary the client sends, key by key, for ViewStoreSettings to read back.
        app.MapPut("api/storesettings/BulkUpdateSettings", (SettingsInput input, Stores stores) =>
        {
            if (stores.Find(input.StoreId) is not { } store) return Api.NotFound("Store not found.");
            foreach (var (key, value) in input.Settings ?? []) store.Settings[key] = value;
            store.SettingsUpdated = DateTime.UtcNow;
            return Api.Ok(null, "Settings saved.");
        });

        // SequenceListResponse { storeId, items: [SequenceItemDto] }, one item per sequence type.
        app.MapGet("api/sequence/ViewSequences/{id:guid}", (Guid id, Stores stores, Sequences sequences) =>
            stores.Find(id) is null
                ? Api.NotFound("Store not found.")
                : Api.Ok(new { storeId = id, items = sequences.For(id) }));

        app.MapPut("api/sequence/UpdateSequences", (SequencesInput input, Stores stores, Sequences sequences) =>
        {
            if (stores.Find(input.StoreId) is null) return Api.NotFound("Store not found.");
            foreach (var item in input.Items ?? [])
                sequences.Set(input.StoreId, item.SequenceType, item.Prefix, item.NextNumber);
            return Api.Ok(null, "Sequences saved.");
        });

        // The next number of a series as text; the type comes as its name ("SaleInvoice") or number.
        app.MapGet("api/sequence/ViewPreview/{id:guid}/{type}", (Guid id, string type, Stores stores, Sequences sequences) =>
        {
            if (stores.Find(id) is null) return Api.NotFound("Store not found.");
            if (!Enum.TryParse<SequenceType>(type, true, out var sequenceType) || !Enum.IsDefined(sequenceType))
                return Api.NotFound($"No sequence type {type}.");
            return Api.Ok(sequences.Preview(id, sequenceType));
        });

        // OpeningBalanceStatus of the signed-in user's store: what was entered, and the cash and bank
        // that the ledger holds now (as ViewCashBankBalance reads them). It has transactions once
        // the books move cash or bank other than by the opening money, which posts one line each.
        app.MapGet("api/ownermoney/ViewOpeningBalanceStatus", (HttpContext context, Users users, Stores stores,
            OpeningBalances openingBalances, Ledger ledger) =>
        {
            if (CurrentStore(context, users, stores) is not { } store) return Api.NotFound("Your account has no store.");
            var entered = openingBalances.Find(store.Id);
            var postings = ledger.Postings(store.Id);
            var cash = Ledger.System(store.Id, "Cash");
            var bank = Ledger.System(store.Id, "Bank");
            var openingLines = (entered?.Cash is null or 0 ? 0 : 1) + (entered?.Bank is null or 0 ? 0 : 1);
            return Api.Ok(new
            {
                enteredCash = entered?.Cash ?? 0,
                enteredBank = entered?.Bank ?? 0,
                hasTransactions = postings.Count(p => p.AccountId == cash || p.AccountId == bank) > openingLines,
                booksCash = AccountingEndpoints.Balance(postings, cash),
                booksBank = AccountingEndpoints.Balance(postings, bank),
            });
        });

        app.MapPut("api/ownermoney/SaveOpeningBalances", (OpeningBalancesInput input, HttpContext context, Users users, Stores stores, OpeningBalances openingBalances) =>
        {
            if (CurrentStore(context, users, stores) is not { } store) return Api.NotFound("Your account has no store.");
            openingBalances.Save(store.Id, input.CashToday, input.BankToday);
            return Api.Ok(null, "Opening money saved.");
        });
    }

    public sealed record SettingsInput(Guid StoreId, Dictionary<string, string>? Settings);

    public sealed record SequenceInput(SequenceType SequenceType, string? Prefix, int NextNumber);

    public sealed record SequencesInput(Guid StoreId, List<SequenceInput>? Items);

    public sealed record OpeningBalancesInput(decimal? CashToday, decimal? BankToday);

    public static Store? CurrentStore(HttpContext context, Users users, Stores stores) =>
        users.Current(context.User) is { } user ? stores.Find(user.StoreId) : null;
}
