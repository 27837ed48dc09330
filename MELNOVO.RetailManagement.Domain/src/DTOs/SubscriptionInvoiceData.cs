/*
 * The fields a subscription invoice shows: its number and date, the payment reference, the buyer's
 * name, email, GSTIN and address, the item and period text, and the gross amount.
 */
using System;

namespace MELNOVO.RetailManagement.Domain.DTOs
{
    public class SubscriptionInvoiceData
    {
        public string? InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string? PaymentReferenceId { get; set; }
        public string? BuyerName { get; set; }
        public string? BuyerEmail { get; set; }
        public string? BuyerGstin { get; set; }
        public string? BuyerAddress { get; set; }
        public string? ItemDescription { get; set; }
        public string? PeriodText { get; set; }
        public decimal GrossAmount { get; set; }
    }
}
