/*
 * Swashbuckle operation filter that fills gaps in each generated OpenAPI operation from the API
 * explorer's description. It marks deprecated operations and, for each parameter matched by name,
 * adds a missing description, a missing schema default and the required flag.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace elralin.PublicApi.Filters;

public class SwaggerDefaultValuesFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var apiDescription = context.ApiDescription;

        // The |= means this can only set the deprecated flag, never clear one already set.
        operation.Deprecated |= apiDescription.IsDeprecated();

        if (operation.Parameters is null)
        {
            return;
        }

        foreach (var parameter in operation.Parameters)
        {
            // Names are compared exactly and case-sensitively, and unmatched parameters are left
            // unchanged.
            var matchingDescription = apiDescription.ParameterDescriptions.FirstOrDefault(p => p.Name == parameter.Name);
            if (matchingDescription is not null)
            {
                parameter.Description ??= matchingDescription.ModelMetadata.Description;

                if (parameter.Schema.Default is null && matchingDescription.DefaultValue is not null)
                {
                    // The default is always written as a string, so an int default of 10 appears
                    // as "10".
                    parameter.Schema.Default = new OpenApiString(matchingDescription.DefaultValue.ToString());
                }

                parameter.Required |= matchingDescription.IsRequired;
            }
        }
    }
}
