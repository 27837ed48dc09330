/*
 * Read model of a saved purchase, layering stored totals, GST splits, party and store data and
 * display helpers on the BasePurchaseDto inputs. The label, badge class and colour getters each
 * check Status first, so Cancelled overrides any payment state; otherwise they map PaymentStatus,
 * and any unmatched value gets the Unpaid result.
 */
using System.Text.Json.Serialization;

namespace MELNOVO.RetailManagement.Domain;

public class GetPurchase : BasePurchaseDto
{
    public Guid Id { get; set; }
    public string? InvoiceNo { get; set; }
    public PurchaseTypeEnum PurchaseType { get; set; }
    public Guid? LinkedPurchaseId { get; set; }

    /// <summary>
    /// Stored amounts as saved; the inherited Subtotal(), CalculateTotalTax() and FinalTotal()
    /// recompute from lines instead of reading these.
    /// </summary>
    public decimal ItemTotal { get; set; }
    public decimal ItemDiscountTotal { get; set; }
    public decimal TotalTax { get; set; }
    public decimal RoundOff { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal ReturnNoteTotal { get; set; }
    public decimal AdjustedToBalance { get; set; }

    public PaymentStatus PaymentStatus { get; set; }
    public StatusEnum Status { get; set; }

    public string PartyGSTIN     { get; set; } = string.Empty;
    public string StoreGSTIN     { get; set; } = string.Empty;
    public string StoreDrugLicenseNo { get; set; } = string.Empty;

    public string SupplyType      { get; set; } = string.Empty;
    public string FinancialYear   { get; set; } = string.Empty;

    public Guid PartyId { get; set; }
    public PartyData? Party { get; set; }
    public StoreData? Store { get; set; }

    public DateTime? CreatedDate { get; set; }
    /// <summary>
    /// Falls back to CreatedDate only when InvoiceDate holds default(DateTime); the base
    /// initializer sets it to the current UTC time, so the fallback applies only when a default
    /// value is assigned.
    /// </summary>
    public DateTime? DisplayDate => InvoiceDate != default ? InvoiceDate : CreatedDate;
    public DateTime? ModifiedDate { get; set; }

    public decimal TotalCGST { get; set; }
    public decimal TotalSGST { get; set; }
    public decimal TotalIGST { get; set; }
    public decimal TotalCess { get; set; }
    /// <summary>
    /// Cess alone does not count: with only TotalCess above zero this is false.
    /// </summary>
    public bool IsGSTApplicable => TotalCGST > 0 || TotalSGST > 0 || TotalIGST > 0;
    /// <summary>
    /// Party.GSTIN wins whenever it is non-null, even if empty; PartyGSTIN is used only when Party
    /// or its GSTIN is null.
    /// </summary>
    public bool IsB2BSupplier   => GSTHelper.IsB2BParty(Party?.GSTIN ?? PartyGSTIN);

    public string StatusLabel
    {
        get
        {
            if (Status == StatusEnum.Cancelled) return "Cancelled";

            // Debit notes and purchase returns show refund progress; every other payment state,
            // the returned ones included, shows "Pending Refund".
            if (PurchaseType is PurchaseTypeEnum.DebitNote or PurchaseTypeEnum.PurchaseReturn)
                return PaymentStatus switch
                {
                    PaymentStatus.PartiallyPaid => "Part. Refund",
                    PaymentStatus.FullyPaid     => "Refunded",
                    _                           => "Pending Refund"
                };

            return PaymentStatus switch
            {
                PaymentStatus.FullyReturned     => "Returned",
                PaymentStatus.PartiallyReturned => "Part. Returned",
                PaymentStatus.FullyPaid         => "Paid",
                PaymentStatus.PartiallyPaid     => "Partial",
                _                               => "Unpaid"
            };
        }
    }

    /// <summary>
    /// Checks only PaymentStatus, so a cancelled purchase in a returned state still reports locked.
    /// </summary>
    public bool ArePaymentsLocked =>
        PaymentStatus is PaymentStatus.FullyReturned or PaymentStatus.PartiallyReturned;

    /// <summary>
    /// Does not branch on PurchaseType, so a fully paid debit note gets the same class as a paid
    /// invoice.
    /// </summary>
    public string StatusBadgeClass
    {
        get
        {
            if (Status == StatusEnum.Cancelled) return "status-badge-cancelled";
            return PaymentStatus switch
            {
                PaymentStatus.FullyReturned     => "status-badge-returned",
                PaymentStatus.PartiallyReturned => "status-badge-partial-returned",
                PaymentStatus.FullyPaid         => "status-badge-paid",
                PaymentStatus.PartiallyPaid     => "status-badge-partial",
                _                               => "status-badge-unpaid"
            };
        }
    }

    public string StatusColor
    {
        get
        {
            if (Status == StatusEnum.Cancelled) return "#757575";
            return PaymentStatus switch
            {
                PaymentStatus.FullyReturned     => "#5e35b1",
                PaymentStatus.PartiallyReturned => "#7b1fa2",
                PaymentStatus.FullyPaid         => "#2e7d32",
                PaymentStatus.PartiallyPaid     => "#e65100",
                _                               => "#c62828"
            };
        }
    }

    public string? CancelReason { get; set; }

    /// <summary>
    /// Hides the inherited AddPurchaseDetail list; the base calculation methods still read the
    /// inherited list, not these rows.
    /// </summary>
    [JsonPropertyName("purchaseDetails")]
    public List<GetPurchaseDetail>? PurchaseDetails { get; set; }
}
