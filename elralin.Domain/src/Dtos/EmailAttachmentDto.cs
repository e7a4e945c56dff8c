/*
 * Immutable record of an attachment's name, bytes and MIME type; record equality compares Content
 * by array reference.
 */
namespace elralin.Domain.Dtos;

public record EmailAttachmentDto(string FileName, byte[] Content, string MimeType);
