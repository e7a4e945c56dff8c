/*
 * Marks a user's assigned training module as completed and, where the training's rules allow,
 * completes the whole assigned training. MarkModuleAsCompletedAsync resolves the current user's
 * assigned training, updates the module and then decides whether to call
 * MarkTrainingAsCompletedAsync. That method stamps completion and attestation, stores an optional
 * signature file, sets certificate dates, raises a TrainingCompleted domain event, saves, and
 * refreshes the dashboard and the certificate PDF. Both methods share one DbContext, so changes
 * from the nested call and the caller are saved together.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.Interfaces;
using elralin.Domain.Repositories;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace elralin.Application.Services.UserServices.TrainingServices;

public partial class UserTrainingService : IUserTrainingService, IAppService
{
    /// <summary>
    /// Returns Unauthorized when the session's user is not in the database, and NotFound when the
    /// module is not assigned under the resolved assigned training.
    /// </summary>
    public async Task<ApiResult> MarkModuleAsCompletedAsync(TrainingCategoryEnum type, MarkModuleAsCompletedRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var isUserExisted = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (isUserExisted == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Keeps the training id from the request, because request.TrainingId is overwritten
            // below. MarkTrainingAsCompletedAsync looks up Trainings by this original id.
            var trainingId = request.TrainingId;

            var assignedTraining = await _context.AssignedTrainings.Include(x => x.Training)
                          .FirstOrDefaultAsync(x => x.TrainingId == request.TrainingId && x.AssignedToId == userInfo.Id);

            if (assignedTraining != null)
            {
                // AssignedTrainingModules are keyed by the assigned-training row id, not the
                // training id, so the request field is reused to hold it. If no assignment is
                // found, the original value is kept and used as-is in the module lookup.
                request.TrainingId = assignedTraining.Id;
            }

            var assignedTrainingModule = await _context.AssignedTrainingModules
                            .FirstOrDefaultAsync(q => q.TrainingModuleId == request.ModuleId && q.AssignedTrainingId == request.TrainingId);


            if (assignedTrainingModule == null)
            {
                return ApiResult.ResponseNotFound("No such module found against the provided id.");
            }


            // Update the module status
            assignedTrainingModule.Status = TrainingProgressStatus.Completed;
            assignedTrainingModule.CompletedAt = DateTime.UtcNow;
            // The module must be saved before the AllAsync query, because that query runs against
            // the database. Unsaved changes would not count the module just completed.
            await _context.SaveChangesAsync();

            // AllAsync over an empty set is true, so an assigned training with no module rows
            // counts as fully completed.
            var areAllModuleCompleted = await _context.AssignedTrainingModules.Where(q => q.AssignedTrainingId == request.TrainingId)
                                                 .AllAsync(q => q.Status == TrainingProgressStatus.Completed);

            // Uploaded and simple trainings complete on any module completion. Advanced ones
            // complete only when every module is done. For example, an advanced training with 3
            // modules and 2 completed is not completed here.
            if (assignedTraining.Training.InitiatedType == TrainingInitiatedTypeEnum.Uploaded || assignedTraining.Training.TrainingType == TrainingTypeSimpleAdvncEnum.Simple || (assignedTraining.Training.TrainingType == TrainingTypeSimpleAdvncEnum.Advanced && areAllModuleCompleted == true))
            {
                var markTrainingAsCompleted = new MarkedAsCompleteTrainingRequest
                {
                    TrainingId = trainingId,
                    Signature = request.Signature
                };
                // The returned ApiResult is not inspected. A conflict or not-found from this call
                // still ends in the success message below.
                await MarkTrainingAsCompletedAsync(type, markTrainingAsCompleted);
            }

            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("The requested module has been marked as completed successfully!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in UserTrainingService: {Message}", ex.Message);
            // Prefers the inner exception's message, which for EF save failures usually carries
            // the database error.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }

    }


    /// <summary>
    /// Completes the current user's assignment of a training. It returns Conflict when the
    /// assignment is already completed, so certificate dates and attestation are not stamped again.
    /// </summary>
    public async Task<ApiResult<UserMarkTrainingAsCompleteResponse>> MarkTrainingAsCompletedAsync(TrainingCategoryEnum type, MarkedAsCompleteTrainingRequest request)
    {
        try
        {
            var trainingResponse = new UserMarkTrainingAsCompleteResponse();
            // One timestamp is used for completion, attestation, certificate issue and expiry, so
            // all of these match exactly.
            DateTime currentDateTime = DateTime.UtcNow;
            var userInfo = _currentUser.GetCurrentUser();

            var isUserExisted = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (isUserExisted == null)
            {
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var training = await _context.Trainings
            .Where(q => q.Id == request.TrainingId)
            .Include(q => q.Assessment)
            .ThenInclude(q => q.AssessmentSetting)
            .FirstOrDefaultAsync();

            if (training == null)
            {
                return ApiResult.ResponseNotFound("No such training found on the server!");
            }


            // Loads the assignment with its modules, assessments and certificate for the current
            // user only. Another user's assignment of the same training is never touched.
            var assignedTraining = await _context.AssignedTrainings.Include(x => x.AssignedModules)
                                                                    .ThenInclude(q => q.AssignedAssessments)
                                                                    .Include(x => x.AssignedTrainingCertificate)
                                                                    .FirstOrDefaultAsync(q => q.TrainingId == training.Id && q.AssignedToId == userInfo.Id);

            if (assignedTraining == null)
            {
                return ApiResult.ResponseNotFound("No such assigned training found on the server!");
            }

            if (assignedTraining.ProgressStatus == TrainingProgressStatus.Completed)
            {
                return ApiResult.ResponseConflict("This training has already been completed.");
            }

            var assignedTrainingCertificate = assignedTraining.AssignedTrainingCertificate;
            if (assignedTrainingCertificate != null)
            {
                assignedTrainingCertificate.IssueDate = currentDateTime;
                // Expiry is set only for a positive day count. With 365, a certificate issued now
                // expires 365 days later. Otherwise ExpirationDate is left unchanged.
                if (assignedTrainingCertificate.ExpirationInDays > 0)
                {
                    assignedTrainingCertificate.ExpirationDate = currentDateTime.AddDays(assignedTrainingCertificate.ExpirationInDays);
                }
                _context.AssignedTrainingCertificates.Update(assignedTrainingCertificate);
            }

            assignedTraining.CompletedAt = currentDateTime;
            assignedTraining.ProgressStatus = TrainingProgressStatus.Completed;
            assignedTraining.IsExpired = false;

            // If StartedAt was never set, the time taken is zero instead of the time since some
            // default date.
            TimeSpan timeTaken = assignedTraining.StartedAt.HasValue ? currentDateTime - assignedTraining.StartedAt.Value : TimeSpan.Zero;
            assignedTraining.TimeTaken = timeTaken.ToString();


            assignedTraining.ProgressStatus = TrainingProgressStatus.Completed;

            // Whether the training category needs attestation comes from the completion strategy.
            // Without it, the signature in the request is ignored.
            if (_completionStrategy.RequiresAttestationOnCompletion(type))
            {
                assignedTraining.AttestedAt = currentDateTime;
                assignedTraining.AttestationStatus = AttestationStatusEnum.Attested;

                if (request.Signature != null)
                {
                    string destinationPath = _configuration["FilePaths:UserSignatures"];
                    // The GUID prefix keeps uploads from overwriting each other. Path.GetFileName
                    // drops any directory parts in the client-supplied name, so "sig.png" is
                    // stored as "<guid>_sig.png" under the configured folder.
                    string uniqueFileName = Guid.NewGuid().ToString() + "_" + Path.GetFileName(request.Signature.FileName);
                    string fullFilePath = Path.Combine(destinationPath, uniqueFileName);

                    var response = await _fileStorage.UploadFileAsync(request.Signature, fullFilePath);
                    // The path is recorded only on status 200. On any other status, the
                    // attestation stays marked Attested with no SignaturePath.
                    if (response.Status == 200)
                    {
                        assignedTraining.SignaturePath = fullFilePath;
                    }
                }
            }

            assignedTraining.CompletedAt = currentDateTime;
            timeTaken = assignedTraining.StartedAt.HasValue ? currentDateTime - assignedTraining.StartedAt.Value : TimeSpan.Zero;
            // The value stored in TimeTaken is this formatted string, which replaces the plain
            // TimeSpan text assigned earlier.
            var formattedTimeTaken = TimeTakenExtension.FormatTimeTaken(timeTaken);
            assignedTraining.TimeTaken = formattedTimeTaken;


            var token = new Token(string.Empty, string.Empty, _dateTimeService.Now, _dateTimeService.Now.AddDays(1), TokenTypeEnum.AccountVerification);
            // The event is attached to the entity before SaveChangesAsync, together with a token
            // whose validity runs one day from the date service's current time.
            assignedTraining.AddDomainEvent(new TrainingCompleted(assignedTraining, token));


            await _context.SaveChangesAsync();
            // The dashboard is notified only after the completion is saved, so it reads the new
            // status.
            await _dashboardRepository.NotifyDashboardUpdateAsync();

            if (assignedTraining.AssignedTrainingCertificate != null)
            {
                // The certificate PDF is requested after the save, when the new issue and expiry
                // dates are already persisted.
                await _certificateService.EnsureCertificatePdfStoredAsync(assignedTraining.AssignedTrainingCertificate.Id);
            }


            await _context.SaveChangesAsync();
            await _dashboardRepository.NotifyDashboardUpdateAsync();

            if (assignedTraining.AssignedTrainingCertificate != null)
            {
                await _certificateService.EnsureCertificatePdfStoredAsync(assignedTraining.AssignedTrainingCertificate.Id);
            }


            // The response carries only this training-level flag, which lets the client decide
            // whether to offer the certificate attestation download.
            trainingResponse.IsCertAttestationDownloadEnabled = training.IsCertificateAttestationDownloadEnabled;

            return ApiResult.ResponseSuccess(trainingResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in UserTrainingService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

}
