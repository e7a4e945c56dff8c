namespace elralin.Shared.Responses;

/// <summary>
/// One page of items with the total count and the page asked for.
/// </summary>
public class PagedResult<T>
{
    public PagedResult()
    {
    }

    public PagedResult(IEnumerable<T> items, int totalCount = 0, int pageNumber = 1, int pageSize = 0)
    {
        Items = [.. items];
        TotalCount = totalCount;
        PageNumber = pageNumber;
        PageSize = pageSize;
    }

    public List<T> Items { get; set; } = [];
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public int TotalPages => PageSize > 0 ? (int)Math.Ceiling(TotalCount / (double)PageSize) : 0;
}
