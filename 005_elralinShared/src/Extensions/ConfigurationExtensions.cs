using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.Extensions;

/// <summary>
/// Provides extensions for <see cref="IConfiguration"/>.
/// </summary>
public static class ConfigurationExtensions
{
}
