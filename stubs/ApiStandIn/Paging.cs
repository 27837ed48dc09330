// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// One page of a list, as the UI's PagedResult reads it.
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn;

public static class Paging
{
    /// <summary>
    /// Page <paramref name="page"/> (from 1) of <paramref name="size"/> items; without a size, one
    /// page that holds them all.
    /// </summary>
    public static PagedResult<List<T>> Page<T>(IReadOnlyCollection<T> items, int? page, int? size)
    {
        var pageSize = size is > 0 ? size.Value : Math.Max(items.Count, 1);
        var pageNumber = page is > 0 ? page.Value : 1;
        return new PagedResult<List<T>>
        {
            Items = items.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList(),
            Page = pageNumber,
            PageSize = pageSize,
            TotalCount = items.Count,
            TotalPages = (items.Count + pageSize - 1) / pageSize,
        };
    }
}
