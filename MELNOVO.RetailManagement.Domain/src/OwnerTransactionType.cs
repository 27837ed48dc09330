/*
 * Numbered from 1, so a default of 0 matches no owner transaction kind.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum OwnerTransactionType
    {
        Capital = 1,
        Drawings = 2,
        OpeningBalance = 3,
    }
}
