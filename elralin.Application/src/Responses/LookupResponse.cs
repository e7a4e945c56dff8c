/*
 * Has the same two members as LookupMapperResponse: an identifier and a name.
 */
namespace elralin.Application.Responses;

public class LookupResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
}
