using System.Net.Mail;
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.FileProviders;
using Microsoft.IdentityModel.Tokens;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using elralin.Infrastructure.CloudStorage;
using elralin.Application;
using elralin.Application.Interfaces;
using elralin.Application.Services;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Services.TrainingCategoryInfo;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Data.Repositories;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Infrastructure.BackgroundServices;
using elralin.Infrastructure.Reminders.BackgroundServices;
using elralin.Infrastructure.SignalRHub;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Middlewares;
using elralin.Infrastructure.Persistence.Interceptors;
using elralin.Shared.Abstractions;
using elralin.Shared.AppSettings;
using elralin.Shared.Extensions;

// The web root (wwwroot) is where the services keep generated files; it need not exist yet.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, WebRootPath = "wwwroot" });
var configuration = builder.Configuration;
// The settings beside the start (src/appsettings.json) are copied next to the program.
configuration.Sources.Insert(0, new Microsoft.Extensions.Configuration.Json.JsonConfigurationSource
{
    Path = "appsettings.json",
    Optional = false,
    FileProvider = new PhysicalFileProvider(AppContext.BaseDirectory)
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

// The database: SQL Server, or EF Core's in-memory provider when InMemoryOptions:Database is on
// (which, like SQL Server, leaves required-value checks to the database schema).
services.AddScoped<PublishDomainEventsInterceptor>();
services.AddScoped<CreateOrUpdateAuditableEntitiesInterceptor>();
services.AddDbContext<DatabaseContext>(options =>
{
    if (inMemory.Database)
        options.UseInMemoryDatabase(connectionStrings.Database, inMemoryOptions => inMemoryOptions.EnableNullChecks(false))
               .ConfigureWarnings(warnings => warnings.Ignore(InMemoryEventId.TransactionIgnoredWarning))
               .AddInterceptors(new InMemoryComputedColumnsInterceptor());
    else
        options.UseSqlServer(connectionStrings.Database);
});

if (inMemory.Cache)
    services.AddDistributedMemoryCache();
else
    services.AddStackExchangeRedisCache(options => options.Configuration = connectionStrings.Cache);

// The parts' services (IAppService), MediatR handlers, mapper profiles and validators.
services.AddApplicationServices();
services.AddScoped<ICurrentUserProvider, CurrentUserProvider>();
services.AddScoped<IPathService, PathService>();
services.AddScoped<IUserRepository, UserRepository>();
services.AddScoped<IDashboardRepository, DashboardRepository>();
services.AddScoped<IComplianceDashboardRepository, ComplianceDashboardRepository>();
services.AddScoped<ITrainingCategoryMetadataFactory, TrainingCategoryMetadataFactory>();
services.AddScoped<ITrainingCompletionStrategy, TrainingCompletionStrategy>();
services.AddScoped<IRemediationStatusTransitionService, RemediationStatusTransitionService>();
services.AddHubSessionNotifier();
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

// Background work: reminders, mails, the incident digest, the daily summary and the MFA and
// session time-outs.
services.AddHostedService<ReminderBackgroundService>();
services.AddHostedService<EmailBackgroundService>();
services.AddHostedService<IncidentDigestBackgroundService>();
services.AddHostedService<DailySummaryBackgroundService>();
services.AddHostedService<MfaTimeoutBackgroundService>();
services.AddHostedService<SessionTerminationBackgroundService>();

// Bearer tokens signed with JwtOptions; SignalR clients send theirs as access_token.
var jwtOptions = configuration.GetOptions<JwtOptions>();
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidIssuer = jwtOptions.Issuer,
            ValidAudience = jwtOptions.Audience,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtOptions.Secret)),
            ClockSkew = TimeSpan.Zero
        };
        options.Events = new JwtBearerEvents
        {
            OnMessageReceived = context =>
            {
                if (context.Request.Path.StartsWithSegments("/hubs"))
                    context.Token = context.Request.Query["access_token"];
                return Task.CompletedTask;
            }
        };
    });
services.AddAuthorization();

// The requests validate themselves (FluentValidation), so a non-nullable property is not made
// required by model binding.
services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
    .AddNewtonsoftJson();
services.AddApiVersioning(options =>
{
    options.DefaultApiVersion = new ApiVersion(1, 0);
    options.AssumeDefaultVersionWhenUnspecified = true;
    options.ReportApiVersions = true;
});
services.AddVersionedApiExplorer(options =>
{
    options.GroupNameFormat = "'v'VVV";
    options.SubstituteApiVersionInUrl = true;
});
services.AddOpenApi();
services.AddSignalR();

var app = builder.Build();

// The in-memory database takes the model's seed rows (HasData) when it is created; SQL Server has them from its migrations.
if (inMemory.Database)
    using (var scope = app.Services.CreateScope())
        await scope.ServiceProvider.GetRequiredService<DatabaseContext>().Database.EnsureCreatedAsync();
using (var scope = app.Services.CreateScope())
    await scope.ServiceProvider.GetRequiredService<DatabaseContext>().EnsureSeedDataAsync();

app.UseSwaggerAndUI(app.Services.GetRequiredService<IApiVersionDescriptionProvider>());
if (configuration["LocalStorage:Folder"] is { } storageFolder)
    app.UseStaticFiles(new StaticFileOptions
    {
        FileProvider = new PhysicalFileProvider(Directory.CreateDirectory(storageFolder).FullName),
        RequestPath = "/storage",
        ServeUnknownFileTypes = true
    });
app.UseAuthentication();
app.UseAuthorization();
app.UseMiddleware<InactivityTimeoutMiddleware>();
app.MapControllers();
app.MapHub<NotificationsHub>("/hubs/notifications");
app.MapHub<DashboardHub>("/hubs/dashboard");
app.MapHub<UserDashboardHub>("/hubs/user-dashboard");
app.MapHub<ComplianceDashboardHub>("/hubs/compliance-dashboard");
app.Run();

void AddOptions<TOptions>() where TOptions : class, IAppOptions =>
    services.AddOptions<TOptions>()
        .Bind(configuration.GetSection(TOptions.ConfigSectionPath), binder => binder.BindNonPublicProperties = true)
        .ValidateDataAnnotations()
        .ValidateOnStart();

public partial class Program;
