/*
 * Sets up Swagger generation and the Swagger UI for the versioned API. AddOpenApi registers the
 * generator settings: an options configurer, operation and document filters, tag grouping by
 * controller, a Bearer header scheme, schema ids and XML comments. UseSwaggerAndUI then serves the
 * generated JSON and adds one UI entry per API version group. The UI endpoint
 * /swagger/{group}/swagger.json only resolves if the generator produces a document with that group
 * name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using elralin.PublicApi.Filters;
using elralin.PublicApi.Options;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace elralin.PublicApi.Extensions;

[ExcludeFromCodeCoverage]
internal static class SwaggerExtensions
{
    internal static IServiceCollection AddOpenApi(this IServiceCollection services)
    {
        // Registered as IConfigureOptions so that the options system applies
        // ConfigureSwaggerOptions to SwaggerGenOptions alongside the lambda below.
        services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
        services.AddSwaggerGen(swaggerOptions =>
        {
            swaggerOptions.OperationFilter<SwaggerDefaultValuesFilter>();

            // Post-process: sort the tag groups
            swaggerOptions.DocumentFilter<SwaggerTagSortFilter>();

            // Enable polymorphic support - allows derived classes in request bodies
            swaggerOptions.UseAllOfToExtendReferenceSchemas();

            // use controller name as default tag grouping
            swaggerOptions.TagActionsBy(api =>
            {
                string? controller = api.ActionDescriptor.RouteValues["controller"];
                // Actions whose route values have no controller entry are grouped under the
                // Default tag.
                return [controller ?? "Default"];
            });

            // The scheme is declared as an ApiKey sent in the Authorization header, so the UI
            // sends the field text unchanged and the user must type the Bearer prefix.
            swaggerOptions.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                Description = "JWT Authorization Header - used with Bearer Authentication.\r\n\r\nEnter 'Bearer' [space] and then your token in the field below.\r\n\r\nExample (provide without quotation marks): 'Bearer eh2ydy9sdf...'",
                Name = "Authorization",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.ApiKey,
                Scheme = "Bearer",
                BearerFormat = "JWT"
            });

            swaggerOptions.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        // This Id must equal the name given to AddSecurityDefinition above, or the
                        // requirement will not apply that scheme to the operations.
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    Array.Empty<string>()
                }
            });

            // resolve conflicting actions by picking the first one
            swaggerOptions.ResolveConflictingActions(apiDescription => apiDescription.FirstOrDefault());

            // include XML comments for better Swagger documentation
            string filePath = Assembly.GetExecutingAssembly().GetName().Name + ".xml";
            // The XML file is expected in the app's base directory and named after the executing
            // assembly; an assembly named X gives X.xml.
            string pathToXmlFile = Path.Combine(AppContext.BaseDirectory, filePath);

            // Prevent duplicated schema ids by using full type names
            swaggerOptions.CustomSchemaIds(type => type.FullName?.Replace("+", ".") ?? type.Name);

            // The true flag also reads comments written on the controller classes, not only on
            // their actions.
            swaggerOptions.IncludeXmlComments(pathToXmlFile, true);
        });

        // Makes schema generation follow the Newtonsoft.Json serializer settings.
        services.AddSwaggerGenNewtonsoftSupport();

        return services;
    }

    internal static void UseSwaggerAndUI(this IApplicationBuilder app, IApiVersionDescriptionProvider provider)
    {
        app.UseSwagger();

        app.UseSwaggerUI(swaggerOptions =>
        {
            // Several version descriptions can share a group name, so Distinct keeps one endpoint
            // per group. For example, group v1 gives /swagger/v1/swagger.json labelled V1.
            List<string> groupNames =
            [.. provider.ApiVersionDescriptions.Select(description => description.GroupName).Distinct()];
            foreach (string item in groupNames)
            {
                swaggerOptions.SwaggerEndpoint($"/swagger/{item}/swagger.json", item.ToUpperInvariant());
            }

            // all sections collapsed on first load
            swaggerOptions.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.None);
            // Sorts tags alphabetically in the UI; the setting goes through ConfigObject as a raw
            // swagger-ui option.
            swaggerOptions.ConfigObject.AdditionalItems["tagsSorter"] = "alpha";
        });
    }
}
