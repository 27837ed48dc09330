/*
 * Eleven document kinds with explicit values 1 to 11, so reordering keeps their numbers, and 0
 * matches no member.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum SequenceTypeEnum
    {
        SaleInvoice = 1,
        PurchaseInvoice = 2,
        CreditNote = 3,
        ProformaInvoice = 4,
        PurchaseOrder = 5, 
        PurchaseReturn = 6, 
        DebitNote = 7,  
        Estimate = 8,
        DeliveryChallan = 9,
        SaleOrder = 10, 
        PaymentIn = 11   ,
    }
}
