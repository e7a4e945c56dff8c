/*
 * Archives, soft-deletes, restores and lists the links of knowledge assessments that belong to the
 * caller's parent account. Each method reads the current user from _currentUser, confirms that
 * user still exists in _context.Users, and maps them to a parent id through _extractParent. It
 * then loads one assessment that matches that parent, the requested id and the OnlyAssessment
 * type. The three lifecycle methods change one field and save through the shared _context. The two
 * lookup methods eagerly load one navigation collection and project each item to an id-and-title
 * response. Any exception becomes a server-error result carrying the inner exception's message
 * when there is one.
 */
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Domain.Entities;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using QRCoder;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Google.Cloud.Storage.V1;
using elralin.Domain.Entities.UserAggregate;
using Microsoft.Extensions.Logging;
using static Newtonsoft.Json.Linq.JArray;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace elralin.Application.Services.AdminServices.KnowledgeAssesmentServices
{
    public partial class AdminKnowledgeAssessmentService : IAdminKnowledgeAssessmentService, IAppService
    {
        /// <summary>
        /// Marks an owned OnlyAssessment as archived by changing its visibility status; its
        /// IsDeleted flag is left as it is.
        /// </summary>
        public async Task<ApiResult> UpdateAsync(Guid id)
        {
            try
            {
                // An empty Guid is rejected before any database work, with a bad-request result
                // holding one validation failure keyed "id".
                if (Guid.Empty == id)
                {
                    return ApiResult
                        .ResponseBadRequest(new ErrorList(new List<ValidationFailure> {
                            new ValidationFailure("id","The provided knowledge path ID is not valid. Please provide a valid GUID.") }));
                }

                // The session user must also exist as a row in Users; a claim for a removed user
                // gets an unauthorized result instead of reaching the assessment query.
                var userInfo = _currentUser.GetCurrentUser();
                var checkUser = await _context.Users
                                              .Where(query => query.Id == userInfo.Id)
                                              .FirstOrDefaultAsync();
                if (checkUser == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Ownership is checked against the id returned here, not against the caller's own
                // id.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // All three conditions must hold. An assessment of another account, or of a type
                // other than OnlyAssessment, gives the same not-found result as an unknown id.
                var assessment = await _context.Assessments
                                               .Where(q => q.UserId == parentId && q.Id == id && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                                               .FirstOrDefaultAsync();
                if (assessment == null)
                { return ApiResult.ResponseNotFound("No assessment found on the server!"); }

                // Only the visibility status is changed; the title read here is reused in the
                // success message.
                assessment.VisibilityStatus = AssessmentVisibilityStatusEnum.Archived;
                // Update marks the entity as modified before the save, so the new status is
                // written even if the entity were not being tracked.
                _context.Assessments.Update(assessment);
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess($"You have successfully updated the knowledge assessment named as {assessment.Title}");
            }
            catch (Exception ex)
            {
                // Database errors raised by Entity Framework usually carry the provider's message
                // in the inner exception, so that message is preferred and the outer message is
                // the fallback.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Soft-deletes an owned OnlyAssessment by setting IsDeleted; the row stays in the table,
        /// so RecoverAsync can undo it.
        /// </summary>
        public async Task<ApiResult> DeleteAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var checkUser = await _context.Users
                                              .Where(query => query.Id == userInfo.Id)
                                              .FirstOrDefaultAsync();
                if (checkUser == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The same parent-based ownership rule as in UpdateAsync decides which assessments
                // the caller can delete.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var assessment = await _context.Assessments
                                               .Where(q => q.UserId == parentId && q.Id == id && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                                               .FirstOrDefaultAsync();
                if (assessment == null)
                { return ApiResult.ResponseNotFound("No assessment found on the server!"); }
                // A second delete of the same assessment returns a conflict rather than a repeated
                // success, so callers can tell that nothing changed.
                if (assessment.IsDeleted)
                { return ApiResult.ResponseConflict("The assessment has already been deleted."); }

                // There is no explicit Update call here; the flag reaches the database through the
                // context's change tracking of the entity loaded above.
                assessment.IsDeleted = true;
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess($"You have successfully deleted the assessment '{assessment.Title}'!");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Reverses DeleteAsync by clearing IsDeleted on an owned OnlyAssessment.
        /// </summary>
        public async Task<ApiResult> RecoverAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var checkUser = await _context.Users
                                              .Where(query => query.Id == userInfo.Id)
                                              .FirstOrDefaultAsync();
                if (checkUser == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                var assessment = await _context.Assessments
                                               .Where(q => q.UserId == parentId && q.Id == id && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                                               .FirstOrDefaultAsync();
                if (assessment == null)
                { return ApiResult.ResponseNotFound("No assessment found on the server!"); }
                // Recovering an assessment that is not deleted returns a conflict, mirroring the
                // repeat-delete check in DeleteAsync.
                if (!assessment.IsDeleted)
                { return ApiResult.ResponseConflict("The assessment has already been recovered."); }

                // As in DeleteAsync, the change is saved through change tracking of the loaded
                // entity.
                assessment.IsDeleted = false;
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess($"You have successfully recovered the assessment '{assessment.Title}'!");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns the id and title of each training linked to an owned OnlyAssessment.
        /// </summary>
        public async Task<ApiResult<List<KnowledgeAssessmentDetailTrainingResponse>>> GetAssessmentLinkedTrainingsAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var checkUser = await _context.Users
                                              .Where(query => query.Id == userInfo.Id)
                                              .FirstOrDefaultAsync();

                if (checkUser == null)
                {
                    return ApiResult<List<KnowledgeAssessmentDetailTrainingResponse>>
                          .ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Include loads LinkedTrainings in the same query as the assessment, so the loop
                // below reads an already-loaded collection.
                var checkKnowledgeAssessment = await _context.Assessments
                                                             .Include(q => q.LinkedTrainings)
                                                             .Where(q => q.UserId == parentId && q.Id == id
                                                                    && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                                                             .FirstOrDefaultAsync();

                if (checkKnowledgeAssessment == null)
                {
                    return ApiResult<List<KnowledgeAssessmentDetailTrainingResponse>>
                          .ResponseNotFound("No assessment found on the server!");
                }

                var linkedTrainingsList = new List<KnowledgeAssessmentDetailTrainingResponse>();
                // A null or empty collection is reported as not found rather than as an empty
                // success list. Callers get not-found both for a missing assessment and for an
                // assessment with no links, told apart only by the message.
                if (checkKnowledgeAssessment.LinkedTrainings != null
                    && checkKnowledgeAssessment.LinkedTrainings.Any())
                {
                    // Each training maps to one response item in collection order; for example,
                    // two linked trainings give a two-element list.
                    foreach(var training in checkKnowledgeAssessment.LinkedTrainings)
                    {
                        var linkedTraining = new KnowledgeAssessmentDetailTrainingResponse();
                        linkedTraining.TrainingId = training.Id;
                        linkedTraining.Title = training.Title;
                        linkedTrainingsList.Add(linkedTraining);
                    }
                }
                else
                {
                    return ApiResult<List<KnowledgeAssessmentDetailTrainingResponse>>
                          .ResponseNotFound("No such linked training found on the server!");
                }

                // Reached only when at least one training was projected, so a successful result is
                // never empty.
                return ApiResult<List<KnowledgeAssessmentDetailTrainingResponse>>.ResponseSuccess(linkedTrainingsList);
            }
            catch(Exception ex)
            {
                return ApiResult<List<KnowledgeAssessmentDetailTrainingResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns the id and title of each learning path attached to an owned OnlyAssessment,
        /// following the same steps as GetAssessmentLinkedTrainingsAsync but for the LearningPaths
        /// collection.
        /// </summary>
        public async Task<ApiResult<List<KnowledgeAssessmentDetailLearningPathResponse>>> GetAssessmentLinkedLearningPathsAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var checkUser = await _context.Users
                                              .Where(query => query.Id == userInfo.Id)
                                              .FirstOrDefaultAsync();

                if (checkUser == null)
                {
                    return ApiResult<List<KnowledgeAssessmentDetailLearningPathResponse>>
                          .ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Include loads LearningPaths together with the assessment, so the projection
                // below needs no extra query.
                var checkKnowledgeAssessment = await _context.Assessments
                                                             .Include(q => q.LearningPaths)
                                                             .Where(q => q.UserId == parentId && q.Id == id
                                                                    && q.AssessmentType == AssessmentTypeEnum.OnlyAssessment)
                                                             .FirstOrDefaultAsync();

                if (checkKnowledgeAssessment == null)
                {
                    return ApiResult<List<KnowledgeAssessmentDetailLearningPathResponse>>
                          .ResponseNotFound("No assessment found on the server!");
                }

                var linkedLearningPathsList = new List<KnowledgeAssessmentDetailLearningPathResponse>();
                // As with linked trainings, an assessment with no learning paths gives a not-found
                // result instead of an empty list.
                if (checkKnowledgeAssessment.LearningPaths != null
                    && checkKnowledgeAssessment.LearningPaths.Any())
                {
                    // Only Id and Title are copied from each learning path into the response.
                    foreach (var learningPath in checkKnowledgeAssessment.LearningPaths)
                    {
                        var linkedLearningPath = new KnowledgeAssessmentDetailLearningPathResponse();
                        linkedLearningPath.LearningPathId = learningPath.Id;
                        linkedLearningPath.Title = learningPath.Title;
                        linkedLearningPathsList.Add(linkedLearningPath);
                    }
                }
                else
                {
                    return ApiResult<List<KnowledgeAssessmentDetailLearningPathResponse>>
                          .ResponseNotFound("No such linked learning path found on the server!");
                }

                return ApiResult<List<KnowledgeAssessmentDetailLearningPathResponse>>.ResponseSuccess(linkedLearningPathsList);
            }
            catch (Exception ex)
            {
                // Of the methods here, only this handler logs the exception with its stack before
                // returning the server-error result.
                _logger.LogError(ex, "Error in GetLinkedTrainingsAsync: {Message}", ex.Message);
                return ApiResult<List<KnowledgeAssessmentDetailLearningPathResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
