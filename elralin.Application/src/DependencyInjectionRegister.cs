using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Scrutor;
namespace elralin.Application;

/// <summary>
/// Only the assemblies listed here are scanned; handlers, mappings or services in other assemblies
/// stay unregistered until added to this array.
/// </summary>
[ExcludeFromCodeCoverage]
public static class DependencyInjectionRegister
{
    // Register here all assemblies for identifying service types to 
    // register in dependencyInjection, like IAppService
    private static readonly Assembly[] AssembliesToScan = [Assembly.GetExecutingAssembly(), typeof(DatabaseContext).Assembly];

    /// <summary>
    /// Every IAppService class as itself and its interfaces (scoped), the MediatR handlers, the
    /// AutoMapper profiles and the FluentValidation validators of the scanned assemblies.
    /// </summary>
    public static IServiceCollection AddApplicationServices(this IServiceCollection services)
    {
        services.Scan(scan => scan.FromAssemblies(AssembliesToScan)
            .AddClasses(classes => classes.AssignableTo<IAppService>())
            .UsingRegistrationStrategy(RegistrationStrategy.Skip)
            .AsSelfWithInterfaces()
            .WithScopedLifetime());
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssemblies(AssembliesToScan));
        services.AddAutoMapper(_ => { }, AssembliesToScan);
        services.AddValidatorsFromAssemblies(AssembliesToScan, includeInternalTypes: true);

        return services;
    }
}
