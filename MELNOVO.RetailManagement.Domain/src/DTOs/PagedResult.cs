namespace MELNOVO.RetailManagement.Domain.DTOs;

/// <summary>
/// One page of a list, with the paging figures the list pages read.
/// </summary>
public class PagedResult<T>
{
    public T? Items { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
}
