/*
 * Sends the same marketing email to every user once an hour. StartAsync starts a timer that fires
 * at once and then every 60 minutes. Each tick opens its own DI scope, gets the database context
 * and email sender from it, loads all users, and reads an HTML template from a folder beside the
 * executing assembly. StopAsync stops further ticks but leaves the timer alive, and Dispose
 * releases it.
 */
using System.Reflection;
using Ardalis.GuardClauses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Data.Context;
using Throw;

namespace elralin.Infrastructure.Reminders.BackgroundServices
{
    public class EmailBackgroundService : IHostedService, IDisposable
    {
        private Timer? _timer = null;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<EmailBackgroundService> _logger;

        /// <summary>
        /// The path is based on the assembly's own location rather than the working directory, so
        /// the templates must be deployed next to the binaries.
        /// </summary>
        private static readonly string RootFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        const string EmailTemplatesFolderName = "EmailTemplates/Marketing";
        private static readonly string FolderPath = Path.Combine(RootFolderPath, EmailTemplatesFolderName);

        public EmailBackgroundService(IServiceScopeFactory serviceScopeFactory, ILogger<EmailBackgroundService> logger)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // triggered immediately, then every 60 minutes
            _timer = new Timer(SendEmailNotifications, null, TimeSpan.Zero, TimeSpan.FromMinutes(60));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Changing the due time to Timeout.Infinite stops future callbacks, but a tick that is
            // already running is not waited for.
            _timer?.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        // -------------------------------------- EMAIL NOTIFICATION WILL SEND PER HOUR OR ACCORDING SCHEDULE --------------------------------

        private async void SendEmailNotifications(object? state)
        {
            // The callback is async void and is called by a timer, so no caller can observe an
            // exception it throws; the catch below is the only place errors are handled.
            try
            {
                // A fresh scope for each tick lets a singleton hosted service use scoped services,
                // and disposing it at the end releases the context and sender.
                using var scope = _serviceScopeFactory.CreateScope();

                var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                var emailSender = scope.ServiceProvider.GetRequiredService<IEmailSender>();

                List<User> users = dbContext.Users.ToList();
                // The template is read again on each tick, so edits take effect at the next run,
                // and a missing file ends the run through the catch.
                string marketingEmailBody = await File.ReadAllTextAsync(Path.Combine(FolderPath, "ExploreNewInventories.html"));
                foreach (var user in users)
                {
                    // Sends go one at a time, and a failure for one user stops the rest of that
                    // tick's loop.
                    await emailSender.SendEmailAsync(user.Email.Address, "Marketing - EzLMS", marketingEmailBody);
                }
            }

            catch (Exception ex)
            {
                // Log error
                _logger.LogError(ex, "Error in SendEmailNotifications: {Message}", ex.Message);
            }
        }
    }
}
