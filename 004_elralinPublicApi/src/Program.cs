using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Persistence.Interceptors;
using elralin.Shared.Abstractions;
using elralin.Shared.AppSettings;
using elralin.Shared.Extensions;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;
// The settings beside the start (src/appsettings.json) are copied next to the program.
configuration.Sources.Insert(0, new Microsoft.Extensions.Configuration.Json.JsonConfigurationSource
{
    Path = "appsettings.json",
    Optional = false,
    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(AppContext.BaseDirectory)
});
var services = builder.Services;

// Options classes bind from the section each one names.
AddOptions<AuthOptions>();
AddOptions<CacheOptions>();
AddOptions<JwtOptions>();
AddOptions<ConnectionStrings>();
AddOptions<InMemoryOptions>();
var inMemory = configuration.GetOptions<InMemoryOptions>();
var connectionStrings = configuration.GetOptions<ConnectionStrings>();

// The database: SQL Server, or EF Core's in-memory provider when InMemoryOptions:Database is on.
services.AddScoped<PublishDomainEventsInterceptor>();
services.AddScoped<CreateOrUpdateAuditableEntitiesInterceptor>();
services.AddDbContext<DatabaseContext>(options =>
{
    if (inMemory.Database)
        options.UseInMemoryDatabase(connectionStrings.Database)
               .ConfigureWarnings(warnings => warnings.Ignore(InMemoryEventId.TransactionIgnoredWarning));
    else
        options.UseSqlServer(connectionStrings.Database);
});

if (inMemory.Cache)
    services.AddDistributedMemoryCache();
else
    services.AddStackExchangeRedisCache(options => options.Configuration = connectionStrings.Cache);

// Services marked IAppService, and the domain-event handlers.
services.Scan(scan => scan.FromAssemblyOf<DatabaseContext>()
    .AddClasses(classes => classes.AssignableTo<IAppService>())
    .AsSelfWithInterfaces()
    .WithScopedLifetime());
services.AddMediatR(cfg => cfg.RegisterServicesFromAssemblyContaining<DatabaseContext>());
services.AddHttpContextAccessor();

// Files: the Google Cloud Storage bucket, or the local stand-in when LocalStorage:Folder is set.
if (configuration["LocalStorage:Folder"] is not null)
    services.AddScoped<IFileStorageService, LocalFileStorageService>();
else
    services.AddScoped<IFileStorageService, GoogleCloudStorageService>();

// Mail through FluentEmail: SMTP, or one .eml file a mail in Mail:PickupFolder when it is set.
services.AddFluentEmail(configuration["Mail:From"])
    .AddSmtpSender(() => configuration["Mail:PickupFolder"] is { } pickupFolder
        ? new SmtpClient
        {
            DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
            PickupDirectoryLocation = Directory.CreateDirectory(pickupFolder).FullName
        }
        : new SmtpClient(configuration["Mail:Host"], configuration.GetValue("Mail:Port", 25))
        {
            EnableSsl = configuration.GetValue("Mail:EnableSsl", true),
            Credentials = new System.Net.NetworkCredential(configuration["Mail:UserName"], configuration["Mail:Password"])
        });

services.AddControllers();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
    await scope.ServiceProvider.GetRequiredService<DatabaseContext>().EnsureSeedDataAsync();

app.MapControllers();
app.Run();

void AddOptions<TOptions>() where TOptions : class, IAppOptions =>
    services.AddOptions<TOptions>()
        .Bind(configuration.GetSection(TOptions.ConfigSectionPath), binder => binder.BindNonPublicProperties = true)
        .ValidateDataAnnotations()
        .ValidateOnStart();

public partial class Program;
