using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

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
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing && Directory.Exists(Folder))
            Directory.Delete(Folder, recursive: true);
    }
}
