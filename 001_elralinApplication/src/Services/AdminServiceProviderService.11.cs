using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace elralin.Application.Services;

public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
{
    public async Task<ApiResult> DeleteHipaaDocumentationAsync(Guid docId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var d = await _context.ServiceProviderHipaaDocumentations.FirstOrDefaultAsync(h =>
                h.Id == docId && !h.IsDeleted);
            if (d == null)
            {
                return ApiResult.ResponseNotFound("No such HIPAA documentation found against the provided id.");
            }

            d.IsDeleted = true;
            d.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("HIPAA documentation has been deleted successfully!");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }
    /// <summary>
    /// Updates the latest "Security Risk Assessment" - "Manually Uploaded" ComplianceAssessmentInstance with a new manual risk level.
    /// </summary>
    public async Task<ApiResult> AssignRiskAssessmentAsync(AssignRiskAssessmentRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Get the latest instance for this service provider, template, and parent
            var instance = await _context.ComplianceAssessmentInstances
                .Where(i => !i.IsDeleted && i.ServiceProviderId == request.ServiceProviderId && i.UserId == parentId)
                .Join(_context.ComplianceAssessmentTemplates,
                    inst => inst.ComplianceAssessmentTemplateId,
                    temp => temp.Id,
                    (inst, temp) => new { Instance = inst, Template = temp })
                .Where(joined => !joined.Template.IsDeleted && joined.Template.Name == "Security Risk Assessment")
                .OrderByDescending(joined => joined.Instance.CreatedAt)
                .Select(joined => joined.Instance)
                .FirstOrDefaultAsync();

            if (instance == null)
            {
                return ApiResult.ResponseNotFound("No risk assessment instance found for this service provider.");
            }

            var oldStatus = instance.VendorStatus;
            if (oldStatus != request.ManualRiskLevel)
            {
                instance.VendorStatus = request.ManualRiskLevel;
                var serviceProvider = await _context.ServiceProviders.FirstOrDefaultAsync(x =>
                    x.Id == instance.ServiceProviderId && !x.IsDeleted);
                if (serviceProvider is not null)
                {
                    serviceProvider.RiskLevel = request.ManualRiskLevel;
                    _context.ServiceProviders.Update(serviceProvider);
                }

                await _context.SaveChangesAsync();

                // Send notification to parent about risk level change
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = instance.UserId,
                    NotificationType = SystemNotificationTypeEnum.VendorRiskLevelUpdated,
                    Module = NotificationModuleEnum.VendorResolution,
                    Audience = NotificationAudienceEnum.Parent,
                    Title = "Vendor risk level updated",
                    Description = $"Admin updated the manual risk level to {request.ManualRiskLevel}.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "Manual Risk Assessment Updated",
                    AssociatedItemType = "Risk Assessment",
                    AssociatedItemId = instance.Id,
                    AssociatedItemTitle = "Security Risk Assessment",
                    Labels = new List<string> { "Risk Assessment", "Vendor", "BAA", "Resolution" }
                });
            }

            return ApiResult.ResponseSuccess("Risk level manual assessment has been updated successfully!");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }

    /// <summary>
    /// Resend vendor assessment: fetch instance and stakeholder emails.
    /// </summary>
    public async Task<ApiResult> ResendRiskAssessmentAsync(Guid assessmentInstanceId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var instance = await _context.ComplianceAssessmentInstances
                .Include(i => i.BusinessAssociateAgreement)
                .ThenInclude(baa => baa!.Assignments)
                .FirstOrDefaultAsync(i => i.Id == assessmentInstanceId && !i.IsDeleted);

            if (instance == null)
                return ApiResult.ResponseNotFound("Risk assessment instance not found.");

            var vendorEmail = instance.RecipientVendorEmail;
            var stakeholderEmail = instance.BusinessAssociateAgreement?.SignatoryEmail;
            var stakeholderId = instance.BusinessAssociateAgreement?.Assignments
                .Select(a => a.Reviewer)
                .FirstOrDefault(r => r is not null)!.Id;

            ApiResult result = ApiResult.ResponseSuccess();

            if (!string.IsNullOrWhiteSpace(vendorEmail) && !string.IsNullOrWhiteSpace(stakeholderEmail))
            {
                var sent = new SentRecipientsMetadata
                {
                    Vendor = vendorEmail,
                    Stakeholder = stakeholderEmail,
                };
                instance.RiskAssessmentSentTo = System.Text.Json.JsonSerializer.Serialize(sent);
            }

            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }

    public async Task<ApiResult> UploadVendorAssessmentAsync(UploadVendorAssessmentRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var serviceProvider =
                await _context.ServiceProviders.FirstOrDefaultAsync(q =>
                    q.Id == request.ServiceProviderId && !q.IsDeleted);

            if (serviceProvider == null)
            {
                return ApiResult.ResponseNotFound("No such service provider found against the provided id.");
            }

            var template = await _context.ComplianceAssessmentTemplates
                .FirstOrDefaultAsync(t => t.Name == "Security Risk Assessment" && !t.IsDeleted);

            if (template == null)
            {
                return ApiResult.ResponseNotFound("Security Risk Assessment template not found. Please ensure the template is configured.");
            }

            var folder = _configuration["FilePaths:VendorAssessments"];
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = _configuration["FilePaths:ServiceProviderDocs"];
                if (string.IsNullOrWhiteSpace(folder))
                {
                    return ApiResult.ResponseBadRequest(
                        "File path configuration for 'VendorAssessments' is not set. Please configure 'FilePaths:VendorAssessments' or 'FilePaths:ServiceProviderDocs' in appsettings.");
                }
            }

            if (string.IsNullOrWhiteSpace(request.File?.FileName))
            {
                return ApiResult.ResponseBadRequest("File name cannot be empty.");
            }

            var storedFileName = Path.GetFileName(request.File.FileName);
            if (string.IsNullOrWhiteSpace(storedFileName))
            {
                return ApiResult.ResponseBadRequest("File name cannot be empty.");
            }

            var uniqueFileName = Guid.NewGuid() + "_" + storedFileName;
            var fullFilePath = Path.Combine(folder, uniqueFileName);

            var uploaded = await _fileStorage.UploadFileAsync(request.File, fullFilePath);
            if (uploaded.Status == 200)
            {
                var latestInstance = await _context.ComplianceAssessmentInstances
                    .Where(i => !i.IsDeleted && i.UserId == parentId)
                    .OrderByDescending(i => i.CreatedAt)
                    .FirstOrDefaultAsync();
                var nextNumber = 1;
                if (latestInstance != null && !string.IsNullOrEmpty(latestInstance.AssessmentId))
                {
                    var parts = latestInstance.AssessmentId.Replace("ETC-", "");
                    if (int.TryParse(parts, out var current))
                        nextNumber = current + 1;
                }

                var assessmentId = $"ETC-{nextNumber:D4}";

                var instance = new ComplianceAssessmentInstance
                {
                    AssessmentId = assessmentId,
                    ComplianceAssessmentTemplateId = template.Id,
                    Status = ComplianceAssessmentInstanceStatus.Completed,
                    Type = ComplianceAssessmentInstanceType.VendorAssessment,
                    UserId = parentId,
                    ServiceProviderId = request.ServiceProviderId,
                    AssessmentType = ComplianceAssessmentType.VendorAssessment,
                    VendorStatus = VendorRiskAssessmentStatus.VendorAssessmentReceived,
                    CreatedAt = DateTime.UtcNow,
                    CompletedAt = DateTime.UtcNow,
                    CompletedById = user.Id
                };
                _context.ComplianceAssessmentInstances.Add(instance);
                await _context.SaveChangesAsync();
                await _media.UploadOrReplaceAsync<ComplianceAssessmentInstance>(instance.Id, "VendorAssessments", request.File, (int)ComplianceAssessmentType.VendorAssessment);

                var doc = new ServiceProviderDocument
                {
                    ServiceProviderId = request.ServiceProviderId,
                    FilePath = fullFilePath,
                    FileName = request.File.FileName,
                    FileType = Path.GetExtension(request.File.FileName),
                    DocumentType = ServiceProviderDocumentTypeEnum.VendorAssessment,
                    CreatedById = user.Id,
                    UserId = parentId,
                    CreatedAt = DateTime.UtcNow,
                };
                _context.ServiceProviderDocuments.Add(doc);

                serviceProvider.RiskLevel = request.ManualRiskLevel;
                serviceProvider.UpdatedAt = DateTime.UtcNow;

                await _context.SaveChangesAsync();
                
                // Send notification to parent about vendor assessment upload
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = parentId,
                    NotificationType = SystemNotificationTypeEnum.VendorAssessmentUploaded,
                    Module = NotificationModuleEnum.VendorResolution,
                    Audience = NotificationAudienceEnum.Parent,
                    Title = "Risk assessment status updated",
                    Description = "Vendor risk assessment has been uploaded for service provider.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "VendorAssessmentUploaded",
                    AssociatedItemType = "Risk Assessment",
                    AssociatedItemId = instance.Id,
                    AssociatedItemTitle = "Vendor assessment for service provider",
                    Labels = new List<string> { "Risk Assessment", "Vendor", "Uploaded" }
                });
                
                return ApiResult.ResponseSuccess("Vendor assessment has been uploaded successfully!");
            }

            return ApiResult.ResponseBadRequest("Failed to upload vendor assessment file.");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }
    public async Task<ApiResult> UpdateVendorAssessmentAsync(UpdateVendorAssessmentRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            var vendorAssessmentDoc = await _context.ServiceProviderDocuments.FirstOrDefaultAsync(d =>
                d.Id == request.Id && !d.IsDeleted);

            if (vendorAssessmentDoc == null)
            {
                return ApiResult.ResponseNotFound("No such vendor assessment document found against the provided id.");
            }

            var serviceProvider = await _context.ServiceProviders.FirstOrDefaultAsync(q =>
                q.Id == request.ServiceProviderId && !q.IsDeleted);
            if (serviceProvider == null)
            {
                return ApiResult.ResponseNotFound("No such service provider found against the provided id.");
            }

            if (request.File is not null)
            {
                if (!string.IsNullOrWhiteSpace(vendorAssessmentDoc.FilePath))
                {
                    await _fileStorage.DeleteFileAsync(vendorAssessmentDoc.FilePath);
                }
                
                var folder = _configuration["FilePaths:VendorAssessments"];
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = _configuration["FilePaths:ServiceProviderDocs"];
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        return ApiResult.ResponseBadRequest(
                            "File path configuration for 'VendorAssessments' is not set. Please configure 'FilePaths:VendorAssessments' or 'FilePaths:ServiceProviderDocs' in appsettings.");
                    }
                }

                if (string.IsNullOrWhiteSpace(request.File.FileName))
                {
                    return ApiResult.ResponseBadRequest("File name cannot be empty.");
                }

                var storedFileName = Path.GetFileName(request.File.FileName);
                if (string.IsNullOrWhiteSpace(storedFileName))
                {
                    return ApiResult.ResponseBadRequest("File name cannot be empty.");
                }

                var uniqueFileName = Guid.NewGuid() + "_" + storedFileName;
                var fullFilePath = Path.Combine(folder, uniqueFileName);

                var uploaded = await _fileStorage.UploadFileAsync(request.File, fullFilePath);
                if (uploaded.Status == 200)
                {
                    vendorAssessmentDoc.FilePath = fullFilePath;
                    vendorAssessmentDoc.FileName = request.File.FileName;
                    vendorAssessmentDoc.FileType = Path.GetExtension(request.File.FileName);
                    vendorAssessmentDoc.UpdatedAt = DateTime.UtcNow;
                }
            }

            serviceProvider.RiskLevel = request.ManualRiskLevel;
            serviceProvider.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return ApiResult.ResponseSuccess("Vendor assessment has been updated successfully!");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }

    public async Task<ApiResult<RiskAssessmentResponse>> GetRiskAssessmentAsync(Guid serviceProviderId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            
            // Get latest risk assessment instance for this service provider
            // Filter by assessment type based on file name keywords
            var allInstances = await _context.ComplianceAssessmentInstances
                .Where(i => !i.IsDeleted && i.ServiceProviderId == serviceProviderId && i.UserId == parentId)
                .Join(_context.ComplianceAssessmentTemplates,
                    inst => inst.ComplianceAssessmentTemplateId,
                    temp => temp.Id,
                    (inst, temp) => new { Instance = inst, Template = temp })
                .Where(joined => !joined.Template.IsDeleted 
                    && joined.Template.Name == "Security Risk Assessment" 
                    && joined.Instance.AssessmentType == ComplianceAssessmentType.VendorAssessment)
                .Select(joined => joined.Instance)
                .ToListAsync();

            // Get instance IDs to query files separately for filtering
            var instanceIds = allInstances.Select(i => i.Id).ToList();

            // Now get one media per instance, prioritizing Vendor Assessment type
            // Query media with criteria and SubType (Vendor Assessment files)
            var instanceMediaMap = new Dictionary<Guid, MediaAttachment?>();
            
            foreach (var instanceId in instanceIds)
            {
                // Try to get Vendor Assessment media (by criteria name)
                var vendorAssessmentMedia = await _context.MediaAttachments
                    .Where(a => a.EntityId == instanceId
                        && a.Criteria == "VendorAssessments"
                        && a.SubType == (int)ComplianceAssessmentType.VendorAssessment
                        && !a.IsDeleted)
                    .OrderByDescending(a => a.UpdatedAt ?? a.CreatedAt)
                    .FirstOrDefaultAsync();

                if (vendorAssessmentMedia != null)
                {
                    instanceMediaMap[instanceId] = vendorAssessmentMedia;
                    continue;
                }

                // If no Vendor Assessment media, get any other media for this instance
                var anyMedia = await _context.MediaAttachments
                    .Where(a => a.EntityId == instanceId && !a.IsDeleted)
                    .OrderByDescending(a => a.UpdatedAt ?? a.CreatedAt)
                    .FirstOrDefaultAsync();

                instanceMediaMap[instanceId] = anyMedia;
            }

            // Combine instances with their filtered media
            var instances = allInstances
                .Select(inst => new
                {
                    Instance = inst,
                    Media = instanceMediaMap.GetValueOrDefault(inst.Id)
                })
                .Where(combined => combined.Media != null)
                .OrderByDescending(combined => combined.Media!.UpdatedAt ?? combined.Media!.CreatedAt)
                .Take(1)
                .Select(combined => combined.Instance)
                .ToList();

            // Build media lookup for file names - get one media per instance
            Dictionary<Guid, MediaAttachment?> instanceIdToMedia = new Dictionary<Guid, MediaAttachment?>();
            if (instances.Count > 0)
            {
                var instanceIdsList = instances.Select(i => i.Id).ToList();
                
                // Get Vendor Assessment files first for each instance
                var vendorAssessmentMedia = await _context.MediaAttachments
                    .Where(a => instanceIdsList.Contains(a.EntityId)
                        && a.Criteria == "VendorAssessments"
                        && a.SubType == (int)ComplianceAssessmentType.VendorAssessment
                        && !a.IsDeleted)
                    .ToListAsync();

                // Build map with Vendor Assessment priority
                foreach (var instanceId in instanceIdsList)
                {
                    var vaMedia = vendorAssessmentMedia.FirstOrDefault(m => m.EntityId == instanceId);
                    if (vaMedia is not null)
                    {
                        instanceIdToMedia[instanceId] = vaMedia;
                    }
                    else
                    {
                        var anyMedia = await _context.MediaAttachments
                            .Where(a => a.EntityId == instanceId && !a.IsDeleted)
                            .OrderByDescending(a => a.UpdatedAt ?? a.CreatedAt)
                            .FirstOrDefaultAsync();
                        instanceIdToMedia[instanceId] = anyMedia;
                    }
                }
            }

            // Get recipient emails from the instance record, and stakeholder emails for signatories
            var recipientDetailsList = new List<RiskAssessmentRecipientDetail>();
            string? assessmentName = null;
            if (instances.Count > 0)
            {
                var instanceIds2 = instances.Select(i => i.Id).ToList();
                var complianceInstancesData = await _context.ComplianceAssessmentInstances
                    .Where(ci => instanceIds2.Contains(ci.Id) && !ci.IsDeleted)
                    .Select(ci => new
                    {
                        ci.Id,
                        ci.StakeholderName,
                        ci.VendorContactName,
                        ci.RecipientVendorEmail,
                        ci.RecipientStakeholderEmail
                    })
                    .ToListAsync();

                // Get stakeholder user details (emails) from StakeholderId
                var stakeholderIds = complianceInstancesData
                    .Where(ci => ci.RecipientStakeholderEmail != null && ci.RecipientStakeholderEmail.Any(id => char.IsLetterOrDigit(id)))
                    .Select(ci => Guid.TryParse(ci.RecipientStakeholderEmail, out var id) ? id : Guid.Empty)
                    .Where(id => id != Guid.Empty)
                    .Distinct()
                    .ToList();

                var stakeholderUsers = await _context.Users
                    .Where(u => stakeholderIds.Contains(u.Id) && !u.IsDeleted)
                    .Select(u => new { u.Id, u.Email })
                    .ToListAsync();

                var stakeholderEmailMap = stakeholderUsers.ToDictionary(u => u.Id, u => u.Email ?? "");
                
                // Get assessment name from any instance (using first instance)
                var firstInstance = instances.FirstOrDefault();
                if (firstInstance != null)
                {
                    assessmentName = await _context.ComplianceAssessmentInstances
                        .Where(ci => ci.Id == firstInstance.Id && !ci.IsDeleted)
                        .Select(ci => ci.ComplianceAssessmentTemplate!.Name)
                        .FirstOrDefaultAsync();
                }

                // Get medias to map file names for each recipient
                // Get medias by matching instance ID and recipient golden ID in FileName
                var recipientIds = complianceInstancesData
                    .SelectMany(ci => new[]
                    {
                        !string.IsNullOrWhiteSpace(ci.VendorContactName) && Guid.TryParse(ci.VendorContactName, out var vendorId) ? vendorId : Guid.Empty,
                        Guid.TryParse(ci.RecipientStakeholderEmail, out var stakeholderId) ? stakeholderId : Guid.Empty
                    })
                    .Where(id => id != Guid.Empty)
                    .Distinct()
                    .ToList();

                // Get all medias for these instances
                var allMedias = await _context.MediaAttachments
                    .Where(a => instanceIds2.Contains(a.EntityId)
                        && a.Criteria == "VendorAssessments"
                        && a.SubType == (int)ComplianceAssessmentType.VendorAssessment
                        && !a.IsDeleted)
                    .OrderByDescending(a => a.UpdatedAt ?? a.CreatedAt)
                    .ToListAsync();

                // Build a lookup for media by instance ID and recipient ID
                // FileName format: vendor_resolution_{healthieStakeholderId}_{instanceId}_{recipientGoldenId}_{timestamp}.pdf
                // or: vendor_resolution_vendor_{healthieStakeholderId}_{instanceId}_{recipientGoldenId}_{timestamp}.pdf
                var mediaLookup = new Dictionary<string, MediaAttachment>();
                foreach (var media in allMedias)
                {
                    var fileName = media.FileName ?? "";
                    var pattern = @"vendor_resolution_(?:vendor_)?([0-9a-f-]{36})_([0-9a-f-]{36})_([0-9a-f-]{36})";
                    var match = Regex.Match(fileName, pattern, RegexOptions.IgnoreCase);
                    
                    if (match.Success)
                    {
                        var instanceId = match.Groups[2].Value;
                        var recipientId = match.Groups[3].Value;
                        var key = $"{instanceId}:{recipientId}";
                        if (!mediaLookup.ContainsKey(key) || media.CreatedAt > mediaLookup[key].CreatedAt)
                        {
                            mediaLookup[key] = media;
                        }
                    }
                }

                foreach (var ci in complianceInstancesData)
                {
                    // Process vendor recipient if name and email exist
                    if (!string.IsNullOrWhiteSpace(ci.VendorContactName) && 
                        !string.IsNullOrWhiteSpace(ci.RecipientVendorEmail))
                    {
                        var vendorName = ci.VendorContactName; // This is now the golden ID for vendor
                        if (Guid.TryParse(vendorName, out var vendorId))
                        {
                            // Internal user - find by user ID
                            var vendorUser = await _context.Users
                                .Where(u => u.Id == vendorId && !u.IsDeleted)
                                .Select(u => new { 
                                    Name = u.FirstName + (u.LastName != null ? " " + u.LastName : ""),
                                    Email = u.Email
                                })
                                .FirstOrDefaultAsync();
                            
                            if (vendorUser != null)
                            {
                                var mediaKey = $"{ci.Id}:{vendorId}";
                                mediaLookup.TryGetValue(mediaKey, out var vendorMedia);
                                
                                recipientDetailsList.Add(new RiskAssessmentRecipientDetail
                                {
                                    RecipientName = vendorUser.Name ?? "",
                                    RecipientEmail = vendorUser.Email ?? "",
                                    RecipientType = "Vendor",
                                    FileName = vendorMedia != null ? ExtractFileName(vendorMedia.FilePath) : null,
                                    DocumentUrl = vendorMedia?.FilePath
                                });
                            }
                        }
                    }
                    
                    // Process stakeholder recipient if ID and email exist
                    if (!string.IsNullOrWhiteSpace(ci.RecipientStakeholderEmail) && 
                        !string.IsNullOrWhiteSpace(ci.StakeholderName) && 
                        Guid.TryParse(ci.RecipientStakeholderEmail, out var stakeholderId))
                    {
                        var mediaKey = $"{ci.Id}:{stakeholderId}";
                        mediaLookup.TryGetValue(mediaKey, out var stakeholderMedia);
                        
                        var stakeholderEmail = stakeholderEmailMap.GetValueOrDefault(stakeholderId);
                        
                        recipientDetailsList.Add(new RiskAssessmentRecipientDetail
                        {
                            RecipientName = ci.StakeholderName,
                            RecipientEmail = stakeholderEmail ?? "",
                            RecipientType = "Stakeholder",
                            FileName = stakeholderMedia != null ? ExtractFileName(stakeholderMedia.FilePath) : null,
                            DocumentUrl = stakeholderMedia?.FilePath
                        });
                    }
                }
            }

            var response = new RiskAssessmentResponse
            {
                AssessmentInstanceId = instances.FirstOrDefault()?.Id,
                AssessmentId = instances.FirstOrDefault()?.AssessmentId,
                ManualRiskLevel = instances.FirstOrDefault()?.VendorStatus,
                RiskAssessmentSentTo = instances.FirstOrDefault()?.RiskAssessmentSentTo,
                IsAssessmentSent = instances.FirstOrDefault()?.IsAssessmentSent ?? false,
                AssessmentName = assessmentName,
                RecipientDetails = recipientDetailsList,
                Files = instances.Select(i =>
                {
                    // Get media for this instance (already ordered by date - most recent first)
                    var media = instanceIdToMedia.GetValueOrDefault(i.Id);
                    // Extract just the file name from the full path
                    var fileName = media != null ? ExtractFileName(media.FilePath) : null;
                    
                    return new RiskAssessmentFileItem
                    {
                        InstanceId = i.Id,
                        AssessmentId = i.AssessmentId,
                        ManualRiskLevel = i.VendorStatus,
                        VendorStatus = i.VendorStatus,
                        FileName = fileName,
                        DocumentUrl = media?.FilePath
                    };
                }).ToList()
            };

            return ApiResult<RiskAssessmentResponse>.ResponseSuccess(response);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in AdminServiceProviderService: {Message}", e.Message);
            return ApiResult<RiskAssessmentResponse>.ResponseServerError(e.InnerException?.Message ?? e.Message);
        }
    }

    private static string ExtractFileName(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return string.Empty;
        }

        try
        {
            // Handle both Google Storage URLs and local paths
            var uri = new Uri(filePath, UriKind.RelativeOrAbsolute);
            var fileName = Path.GetFileName(uri.IsAbsoluteUri ? uri.AbsolutePath : filePath);
            
            // Decode URL encoding if present
            fileName = WebUtility.UrlDecode(fileName);
            
            // Remove GUID prefix if present (format: guid_filename.ext)
            if (fileName.Contains("_"))
            {
                var parts = fileName.Split('_', 2);
                if (parts.Length > 1)
                {
                    fileName = string.Join("_", parts.Skip(1));
                }
            }
            
            return fileName;
        }
        catch
        {
            // If URI parsing fails, try simple path extraction
            return filePath;
        }
    }
}
