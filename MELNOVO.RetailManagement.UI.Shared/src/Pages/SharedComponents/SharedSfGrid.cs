/*
 * Declares an empty generic class with no members or rendering.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Pages.SharedComponents
{
    public class SharedSfGrid<TItem>
    {
    }
}
