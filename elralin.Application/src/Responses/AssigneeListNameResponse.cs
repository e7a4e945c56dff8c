/*
 * Carries an identifier and display name pair for listing assignees.
 */
namespace elralin.Application.Responses;

public class AssigneeListNameResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
}
