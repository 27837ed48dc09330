using System.ComponentModel.DataAnnotations;
using Entities.Models;

namespace MELNOVO.RetailManagement.Domain
{
    public class Expense : BaseEntityWithStore
    {
        /// <summary>
        /// By default Required rejects empty and whitespace-only strings, so the string.Empty
        /// default fails validation until set.
        /// </summary>
        [Required, MaxLength(100)]
        public string Category { get; set; } = string.Empty; // Free text — forward-compat (new buckets need no schema change)

        /// <summary>
        /// A non-nullable decimal always has a value, so Required never fails here; zero and
        /// negatives pass.
        /// </summary>
        [Required]
        public decimal Amount { get; set; }

        /// <summary>
        /// Set at construction as a Kind.Utc instant, which BusinessClock converts to the IST day.
        /// An object saved later keeps its construction time.
        /// </summary>
        [Required]
        public DateTime ExpenseDate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// An enum is never null, so an unset mode passes as its default value.
        /// </summary>
        [Required]
        public PaymentMode PaymentMode { get; set; }

        /// <summary>
        /// Optional; the empty default passes validation.
        /// </summary>
        [MaxLength(500)]
        public string Notes { get; set; } = string.Empty;

        /// <summary>
        /// Optional; empty means no attachment path is stored.
        /// </summary>
        [MaxLength(1000)]
        public string AttachmentPath { get; set; } = string.Empty;

        /// <summary>
        /// The INTERACTIVE "recurring" checkbox. When true the API
        /// inserts a separate generator template and the FIRST sent trip of that series is stamped
        /// WITHOUT this flag — templates are never returned by list/trip/get/export endpoints and
        /// the due-generator skips them.
        /// </summary>
        public bool IsRecurring { get; set; }

        /// <summary>
        /// Free text limited to 50 chars. The inline list names the values it expects.
        /// </summary>
        [MaxLength(50)]
        public string RecurrenceFrequency { get; set; } = string.Empty; // RecurrenceFrequency.* (daily | monthly | yearly | weekly)

        public DateTime? RecurrenceEndDate { get; set; }

        /// <summary>
        /// Server-injected per-occurrence tracking window start for occurrence
        /// follow-ups — clients never send this; set when the user flags the stamped trip.
        /// </summary>
        public DateTime? RecurrenceTrackedFrom { get; set; }

        /// <summary>
        /// Interactive recurring: set on OCCURRENCE rows only —
        /// the Id of their generator TEMPLATE. Null on non-recurring and on interactive templates.
        /// </summary>
        public Guid? TemplateId { get; set; }

        /// <summary>The IST wall date this occurrence was generated for — the single (TemplateId, OccurrenceDate) dedupe key.</summary>
        public DateTime? OccurrenceDate { get; set; }

        /// <summary>
        /// For sale-linked (system-generated) expenses with a
        /// custom payment, links the expense to its source sale. Null on ordinary expenses.
        /// </summary>
        public Guid? SaleId { get; set; }

        /// <summary>
        /// HISTORY BOARD: party-linked expense — only when PaymentMode is CREDIT. Staff's
        /// creditors are its main suppliers ("Supplier" labels, no invoice); they never
        /// require the sales-time custom-recurring credit profile.
        /// </summary>
        public Guid? PartyId { get; set; }
        /// <summary>
        /// Navigation for PartyId.
        /// </summary>
        public Party? Party { get; set; }
    }
}
