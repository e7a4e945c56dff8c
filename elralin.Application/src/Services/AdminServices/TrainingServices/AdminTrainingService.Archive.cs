/*
 * Archives one training record that belongs to the caller's parent account. It rejects an empty
 * id, confirms the session user still exists in the database, resolves the parent id, then loads
 * the training by id, category and parent id. An already archived record gives a conflict;
 * otherwise the status is changed and saved. Any exception is logged and returned as a
 * server-error result.
 */
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    /// <summary>
    /// Handles admin-level operations for training records.
    /// Ensures proper validation, current user context, and ownership checks.
    /// </summary>
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// Archives an existing training record for the authenticated admin.
        /// </summary>
        public async Task<ApiResult> ArchiveTrainingAsync(Guid id, TrainingCategoryEnum type)
        {
            try
            {
                // --- Step 1: Basic ID validation ---
                if (id == Guid.Empty)
                    return ApiResult.ResponseBadRequest(new ErrorList(new List<ValidationFailure>
                    {
                        new("id", "The provided training ID is not valid. Please provide a valid GUID.")
                    }));

                // --- Step 2: Authentication check ---
                var userInfo = _currentUser.GetCurrentUser();
                // The session identity alone is not enough, because the user must also exist as a
                // row in the database.
                var currentUser = await _context.Users.FirstOrDefaultAsync(user => user.Id == userInfo.Id);
                if (currentUser == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // Ownership is checked against this parent id, not against the caller's own id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // --- Step 3: Fetch target training for this parent admin ---
                var training = await _context.Trainings
                    .Where(q => q.UserId == parentId && q.Id == id && q.Category == type)
                    .FirstOrDefaultAsync();

                // A wrong id, a category mismatch or another parent's record all produce the same
                // not-found result.
                if (training == null)
                    return ApiResult.ResponseNotFound("No training found on the server!");

                // Archiving a record a second time returns a conflict rather than another success.
                if(training.Status == TrainingStatusEnum.Archived)
                    return ApiResult.ResponseConflict("The training has already been archived.");

                training.Status = TrainingStatusEnum.Archived;

                _context.Trainings.Update(training);
                // Nothing is persisted until this save, and a failure here goes to the catch
                // block.
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess($"You have successfully archived training '{training.Title}'");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "ArchiveTrainingAsync failed for Training {TrainingId}, Type {Type}: {Message}",
                    id, type, ex.Message);
                // The inner exception's message is used when one exists; otherwise the outer
                // message is returned.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
