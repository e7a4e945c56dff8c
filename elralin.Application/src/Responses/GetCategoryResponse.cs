/*
 * Describes a category, with its creation time given as a combined string plus separate date and
 * time strings.
 */
namespace elralin.Application.Responses;

public class GetCategoryResponse
{
    public Guid Id { get; set; }
    public string Title { get; set; } = null!;
    public string CreatedAt { get; set; } = null!;
    public string CreatedAtDate { get; set; } = null!;
    public string CreatedAtTime { get; set; } = null!;
    public string? CreatedBy { get; set; }
}
