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

    public decimal ItemTotal { get; set; }
    public decimal ItemDiscountTotal { get; set; }
    public decimal TotalTax { get; set; }
    public decimal RoundOff { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal ReturnNoteTotal { get; set; }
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

    public Guid? LinkedInvoiceId { get; set; }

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
    /// <summary>
    /// As on GetPurchase: only a positive CGST, SGST or IGST total makes GST applicable.
    /// </summary>
    public bool IsGSTApplicable => TotalCGST > 0 || TotalSGST > 0 || TotalIGST > 0;

    /// <summary>
    /// Only the returned statuses lock payments; Cancelled alone does not.
    /// </summary>
    public bool ArePaymentsLocked =>
        PaymentStatus is PaymentStatus.FullyReturned or PaymentStatus.PartiallyReturned;

    /// <summary>The status chip's colour, in the same order as StatusLabel (as GetPurchase's).</summary>
    public string StatusColor
    {
        get
        {
            if (Status == StatusEnum.Cancelled) return "#757575";
            return PaymentStatus switch
            {
                PaymentStatus.FullyReturned     => "#5e35b1",
                PaymentStatus.PartiallyReturned => "#7b1fa2",
                PaymentStatus.FullyPaid or PaymentStatus.OverPaid => "#2e7d32",
                PaymentStatus.PartiallyPaid     => "#e65100",
                _                               => "#c62828"
            };
        }
    }
}
