/*
 * Builds the risk-assessment summary an admin sees for one service provider. It first checks that
 * the caller maps to a stored user and that the provider exists and is not soft-deleted. It then
 * collects the vendor assessment instances sent to that provider and the documents uploaded for
 * it, shaping both into VendorAssessmentInfo rows. Every timestamp is converted with the caller's
 * timezone and formatted with the date and time formats read from the token. Each list is left
 * null on the response when it has no rows, and any exception becomes a logged server-error
 * result.
 */
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Responses;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    /// <summary>
    /// Returns unauthorized when the current user id matches no user row, not-found when the
    /// provider is missing or soft-deleted, and success with both lists otherwise.
    /// </summary>
    public async Task<ApiResult<RiskAssessmentResponse>> GetRiskAssessmentAsync(Guid serviceProviderId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var userInformation = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (userInformation == null)
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");


            var serviceProvider = await _context.ServiceProviders
                .FirstOrDefaultAsync(q => q.Id == serviceProviderId && !q.IsDeleted);

            // A soft-deleted provider gives the same not-found result as an unknown id.
            if (serviceProvider is null)
                return ApiResult.ResponseNotFound(
                    "No such service provider found against the provided id.");

            var response = new RiskAssessmentResponse
            {
                ServiceProviderId = serviceProviderId
            };

            // These are read once and reused for every timestamp below. A full value uses
            // "{dateFormat} {timeFormat}", so "dd/MM/yyyy" and "HH:mm" would give "dd/MM/yyyy
            // HH:mm".
            var timezone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat();
            var timeFormat = _jwtToken.ExtractTimeFormat();

            // Lists only vendor-type instances whose status is neither NotSent nor Uploaded,
            // newest first. Template questions, answers and the answers' questions are loaded in
            // the same query because the counts below read them in memory.
            var assignedAssessments = await _context.ComplianceAssessmentInstances
                .Where(a =>
                    a.ServiceProviderId == serviceProviderId
                    && a.AssessmentType == ComplianceAssessmentType.Vendor
                    && a.VendorStatus != VendorRiskAssessmentStatus.NotSent
                    && a.VendorStatus != VendorRiskAssessmentStatus.Uploaded
                    && !a.IsDeleted)
                .Include(a => a.ComplianceAssessmentTemplate)
                .ThenInclude(t => t!.Questions)
                .Include(a => a.Answers)
                .ThenInclude(ans => ans.ComplianceAssessmentQuestion)
                .OrderByDescending(a => a.CreatedAt)
                .ToListAsync();

            var assignedList = new List<VendorAssessmentInfo>();
            if (assignedAssessments.Any())
            {
                foreach (var assessment in assignedAssessments)
                {
                    // Soft-deleted template questions are left out of the total, but answers are
                    // counted as stored. For example, a template with 10 questions, 2 of them
                    // deleted, and 8 answers shows 8 answered out of 8.
                    var totalQuestions = assessment.ComplianceAssessmentTemplate?.Questions?
                                             .Count(q => !q.IsDeleted) ??
                                         0;

                    var answeredQuestions = assessment.Answers?.Count ?? 0;

                    string? viewLink = null;
                    // A view link is built only when the instance has a non-blank access token and
                    // the chosen base URL is configured. In every other case ViewLink stays null.
                    if (!string.IsNullOrWhiteSpace(assessment.AccessToken))
                    {
                        var frontendUrl = _configuration["FrontEnd:URL"];
                        var localFrontendUrl = _configuration["FrontEnd:LocalURL"];
                        // Development hosts use FrontEnd:LocalURL, and all other environments use
                        // FrontEnd:URL.
                        var baseUrl = _env.IsDevelopment() ? localFrontendUrl : frontendUrl;
                        if (!string.IsNullOrWhiteSpace(baseUrl))
                            viewLink =
                                $"{baseUrl}/public/vendor-assessment?token={assessment.AccessToken}&templateId={assessment.ComplianceAssessmentTemplateId}";
                    }

                    // A missing VendorStatus becomes the enum's default value. The risk level
                    // comes from the provider, so every row for this provider carries the same
                    // level. The three completion fields stay null until CompletedAt is set.
                    var vendorAssessment = new VendorAssessmentInfo
                    {
                        Id = assessment.Id,
                        AssessmentId = assessment.AssessmentId,
                        Status = assessment.VendorStatus.GetValueOrDefault(),
                        StatusDisplay = assessment.VendorStatus.GetValueOrDefault().ToString(),
                        TotalQuestions = totalQuestions,
                        AnsweredQuestions = answeredQuestions,
                        RiskLevel = serviceProvider!.RiskLevel,
                        RiskLevelDisplay = serviceProvider.RiskLevel.ToString(),
                        SentAt = _timezoneHelper.ConvertToLocalTime(
                                assessment.CreatedAt,
                                timezone)
                            .ToString($"{dateFormat} {timeFormat}"),
                        SentAtDate = _timezoneHelper.ConvertToLocalTime(
                            assessment.CreatedAt,
                            timezone).ToString($"{dateFormat}"),
                        SentAtTime = _timezoneHelper.ConvertToLocalTime(
                            assessment.CreatedAt,
                            timezone).ToString($"{timeFormat}"),
                        CompletedAt = assessment.CompletedAt.HasValue
                            ? _timezoneHelper.ConvertToLocalTime(
                                    assessment.CompletedAt.Value,
                                    timezone)
                                .ToString($"{dateFormat} {timeFormat}")
                            : null,
                        CompletedAtDate = assessment.CompletedAt.HasValue
                            ? _timezoneHelper.ConvertToLocalTime(
                                assessment.CompletedAt.Value,
                                timezone).ToString($"{dateFormat}")
                            : null,
                        CompletedAtTime = assessment.CompletedAt.HasValue
                            ? _timezoneHelper.ConvertToLocalTime(
                                assessment.CompletedAt.Value,
                                timezone).ToString($"{timeFormat}")
                            : null,
                        IsUploadedAssessment = false,
                        ViewLink = viewLink
                    };

                    assignedList.Add(vendorAssessment);
                }
            }

            // An empty result is sent as null rather than as an empty list.
            response.AssignedAssessments = assignedList.Any() ? assignedList : null;

            // ================================
            // UPLOADED ASSESSMENTS (ServiceProviderDocuments with DocumentType = 0)
            // ================================
            var uploadedList = new List<VendorAssessmentInfo>();
            // Newest documents come first, and soft-deleted documents are excluded.
            var vendorAssessmentDocuments = await _context.ServiceProviderDocuments
                .Where(d => d.ServiceProviderId == serviceProviderId &&
                            (int)d.DocumentType == 0 &&
                            !d.IsDeleted)
                .OrderByDescending(d => d.CreatedAt)
                .ToListAsync();

            if (vendorAssessmentDocuments.Any())
            {
                foreach (var vendorAssessmentDoc in vendorAssessmentDocuments)
                {
                    // Each document makes its own user query to resolve its uploader from
                    // CreatedById. When no user matches, UploadedByName is null.
                    var document = await _context.Users
                        .FirstOrDefaultAsync(u => u.Id == vendorAssessmentDoc.CreatedById);

                    var uploadedAssessment = new VendorAssessmentInfo
                    {
                        Id = vendorAssessmentDoc.Id,
                        FilePath = vendorAssessmentDoc.FilePath,
                        FileName = vendorAssessmentDoc.FileName,
                        RiskLevel = serviceProvider!.RiskLevel,
                        RiskLevelDisplay = serviceProvider.RiskLevel.ToString(),
                        UploadedAt = _timezoneHelper.ConvertToLocalTime(
                                vendorAssessmentDoc.CreatedAt,
                                timezone)
                            .ToString($"{dateFormat} {timeFormat}"),
                        UploadedAtDate = _timezoneHelper.ConvertToLocalTime(
                            vendorAssessmentDoc.CreatedAt,
                            timezone).ToString($"{dateFormat}"),
                        UploadedAtTime = _timezoneHelper.ConvertToLocalTime(
                            vendorAssessmentDoc.CreatedAt,
                            timezone).ToString($"{timeFormat}"),
                        UploadedByName = document != null ? $"{document.FirstName} {document.LastName}" : null,
                        IsUploadedAssessment = true
                    };

                    // Generate download link for the file
                    if (!string.IsNullOrWhiteSpace(uploadedAssessment.FilePath))
                    {
                        // The result is read dynamically. FilePath is replaced by its Location
                        // only when Status is 200; otherwise the stored path is returned
                        // unchanged.
                        dynamic getUrl = await _fileStorage.GetFileUrlAsync(uploadedAssessment.FilePath, 30);
                        if (getUrl.Status == 200)
                        {
                            uploadedAssessment.FilePath = getUrl.Location;
                        }
                    }

                    // Extract extension type
                    if (!string.IsNullOrWhiteSpace(uploadedAssessment.FileName))
                    {
                        // Stores the extension without its dot, so "report.pdf" gives "pdf". A
                        // name with no extension gives an empty string.
                        uploadedAssessment.ExtensionType =
                            Path.GetExtension(uploadedAssessment.FileName)?.TrimStart('.') ?? string.Empty;
                    }

                    uploadedList.Add(uploadedAssessment);
                }
            }

            // As with the assigned list, this is null rather than empty when the provider has no
            // matching documents.
            response.UploadedAssessments = uploadedList.Any() ? uploadedList : null;

            var result = ApiResult.ResponseSuccess(response);

            return result;
        }
        catch (Exception ex)
        {
            // The exception is not rethrown. The caller gets a server-error result whose message
            // is the inner exception's when one exists and the outer exception's otherwise.
            _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
