/*
 * Soft-deletes and recovers learning paths, replaces and reads their reminder settings, and builds
 * the edit view of a learning path. Every public method runs the same guard sequence: read the
 * current user, confirm that user's row exists, turn the user id into a parent id through
 * _extractParent, then look up the learning path filtered by both its id and that parent id. A
 * path owned by any other parent id therefore looks the same as one that does not exist. Failures
 * come back as ApiResult values rather than exceptions, and writes go through the shared _context
 * with SaveChangesAsync.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Extensions;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices;

public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
{
    /// <summary>
    /// Soft delete: the row stays in the table with IsDeleted set, so RecoverAsync can later clear
    /// the flag.
    /// </summary>
    public async Task<ApiResult> DeleteAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            // A session whose user row no longer exists gets Unauthorized before any learning-path
            // data is read.
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists is null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            // Lookups below filter on the id returned here, not on the caller's own id, so
            // ownership is checked against this parent id.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // Deleted paths are not filtered out of this query, which lets the next checks tell an
            // already-deleted path (Conflict) from a missing one (NotFound).
            var learningPath = await _context.LearningPaths
                .Where(q => q.UserId == parentId && q.Id == id)
                .FirstOrDefaultAsync();
            if (learningPath is null)
                return ApiResult.ResponseNotFound("No learning path found on the server!");
            // Deleting twice gives Conflict on the second call, not a second success.
            if (learningPath.IsDeleted) return ApiResult.ResponseConflict("The learning path has already been deleted.");
            learningPath.IsDeleted = true;
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess(
                $"You have successfully deleted the learning-path '{learningPath.Title}'!");
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in AdminLearningPathService: {Message}", exception.Message);
            // The inner exception's message is preferred when there is one, since a wrapping
            // exception such as a save failure usually carries the more specific text there.
            return ApiResult.ResponseServerError((exception.InnerException?.Message) ?? exception.Message);
        }
    }

    public async Task<ApiResult> RecoverAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists is null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            var learningPath = await _context.LearningPaths
                .Where(q => q.UserId == parentId && q.Id == id)
                .FirstOrDefaultAsync();
            if (learningPath is null)
                return ApiResult.ResponseNotFound("No learning path found on the server!");
            // RecoverAsync mirrors DeleteAsync: recovering a path that is not deleted gives
            // Conflict and writes nothing.
            if (!learningPath.IsDeleted) return ApiResult.ResponseConflict("The learning path has already been recovered.");
            learningPath.IsDeleted = false;
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess(
                $"You have successfully recovered the learning-path '{learningPath.Title}'!");
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in AdminLearningPathService: {Message}", exception.Message);
            return ApiResult.ResponseServerError((exception.InnerException?.Message) ?? exception.Message);
        }
    }

    /// <summary>
    /// Replaces the reminder rather than editing it: any existing reminder for the path and parent
    /// id is removed with its settings, then a new reminder and one setting per request entry are
    /// added.
    /// </summary>
    public async Task<ApiResult> UpdateLearningPathReminderSettingAsync(
        UpdateLearningPathReminderRequest request)
    {
        try
        {
            // Validation runs before any database access; when IsValid is false, ValidationResult
            // is expected to hold the errors returned as BadRequest.
            await request.ValidateAsync();
            if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult!.Errors));

            var userInfo = _currentUser.GetCurrentUser();
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists is null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // IsDeleted is not checked here, so a soft-deleted path can still have its reminder
            // replaced.
            var learningPath =
                await _context.LearningPaths.Where(q => q.Id == request.LearningPathId && q.UserId == parentId)
                    .FirstOrDefaultAsync();

            if (learningPath is null)
                return ApiResult.ResponseNotFound("No such learning path found against the provided id.");

            /*
             * Update the reminder setting.
             * Here we are 1st deleting the existing record of the reminder associated with
             * the learning path, then we will be simply be adding a new reminder setting with
             * multiple set of reminder settings.
             */
            var existingReminder = await _context.Reminders
                .Where(q => q.LearningPathId == request.LearningPathId && q.UserId == parentId)
                .Include(q => q.ReminderSettings)
                .FirstOrDefaultAsync();
            if (existingReminder is not null)
            {
                // Settings are loaded by the Include above and removed explicitly before their
                // parent reminder; a null or empty collection skips this step.
                if (existingReminder.ReminderSettings?.Any() ?? false)
                    _context.ReminderSettings.RemoveRange(existingReminder.ReminderSettings);

                _context.Reminders.Remove(existingReminder);
                // This save commits the removal separately from the later save, so if adding the
                // new reminder fails, the path is left with no reminder.
                await _context.SaveChangesAsync();
            }

            /* Create a new reminder setting now */
            var reminder = new Reminder();
            reminder.LearningPathId = learningPath.Id;
            reminder.ReminderType = ReminderTypeEnum.LearningPath;
            // The recurrence is stored as the text form of the request value, and
            // FetchLearningPathReminderSettingsAsync returns that text unchanged.
            reminder.RecurrencePattern = request.ReminderRecurring.ToString();
            reminder.NotificationMethod = request.ReminderNotificationMethod;
            reminder.UserId = parentId;
            // Blank input is normalised, so a description of "   " is stored as null rather than
            // as whitespace.
            if (!string.IsNullOrWhiteSpace(request.Description))
                reminder.Description = request.Description;
            else
                reminder.Description = null;

            _context.Reminders.Add(reminder);
            // An empty ReminderSettings list still creates the reminder, just with no settings
            // rows.
            foreach (var reminderSetting in request.ReminderSettings)
            {
                // ReminderId reads reminder.Id before anything is saved, so each setting is linked
                // using the id the new Reminder holds at this point; ReminderTime takes the
                // request's ReminderType value.
                var reminderData = new Domain.Entities.ReminderAggregate.ReminderSetting
                {
                    ReminderId = reminder.Id,
                    Index = reminderSetting.Index,
                    ReminderTime = reminderSetting.ReminderType,
                    UserId = parentId,
                };

                _context.ReminderSettings.Add(reminderData);
            }

            // The new reminder and all its settings are written in this one save.
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Learning path reminder updated successfully!");
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in AdminLearningPathService: {Message}", exception.Message);
            return ApiResult.ResponseServerError((exception.InnerException?.Message) ?? exception.Message);
        }
    }

    /// <summary>
    /// Reads the single reminder stored for a learning path owned by the parent id; a missing path
    /// and a missing reminder both give NotFound, with different messages.
    /// </summary>
    public async Task<ApiResult<ViewLearningPathReminderResponse>> FetchLearningPathReminderSettingsAsync(
        Guid learningPathId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists is null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            var learningPath =
                await _context.LearningPaths.Where(q => q.Id == learningPathId && q.UserId == parentId)
                    .FirstOrDefaultAsync();

            if (learningPath is null)
                return ApiResult.ResponseNotFound("No such learning path found against the provided id.");

            /* Get the reminder details of the provided learning path id */
            var learningPathReminder = await _context.Reminders
                .Where(q => q.LearningPathId == learningPathId && q.UserId == parentId)
                .Include(q => q.ReminderSettings)
                .FirstOrDefaultAsync();
            if (learningPathReminder is null)
                return ApiResult.ResponseNotFound("No such reminder found on the server!");

            // Settings are mapped in the order the query loaded them, not sorted by Index, and
            // each ReminderTime is returned as its string form.
            return ApiResult.ResponseSuccess(new ViewLearningPathReminderResponse
            {
                LearningPathId = learningPathId.ToString(),
                ReminderRecurring = learningPathReminder.RecurrencePattern,
                Method = learningPathReminder.NotificationMethod,
                Description = learningPathReminder.Description,
                ReminderSettings = learningPathReminder.ReminderSettings
                    .Select(q => new ViewLearningPathReminderSettingResponse
                    {
                        Index = q.Index,
                        ReminderType = q.ReminderTime.ToString()
                    }).ToList()
            });
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in AdminLearningPathService: {Message}", exception.Message);
            return ApiResult.ResponseServerError((exception.InnerException?.Message) ?? exception.Message);
        }
    }

    /// <summary>
    /// Builds the edit form data for one learning path, with its assessment, categories and
    /// training sequence.
    /// </summary>
    public async Task<ApiResult<LearningPathEditDetailResponse>> GetLearningPathForEditAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
            if (userExists is null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            // The mapping below reads Training, Assessment and Category through navigation
            // properties, so these Includes are what load them in this single query.
            var learningPath = await _context.LearningPaths
                .Include(q => q.LearningSequences)
                .ThenInclude(ls => ls.Training)
                .Include(q => q.Assessment)
                .Include(q => q.LearningPathCategories)
                .ThenInclude(lpc => lpc.Category)
                .Where(q => q.UserId == parentId && q.Id == id)
                .FirstOrDefaultAsync();

            if (learningPath is null)
                return ApiResult.ResponseNotFound("No such learning path found against the id.");

            // CategoryIds and Categories filter differently: a link to a deleted or missing
            // category keeps its id in CategoryIds but is dropped from Categories. For example,
            // links to categories A (active) and B (deleted) give CategoryIds [A, B] and
            // Categories [A]. Sequences are sorted by Index, a missing training title becomes an
            // empty string, and each category's display name comes from _metadataFactory; a null
            // collection yields a null list.
            var result = new LearningPathEditDetailResponse
            {
                Id = learningPath.Id,
                Title = learningPath.Title,
                Description = learningPath.Description,
                VisibilityStatus = learningPath.VisibilityStatus,
                AssessmentId = learningPath.AssessmentId,
                AssessmentName = learningPath.Assessment?.Title,
                CategoryIds = learningPath.LearningPathCategories?
                    .Where(lpc => !lpc.IsDeleted)
                    .Select(lpc => lpc.CategoryId)
                    .ToList(),
                Categories = learningPath.LearningPathCategories?
                    .Where(lpc => !lpc.IsDeleted && lpc.Category is not null && !lpc.Category.IsDeleted)
                    .Select(lpc => new GetCategoryResponse
                    {
                        Id = lpc.Category!.Id,
                        Title = lpc.Category.Name
                    })
                    .ToList(),
                Sequences = learningPath.LearningSequences?
                    .OrderBy(ls => ls.Index)
                    .Select(ls => new LearningPathSequenceEditResponse
                    {
                        Id = ls.Id,
                        TrainingId = ls.TrainingId.ToString(),
                        TrainingTitle = ls.Training?.Title ?? "",
                        Category =_metadataFactory.GetMetadata(ls.Category!).DisplayName,
                        Index = ls.Index
                    })
                    .ToList()
            };

            return ApiResult.ResponseSuccess(result);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in AdminLearningPathService: {Message}", exception.Message);
            return ApiResult.ResponseServerError((exception.InnerException?.Message) ?? exception.Message);
        }
    }
}
