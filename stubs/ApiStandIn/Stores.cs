// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The stores, kept in memory; the JSON of a Store is the UI's GetStore.
using System.Collections.Concurrent;
using System.Text.Json.Serialization;

namespace ApiStandIn;

public sealed class Store
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public string StoreName { get; set; } = "";
    public string Address { get; set; } = "";
    /// <summary>IndustryTypeEnum as its number (Retail = 1 ... ElectronicsFurniture = 15).</summary>
    public int IndustryType { get; set; }
    public bool IsGSTRegistered { get; set; }
    public string? GSTIN { get; set; }
    public string? PAN { get; set; }
    public string? DrugLicenseNo { get; set; }
    public StoreBankDetails? BankDetails { get; set; }
    public string StateCode { get; set; } = "";
    public DateTime? CreatedDate { get; set; }
    public DateTime? ModifiedDate { get; set; }
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }

    /// <summary>Set once the owner has finished or dismissed the setup wizard.</summary>
    [JsonIgnore] public bool SetupSeen { get; set; }

    /// <summary>The store's settings as the UI keeps them: text values by key; empty until saved.</summary>
    [JsonIgnore] public ConcurrentDictionary<string, string> Settings { get; } = new();

    [JsonIgnore] public DateTime SettingsUpdated { get; set; }
}

public sealed class StoreBankDetails
{
    public string? BankName { get; set; }
    public string? AccountHolderName { get; set; }
    public string? AccountNo { get; set; }
    public string? IFSC { get; set; }
    public string? UPIID { get; set; }
}

/// <summary>The UI's CreateStore and UpdateStore (Id is Guid.Empty for a new store).</summary>
public sealed class StoreInput
{
    public Guid Id { get; set; }
    public string? StoreName { get; set; }
    public string? Address { get; set; }
    public int IndustryType { get; set; }
    public bool IsGSTRegistered { get; set; }
    public string? GSTIN { get; set; }
    public string? PAN { get; set; }
    public string? DrugLicenseNo { get; set; }
    public StoreBankDetails? BankDetails { get; set; }
    public string? StateCode { get; set; }
}

public sealed class Stores
{
    private readonly ConcurrentDictionary<Guid, Store> _stores = new();
    private readonly List<Guid> _order = new();

    public Store Add(string storeName, string address, int industryType, string? createdBy)
    {
        var now = DateTime.UtcNow;
        var store = new Store
        {
            StoreName = storeName,
            Address = address,
            IndustryType = industryType,
            CreatedDate = now,
            CreatedBy = createdBy,
            SettingsUpdated = now,
        };
        _stores[store.Id] = store;
        lock (_order) _order.Add(store.Id);
        return store;
    }

    public Store? Find(Guid id) => _stores.GetValueOrDefault(id);

    /// <summary>Writes what the UI's CreateStore / UpdateStore sent onto the store.</summary>
    public void Update(Store store, StoreInput input, string? modifiedBy)
    {
        store.StoreName = input.StoreName?.Trim() ?? "";
        store.Address = input.Address?.Trim() ?? "";
        store.IndustryType = input.IndustryType;
        store.IsGSTRegistered = input.IsGSTRegistered;
        store.GSTIN = input.GSTIN;
        store.PAN = input.PAN;
        store.DrugLicenseNo = input.DrugLicenseNo;
        store.BankDetails = input.BankDetails;
        store.StateCode = input.StateCode ?? "";
        store.ModifiedDate = DateTime.UtcNow;
        store.ModifiedBy = modifiedBy;
    }

    /// <summary>Stores in the order they were added; the first is the seeded owner's.</summary>
    public IReadOnlyList<Store> All
    {
        get { lock (_order) return _order.Select(id => _stores[id]).ToList(); }
    }
}
