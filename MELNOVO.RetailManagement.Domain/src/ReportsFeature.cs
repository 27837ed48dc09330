/*
 * Numbered implicitly from 0, so inserting a member shifts every later value.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum ReportsFeature
    {
        SalesReport,
        PurchaseReport,
        AccountingReport,
        DayBook,
        StockReport,
        PartyStatement,
        ExpenseReport,
        PaymentReport,
        GSTReport,
        InventoryValuation
    }
}
