// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The opening cash and bank money entered for each store (stored only; the accounting area posts them).
using System.Collections.Concurrent;

namespace ApiStandIn;

public sealed class OpeningBalance
{
    public decimal? Cash { get; set; }
    public decimal? Bank { get; set; }
    public DateTime Date { get; set; }
}

public sealed class OpeningBalances
{
    private readonly ConcurrentDictionary<Guid, OpeningBalance> _byStore = new();

    public OpeningBalance? Find(Guid storeId) => _byStore.GetValueOrDefault(storeId);

    /// <summary>A null figure leaves what was entered before.</summary>
    public void Save(Guid storeId, decimal? cash, decimal? bank)
    {
        var entry = _byStore.GetOrAdd(storeId, _ => new OpeningBalance());
        lock (entry)
        {
            entry.Cash = cash ?? entry.Cash;
            entry.Bank = bank ?? entry.Bank;
            entry.Date = MELNOVO.RetailManagement.Domain.BusinessClock.Today;
        }
    }
}
