/*
 * Pairs an identifier with a display name, nothing more.
 */
namespace elralin.Application.Responses;

public class LookupMapperResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
}
