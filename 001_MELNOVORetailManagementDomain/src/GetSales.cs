namespace MELNOVO.RetailManagement.Domain;

/// <summary>
/// A sales invoice as the API returns it.
/// </summary>
public class GetSales : BaseSalesDto
{
    public Guid Id { get; set; }
    public string? InvoiceNo { get; set; }
    public SalesTypeEnum SalesType { get; set; }
    public StatusEnum Status { get; set; }
    public PaymentStatus PaymentStatus { get; set; }

    public decimal ItemDiscountTotal { get; set; }
    public decimal TotalTax { get; set; }
    public decimal RoundOff { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal AdjustedToBalance { get; set; }

    public DateTime? CreatedDate { get; set; }
    /// <summary>
    /// Falls back to CreatedDate only when InvoiceDate holds DateTime.MinValue.
    /// </summary>
    public DateTime? DisplayDate => InvoiceDate != default ? InvoiceDate : CreatedDate;

    /// <summary>
    /// The status chip's text: cancellation first, then the payment state, as GetPurchase words
    /// it (a credit note's payments are refunds).
    /// </summary>
    public string StatusLabel
    {
        get
        {
            if (Status == StatusEnum.Cancelled) return "Cancelled";
            if (SalesType == SalesTypeEnum.CreditNote)
                return PaymentStatus switch
                {
                    PaymentStatus.PartiallyPaid => "Part. Refund",
                    PaymentStatus.FullyPaid or PaymentStatus.OverPaid => "Refunded",
                    _ => "Pending Refund"
                };
            return PaymentStatus switch
            {
                PaymentStatus.FullyReturned => "Returned",
                PaymentStatus.PartiallyReturned => "Part. Returned",
                PaymentStatus.FullyPaid or PaymentStatus.OverPaid => "Paid",
                PaymentStatus.PartiallyPaid => "Partial",
                _ => "Unpaid"
            };
        }
    }

    /// <summary>The status chip's class, in the same order as StatusLabel.</summary>
    public string StatusBadgeClass
    {
        get
        {
            if (Status == StatusEnum.Cancelled) return "status-badge-cancelled";
            return PaymentStatus switch
            {
                PaymentStatus.FullyReturned => "status-badge-returned",
                PaymentStatus.PartiallyReturned => "status-badge-partial-returned",
                PaymentStatus.FullyPaid or PaymentStatus.OverPaid => "status-badge-paid",
                PaymentStatus.PartiallyPaid => "status-badge-partial",
                _ => "status-badge-unpaid"
            };
        }
    }

    /// <summary>
    /// Link the customer can pay the invoice at; printed as a QR code on the receipt.
    /// </summary>
    public string? PaymentLink { get; set; }

    public Guid PartyId { get; set; }
    public string PartyGSTIN { get; set; } = string.Empty;
    public PartyData? Party { get; set; }
    public StoreData? Store { get; set; }
    public string StoreGSTIN { get; set; } = string.Empty;
    public string StoreDrugLicenseNo { get; set; } = string.Empty;
    public string SupplyType { get; set; } = string.Empty;
    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
}
