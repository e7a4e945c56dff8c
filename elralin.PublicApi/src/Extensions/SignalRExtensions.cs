/*
 * Registers HubSessionNotifier as the IHubSessionNotifier implementation with scoped lifetime, so
 * each request scope gets one instance, and returns the collection for chaining.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using elralin.Application.Interfaces;
using elralin.PublicApi.Services;

namespace elralin.PublicApi.Extensions;

[ExcludeFromCodeCoverage]
internal static class SignalRExtensions
{
    /// <summary>
    /// Registers the concrete <see cref="HubSessionNotifier"/> as <see cref="IHubSessionNotifier"/>.
    /// </summary>
    internal static IServiceCollection AddHubSessionNotifier(this IServiceCollection services)
    {
        services.AddScoped<IHubSessionNotifier, HubSessionNotifier>();

        return services;
    }
}
