/*
 * Draft is 0, so an unset StatusEnum reads as Draft.
 */
namespace MELNOVO.RetailManagement.Domain
{
    public enum StatusEnum
    {
        Draft = 0,
        Confirmed = 1,
        Cancelled = 2
    }
}
