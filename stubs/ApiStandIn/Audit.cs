// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The change history of each store's documents (by document type and id), kept in memory as the
// UI's AuditHistoryEntry.
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn;

public sealed class Audit
{
    private readonly List<(Guid StoreId, string Type, Guid Id, AuditHistoryEntry Entry)> _entries = [];

    public void Record(Guid storeId, string type, Guid id, string user, string action, string what,
        List<AuditFieldChange>? changes = null)
    {
        var entry = new AuditHistoryEntry
        {
            User = user, Action = action, What = what, When = DateTime.UtcNow, Changes = changes ?? [],
        };
        lock (_entries) _entries.Add((storeId, type, id, entry));
    }

    /// <summary>One document's history, newest first.</summary>
    public IReadOnlyList<AuditHistoryEntry> For(Guid storeId, string type, Guid id)
    {
        lock (_entries)
            return _entries.Where(e => e.StoreId == storeId && e.Id == id
                    && string.Equals(e.Type, type, StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Entry).Reverse().ToList();
    }

    /// <summary>The fields whose text differs, old and new, in the order given.</summary>
    public static List<AuditFieldChange> Changes(params (string Field, string? Old, string? New)[] fields) =>
        fields.Where(f => f.Old != f.New)
            .Select(f => new AuditFieldChange { Field = f.Field, Old = f.Old, New = f.New })
            .ToList();
}
