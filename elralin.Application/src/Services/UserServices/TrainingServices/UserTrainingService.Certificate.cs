/*
 * Gives the signed-in user a time-limited link to a training's certificate file rather than the
 * file itself. The method checks, in order, that the caller matches a stored user, that the
 * training exists, that certificate download is enabled on it, and that the requested category
 * supports certificates. It then asks file storage for a URL to the certificate path. Each failed
 * check returns its own result, and any thrown exception is logged and returned as a server error.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using OneOf.Types;
using QRCoder;
using System.IO.Compression;
using System.Text.Json;
using static System.Net.WebRequestMethods;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
        /// <summary>
        /// The type argument only selects category metadata for the support check, while trainingId
        /// alone picks the training.
        /// </summary>
        public async Task<ApiResult<TrainingCertificateDownloadResponse>> DownloadCertificateAsync(TrainingCategoryEnum type, Guid trainingId)
        {
            try {

                var userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users
                          .Where(query => query.Id == userInfo.Id)
                          .FirstOrDefaultAsync();

                // A session whose id matches no stored user is answered as unauthorized, not as
                // not found.
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Include loads the Certificate navigation so that its Path is available for the
                // storage call below.
                var training = await _context.Trainings.Include(q => q.Certificate).Where(q => q.Id == trainingId)
                    .FirstOrDefaultAsync();

                if (training == null)
                {
                    return ApiResult.ResponseNotFound("No such training found on the server!");
                }

                // This flag is checked before the category, so a disabled training reports that
                // reason even when the category would also refuse.
                if (!training.IsCertificateAttestationDownloadEnabled)
                {
                    return ApiResult.ResponseConflict("Certificate download is not enabled for this training.");
                }

                if (!_metadataFactory.GetMetadata(type).SupportsCertificate)
                {
                    return ApiResult.ResponseConflict($"You cannot download a certificate for trainings under the '{_metadataFactory.GetMetadata(type).DisplayName}' category. ");
                }

                // With no certificate attached, a null path is passed on, and any status other
                // than 200 becomes a conflict. The link expires after 30 minutes.
                var result = await _fileStorage.GetFileUrlAsync(training?.Certificate?.Path, timeOutInMinutes: 30);

                if (result.Status != 200)
                {
                    return ApiResult.ResponseConflict("No such certificate found against the training");
                }

                var fileUrl = result.Location;

                var response = new TrainingCertificateDownloadResponse
                {
                    FileUrl = fileUrl
                };

                return ApiResult<TrainingCertificateDownloadResponse>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error in UserTrainingService: {Message}",
                    ex.Message);
                // The inner exception's message is preferred when one exists, so the caller sees
                // the underlying cause.
                return ApiResult.ResponseServerError(message: ex.InnerException?.Message ?? ex.Message);
            }
        }

    }
}
