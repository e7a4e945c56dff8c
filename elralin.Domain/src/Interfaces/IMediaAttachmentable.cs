/*
 * Requires implementers to expose only a readable Guid Id.
 */
namespace elralin.Domain.Interfaces;
public interface IMediaAttachmentable
{
    Guid Id { get; }
}
