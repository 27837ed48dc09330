// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The parties (customers and suppliers) of each store, kept in memory as the UI's GetParty; each
// answer carries the balance computed from the party's stored sales and purchases.
using System.Collections.Concurrent;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn;

public sealed class Parties(Sales sales, PurchaseBills bills)
{
    private readonly ConcurrentDictionary<Guid, (Guid StoreId, GetParty Party)> _parties = new();

    public GetParty Add(Guid storeId, CreateParty party)
    {
        var stored = new GetParty { Id = Guid.NewGuid() };
        Copy(party, stored);
        _parties[stored.Id] = (storeId, stored);
        return WithBalance(stored);
    }

    /// <summary>A party of any store, by id.</summary>
    public GetParty? Find(Guid id) =>
        _parties.TryGetValue(id, out var entry) ? WithBalance(entry.Party) : null;

    public GetParty? Find(Guid storeId, Guid id) =>
        _parties.TryGetValue(id, out var entry) && entry.StoreId == storeId ? WithBalance(entry.Party) : null;

    /// <summary>The store's parties by name.</summary>
    public IReadOnlyList<GetParty> All(Guid storeId) =>
        _parties.Values.Where(entry => entry.StoreId == storeId)
            .Select(entry => WithBalance(entry.Party))
            .OrderBy(party => party.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>Replaces the saved fields of the store's party <c>party.Id</c>; null when there is none.</summary>
    public GetParty? Update(Guid storeId, UpdateParty party)
    {
        if (Find(storeId, party.Id) is not { } stored) return null;
        Copy(party, stored);
        return WithBalance(stored);
    }

    /// <summary>Removes the party with its sales and purchases.</summary>
    public bool Remove(Guid storeId, Guid id)
    {
        if (Find(storeId, id) is null || !_parties.TryRemove(id, out _)) return false;
        sales.RemoveForParty(id);
        bills.RemoveForParty(id);
        return true;
    }

    private static void Copy(CreateParty from, GetParty to)
    {
        to.Type = from.Type;
        to.Name = from.Name?.Trim();
        to.CountryCode = from.CountryCode;
        to.Mobile = from.Mobile;
        to.Email = from.Email;
        to.Address = from.Address;
        to.GSTIN = from.GSTIN;
        to.PAN = from.PAN;
        to.StateCode = from.StateCode;
        to.CreditLimit = from.CreditLimit;
        to.BankDetails = from.BankDetails;
    }

    /// <summary>
    /// Balance: what the store owes the party less what the party owes the store (negative when a
    /// customer owes, positive when the store owes a supplier); the credit left is the limit less
    /// what the party owes.
    /// </summary>
    private GetParty WithBalance(GetParty party)
    {
        var receivable = sales.OutstandingFor(party.Id);
        party.Balance = bills.OutstandingFor(party.Id) - receivable;
        party.AvailableCreditLimit = party.CreditLimit - receivable;
        return party;
    }
}
