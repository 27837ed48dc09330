using MELNOVO.RetailManagement.Domain;

namespace MELNOVO.RetailManagement.Entities.Models;

/// <summary>
/// A stock lot of an item that a sale line can draw from.
/// </summary>
public class ItemBatch : BaseEntityWithStore
{
}
