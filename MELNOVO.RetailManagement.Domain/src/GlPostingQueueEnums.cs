/*
 * The states of a GL posting issue, together with the string codes for the kinds of problem found.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum GlPostingIssueStatus
    {
        Open = 0,
        Processing = 1,
        NeedsReview = 2,
        Resolved = 3
    }
}

namespace MELNOVO.RetailManagement.Domain.DTOs
{
    /// <summary>
    /// Constants rather than an enum, so the codes store and compare as plain text; each one equals
    /// its own field name.
    /// </summary>
    public static class GlProblem
    {
        public const string Queued = "Queued";
        public const string NeedsReview = "NeedsReview";
        public const string MissingEntry = "MissingEntry";
        public const string DuplicateEntry = "DuplicateEntry";
        public const string StaleEntry = "StaleEntry";
        public const string OrphanEntry = "OrphanEntry";
    }
}
