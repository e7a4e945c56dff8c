/*
 * Contract for resolving the parent identifier of an entity asynchronously.
 */
namespace elralin.Shared.Abstractions;

public interface IExtractParentService
{
    Task<Guid> GetParentIdAsync(Guid id);
}
