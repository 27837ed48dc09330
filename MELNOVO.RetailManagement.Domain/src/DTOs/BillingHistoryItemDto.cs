/*
 * One row of a billing history listing: when and what was billed, its period and amount, its
 * active state and payment reference, and whether its invoice can be downloaded.
 */
using System;

namespace MELNOVO.RetailManagement.Domain.DTOs
{
    public class BillingHistoryItemDto
    {
        public DateTime Date { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string PeriodText { get; set; }
        public decimal Amount { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Starts as Active whatever IsActive holds, because the two are set separately.
        /// </summary>
        public string StatusLabel { get; set; } = "Active";
        public string? PaymentReferenceId { get; set; }
        public bool CanDownloadInvoice { get; set; }
    }
}
