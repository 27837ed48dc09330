namespace MELNOVO.RetailManagement.Domain
{
    /// <summary>
    /// Backed by short and starting at 1, so the default 0 names no action.
    /// </summary>
    public enum AuditAction : short
    {
        Insert = 1,
        Update = 2,
        Delete = 3
    }
}
