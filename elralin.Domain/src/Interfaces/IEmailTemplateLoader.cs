/*
 * Loads an email template as text by folder and file name, with optional cancellation.
 */
namespace elralin.Domain.Interfaces;

public interface IEmailTemplateLoader
{
    Task<string> LoadAsync(string templateFolderName,
        string templateFileName,
        CancellationToken cancellationToken = default);
}
