/*
 * Runs as a hosted service that, right after start and then every hour, scans stored reminders for
 * trainings, knowledge assessments and learning paths, and publishes a ReminderNotificationSent
 * event through MediatR for each pending assignment whose reminder time falls in the current run.
 * Each tick opens a fresh DI scope to get the database context and mediator, then runs the three
 * category passes in order: training, assessment, learning path. Every pass loads a reminder's
 * settings and finds the matching assignments. It then converts the assignment time and the
 * current time into the user's timezone and asks ShouldSendReminder about each setting. The
 * _isProcessing flag makes a tick return early while a previous one is still running.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.ReminderAggregate.Events;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.Training;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace elralin.Infrastructure.Reminders.BackgroundServices
{
    public class ReminderBackgroundService : IHostedService, IDisposable
    {
        private readonly ILogger<ReminderBackgroundService> _logger;
        /// <summary>
        /// Created in StartAsync and null until then, which is why StopAsync and Dispose use
        /// null-conditional calls.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// The factory is held instead of a context because the service outlives any one scope;
        /// each run creates and disposes its own scope.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        /// <summary>
        /// Set at the start of a run and cleared in the finally block, so a tick that fires while
        /// the prior run is still awaiting database or mediator calls only logs a warning.
        /// </summary>
        private bool _isProcessing;

        public ReminderBackgroundService(
            IServiceScopeFactory serviceScopeFactory,
            ILogger<ReminderBackgroundService> logger)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }
        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Reminder Background Service is starting.");
            // A zero due time makes the first run start right away, and after that it fires every
            // hour. The hour-long period lines up with the hour-long windows in the time checks
            // below.
            _timer = new Timer(ProcessReminders, null, TimeSpan.Zero, TimeSpan.FromHours(1));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Reminder Background Service is stopping.");
            // An infinite due time halts further ticks without disposing the timer; a run already
            // under way is not awaited and finishes on its own.
            _timer?.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        /// <summary>
        /// Timer callback. Because it is async void, an exception escaping it would reach no
        /// caller, so the whole body is wrapped in try/catch and failures are only logged.
        /// </summary>
        private async void ProcessReminders(object state)
        {
            if (_isProcessing)
            {
                _logger.LogWarning("Reminder processing is already in progress. Skipping this run.");
                return;
            }

            _isProcessing = true;
            _logger.LogInformation("Starting reminder processing at {Time}", DateTime.UtcNow);

            try
            {
                // DatabaseContext and IMediator are resolved from this scope and disposed with it
                // when the run ends, so each run works with a new change tracker.
                using var scope = _serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                // Captured once so all three passes judge every reminder against the same instant,
                // even if the run takes minutes.
                var now = DateTime.UtcNow;

                // The passes run one after another on the same context; an exception in one skips
                // the remaining passes for this tick and is logged by the catch below.
                await ProcessTrainingReminders(context, mediator, now);
                await ProcessAssessmentReminders(context, mediator, now);
                await ProcessLearningPathReminders(context, mediator, now);

                _logger.LogInformation("Reminder processing completed successfully at {Time}", DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while processing reminders");
            }
            finally
            {
                // Cleared in finally so that an error does not leave the flag set and block every
                // later tick.
                _isProcessing = false;
            }
        }

        /// <summary>
        /// For each active training reminder with at least one setting, loads the assignments of
        /// that training that have an AssignedAt value and are still NotStarted, and evaluates
        /// every setting for each assignment.
        /// </summary>
        private async Task ProcessTrainingReminders(DatabaseContext context, IMediator mediator, DateTime now)
        {
            // Settings and the training are eager-loaded because they are read after the query;
            // deleted reminders and reminders without a training id are filtered in the database.
            var reminders = await context.Reminders
                .Include(r => r.ReminderSettings)
                .Include(r => r.Training)
                .Where(r => r.ReminderType == ReminderTypeEnum.Training && r.TrainingId.HasValue && !r.IsDeleted)
                .ToListAsync();

            foreach (var reminder in reminders)
            {
                // A reminder with no settings has nothing to evaluate, so no assignment query is
                // issued for it.
                if (reminder.TrainingId == null || reminder.ReminderSettings == null || !reminder.ReminderSettings.Any())
                    continue;

                // One query per reminder. The user's Setting is included so the timezone can be
                // read, and Training is included for its title and category.
                var assignedTrainings = await context.AssignedTrainings
                    .Include(at => at.AssignedTo)
                        .ThenInclude(u => u.Setting)
                    .Include(at => at.Training)
                    .Where(at => at.TrainingId == reminder.TrainingId!.Value
                        && at.AssignedAt.HasValue
                        && at.ProgressStatus == TrainingProgressStatus.NotStarted)
                    .ToListAsync();

                foreach (var assignedTraining in assignedTrainings)
                {
                    if (!assignedTraining.AssignedAt.HasValue)
                        continue;

                    var assignedDate = assignedTraining.AssignedAt.Value;
                    // Settings are checked in Index order, but each one is independent, so several
                    // can match in the same run and produce several events for one user.
                    var sortedSettings = reminder.ReminderSettings.OrderBy(rs => rs.Index).ToList();
                    // Users with no setting or no timezone fall back to the America/Los_Angeles
                    // zone id, which is also ShouldSendReminder's default.
                    var userTimezone = assignedTraining.AssignedTo?.Setting?.Timezone ?? "America/Los_Angeles";

                    foreach (var setting in sortedSettings)
                    {
                        if (ShouldSendReminder(setting.ReminderTime, assignedDate, now, userTimezone))
                        {
                            var trainingTitle = assignedTraining.Training?.Title ?? "Training";
                            // When the user is missing, both names concatenate to a single space
                            // and Trim turns it into an empty string; a missing last name leaves
                            // just the first name.
                            var userName = (assignedTraining.AssignedTo?.FirstName + " " + assignedTraining.AssignedTo?.LastName).Trim();
                            // An absent email becomes an empty string, which the check below uses
                            // to skip the send.
                            var userEmail = assignedTraining.AssignedTo?.Email?.Address ?? "";

                            if (!string.IsNullOrEmpty(userEmail))
                            {
                                // The date shown is the stored AssignedAt value, not the
                                // timezone-converted one used for matching.
                                var message = $"Reminder: You have a pending training '{trainingTitle}' that was assigned on {assignedDate:MM/dd/yyyy}.";
                                
                                // The event carries the reminder id, the training id, the title, a
                                // type label, the recipient and the text. Only this pass passes a
                                // category; the other passes send null.
                                var reminderEvent = new ReminderNotificationSent(
                                    reminder.Id,
                                    reminder.TrainingId!.Value,
                                    trainingTitle,
                                    "Training",
                                    userEmail,
                                    userName,
                                    message,
                                    assignedTraining.Training?.Category
                                );

                                // Delivery is left to the registered MediatR notification
                                // handlers. Because of the await, a handler failure aborts the
                                // rest of this run.
                                await mediator.Publish(reminderEvent);
                                _logger.LogInformation("Reminder notification sent for Training {TrainingId} to user {UserEmail}", reminder.TrainingId!.Value, userEmail);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the training pass, but over knowledge-assessment reminders and
        /// AssignedAssessments, where the recipient navigation is User rather than AssignedTo.
        /// </summary>
        private async Task ProcessAssessmentReminders(DatabaseContext context, IMediator mediator, DateTime now)
        {
            var reminders = await context.Reminders
                .Include(r => r.ReminderSettings)
                .Include(r => r.Assessment)
                .Where(r => r.ReminderType == ReminderTypeEnum.KnowledgeAssessment && r.AssessmentId.HasValue && !r.IsDeleted)
                .ToListAsync();

            foreach (var reminder in reminders)
            {
                if (reminder.AssessmentId == null || reminder.ReminderSettings == null || !reminder.ReminderSettings.Any())
                    continue;

                // Matches assignments of this assessment that have an AssignedAt and are still
                // NotStarted.
                var assignedAssessments = await context.AssignedAssessments
                    .Include(aa => aa.User)
                        .ThenInclude(u => u.Setting)
                    .Include(aa => aa.Assessment)
                    .Where(aa => aa.AssessmentId == reminder.AssessmentId!.Value
                        && aa.AssignedAt.HasValue
                        && aa.ProgressStatus == TrainingProgressStatus.NotStarted)
                    .ToListAsync();

                foreach (var assignedAssessment in assignedAssessments)
                {
                    if (!assignedAssessment.AssignedAt.HasValue)
                        continue;

                    var assignedDate = assignedAssessment.AssignedAt.Value;
                    var sortedSettings = reminder.ReminderSettings.OrderBy(rs => rs.Index).ToList();
                    var userTimezone = assignedAssessment.User?.Setting?.Timezone ?? "America/Los_Angeles";

                    foreach (var setting in sortedSettings)
                    {
                        if (ShouldSendReminder(setting.ReminderTime, assignedDate, now, userTimezone))
                        {
                            var assessmentTitle = assignedAssessment.Assessment?.Title ?? "Knowledge Assessment";
                            var userName = (assignedAssessment.User?.FirstName + " " + assignedAssessment.User?.LastName).Trim();
                            var userEmail = assignedAssessment.User?.Email?.Address ?? "";

                            if (!string.IsNullOrEmpty(userEmail))
                            {
                                var message = $"Reminder: You have a pending knowledge assessment '{assessmentTitle}' that was assigned on {assignedDate:MM/dd/yyyy}.";
                                
                                // No category is attached for assessments, and the type label is
                                // the string KnowledgeAssessment.
                                var reminderEvent = new ReminderNotificationSent(
                                    reminder.Id,
                                    reminder.AssessmentId!.Value,
                                    assessmentTitle,
                                    "KnowledgeAssessment",
                                    userEmail,
                                    userName,
                                    message,
                                    null
                                );

                                await mediator.Publish(reminderEvent);
                                _logger.LogInformation("Reminder notification sent for Assessment {AssessmentId} to user {UserEmail}", reminder.AssessmentId!.Value, userEmail);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Targets the UserLearnings of each active path reminder and leaves out users who finished
        /// the path. Unlike the other passes it does not require a NotStarted status, so users
        /// partway through a path still get reminders.
        /// </summary>
        private async Task ProcessLearningPathReminders(DatabaseContext context, IMediator mediator, DateTime now)
        {
            var reminders = await context.Reminders
                .Include(r => r.ReminderSettings)
                .Include(r => r.LearningPath)
                .Where(r => r.ReminderType == ReminderTypeEnum.LearningPath && r.LearningPathId.HasValue && !r.IsDeleted)
                .ToListAsync();

            foreach (var reminder in reminders)
            {
                // A path with no learning sequences fails the Count > 0 test in the completion
                // check below, so all of its users stay in the result.
                if (reminder.LearningPathId == null || reminder.ReminderSettings == null || !reminder.ReminderSettings.Any())
                    continue;

                // Users who completed the path (all its trainings and, if set, its assessment) are
                // skipped, and CreatedAt stands in for the assignment time.
                var userLearnings = await context.UserLearnings
                    .Include(ul => ul.User)
                        .ThenInclude(u => u.Setting)
                    .Include(ul => ul.LearningPath)
                    .Where(ul => ul.LearningPathId == reminder.LearningPathId!.Value
                        && !(
                            ul.LearningPath.LearningSequences != null
                            && ul.LearningPath.LearningSequences.Count > 0
                            && ul.LearningPath.LearningSequences.All(ls =>
                                context.AssignedTrainings.Any(at =>
                                    at.TrainingId == ls.TrainingId
                                    && at.AssignedToId == ul.UserId
                                    && !at.IsDeleted
                                    && at.ProgressStatus == TrainingProgressStatus.Completed))
                            && (
                                !ul.LearningPath.AssessmentId.HasValue
                                || context.AssignedAssessments.Any(aa =>
                                    aa.AssessmentId == ul.LearningPath.AssessmentId.Value
                                    && aa.UserId == ul.UserId
                                    && !aa.IsDeleted
                                    && aa.ProgressStatus == TrainingProgressStatus.Completed)
                            )
                        ))
                    .ToListAsync();

                foreach (var userLearning in userLearnings)
                {
                    // CreatedAt is used as a plain DateTime here, so there is no HasValue guard as
                    // in the other two passes.
                    var assignedDate = userLearning.CreatedAt;
                    var sortedSettings = reminder.ReminderSettings.OrderBy(rs => rs.Index).ToList();
                    var userTimezone = userLearning.User?.Setting?.Timezone ?? "America/Los_Angeles";

                    foreach (var setting in sortedSettings)
                    {
                        if (ShouldSendReminder(setting.ReminderTime, assignedDate, now, userTimezone))
                        {
                            var learningPathTitle = userLearning.LearningPath?.Title ?? "Learning Path";
                            var userName = (userLearning.User?.FirstName + " " + userLearning.User?.LastName).Trim();
                            var userEmail = userLearning.User?.Email?.Address ?? "";

                            if (!string.IsNullOrEmpty(userEmail))
                            {
                                // The date in the text is CreatedAt as stored, not converted to
                                // the user's timezone.
                                var message = $"Reminder: You have a pending learning path '{learningPathTitle}' that was assigned on {assignedDate:MM/dd/yyyy}.";
                                
                                var reminderEvent = new ReminderNotificationSent(
                                    reminder.Id,
                                    reminder.LearningPathId!.Value,
                                    learningPathTitle,
                                    "LearningPath",
                                    userEmail,
                                    userName,
                                    message,
                                    null
                                );

                                await mediator.Publish(reminderEvent);
                                _logger.LogInformation("Reminder notification sent for LearningPath {LearningPathId} to user {UserEmail}", reminder.LearningPathId!.Value, userEmail);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts both instants with the ExpressTimezone helper for the given zone id, then
        /// dispatches on the setting kind. CustomDateAndTime and unknown kinds return false, so
        /// such settings produce no event here.
        /// </summary>
        private bool ShouldSendReminder(ReminderTimeEnum reminderTime, DateTime assignedDate, DateTime now, string userTimezone = "America/Los_Angeles")
        {
            var assignedDateLocal = ExpressTimezone.ExpressTimeZone.UTCToRegionalTime(assignedDate, userTimezone);
            var nowLocal = ExpressTimezone.ExpressTimeZone.UTCToRegionalTime(now, userTimezone);

            return reminderTime switch
            {
                ReminderTimeEnum.AfterHour => IsWithinHourWindow(assignedDateLocal, nowLocal, 1),
                ReminderTimeEnum.EndOfDay => IsEndOfDay(assignedDateLocal, nowLocal),
                ReminderTimeEnum.AfterDay => IsAfterDay(assignedDateLocal, nowLocal),
                ReminderTimeEnum.ComingMonday => IsComingMonday(assignedDateLocal, nowLocal),
                ReminderTimeEnum.AfterWeek => IsAfterWeek(assignedDateLocal, nowLocal),
                ReminderTimeEnum.CustomDateAndTime => false,
                _ => false
            };
        }

        /// <summary>
        /// True when now lies within 30 minutes either side of the assignment time plus hoursAfter,
        /// both ends inclusive. Example: assigned at 10:00 local with hoursAfter 1 gives a target
        /// of 11:00 and a window of 10:30 to 11:30, so a tick at 11:15 matches and one at 11:45
        /// does not.
        /// </summary>
        private bool IsWithinHourWindow(DateTime assignedDate, DateTime now, int hoursAfter)
        {
            var targetTime = assignedDate.AddHours(hoursAfter);
            var windowStart = targetTime.AddMinutes(-30);
            var windowEnd = targetTime.AddMinutes(30);
            return now >= windowStart && now <= windowEnd;
        }

        /// <summary>
        /// Matches only during the 23:00 hour of the assignment's own local day; an assignment at
        /// 23:40 checked at 23:50 the same day still matches. The Hour &lt; 24 test holds for every
        /// DateTime.
        /// </summary>
        private bool IsEndOfDay(DateTime assignedDate, DateTime now)
        {
            if (now.Date != assignedDate.Date)
                return false;

            return now.Hour >= 23 && now.Hour < 24;
        }

        /// <summary>
        /// Matches from 09:00 to 09:59 local on the calendar day after assignment. For example, an
        /// assignment on Tuesday at 18:00 matches on Wednesday at 09:xx rather than 24 hours later.
        /// </summary>
        private bool IsAfterDay(DateTime assignedDate, DateTime now)
        {
            var nextDay = assignedDate.Date.AddDays(1);
            if (now.Date != nextDay)
                return false;

            return now.Hour >= 9 && now.Hour < 10;
        }

        /// <summary>
        /// Finds the first Monday strictly after the assignment day and matches from 09:00 to 09:59
        /// local on that date.
        /// </summary>
        private bool IsComingMonday(DateTime assignedDate, DateTime now)
        {
            // Rules out the assignment day itself and any earlier date before the weekday
            // arithmetic.
            if (now.Date <= assignedDate.Date)
                return false;

            // Counts days forward from the assignment's weekday to Monday, with +7 keeping the
            // value non-negative before the modulo. Example: Wednesday is 3, so (1 - 3 + 7) % 7 =
            // 5, landing on the following Monday; Sunday is 0, giving 1.
            var daysUntilMonday = ((int)DayOfWeek.Monday - (int)assignedDate.DayOfWeek + 7) % 7;
            // An assignment made on a Monday gives 0, which would be the same day, so it is pushed
            // a full week to the next Monday.
            if (daysUntilMonday == 0)
                daysUntilMonday = 7;

            var comingMonday = assignedDate.Date.AddDays(daysUntilMonday);

            if (now.Date != comingMonday)
                return false;

            return now.Hour >= 9 && now.Hour < 10;
        }

        /// <summary>
        /// Matches from 09:00 to 09:59 local on the day exactly seven calendar days after
        /// assignment, whatever the assignment's time of day.
        /// </summary>
        private bool IsAfterWeek(DateTime assignedDate, DateTime now)
        {
            var oneWeekLater = assignedDate.Date.AddDays(7);
            if (now.Date != oneWeekLater)
                return false;

            return now.Hour >= 9 && now.Hour < 10;
        }
    }
}
