/*
 * Checks two UI-facing rules. The first is how a purchase's payment status and cancellation turn
 * into a label, with return documents worded as refunds. The second is which units a new item
 * draft starts with for each industry.
 */
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Helpers;

namespace MELNOVO.RetailManagement.Tests.Domain;

public class EnumRulesTests
{
    [Fact]
    public void Purchase_status_label_puts_cancellation_first_and_gives_return_documents_refund_wording()
    {
        var bill = new GetPurchase { PurchaseType = PurchaseTypeEnum.PurchaseInvoice, PaymentStatus = PaymentStatus.FullyPaid };
        Assert.Equal("Paid", bill.StatusLabel);

        bill.PaymentStatus = PaymentStatus.PartiallyReturned;
        // A partial return also locks further payments on the bill.
        Assert.Equal("Part. Returned", bill.StatusLabel);
        Assert.True(bill.ArePaymentsLocked);

        // Cancellation wins over any payment status in the label.
        bill.Status = StatusEnum.Cancelled;
        Assert.Equal("Cancelled", bill.StatusLabel);

        var purchaseReturn = new GetPurchase { PurchaseType = PurchaseTypeEnum.PurchaseReturn, PaymentStatus = PaymentStatus.FullyReturned };
        // On a purchase return, fully returned still reads as a pending refund, and fully paid
        // reads as refunded.
        Assert.Equal("Pending Refund", purchaseReturn.StatusLabel);
        purchaseReturn.PaymentStatus = PaymentStatus.FullyPaid;
        Assert.Equal("Refunded", purchaseReturn.StatusLabel);
    }

    [Fact]
    public void New_item_draft_starts_a_pharmacy_purchase_in_strips_sold_as_tablets()
    {
        var medical = NewItemDraft.Create(IndustryTypeEnum.Pharmacy, isPurchase: true);
        Assert.Equal(UOMEnum.Strip, medical.EntryUnit);
        Assert.Equal(UOMEnum.Tablet, medical.SoldUnit);

        // Retail has no separate sold unit, and ToSetup keeps it null rather than filling one in.
        var retail = NewItemDraft.Create(IndustryTypeEnum.Retail, isPurchase: true);
        Assert.Equal(UOMEnum.Pieces, retail.EntryUnit);
        Assert.Null(retail.SoldUnit);
        Assert.Null(retail.ToSetup().SoldUnit);
    }
}
