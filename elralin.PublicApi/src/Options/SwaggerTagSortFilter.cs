/*
 * Replaces the document's tag list with the distinct tag names its operations use, sorted without
 * regard to case, so Swagger UI lists the groups alphabetically. Descriptions in the former list
 * are lost, and names differing only in case stay separate.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace elralin.PublicApi.Options;

/// <summary>
/// Lists the document's tag groups in alphabetical order.
/// </summary>
public sealed class SwaggerTagSortFilter : IDocumentFilter
{
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        var tagNames = swaggerDoc.Paths.Values
            .SelectMany(path => path.Operations.Values)
            .SelectMany(operation => operation.Tags)
            .Select(tag => tag.Name)
            .Distinct()
            .Order(StringComparer.OrdinalIgnoreCase);

        swaggerDoc.Tags = [.. tagNames.Select(name => new OpenApiTag { Name = name })];
    }
}
