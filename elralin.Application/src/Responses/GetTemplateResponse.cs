/*
 * One template row in a list, with its category, creator and creation time, the time also split
 * into separate date and time strings.
 */
namespace elralin.Application.Responses;

public class GetTemplateResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string CategoryName { get; set; } = null!;
    public string CreatedByName { get; set; } = null!;
    public string CreatedAt { get; set; } = null!;
    public string CreatedAtDate { get; set; } = null!;
    public string CreatedAtTime { get; set; } = null!;
}
