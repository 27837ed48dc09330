/*
 * Skip is 0, so an unset value of this enum skips the duplicate.
 */
namespace MELNOVO.RetailManagement.Domain.DTOs
{
    public enum DuplicateProductNameAction
    {
        Skip = 0,
        Replace = 1
    }
}
