/*
 * Declares a Barcodes class with no state or behavior beyond its empty constructor.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory
{
    public class Barcodes
    {
        public Barcodes()
        {
        }
    }
}
