using System.ComponentModel.DataAnnotations;
using Entities.Models;

namespace MELNOVO.RetailManagement.Domain
{
    /// <summary>
    /// Per-store document number series. One row per (Store, SequenceType).
    /// Concurrency is guaranteed by a transaction-scoped row lock SELECT ... FOR UPDATE on this row
    /// when allocating the next number — no global sequences. See DocumentSequenceService.
    /// </summary>
    public class DocumentSequence : BaseEntityWithStore
    {
        /// <summary>
        /// Together with the store, this picks the series, so each type numbers independently per
        /// store.
        /// </summary>
        public SequenceTypeEnum SequenceType { get; set; }

        /// <summary>
        /// Optional prefix prepended to the padded number, e.g. "B" → "B0000042".
        /// Empty by default (number is 8-digit padded on its own).
        /// </summary>
        [Required, MaxLength(50)]
        public string Prefix { get; set; } = string.Empty;

        /// <summary>
        /// The number that will be allocated NEXT. New rows are seeded with 1.
        /// Allocation (DocumentSequenceService) is atomic under the FOR UPDATE row lock.
        /// </summary>
        public int NextNumber { get; set; } = 1;
    }
}
