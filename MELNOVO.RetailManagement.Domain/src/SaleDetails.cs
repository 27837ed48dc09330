using System.ComponentModel.DataAnnotations.Schema;
using MELNOVO.RetailManagement.Entities.Models;

namespace MELNOVO.RetailManagement.Domain;


public class SaleDetails : BaseEntityWithStore
{
    [ForeignKey("ProductId")]
    public Guid ProductId { get; set; }

    public string ProductName { get; set; }

    public string? HSNCode { get; set; }      // Item HSN code printed on the invoice
    public Products Product { get; set; }


    /// <summary>
    /// Held in EntryUnit, not base units. Example: 3 entered as Strip with ConversionToBase 10
    /// gives BaseQuantity 30. A factor of 0 or less is read as 1, so BaseQuantity then equals
    /// Quantity.
    /// </summary>
    public decimal Quantity { get; set; }

    // Unit the line was entered in (the item's base unit or its PurchaseUnit). Null on
    // lines saved before secondary units existed - those are read as base-unit amounts.
    public UOMEnum? EntryUnit { get; set; }

    // Quantity rebased to the item's base unit. Stock and CostPerBaseUnit are always
    // carried in base units, so the arithmetic lives here once instead of being redone
    // at every call site.
    [NotMapped]
    public decimal BaseQuantity => Quantity * (ConversionToBase <= 0 ? 1 : ConversionToBase);
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal DiscountPercentage { get; set; }
    public decimal LineTotal { get; set; }

    // ── Frozen tax/discount snapshot (PRD 8.5.4) ────────────────────────────
    // Captured once at invoice creation. Historical invoices are NEVER
    // recomputed from product master data — the GST Reports and any reprint
    // are all served from these persisted amounts.
    public decimal TaxableAmount { get; set; }            // (qty × SP) − line discount + its share of any additional discount
    public decimal AdditionalDiscountShare { get; set; }  // this line's share of any additional (non-line) discount (PRD 11.5) - 0 when none
    /// <summary>
    /// Rates and amounts are kept on each line so the invoice-level CGST, SGST, IGST and Cess
    /// totals can be summed from them, never from the product master.
    /// </summary>
    public decimal CGSTRate { get; set; }
    public decimal SGSTRate { get; set; }
    public decimal IGSTRate { get; set; }
    public decimal CGSTAmount { get; set; }
    public decimal SGSTAmount { get; set; }
    public decimal IGSTAmount { get; set; }
    public decimal CessAmount { get; set; }

    // Conversion factor at sale time — how many base units one entry unit equals.
    // Frozen so a later change to the item's secondary conversion factor never
    // rewrites an old invoice's cost/ledger math (PRD 8.5.4).
    public decimal ConversionToBase { get; set; } = 1;

    /// <summary>
    /// Foreign key of the Sales invoice this line belongs to.
    /// </summary>
    public Guid SalesId { get; set; }

    // Moving-average cost per BASE_UNIT at the time of sale (wac_after_sale). Frozen on
    // the line so per-invoice profit reports stay accurate as stock changes. Null on
    // lines saved before WAC existed - those fall back to the product's live
    // AverageCostPrice only when reports are computed.
    public decimal? CostPerBaseUnit { get; set; }

    // Which stock lot this line drew from, for clinics that enable batch & expiry
    // tracking. Null on every line until an invoice has been batch-allocated, so an
    // unbatched store's behaviour never changes; nulled again if its invoice is deleted.
    public Guid? BatchId { get; set; }
    /// <summary>
    /// Null whenever BatchId is null, and also when the batch was not loaded together with the
    /// line.
    /// </summary>
    public ItemBatch? Batch { get; set; }
}
