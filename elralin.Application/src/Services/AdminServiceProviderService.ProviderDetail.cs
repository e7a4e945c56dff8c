/*
 * Builds the admin detail view of one service provider by id. It first confirms that the caller's
 * user record exists, then loads the provider with its documents and HIPAA documentation and maps
 * it to the response. Stored file paths are swapped for storage URLs wherever the storage lookup
 * reports status 200. Vendor assessment documents are queried separately, newest first, and get
 * upload times in the caller's timezone and formats. Any exception is logged and returned as a
 * server error instead of being thrown.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;
using System.Linq.Expressions;
using elralin.Application.Responses;
using elralin.Infrastructure.Extensions;

namespace elralin.Application.Services
{
    /// <summary>
    /// Admin-specific service for managing Service Providers across all clients
    /// </summary>
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        public async Task<ApiResult<ServiceProviderDetailResponse>> GetByIdAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();

                // Verify user exists
                var currentUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                // A session whose user id has no matching user row is answered as unauthorized
                // before any provider data is read.
                if (currentUser == null)
                {
                    return (ApiResult<ServiceProviderDetailResponse>)ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var _ = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Timezone and formats come from the token once and are reused for every vendor
                // assessment entry below.
                var userTimezone = _jwtToken.ExtractTimezone();
                var userDateFormat = _jwtToken.ExtractDateFormat();
                var userTimeFormat = _jwtToken.ExtractTimeFormat();

                // HIPAA documentation is loaded with its creator so that the mapping can fill in
                // who created each record.
                var serviceProvider = await _context.ServiceProviders
                    .Include(q => q.ServiceProviderDocuments)
                    .Include(q => q.HipaaDocumentations)
                        .ThenInclude(h => h.CreatedBy)
                    .Where(q => q.Id == id)
                    .FirstOrDefaultAsync();

                if (serviceProvider is null)
                {
                    return (ApiResult<ServiceProviderDetailResponse>)ApiResult.ResponseNotFound("No service provider found on the server!");
                }

                var spResponse = _mapper.Map<ServiceProviderDetailResponse>(serviceProvider);

                if (spResponse.ServiceProviderDocuments != null && spResponse.ServiceProviderDocuments.Count > 0)
                {
                    foreach (var spDoc in spResponse.ServiceProviderDocuments)
                    {
                        // When the storage lookup does not return 200, the stored path is left in
                        // the response unchanged.
                        if (!string.IsNullOrWhiteSpace(spDoc.FilePath))
                        {
                            var doc_fileUrl = await _fileStorage.GetFileUrlAsync(spDoc.FilePath, 30);
                            if (doc_fileUrl.Status == 200)
                            {
                                spDoc.FilePath = doc_fileUrl.Location;
                            }
                        }
                    }
                }

                if (serviceProvider.HipaaDocumentations != null && serviceProvider.HipaaDocumentations.Any())
                {
                    var hipaaDocs = serviceProvider.HipaaDocumentations.Where(h => !h.IsDeleted).ToList();
                    spResponse.HipaaDocumentations = _mapper.Map<List<HipaaDocumentationResponse>>(hipaaDocs);

                    foreach (var hipaaDoc in spResponse.HipaaDocumentations)
                    {
                        // The original entity is found again by id because only the entity carries
                        // the stored path and file name needed for the attachment.
                        var originalDoc = hipaaDocs.FirstOrDefault(h => h.Id == hipaaDoc.Id);
                        if (originalDoc != null && !string.IsNullOrWhiteSpace(originalDoc.FilePath) && !string.IsNullOrWhiteSpace(originalDoc.FileName))
                        {
                            var fileUrl = await _fileStorage.GetFileUrlAsync(originalDoc.FilePath, 30);
                            if (fileUrl.Status == 200)
                            {
                                // For example, "report.pdf" gives "pdf", and a name with no
                                // extension gives an empty string.
                                var extensionType = Path.GetExtension(originalDoc.FileName)?.TrimStart('.') ?? string.Empty;
                                // Each HIPAA record gains at most one attachment here, and only
                                // when its file URL resolves.
                                hipaaDoc.Attachments.Add(new HipaaDocumentationAttachmentResponse 
                                { 
                                    Url = fileUrl.Location,
                                    FileName = originalDoc.FileName,
                                    ExtensionType = extensionType
                                });
                            }
                        }
                    }
                }

                // Get VendorAssessment documents if DocumentType is VendorAssessment
                var vendorAssessmentDocs = await _context.ServiceProviderDocuments
                    .Where(d => d.ServiceProviderId == id
                        && d.DocumentType == ServiceProviderDocumentTypeEnum.VendorAssessment
                        && !d.IsDeleted)
                    .OrderByDescending(d => d.CreatedAt)
                    .ToListAsync();

                // With no matching documents, VendorAssessments keeps whatever the mapping
                // assigned.
                if (vendorAssessmentDocs.Any())
                {
                    var vendorAssessmentList = new List<VendorAssessmentInfo>();

                    foreach (var vendorAssessmentDoc in vendorAssessmentDocs)
                    {
                        // Get user info for "Uploaded By"
                        var uploadedByUser = await _context.Users
                            .Where(u => u.Id == vendorAssessmentDoc.CreatedById)
                            .FirstOrDefaultAsync();

                        // The risk level comes from the provider, so every entry in the list shows
                        // the same value.
                        var vendorAssessmentInfo = new VendorAssessmentInfo
                        {
                            Id = vendorAssessmentDoc.Id,
                            FilePath = vendorAssessmentDoc.FilePath,
                            FileName = ExtractFileName(vendorAssessmentDoc.FilePath ?? vendorAssessmentDoc.FileName ?? string.Empty),
                            ManualRiskLevel = serviceProvider.RiskLevel,
                            ManualRiskLevelDisplay = serviceProvider.RiskLevel.ToString(),
                            UploadedAt = _timezoneHelper.ConvertToLocalTime(vendorAssessmentDoc.CreatedAt, userTimezone).ToString($"{userDateFormat} {userTimeFormat}"),
                            UploadedAtDate = _timezoneHelper.ConvertToLocalTime(vendorAssessmentDoc.CreatedAt, userTimezone).ToString(userDateFormat),
                            UploadedAtTime = _timezoneHelper.ConvertToLocalTime(vendorAssessmentDoc.CreatedAt, userTimezone).ToString(userTimeFormat),
                            UploadedByName = uploadedByUser != null ? $"{uploadedByUser.FirstName} {uploadedByUser.LastName}" : null
                        };

                        if (!string.IsNullOrWhiteSpace(vendorAssessmentInfo.FilePath))
                        {
                            var vendorDocFileUrl = await _fileStorage.GetFileUrlAsync(vendorAssessmentInfo.FilePath, 30);
                            if (vendorDocFileUrl.Status == 200)
                            {
                                vendorAssessmentInfo.FilePath = vendorDocFileUrl.Location;
                            }
                        }

                        vendorAssessmentList.Add(vendorAssessmentInfo);
                    }

                    spResponse.VendorAssessments = vendorAssessmentList;
                }

                return ApiResult.ResponseSuccess(spResponse);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
                // The inner exception's message is returned when there is one; otherwise the outer
                // message is used.
                return (ApiResult<ServiceProviderDetailResponse>)ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
            }
        }
    }
}
