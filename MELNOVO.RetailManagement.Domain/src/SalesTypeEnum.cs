/*
 * Sale-side and purchase-side document kinds, each numbered implicitly from 0.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum SalesTypeEnum
    {
        Proforma,
        TaxInvoice,
        CreditNote
    }
    public enum PurchaseTypeEnum
    {
        PurchaseOrder,
        PurchaseInvoice,
        PurchaseReturn,
        DebitNote
    }
}
