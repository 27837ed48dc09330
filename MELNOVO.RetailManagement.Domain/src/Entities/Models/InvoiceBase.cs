/*
 * Gives sales invoices and purchase bills one set of stored columns: number, date and place of
 * supply, the party and its GSTIN, the totals from item total to grand total, what was paid and
 * returned, and the payment and document status.
 */
using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.Entities.Models;

/// <summary>
/// Number, party, stored totals and status shared by sales invoices and purchase bills.
/// </summary>
public class InvoiceBase : BaseEntityWithStore
{
    public string? InvoiceNo { get; set; }
    public DateTime InvoiceDate { get; set; }
    public string PlaceOfSupply { get; set; } = string.Empty;
    public decimal ItemTotal { get; set; }
    public decimal ItemDiscountTotal { get; set; }
    public decimal AdditionalDiscount { get; set; }
    public decimal TotalTax { get; set; }
    public decimal RoundOff { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal ReturnNoteTotal { get; set; }
    public PaymentStatus PaymentStatus { get; set; }
    public StatusEnum Status { get; set; }
    /// <summary>
    /// PartyId is the stored key; Party is the nullable navigation to the same record.
    /// </summary>
    public Guid PartyId { get; set; }
    public string PartyGSTIN { get; set; } = string.Empty;
    public Party? Party { get; set; }
}
