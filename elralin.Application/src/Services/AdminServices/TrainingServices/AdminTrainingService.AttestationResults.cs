/*
 * Builds one page of attestation records for a single training, merging current assignments with
 * material-revision history rows into one list that pages as if the history rows came after the
 * current ones. The signed-in user's token supplies the time zone and date format. Their parent id
 * picks the organisation whose logo is attached to every record. Each row gets the trainee name,
 * converted dates, status and filled-in attestation text, plus a storage URL when a signature path
 * exists. The reported total is the sum of both sources' counts.
 */
using elralin.Shared.Enums.Training;
using elralin.Application.Requests;
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
    public async Task<ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>> GetAttestationResultAsync(
    TrainingCategoryEnum type, Guid id, GetAttestationRequest request)
    {
        // Any exception, whether from the database, storage or the dynamic signature result, is
        // logged and turned into a server error by the catch below.
        try
        {
            var timezone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat();
            var timeFormat = _jwtToken.ExtractTimeFormat();

            var userInfo = _currentUser.GetCurrentUser();

            // The session must map to an existing user row. Its name is later copied into every
            // record's UserName, so UserName shows the signed-in user, not the trainee.
            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user == null) return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>
                    .ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // Resolved once and reused by the organisation lookup inside both loops.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var metadata = _metadataFactory.GetMetadata(type);

            // Attestation results exist only for types without certificate support, so a
            // certificate type stops here before any training rows are read.
            if (metadata.SupportsCertificate)
            {
                return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>
                    .ResponseForbidden($"Sorry you cannot request for an attestation against the module '{metadata.DisplayName}'");
            }

            var response = new List<UserTrainingAssessmentRecordResponse>();

            // Current assignments of this training and category, paged directly by the requested
            // page number and size.
            var getUserAssignedTrainings = await _context.AssignedTrainings.AsNoTracking().Where(x => x.TrainingId == id
            && (int)x.Training.Category == (int)type).Include(q => q.Training)
            .Include(x => x.AssignedModules)
            .ThenInclude(x => x.AssignedAssessments)
            .ThenInclude(x => x.Assessment).Include(x => x.AssignedModules)
            .ThenInclude(x => x.AssignedAssessments).ThenInclude(x => x.AssignedAssessmentAttempts)
            .Include(x => x.AssignedModules).ThenInclude(x => x.TrainingModule)
            .Include(x => x.AssignedTo).ThenInclude(x => x.UserDepartments).ThenInclude(x => x.Department)
            .Include(x => x.AssignedBy).ThenInclude(x => x.OwnedOrganization)
            .ToPagedResultAsync(request.PageNumber, request.PageSize);

            // History rows are copies whose training points back to this one through
            // SourceTrainingId and whose revision is Material. They are read from the start up to
            // the end of the requested page, e.g. PageNumber 3 and PageSize 10 load the first 30,
            // so the skip in the second loop can pick the slice. A PageNumber of 0 or less counts
            // as 1.
            var getUserHistoricalTrainings = await _context.AssignedTrainingHistories.AsNoTracking()
            .Include(q => q.Training)
            .ThenInclude(x => x.TrainingAuditLog)
            .Where(x => x.TrainingHistoryId != null
            && x.Training.SourceTrainingId == id
            && (int)x.Training.Category == (int)type)
            .Include(x => x.AssignedModules)
            .ThenInclude(x => x.AssignedAssessments)
            .ThenInclude(x => x.Assessment).Include(x => x.AssignedModules)
            .ThenInclude(x => x.AssignedAssessments).ThenInclude(x => x.AssignedAssessmentAttempts)
            .Include(x => x.AssignedModules).ThenInclude(x => x.TrainingModule)
            .Include(x => x.AssignedTo).ThenInclude(x => x.UserDepartments).ThenInclude(x => x.Department)
            .Include(x => x.AssignedBy).ThenInclude(x => x.OwnedOrganization)
            .Where(x => (int)x.Training.TrainingAuditLog.RevisionType == (int)TrainingRevisionType.Material)
            .ToPagedResultAsync(1, Math.Max(request.PageNumber, 1) * request.PageSize);


            // Not found is returned only when this page of current rows is empty and no history
            // row exists up to this page's end. A page past the last current row still goes on to
            // the history loop when history rows exist.
            if (getUserAssignedTrainings == null || !(getUserAssignedTrainings.Items?.Any() ?? false))
            {
                if (getUserHistoricalTrainings == null || !(getUserHistoricalTrainings.Items?.Any() ?? false))
                    return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>
                    .ResponseNotFound("No assigned trainings found.");
            }

            foreach (var item in getUserAssignedTrainings.Items)
            {
                // A missing date becomes an empty string, since ToString on an empty nullable
                // gives "", so the UtcNow fallback is never reached. Present dates are shifted to
                // the user's time zone and formatted with dateFormat.
                var data = new UserTrainingAssessmentRecordResponse
                {
                    AssignedTrainingId = item.Id,
                    Version = item.Version,
                    TraineeName = (item.AssignedTo.FirstName + " " + item.AssignedTo.LastName).Trim(),
                    StartedAt = item.StartedAt.HasValue
                    ? _timezoneHelper.ConvertToLocalTime(item.StartedAt ?? DateTime.UtcNow,
                    timezone).ToString(dateFormat)
                    : item.StartedAt.ToString(),
                    AttestedAt = item.AttestedAt.HasValue
                    ? _timezoneHelper.ConvertToLocalTime(item.AttestedAt ?? DateTime.UtcNow,
                    timezone).ToString(dateFormat)
                    : item.AttestedAt.ToString(),
                    Status = item.AttestationStatus.GetDisplayName(),
                    PolicyTitle = item.Training.Title,
                    UserName = user.LastName + " " + user.FirstName
                };

                string? finalizedText = "";

                finalizedText = item.Training.AttestationText;
                var attestedAt = item.AttestedAt;
                
                // Placeholders match case-sensitively. Policy and procedure titles both take the
                // training title, and departments are joined with ", " (e.g. "Finance, HR"). The
                // attestation timestamp uses the stored value in fixed MM/dd/yyyy form, not the
                // converted local time, or "N/A" when the row is not attested.
                if (!string.IsNullOrWhiteSpace(finalizedText))
                {
                    finalizedText = finalizedText
                        .Replace("{{userfirstname}}", item.AssignedTo.FirstName ?? "")
                        .Replace("{{userlastname}}", item.AssignedTo.LastName ?? "")
                        .Replace("{{email}}", item.AssignedTo.Email.Address ?? "")
                        .Replace("{{policy_title}}", item.Training.Title ?? "")
                        .Replace("{{procedure_title}}", item.Training.Title ?? "")
                        .Replace("{{department}}", item.AssignedTo.UserDepartments is not null
                        ? string.Join(", ", item.AssignedTo.UserDepartments.Select(d => d.Department?.Name ?? "")) : "")
                        .Replace("{{attestation_timestamp}}", attestedAt is not null ? attestedAt.Value.ToString("MM/dd/yyyy") : "N/A")
                        .Replace("{{organization_name}}", item.AssignedBy?.OwnedOrganization?.Name ?? "");
                }
                
                // Null or blank text from the training passes through unchanged.
                data.AttestationText = finalizedText;

                // The filter depends only on parentId, so every row looks up the same organisation
                // and logo. Without an organisation or attachment, OrganizationLogo stays unset.
                var organization = await _context.Organizations
               .FirstOrDefaultAsync(query => query.UserId == parentId);

                if (organization is not null)
                {
                    var setOrganizationLogo = await _media.GetAttachmentForAsync<Organization>(organization.Id);
                    if (setOrganizationLogo != null)
                    {
                        data.OrganizationLogo = setOrganizationLogo.FilePath;
                    }
                }

                if (!string.IsNullOrWhiteSpace(item.SignaturePath))
                {
                    // The storage result is dynamic. Only a Status of 200 copies its Location into
                    // UserSignature; any other status leaves the signature unset.
                    dynamic getSignature = await _fileStorage.GetFileUrlAsync(item.SignaturePath, 30);

                    if (getSignature.Status == 200)
                    {
                        data.UserSignature = getSignature.Location;
                    }
                }


                response.Add(data);
            }

            // The historical rows follow the current ones: this page takes those that fall after
            // the current rows of all pages up to it, as many as the current rows left free.
            foreach (var item in getUserHistoricalTrainings.Items
                .Skip(Math.Max(0, (Math.Max(request.PageNumber, 1) - 1) * request.PageSize - getUserAssignedTrainings.TotalCount))
                .Take(request.PageSize - response.Count))
            {
                // Example of the slice chosen above: with PageSize 10 and 25 current rows, page 3
                // shows current rows 21-25, skips 0 and takes history rows 1-5. Page 4 skips 3*10
                // - 25 = 5 and takes history rows 6-15.
                var data = new UserTrainingAssessmentRecordResponse
                {
                    AssignedTrainingId = item.Id,
                    Version = item.Version,
                    TraineeName = (item.AssignedTo.FirstName + " " + item.AssignedTo.LastName).Trim(),
                    StartedAt = item.StartedAt.HasValue
                    ? _timezoneHelper.ConvertToLocalTime(item.StartedAt ?? DateTime.UtcNow,
                    timezone).ToString(dateFormat)
                    : item.StartedAt.ToString(),
                    AttestedAt = item.AttestedAt.HasValue
                    ? _timezoneHelper.ConvertToLocalTime(item.AttestedAt ?? DateTime.UtcNow,
                    timezone).ToString(dateFormat)
                    : item.AttestedAt.ToString(),
                    Status = item.AttestationStatus.GetDisplayName(),
                    PolicyTitle = item.Training.Title,
                    UserName = user.LastName + " " + user.FirstName
                };

                string? finalizedText = "";

                finalizedText = item.Training.AttestationText;
                var attestedAt = item.AttestedAt;

                if (!string.IsNullOrWhiteSpace(finalizedText))
                {
                    // Same placeholder rules as for current rows, but the text and titles come
                    // from the history row's own training.
                    finalizedText = finalizedText
                        .Replace("{{userfirstname}}", item.AssignedTo.FirstName ?? "")
                        .Replace("{{userlastname}}", item.AssignedTo.LastName ?? "")
                        .Replace("{{email}}", item.AssignedTo.Email.Address ?? "")
                        .Replace("{{policy_title}}", item.Training.Title ?? "")
                        .Replace("{{procedure_title}}", item.Training.Title ?? "")
                        .Replace("{{department}}", item.AssignedTo.UserDepartments is not null
                        ? string.Join(", ", item.AssignedTo.UserDepartments.Select(d => d.Department?.Name ?? "")) : "")
                        .Replace("{{attestation_timestamp}}", attestedAt is not null ? attestedAt.Value.ToString("MM/dd/yyyy") : "N/A")
                        .Replace("{{organization_name}}", item.AssignedBy?.OwnedOrganization?.Name ?? "");
                }
                

                data.AttestationText = finalizedText;

                var organization = await _context.Organizations
               .FirstOrDefaultAsync(query => query.UserId == parentId);

                if (organization is not null)
                {
                    var setOrganizationLogo = await _media.GetAttachmentForAsync<Organization>(organization.Id);
                    if (setOrganizationLogo != null)
                    {
                        data.OrganizationLogo = setOrganizationLogo.FilePath;
                    }
                }

                if (!string.IsNullOrWhiteSpace(item.SignaturePath))
                {
                    dynamic getSignature = await _fileStorage.GetFileUrlAsync(item.SignaturePath, 30);

                    if (getSignature.Status == 200)
                    {
                        data.UserSignature = getSignature.Location;
                    }
                }


                response.Add(data);
            }

            // TotalCount adds both sources. PageNumber is echoed as requested, even though the
            // history fetch treats values below 1 as 1.
            return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseSuccess(new PagedResult<UserTrainingAssessmentRecordResponse>(response, getUserAssignedTrainings.TotalCount+getUserHistoricalTrainings.TotalCount, request.PageNumber, request.PageSize));

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetAttestationResultAsync failed for Training {TrainingId}, Type {Type}: {Message}", id, type, ex.Message);
            // The inner exception's message is returned when one exists; otherwise the outer
            // message is used.
            return ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
