 /*
  * Holds paging input; PageSize defaults to 10 and PageNumber to 0.
  */
 namespace elralin.Application.Contracts;
public class PagedRequest
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }= 10;
}
