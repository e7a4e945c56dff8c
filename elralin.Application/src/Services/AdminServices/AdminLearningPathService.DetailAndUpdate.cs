/*
 * Implements the detail read, the full update and the archive operation for admin learning paths.
 * Each public method first checks that the current user exists in Users, then resolves a parent id
 * and looks up the path by that parent id as UserId together with the requested id, so a path
 * under a different parent id reads as not found. The detail read eagerly loads categories,
 * sequences with their trainings, and the assessment, then flattens the sequences through
 * BuildSequencesWithLinkedAssessment. The update replaces category links wholesale and reconciles
 * sequences against the request's order. Every method catches all exceptions and returns a server
 * error carrying the inner exception's message when there is one, else the exception's own.
 */
using System.Linq.Expressions;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Responses;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using Microsoft.Extensions.Logging;

namespace elralin.Application.Services.AdminServices;

public partial class AdminLearningPathService : IAdminLearningPathService, IAppService
{
    #region Get Learning Path By Id

    /// <summary>
    /// Builds the admin detail view of one learning path, with creation time shown in the caller's
    /// timezone and formats and sequences numbered for display.
    /// </summary>
    public async Task<ApiResult<AdminLearningPathDetailViewResponse>> GetLearningPathDetailsAsync(Guid id)
    {
        try
        {
            _logger.LogInformation("{MethodName}: Started for LearningPathId={LearningPathId}", nameof(GetLearningPathDetailsAsync), id);

            var userInfo = _currentUser.GetCurrentUser();
            // A token whose user id has no Users row is answered as unauthorized before any
            // learning path query runs.
            var currentUser = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (currentUser == null)
            {
                _logger.LogWarning("{MethodName}: No active user found for UserId={UserId}", nameof(GetLearningPathDetailsAsync), userInfo.Id);
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            // Learning paths are stored against this parent id rather than the caller's own id, so
            // the lookup below filters by it.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            _logger.LogDebug("{MethodName}: ParentId={ParentId} resolved for UserId={UserId}", nameof(GetLearningPathDetailsAsync), parentId, userInfo.Id);

            // Timezone and formats come from the token claims. The combined CreatedAt string uses
            // them with no fallback, while CreatedAtDate and CreatedAtTime substitute defaults
            // when a format is null.
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();
            _logger.LogDebug("{MethodName}: Timezone={Timezone}, DateFormat={DateFormat}, TimeFormat={TimeFormat}",
                nameof(GetLearningPathDetailsAsync), userTimezone, userDateFormat, userTimeFormat);

            // The ordered include sorts sequences by Index when loading. The builder sorts again,
            // so the display order does not depend on this include alone.
            var learningPath = await _context.LearningPaths
                .Include(lp => lp.LearningPathCategories)
                    .ThenInclude(lpc => lpc.Category)
                .Include(lp => lp.LearningSequences.OrderBy(ls => ls.Index))
                    .ThenInclude(ls => ls.Training)
                    .ThenInclude(t => t.TrainingCategories)
                    .ThenInclude(tc => tc.Category)
                .Include(lp => lp.Assessment)
                .Where(q => q.UserId == parentId && q.Id == id)
                .FirstOrDefaultAsync();

            if (learningPath == null)
            {
                _logger.LogWarning("{MethodName}: Learning path not found. LearningPathId={LearningPathId}, ParentId={ParentId}",
                    nameof(GetLearningPathDetailsAsync), id, parentId);
                return ApiResult.ResponseNotFound("No such learning path found against the id.");
            }

            _logger.LogDebug("{MethodName}: Learning path loaded. Title={Title}, SequencesCount={Count}",
                nameof(GetLearningPathDetailsAsync), learningPath.Title, learningPath.LearningSequences?.Count ?? 0);

            var convertedCreatedAt = _timezoneHelper.ConvertToLocalTime(learningPath.CreatedAt, userTimezone);
            // A null format interpolates as an empty string, so a missing date format yields a
            // pattern that starts with a space followed by the time format.
            var formattedCreatedAt = convertedCreatedAt.ToString($"{userDateFormat} {userTimeFormat}");

            // HasFinalAssessment depends only on AssessmentId, while the appended assessment row
            // also requires a loaded, non-deleted Assessment. Categories skips soft-deleted links
            // and soft-deleted categories, and stays null when the link collection is null.
            var data = new AdminLearningPathDetailViewResponse
            {
                Id = learningPath.Id,
                Title = learningPath.Title,
                Description = learningPath.Description,
                CreatedAt = formattedCreatedAt,
                CreatedAtDate = convertedCreatedAt.ToString(userDateFormat ?? "MM/dd/yyyy"),
                CreatedAtTime = convertedCreatedAt.ToString(userTimeFormat ?? "hh:mm tt"),
                HasFinalAssessment = learningPath.AssessmentId.HasValue,
                FinalAssessmentName = learningPath.Assessment?.Title,
                Categories = learningPath.LearningPathCategories?
                    .Where(lpc => !lpc.IsDeleted && lpc.Category != null && !lpc.Category.IsDeleted)
                    .Select(lpc => new GetCategoryResponse
                    {
                        Id = lpc.Category.Id,
                        Title = lpc.Category.Name
                    })
                    .ToList(),
                Sequences = BuildSequencesWithLinkedAssessment(learningPath)
            };

            _logger.LogInformation("{MethodName}: Completed successfully for LearningPathId={LearningPathId}", nameof(GetLearningPathDetailsAsync), id);

            return ApiResult.ResponseSuccess(data);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{MethodName}: Failed for LearningPathId={LearningPathId}. Message={Message}, StackTrace={StackTrace}",
                nameof(GetLearningPathDetailsAsync), id, ex.Message, ex.StackTrace);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Turns the path's sequences into display rows in Index order, then appends the final
    /// assessment as one extra row when it applies.
    /// </summary>
    private ICollection<LearningPathSequenceDetailResponse> BuildSequencesWithLinkedAssessment(LearningPath learningPath)
    {
        var sequences = new List<LearningPathSequenceDetailResponse>();
        // A null sequence collection becomes an empty list, so a path without sequences yields
        // either no rows or only the assessment row.
        var orderedSequences = learningPath.LearningSequences?.OrderBy(ls => ls.Index).ToList()
                               ?? new List<LearningSequence>();

        foreach (var seq in orderedSequences)
        {
            // Uses the training's category when the training was loaded, otherwise the category
            // stored on the sequence itself. Both are resolved to a display name through the
            // metadata factory.
            var resolvedCategory = seq.Training != null
                ? _metadataFactory.GetMetadata(seq.Training.Category).DisplayName
                : _metadataFactory.GetMetadata(seq.Category).DisplayName;

            // Display numbers are one-based from Index, not from position. For example, indexes 0,
            // 1 and 2 show as 1, 2 and 3.
            sequences.Add(new LearningPathSequenceDetailResponse
            {
                Sequence = seq.Index + 1,
                Category = resolvedCategory,
                TrainingName = seq.Training?.Title ?? "Unknown Training",
                IsLinkedAssessment = false,
                LinkedAssessmentId = null
            });
        }

        // The assessment row needs an id, a loaded entity and a non-deleted flag. If any of these
        // is missing, no row is added.
        if (learningPath.AssessmentId.HasValue && learningPath.Assessment != null && !learningPath.Assessment.IsDeleted)
        {
            // Numbered from the row count. For example, three training rows give the assessment
            // Sequence 4, whatever their Index values were.
            sequences.Add(new LearningPathSequenceDetailResponse
            {
                Sequence = sequences.Count + 1,
                Category = "Knowledge Assessment",
                TrainingName = learningPath.Assessment.Title ?? "Knowledge Assessment",
                IsLinkedAssessment = true,
                LinkedAssessmentId = learningPath.AssessmentId
            });
        }

        return sequences;
    }

    #endregion

    #region Update Learning path

    /// <summary>
    /// Overwrites title, description, visibility and categories, then reconciles sequences so that
    /// the request's order becomes the stored Index order.
    /// </summary>
    public async Task<ApiResult> UpdateAsync(Guid id, UpdateLearningPathRequest request)
    {
        try
        {
            // The method stops here if validation fails. A bad request returns the validator's
            // errors before any user or database lookup.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();

            var currentUser = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (currentUser == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var validTrainingIds = new List<Guid>();

            // Every TrainingId must parse as a GUID. The first one that fails ends the call with a
            // bad request, and nothing has been changed at that point.
            foreach (var training in request.SequenceRequests)
            {
                if (!Guid.TryParse(training.TrainingId, out Guid trainingGuid))
                {
                    return ApiResult.ResponseBadRequest("The provided training ID is not a valid id, Please provide a valid GUID");
                }

                validTrainingIds.Add(trainingGuid);
            }

            // Fetches which of the parsed ids exist as Training rows, using a single query on the
            // collected list.
            var existingTrainingIds = await _context.Trainings
            .Where(ut => validTrainingIds.Contains(ut.Id))
            .Select(ut => ut.Id)
            .ToListAsync();

            // Any requested id missing from the result makes the whole request invalid. Except
            // also removes duplicates, so a training that is repeated is checked only once.
            var invalidTrainingIds = validTrainingIds
                .Except(existingTrainingIds)
                .ToList();

            if (invalidTrainingIds.Any())
            {
                return ApiResult.ResponseBadRequest("One or more training id(s) is/are invalid. Please provide a valid training id.");
            }

            // Same owner-scoped lookup as the detail read. A path under another parent id produces
            // not found.
            var learningPath = await _context.LearningPaths.Where(q => q.UserId == parentId && q.Id == id).FirstOrDefaultAsync();

            if (learningPath == null)
            {
                return ApiResult.ResponseNotFound("No learning path found on the server!");
            }

            learningPath.Title = request.Title;
            learningPath.Description = request.Description;
            learningPath.VisibilityStatus = request.VisibilityStatus;
            // Marks the path as modified. Nothing is written until SaveChangesAsync runs further
            // down.
            _context.LearningPaths.Update(learningPath);

            var existingCategories = await _context.LearningPathCategories
            .Where(lpc => lpc.LearningPathId == learningPath.Id)
            .ToListAsync();

            // All existing category links are removed and rebuilt from the request. A null or
            // empty CategoryIds therefore leaves the path with no categories.
            _context.LearningPathCategories.RemoveRange(existingCategories);

            if (request.CategoryIds != null && request.CategoryIds.Any())
            {
                foreach (var categoryId in request.CategoryIds)
                {
                    var learningPathCategory = new LearningPathCategory
                    {
                        LearningPathId = learningPath.Id,
                        CategoryId = categoryId,
                        CreatedAt = DateTime.UtcNow
                    };

                    _context.LearningPathCategories.Add(learningPathCategory);
                }
            }

            // Entries that have an Id refer to existing sequences to keep. An Id that is not a
            // valid GUID makes Guid.Parse throw, and the catch block turns that into a server
            // error.
            var keptSequenceIds = request.SequenceRequests
                .Where(s => !string.IsNullOrWhiteSpace(s.Id))
                .Select(s => Guid.Parse(s.Id))
                .ToList();

            // Any stored sequence of this path whose id was not sent in the request is deleted.
            var droppedSequences = await _context.LearningSequences
                .Where(q => q.LearningPathId == learningPath.Id && !keptSequenceIds.Contains(q.Id))
                .ToListAsync();

            _context.LearningSequences.RemoveRange(droppedSequences);

            // The index follows each entry's position in the request. For example, three entries
            // receive indexes 0, 1 and 2, whether they are new or existing.
            int updatedSequenceIndex = 0;
            foreach (var sequence in request.SequenceRequests)
            {
                // An entry with a blank Id creates a new sequence. An entry with an Id updates the
                // matching existing sequence.
                if (string.IsNullOrWhiteSpace(sequence.Id))
                {
                    var newLearningSequence = new LearningSequence
                    {
                        Category = sequence.Category,
                        TrainingId = Guid.Parse(sequence.TrainingId),
                        LearningPathId = learningPath.Id,
                        Index = updatedSequenceIndex,
                    };

                    _context.LearningSequences.Add(newLearningSequence);
                    // This save commits every pending change tracked so far. That includes the
                    // path fields, the category swap and the sequence removals, not just the new
                    // sequence.
                    await _context.SaveChangesAsync();
                }
                else
                {
                    var sequenceId = Guid.Parse(sequence.Id);
                    // The lookup is limited to this path. An Id that belongs elsewhere returns
                    // null, and the entry is skipped, although the index counter still advances.
                    var existingSequence = await _context.LearningSequences.Where(q => q.Id == sequenceId && q.LearningPathId == learningPath.Id).FirstOrDefaultAsync();

                    if (existingSequence != null)
                    {
                        existingSequence.Category = sequence.Category;
                        existingSequence.TrainingId = Guid.Parse(sequence.TrainingId);
                        existingSequence.LearningPathId = learningPath.Id;
                        existingSequence.Index = updatedSequenceIndex;
                        _context.LearningSequences.Update(existingSequence);
                    }
                }

                updatedSequenceIndex++;
            }

            // Persists the updated existing sequences, along with everything if no new sequence
            // triggered an earlier save.
            await _context.SaveChangesAsync();

            // Picks the success message by visibility status. Any status other than Draft,
            // Published or Archived gets the generic update message.
            if (request.VisibilityStatus == LearningPathVisibilityStatusEnum.Draft)
            {
                return ApiResult.ResponseSuccess("Your learning path '" + request.Title + "' has been saved as draft successfully!");
            }
            else if (request.VisibilityStatus == LearningPathVisibilityStatusEnum.Published)
            {
                return ApiResult.ResponseSuccess("You have successfully updated learning-path '" + request.Title + "'");
            }
            else if (request.VisibilityStatus == LearningPathVisibilityStatusEnum.Archived)
            {
                return ApiResult.ResponseSuccess("Your learning path '" + request.Title + "' has been updated and archived successfully!");
            }
            else
            {
                return ApiResult.ResponseSuccess("You have successfully updated learning-path '" + request.Title + "'");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminLearningPathService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    #endregion

    #region Archive Learning Path 

    /// <summary>
    /// Archives a path by id. This overload changes only the visibility status and leaves title,
    /// categories and sequences as they are.
    /// </summary>
    public async Task<ApiResult> UpdateAsync(Guid id)
    {
        try
        {
            // An empty GUID is rejected as a validation-style error before any user or database
            // lookup.
            if (Guid.Empty == id)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(new List<ValidationFailure>
                {
                    new ValidationFailure("id", "The provided learning path ID is not valid. Please provide a valid GUID.")
                }));
            }

            var userInfo = _currentUser.GetCurrentUser();

            var currentUser = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (currentUser == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var learningPath = await _context.LearningPaths.Where(q => q.UserId == parentId && q.Id == id).FirstOrDefaultAsync();

            if (learningPath == null)
            {
                return ApiResult.ResponseNotFound("No learning path found on the server!");
            }

            // Setting the status to Archived is the only change saved, and it is written straight
            // away with SaveChangesAsync.
            learningPath.VisibilityStatus = LearningPathVisibilityStatusEnum.Archived;
            _context.LearningPaths.Update(learningPath);
            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("You have successfully updated learning-path " + learningPath.Title);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in AdminLearningPathService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    #endregion
}
