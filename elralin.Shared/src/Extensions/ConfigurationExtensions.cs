using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Configuration;
using elralin.Shared.Abstractions;

namespace elralin.Shared.Extensions;

/// <summary>
/// Provides extensions for <see cref="IConfiguration"/>.
/// </summary>
public static class ConfigurationExtensions
{
    /// <summary>
    /// Binds the options class from its own section (its private setters included) and checks its
    /// validation attributes; a missing or invalid value stops the caller with a ValidationException.
    /// </summary>
    public static TOptions GetOptions<TOptions>(this IConfiguration configuration) where TOptions : class, IAppOptions
    {
        var options = configuration.GetSection(TOptions.ConfigSectionPath)
                          .Get<TOptions>(binder => binder.BindNonPublicProperties = true)
                      ?? throw new ValidationException($"The configuration section '{TOptions.ConfigSectionPath}' is missing.");

        Validator.ValidateObject(options, new ValidationContext(options), validateAllProperties: true);
        return options;
    }
}
