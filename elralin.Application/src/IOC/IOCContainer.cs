/*
 * Registers the application layer's services with dependency injection, all from one extension
 * method that the host calls at startup. Most services are scoped, so each request gets its own
 * instance, while the training hub is a singleton. MediatR handlers, AutoMapper profiles and every
 * class implementing IAppService are found by scanning this assembly, so new ones need no line
 * here. Two outbound HTTP clients are set up last, each with its own timeout.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using elralin.Application.Helpers;
using elralin.Application.Helpers.elralin;
using elralin.Application.Helpers.Pagination;
using elralin.Application.Hubs.ClientHub;
using elralin.Application.Hubs.ClientHub.Interfaces;
using elralin.Application.Hubs.ClientHub.Services;
using elralin.Application.Interfaces.Admintraining;
using elralin.Application.Interfaces.common;
using elralin.Application.Interfaces.CompanyAdminInterface;
using elralin.Application.Interfaces.CompanyInfo;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Interfaces.Trainings;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Repositories;
using elralin.Application.Repositories.admin.Admintraining;
using elralin.Application.Repositories.admin.Company;
using elralin.Application.Repositories.CompanyAdmin;
using elralin.Application.Repositories.common;
using elralin.Application.Repositories.Security;
using elralin.Application.Requests.AdminRequests.Admintraining;
using elralin.Application.Requests.AdminRequests.Admintraining.Category;
using elralin.Application.Requests.AdminRequests.Admintraining.TrainigModule;
using elralin.Application.Requests.AdminRequests.CompanyAdmin.CeritificateRequest;
using elralin.Application.Requests.AdminRequests.CompanyAdmin.TrainingsRequest;
using elralin.Application.Requests.CompanyRequests;
using elralin.Application.Requests.EmployeeRequests.CategoryRequests;
using elralin.Application.Requests.UserRequests.LearningRequests;
using elralin.Application.Requests.UserRequests.MessageRequests;
using elralin.Application.Requests.UserRequests.MimicryRequests;
using elralin.Application.Requests.UserRequests.Tranings;
using elralin.Application.Requests.UserRequests.TrainingsRequests;
using elralin.Application.Requests.UserRequests.User;
using elralin.Application.Requests.UserRequests.UserTourRequests;
using elralin.Application.Services;
using elralin.Application.Services.AdminServices;
using elralin.Application.Services.AdminServices.admintrainingServices;
using elralin.Application.Services.AdminServices.CompanyInfoServices;
using elralin.Application.Services.CategoryInfoServices;
using elralin.Application.Services.CompanyAdminServices;
using elralin.Application.Services.CompanyServices;
using elralin.Application.Services.EmployeeServices;
using elralin.Application.Services.Security;
using elralin.Application.Services.Security.Jwt;
using elralin.Application.Services.TrainingCategoryInfo;
using elralin.Application.Services.TrainingsServices;
using elralin.Application.Services.UserServices;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using Scrutor;
using System;

namespace elralin.Application.IOC
{
    public static class IOCContainer
    {
        public static IServiceCollection AddApplicationServices(this IServiceCollection services)
        {
            services.AddScoped<IMediaAttachmentUploadService, MediaAttachmentUploadService>();
            services.AddScoped<IXdataService, XdataService>();
            services.AddScoped<IJWTService, JWTService>();
            // Singleton: one instance is shared by all requests for the life of the app, so
            // anything it takes in its constructor lives that long too.
            services.AddSingleton<IOpenCompanyTrainingHub, OpenCompanyTrainingHub>();
            services.AddScoped<ICurrentContextService, CurrentContextService>();
            services.AddScoped<ICertificateExportCrudService, CertificateExportCrudService>();
            
            // Registered only as its concrete class, so consumers must ask for
            // AuthenticatedUserService itself rather than an interface.
            services.AddScoped<AuthenticatedUserService>();
            // Handlers and pipeline types are discovered from this assembly, so a handler placed
            // in another assembly would not be found.
            services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(IOCContainer).Assembly));
            services.AddAutoMapper(typeof(IOCContainer).Assembly);
            services.AddScoped<IRoleControlService, RoleControlService>();
            services.AddScoped<IPackageCacheBootstrapper, PackageCacheBootstrapper>();
            
            // Each matching class is registered as itself and as every interface it implements,
            // all scoped. If one of those interfaces was also registered above, this later
            // registration wins when a single instance is resolved.
            services.Scan(scan => scan
                            .FromAssemblyOf<IOCContainer>()
                            .AddClasses(c => c.AssignableTo<IAppService>()) 
                            .AsSelfWithInterfaces()
                            .WithScopedLifetime());

            services.AddScoped<CurrentUserDetailQuery>();


           

            services.AddScoped<ICurrentUserProvider, CurrentUserProvider>();
            services.AddScoped<CurrentUserDetailQuery>();

            services.AddScoped<IOpenCompanyTrainingHubClient, OpenCompanyTrainingHubClient>();
            services.AddScoped<elralin.Application.Interfaces.ISearchIndexInvalidationClient, elralin.Application.Services.SearchIndexInvalidationClient>();
            services.AddScoped<IOpenCompanyTrainingClientOperations, OpenCompanyTrainingClientOperations>();
            // Named client, obtained through IHttpClientFactory by the name "TrainingHub". The
            // setting is read when a client is built, not at startup, so a missing value throws on
            // first use.
            services.AddHttpClient("TrainingHub")
                    .ConfigureHttpClient((sp, c) =>
                    {
                        var cfg = sp.GetRequiredService<IConfiguration>();
                        var baseUrl = cfg["ApplicationSettings:AdminTrainingApiBaseUrl"]
                                      ?? throw new InvalidOperationException("AdminTrainingApiBaseUrl not configured.");
                        // The trailing slash keeps the last path segment when relative URIs are
                        // combined: a base ending in "/admin" plus "trainings" resolves to
                        // "/trainings", but a base ending in "/admin/" gives "/admin/trainings".
                        c.BaseAddress = new Uri(baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/");
                        // A request running longer than 15 seconds is cancelled and throws
                        // TaskCanceledException.
                        c.Timeout = TimeSpan.FromSeconds(15);
                    });

        


            // Typed client: OpenTrainingVersionPublisher receives an HttpClient with this
            // three-minute timeout, and no base address is set here.
            services.AddHttpClient<IOpenTrainingVersionPublisher, OpenTrainingVersionPublisher>(http =>
            {
                http.Timeout = TimeSpan.FromMinutes(3);
            });

            // Returns the same collection so that callers can chain further registrations.
            return services;
        }

    }
}
