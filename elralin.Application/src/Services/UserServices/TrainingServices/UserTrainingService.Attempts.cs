/*
 * Lists the current user's attempts at one assigned training. It first confirms that the
 * assignment belongs to the caller and is not deleted, then that its training is in the requested
 * category, and only then reads the attempt history. Completion times are converted to the user's
 * time zone and formatted with the date and time formats read from the token. Any exception is
 * logged and returned as a server error result instead of being thrown.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using System.Text.Json;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
        
        public async Task<ApiResult<List<UserTrainingAttemptResponse>>> GetAttemptsAsync(TrainingCategoryEnum type, Guid assignedTrainingId)
        {
            // These reads happen outside the try block, so a failure here is not caught by the
            // handler below.
            var userInfo = _currentUser.GetCurrentUser();
            var timezone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat();
            var timeFormat = _jwtToken.ExtractTimeFormat();

            try
            {
                // An assignment that is missing, deleted or owned by someone else gives the same
                // not-found result, so the caller cannot tell these cases apart.
                var assignedTraining = await _context.AssignedTrainings
                    .Where(at => at.Id == assignedTrainingId && at.AssignedToId == userInfo.Id && !at.IsDeleted)
                    .Select(at => new { at.Id, at.TrainingId })
                    .FirstOrDefaultAsync();

                if (assignedTraining == null)
                    return ApiResult.ResponseNotFound("Assigned training not found or you do not have permission to access it.");

                // Both sides are cast to int, so the shared category enum and the entity's
                // category match by numeric value.
                var training = await _context.Trainings
                    .Where(t => t.Id == assignedTraining.TrainingId && (int)t.Category == (int)type)
                    .FirstOrDefaultAsync();

                if (training == null)
                    return ApiResult.ResponseBadRequest("Training category does not match.");

                // Only history rows with no TrainingHistoryId are returned, newest completion
                // first.
                var rawAttempts = await _context.AssignedTrainingHistories
                    .AsNoTracking()
                    .Where(x => x.SourceAssignedTrainingId == assignedTrainingId)
                    .Where(x => x.TrainingHistoryId == null)
                    .OrderByDescending(x => x.CompletedAt)
                    .Select(x => new UserTrainingAttemptResponse
                    {
                        Id = x.Id,
                        CompletedAt = x.CompletedAt,
                        ProgressStatus = x.ProgressStatus.ToString(),
                        ObtainedScore = x.ObtainedScore,
                        TotalScore = x.TotalScore,
                    })
                    .ToListAsync();

                foreach (var attempt in rawAttempts)
                {
                    // Attempts without a completion time leave CompletedAtDate and CompletedAtTime
                    // unset.
                    if (attempt.CompletedAt.HasValue)
                    {
                        var localTime = _timezoneHelper.ConvertToLocalTime(attempt.CompletedAt.Value, timezone);
                        attempt.CompletedAtDate = localTime.ToString(dateFormat);
                        attempt.CompletedAtTime = localTime.ToString(timeFormat);
                    }
                }

                return ApiResult.ResponseSuccess(rawAttempts);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in UserTrainingService.GetAttemptsAsync: {Message}", ex.Message);
                // The client gets the inner exception's message when there is one, otherwise the
                // outer message.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
