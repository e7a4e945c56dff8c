namespace elralin.Shared.Abstractions;

/// <summary>
/// Marks a service that the start registers by scanning the parts' assemblies.
/// </summary>
public interface IAppService;
