using AutoMapper;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using elralin.Shared.Abstractions;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Scrutor;
namespace elralin.Application;

/// <summary>
/// Only the executing assembly is scanned; handlers, mappings or services in other assemblies stay
/// unregistered until added to this array.
/// </summary>
[ExcludeFromCodeCoverage]
public static class DependencyInjectionRegister
{
    // Register here all assemblies for identifying service types to 
    // register in dependencyInjection, like IAppService
    private static readonly Assembly[] AssembliesToScan = [Assembly.GetExecutingAssembly()];
}
