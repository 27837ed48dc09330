namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// One change to a document, as the audit history endpoint lists it.
/// </summary>
public class AuditHistoryEntry
{
    public string User { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string What { get; set; } = string.Empty;
    public DateTime When { get; set; }
    public List<AuditFieldChange> Changes { get; set; } = new();
}

/// <summary>
/// A field's value before and after the change; Old is null for a value set for the first time.
/// </summary>
public class AuditFieldChange
{
    public string Field { get; set; } = string.Empty;
    public string? Old { get; set; }
    public string? New { get; set; }
}
