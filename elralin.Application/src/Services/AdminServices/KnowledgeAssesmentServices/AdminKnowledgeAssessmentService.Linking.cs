/*
 * Attaches trainings and learning paths to an assessment, or detaches trainings from it, by
 * setting or clearing the AssessmentId foreign key on each item. Each method validates the
 * request, requires the signed-in user to still have a Users row, resolves the parent account and
 * requires the assessment to belong to it. The two link methods replace the current set: they
 * first clear AssessmentId on every item pointing at the assessment, then set it on each requested
 * item owned by the parent. Ids that match nothing are skipped without error, and any exception
 * becomes a server-error result.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices
{
    public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
    {
        public async Task<ApiResult> LinkWithTrainingAsync(LinkWithTrainingRequest request)
        {
            try
            {
                await request.ValidateAsync();

                // An invalid request returns BadRequest before the database is touched.
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                CurrentUser userInfo = _currentUser.GetCurrentUser();

                var getUser = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (getUser == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var extractParent = await _extractParent.GetParentIdAsync(userInfo.Id);

                // This lookup filters only on id and owner, not on assessment type or IsDeleted,
                // so a soft-deleted assessment can still be linked.
                var getAssessment = await _context.Assessments
                    .Where(q => q.Id == request.AssessmentId && q.UserId == extractParent)
                    .FirstOrDefaultAsync();

                if (getAssessment == null)
                {
                    return ApiResult.ResponseNotFound("No such assessment found on the server!");
                }

                // Every training that now points at the assessment is loaded, with no owner
                // filter, so its link can be cleared before the requested set is applied. Without
                // this step, trainings left out of the request would stay linked.
                var getTrainings = await _context.Trainings
                    .Where(q => q.AssessmentId == request.AssessmentId)
                    .ToListAsync();

                if (getTrainings.Count > 0)
                {
                    foreach (Training? training in getTrainings)
                    {
                        // The training is already tracked from the query above, so this lookup
                        // returns that same instance. Each clear is saved at once, so an exception
                        // partway through leaves the earlier clears committed.
                        var fetched = await _context.Trainings
                            .Where(q => q.Id == training.Id)
                            .FirstOrDefaultAsync();

                        if (fetched != null)
                        {
                            fetched.AssessmentId = null;
                            await _context.SaveChangesAsync();
                        }
                    }
                }

                // Each requested training is looked up by id and owner. One that is missing or
                // belongs to another account is skipped, and the method still reports success.
                // Example: three requested ids with one unknown link two trainings.
                foreach (var training in request.Trainings)
                {
                    var trainingObj = await _context.Trainings.Where(q => q.Id == training.TrainingId && q.UserId == extractParent).FirstOrDefaultAsync();
                    if (trainingObj != null)
                    {
                        trainingObj.AssessmentId = getAssessment.Id;
                        // Links are also saved one at a time, so a failure here keeps both the
                        // cleared old links and the new links saved so far.
                        await _context.SaveChangesAsync();
                    }
                }

                return ApiResult.ResponseSuccess("The requested trainings has been linked with the knowledge assessment successfully");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult> UnLinkWithTrainingAsync(LinkWithTrainingRequest request)
        {
            try
            {
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                CurrentUser userInfo = _currentUser.GetCurrentUser();

                var getUser = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (getUser == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var extractParent = await _extractParent.GetParentIdAsync(userInfo.Id);


                var getAssessment = await _context.Assessments
                    .Where(q => q.Id == request.AssessmentId && q.UserId == extractParent)
                    .FirstOrDefaultAsync();

                if (getAssessment == null)
                {
                    return ApiResult.ResponseNotFound("No such assessment found on the server!");
                }

                // Only the requested trainings are cleared, whatever assessment they currently
                // point at. Trainings not named in the request keep their link, and ids that match
                // no owned training are skipped.
                foreach (var training in request.Trainings)
                {
                    var trainingObj = await _context.Trainings.Where(q => q.Id == training.TrainingId && q.UserId == extractParent).FirstOrDefaultAsync();
                    if (trainingObj != null)
                    {
                        trainingObj.AssessmentId = null;
                    }
                }

                // All clears are written by this single SaveChangesAsync, so a failure here saves
                // none of them.
                await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("The requested trainings has been un linked with the knowledge assessment successfully");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        public async Task<ApiResult> LinkLearningPathsAsync(LinkLearningPathsRequest request)
        {
            try
            {
                await request.ValidateAsync();

                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                CurrentUser userInfo = _currentUser.GetCurrentUser();

                var getUser = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();

                if (getUser == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var extractParent = await _extractParent.GetParentIdAsync(userInfo.Id);


                var getAssessment = await _context.Assessments
                    .Where(q => q.Id == request.AssessmentId && q.UserId == extractParent)
                    .FirstOrDefaultAsync();

                if (getAssessment == null)
                {
                    return ApiResult.ResponseNotFound("No such assessment found on the server!");
                }

                // This follows the same replace pattern as trainings. Every learning path pointing
                // at the assessment is cleared first, each with its own save, and then the
                // requested paths owned by the parent are linked one save at a time.
                var getLinkedLearningPaths = await _context.LearningPaths
                    .Where(q => q.AssessmentId == request.AssessmentId)
                    .ToListAsync();

                if (getLinkedLearningPaths.Count > 0)
                {
                    foreach (LearningPath? lp in getLinkedLearningPaths)
                    {
                        var fetched = await _context.LearningPaths
                            .Where(q => q.Id == lp.Id)
                            .FirstOrDefaultAsync();

                        if (fetched != null)
                        {
                            fetched.AssessmentId = null;
                            await _context.SaveChangesAsync();
                        }
                    }
                }

                foreach (var lid in request.LearningIds)
                {
                    var learningPath = await _context.LearningPaths.Where(q => q.Id == lid.LearningPathId && q.UserId == extractParent).FirstOrDefaultAsync();
                    if (learningPath != null)
                    {
                        // request.AssessmentId equals getAssessment.Id here, since the assessment
                        // was found by that id.
                        learningPath.AssessmentId = request.AssessmentId;
                        await _context.SaveChangesAsync();
                    }
                }

                return ApiResult.ResponseSuccess($"Yo have successfully linked the requested learning paths with the assessment named as '{getAssessment.Title}'");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
