using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Services;

/// <summary>
/// Reads mail templates from the EmailTemplates folder beside the program, one subfolder a kind of
/// mail.
/// </summary>
public sealed class EmailTemplateLoader : IEmailTemplateLoader, IAppService
{
    private static readonly string TemplatesFolder = Path.Combine(AppContext.BaseDirectory, "EmailTemplates");

    public Task<string> LoadAsync(string templateFolderName, string templateFileName, CancellationToken cancellationToken = default) =>
        File.ReadAllTextAsync(Path.Combine(TemplatesFolder, templateFolderName, templateFileName), cancellationToken);
}
