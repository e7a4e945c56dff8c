/*
 * Sends a vendor security risk assessment for one service provider to a recipient email, either by
 * creating a new assessment instance or by reissuing the existing one for that provider and email.
 * The caller is resolved to an owner id, and both the provider lookup and any new instance are
 * scoped to that owner. The flow finds the fixed template and creates or updates the instance. It
 * then attaches a fresh access token and a domain event, saves, and raises an admin notification
 * and a dashboard update. Any exception is logged and turned into a server-error result.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Application.Requests;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data;
using elralin.Infrastructure.Security;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using elralin.Application.Interfaces;
using Microsoft.Extensions.Options;

namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        public async Task<ApiResult> AssignRiskAssessmentAsync(AssignRiskAssessmentRequest request)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // The session's user id must still match a stored user; otherwise the call stops
                // with an unauthorized result before anything else is read.
                var user = await _context.Users.FirstOrDefaultAsync(q => q.Id == userInfo.Id);
                if (user == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // Everything below uses this parent id, not the caller's own id: it decides which
                // providers count as the caller's and becomes the owner of any new instance.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var serviceProvider = await _context.ServiceProviders
                    .FirstOrDefaultAsync(q => q.Id == request.ServiceProviderId && !q.IsDeleted && q.UserId == parentId);

                if (serviceProvider == null)
                    return ApiResult.ResponseNotFound("No such service provider found against the provided id.");

                // The template is picked by exact name, so renaming or deleting it makes every
                // assignment fail with not-found.
                var template = await _context.ComplianceAssessmentTemplates
                    .FirstOrDefaultAsync(t => t.Name == "Security Risk Assessment" &&
                                              !t.IsDeleted);
                if (template == null)
                    return ApiResult.ResponseNotFound("Security Risk Assessment template not found. Please ensure the template is configured.");

                // Provider, recipient email and vendor type together decide whether an assessment
                // is reused or created, so a different email for the same provider yields a
                // separate assessment.
                var existingAssessment = await _context.ComplianceAssessmentInstances
                    .FirstOrDefaultAsync(a => a.ServiceProviderId == request.ServiceProviderId &&
                                              a.RecipientEmail == request.RecipientEmail &&
                                              a.AssessmentType == ComplianceAssessmentType.Vendor &&
                                              !a.IsDeleted);

                ComplianceAssessmentInstance assessment;
                if (existingAssessment == null)
                {
                    // The newest instance by CreatedAt among the owner's non-deleted ones supplies
                    // the last sequence number.
                    var lastInstance = await _context.ComplianceAssessmentInstances
                        .Where(i => !i.IsDeleted && i.UserId == parentId)
                        .OrderByDescending(i => i.CreatedAt)
                        .FirstOrDefaultAsync();

                    int assessmentNumber = 1;
                    // For example, "ETC-0042" becomes "0042", parses as 42 and gives "ETC-0043".
                    // If there is no instance, the id is empty or the rest does not parse,
                    // numbering restarts at 1, giving "ETC-0001". D4 only pads, so 12345 stays
                    // "ETC-12345".
                    if (lastInstance != null && !string.IsNullOrEmpty(lastInstance.AssessmentId) &&
                        int.TryParse(lastInstance.AssessmentId.Replace("ETC-", ""), out int lastNumber))
                    {
                        assessmentNumber = lastNumber + 1;
                    }
                    string assessmentId = $"ETC-{assessmentNumber:D4}";

                    var instance = new ComplianceAssessmentInstance
                    {
                        AssessmentId = assessmentId,
                        ComplianceAssessmentTemplateId = template.Id,
                        Status = ComplianceAssessmentInstanceStatus.InProgress,
                        Type = ComplianceAssessmentInstanceType.Supplemental,
                        UserId = parentId,
                        ServiceProviderId = request.ServiceProviderId,
                        AssessmentType = ComplianceAssessmentType.Vendor,
                        RecipientEmail = request.RecipientEmail,
                        VendorStatus = VendorRiskAssessmentStatus.Sent,
                        CreatedAt = DateTime.UtcNow
                    };
                    assessment = instance;
                    _context.ComplianceAssessmentInstances.Add(instance);

                    // The new instance is saved before the token is generated from it, and saved
                    // again below once the token is set.
                    await _context.SaveChangesAsync();

                    string generatedToken = _jwtToken.GenerateVendorAssessmentToken(instance, request.RecipientEmail);

                    instance.AccessToken = generatedToken;
                }
                else
                {
                    assessment = existingAssessment;
                    // Reassigning resets the vendor status to Sent and replaces the stored token,
                    // so the previous token value is no longer the one kept on the instance.
                    existingAssessment.RecipientEmail = request.RecipientEmail;
                    existingAssessment.VendorStatus = VendorRiskAssessmentStatus.Sent;
                    existingAssessment.UpdatedAt = DateTime.UtcNow;

                    string generatedToken = _jwtToken.GenerateVendorAssessmentToken(existingAssessment, request.RecipientEmail);

                    existingAssessment.AccessToken = generatedToken;
                }

                // The event is added before the final save, which also stores the token and any
                // changed fields for both branches.
                assessment.AddDomainEvent(new VendorAssessmentAssigned(assessment, request.RecipientEmail));
                await _context.SaveChangesAsync();

                // The notification goes to the owner as an admin alert and refers to the
                // instance's Id after the save.
                await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
                {
                    UserId = parentId,
                    NotificationType = SystemNotificationTypeEnum.RiskAssessmentAssigned,
                    Module = NotificationModuleEnum.RiskAssessments,
                    Audience = NotificationAudienceEnum.Admin,
                    Title = "Risk assessment assigned",
                    Description = $"Risk assessment has been sent to {request.RecipientEmail} for service provider.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "AssignRiskAssessment",
                    AssociatedItemType = "Risk Assessment",
                    AssociatedItemId = assessment.Id,
                    AssociatedItemTitle = $"Risk assessment for {request.RecipientEmail}",
                    Labels = new List<string> { "Risk Assessment", "Service Provider" }
                });

                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

                return ApiResult.ResponseSuccess($"Risk assessment has been sent successfully to {request.RecipientEmail}!");
            }
            catch (Exception ex)
            {
                // Failures here include ones from the notification or dashboard steps, which run
                // after the assessment has already been saved.
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // The inner exception's message is preferred when there is one, for example a
                // database error wrapped by the save.
                return ApiResult.ResponseServerError($"{ex.InnerException?.Message ?? ex.Message}");
            }
        }
    }
}
