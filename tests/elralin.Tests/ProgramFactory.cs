using System.Reflection;
using elralin.Domain.Repositories;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace elralin.Tests;

/// <summary>
/// The program as it starts, on its own in-memory database and its own storage and mail folders.
/// </summary>
public class ProgramFactory : WebApplicationFactory<Program>
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("elralin-tests-").FullName;
    public string MailFolder => Path.Combine(Folder, "mail");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Database", $"tests-{Guid.NewGuid()}");
        builder.UseSetting("LocalStorage:Folder", Path.Combine(Folder, "storage"));
        builder.UseSetting("Mail:PickupFolder", MailFolder);
        // Until the organisation job builds the dashboard repository, the services that ping the
        // dashboard get one that ignores the pings; the program's own registration wins once made.
        builder.ConfigureTestServices(services =>
            services.TryAddScoped(_ => DispatchProxy.Create<IDashboardRepository, IgnoredCalls>()));
    }

    public class IgnoredCalls : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing && Directory.Exists(Folder))
            Directory.Delete(Folder, recursive: true);
    }
}
