using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using elralin.Application.Interfaces.CertificateInterface;
using elralin.Application.Interfaces.MySubscriptionService;
using elralin.Application.Interfaces.ScoErrorLogInterface;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.NewUserManagementRequests.TrainingEngine;
using elralin.Application.Requests.ScormPlayerRequests;
using elralin.Application.Requests.UserRequests.AttestationRequest;
using elralin.Application.Requests.UserRequests.TrainingCategoryRequests.TransactionalTrainings;
using elralin.Application.Requests.UserRequests.TrainingsRequests;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.LMSSettingsResponses;
using elralin.Application.Responses.UserResponses.PublishedTrainings.PublishTrainingResponses;
using elralin.Application.Responses.UserResponses.TrainingBaseResponse;
using elralin.Application.Responses.UserResponses.TrainingResponse;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Application.Services.AdminServices.AssesmentServices;
using elralin.Application.Validation.TrainingRequestValidations;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.BookingAggregate;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.ExemptionAggregate;
using elralin.Domain.Entities.NewUserManagement;
using elralin.Domain.Entities.SettingAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.ResponseModels.GarroReningEngine;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Messaging.Interfaces;
using elralin.Infrastructure.Paginations;
using elralin.Infrastructure.ScormTrainingEngineRepo.Interface.AdminInterface.ITrainingCategoryServices.ITransactionalTrainingServices;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.TrainingPdfGenerator;
using elralin.Infrastructure.TrainingZippedFile;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Exemption;
using elralin.Shared.Enums.Scorm;
using elralin.Shared.Enums.Training;
using elralin.Shared.Options.Settings;
using elralin.Shared.Result;
using OneOf.Types;
using QRCoder;
using System.IO.Compression;
using System.Text.Json;
using static System.Net.WebRequestMethods;
using static Google.Cloud.Storage.V1.SignUrlOptions;
using static elralin.Application.Services.UserServices.TrainingServices.RetakeManagerServices;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
        public async Task<ApiResult<TrainingCertificateDownloadResponse>> DownloadCertificateAsync(TrainingCategoryEnum type, Guid trainingId)
        {
            try {

                var userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users
                          .Where(query => query.Id == userInfo.Id)
                          .FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var training = await _context.Trainings.Include(q => q.Certificate).Where(q => q.Id == trainingId)
                    .FirstOrDefaultAsync();

                if (training == null)
                {
                    return ApiResult.ResponseNotFound("No such training found on the server!");
                }

                if (!training.IsCertificateAttestationDownloadEnabled)
                {
                    return ApiResult.ResponseConflict("Certificate download is not enabled for this training.");
                }

                if (!_metadataFactory.GetMetadata(type).SupportsCertificate)
                {
                    return ApiResult.ResponseConflict($"You cannot download a certificate for trainings under the '{_metadataFactory.GetMetadata(type).DisplayName}' category. ");
                }

                var result = await _fileStorage.GetFileUrlAsync(training?.Certificate?.Path, expirationMinutes: 30);

                if (result.Status != 200)
                {
                    return ApiResult.ResponseConflict("No such certificate found against the training");
                }

                var fileUrl = result.Location;

                var response = new TrainingCertificateDownloadResponse
                {
                    FileUrl = fileUrl
                };

                return ApiResult<ApiResult>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error in UserTrainingService: {Message}",
                    ex.Message);
                return ApiResult.ResponseServerError(message: ex.InnerException?.Message ?? ex.Message);
            }
        }


        public async Task<ApiResult<AttestationPdfDownloadResponse>> DownloadAttestationPdfAsync(TrainingCategoryEnum type, Guid assignedTrainingId)
        {
            try
            {
                if (type == TrainingCategoryEnum.Transactional)
                {
                    return ApiResult.ResponseForbidden("You are not allowed to generate the certificate pdf.");
                }

                var userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users.Where(q => q.Id == userInfo.Id).FirstOrDefaultAsync();

                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no such user found in the token credentials.");
                }
                var parentId = await _extractParent.GetParentIdAsync(user.Id);

                var assignedTraining = await _context.AssignedTrainings.Where(q => q.Id == assignedTrainingId)
                    .FirstOrDefaultAsync();


                if (assignedTraining == null)
                {
                    return ApiResult.ResponseNotFound("No training found for this user");
                }


                var results = await _fileStorage.GetFileUrlAsync(assignedTraining?.AttestationFilePath, expirationMinutes: 30);

                if (results.Status != 200)
                {
                    return ApiResult.ResponseNotFound("No certificate found against this training!");
                }


                var response = new AttestationPdfDownloadResponse()
                {
                    HtmlPath = results.Location
                };


                return ApiResult<AttestationPdfDownloadResponse>.ResponseSuccess(response);

            }

            catch(Exception ex)
            {
                _logger.LogError(ex,
                     "Error in UserTrainingService: {Message}",
                     ex.Message);
                return ApiResult.ResponseServerError(message: ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
