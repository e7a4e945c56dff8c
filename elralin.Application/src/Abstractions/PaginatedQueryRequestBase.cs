namespace elralin.Application.Abstractions;

/// <summary>
/// A list request: the page asked for (from 1), its size and an optional search text.
/// </summary>
public abstract class PaginatedQueryRequestBase
{
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public string? SearchQuery { get; set; }
}
