/*
 * Creates, updates and deletes incidents and their supporting documents, all scoped to the
 * caller's parent account, and sends status notifications to the person who reported an incident.
 * Each public method loads the current user's row and resolves the parent id from it. That parent
 * id is stored as UserId on incidents and documents, and it is the key used to filter them. Create
 * saves the incident before anything else, so its Id exists for the routing notifications and
 * document rows, and a second save stores the documents. Update compares stored documents against
 * the links the client sent back, removes the ones that do not match, attaches new uploads and
 * commits everything in one save. Delete removes the document rows and the incident in one save.
 */
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Domain.Repositories;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using elralin.Shared.Enums;

namespace elralin.Application.Services
{
    public partial class IncidentService : IIncidentService, IAppService
    {
        /// <summary>
        /// Returns 400 on validation failure, 401 when the session's user has no row, 201 on
        /// success and 500 with the innermost available message on any exception.
        /// </summary>
        public async Task<ApiResult> CreateAsync(CreateIncidentRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                // The identity from the session is re-checked against the Users table, so a
                // session for a user whose row no longer exists is rejected as unauthorized.
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Incidents and documents are owned by this parent id, not by the reporting user.
                // Update and Delete compare against this same value.
                Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var dateTimeOfIncident = request.DateOfIncident;
                var dateReported = DateTime.UtcNow;

                // The routing service chooses the investigator and the users to copy from the
                // reporter and the incident type; the incident stores only the investigator.
                var routingResult = await _routingService.RouteIncidentAsync(user.Id, request.IncidentType);
                var assignedInvestigatorId = routingResult.AssignedInvestigatorId;
                var ccUserIds = routingResult.CcUserIds;

                string incidentNumber = GenerateIncidentNumber(dateReported);

                // New incidents always start Open, with the current user as both creator and
                // reporter and the report time taken from the server clock in UTC.
                var incident = new Incident
                {
                    Category = request.Category,
                    CreatedById = user.Id,
                    DateAndTimeOfIncident = dateTimeOfIncident,
                    DateReported = dateReported,
                    IncidentNumber = incidentNumber,
                    IncidentType = request.IncidentType,
                    IncidentDetail = request.IncidentDetail,
                    InvestigatorUserId = assignedInvestigatorId,
                    ReportedByUserId = user.Id,
                    Title = request.Title,
                    Status = IncidentStatusEnum.Open,
                    UserId = parentId
                };

                _context.Incidents.Add(incident);
                // The incident is saved on its own first so that incident.Id is populated before
                // it is used in notifications and in document rows.
                var saved = await _context.SaveChangesAsync();

                // A zero row count is reported as not found rather than as a server error.
                if (saved == 0)
                {
                    return ApiResult.ResponseNotFound("Incident not created.");
                }

                // Notifications go out only if someone other than the reporter is involved. For
                // example, a reporter routed to themselves with an empty CC list triggers none,
                // while the same reporter with one CC user triggers a call.
                if (ccUserIds.Any() || assignedInvestigatorId != user.Id)
                {
                    await _routingService.CreateAssignmentNotificationsAsync(
                        incident.Id, 
                        incidentNumber, 
                        request.Title ?? "Incident", 
                        assignedInvestigatorId, 
                        ccUserIds, 
                        user.Id);
                }

                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

                // These two variables are reused by every iteration of the upload loop below and
                // are overwritten each time.
                string uniqueFileName = string.Empty;
                string DocumentName = string.Empty;
                bool documentsAdded = false;

                // A null or empty document list skips uploads entirely, and the second save is
                // never reached.
                if (request.SupportiveDocuments != null && request.SupportiveDocuments.Any())
                {
                    foreach (var supportiveDocument in request.SupportiveDocuments)
                    {
                        // Zero-length files are ignored silently and produce no document row.
                        if (supportiveDocument.Length > 0)
                        {
                            (uniqueFileName, DocumentName) = await UploadIncidentDocument(supportiveDocument);
                            // An empty name from the upload helper means that file gets no row;
                            // the remaining files are still processed.
                            if (!string.IsNullOrEmpty(uniqueFileName) && !string.IsNullOrEmpty(DocumentName))
                            {
                                var complianceDocument = new ComplianceDocument
                                {
                                    CreatedById = user.Id,
                                    FileName = DocumentName,
                                    UniqueFileName = uniqueFileName,
                                    IncidentId = incident.Id,
                                    EntityType = EntityTypeEnum.Incident,
                                    UserId = parentId,
                                    CreatedAt = DateTime.UtcNow
                                };
                                _context.ComplianceDocuments.Add(complianceDocument);
                                documentsAdded = true;
                            }
                        }
                    }
                }
                // The second save runs only when at least one row was added. An exception during
                // uploads returns a server error even though the incident was already committed by
                // the first save.
                if (documentsAdded)
                {
                    await _context.SaveChangesAsync();
                }
                return ApiResult.ResponseCreated($"Incident created successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error in IncidentService: {{Message}}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns 400, 401 or 404 before any change. An incident belonging to another parent
        /// account returns the same 404 as a missing id.
        /// </summary>
        public async Task<ApiResult> UpdateAsync(UpdateIncidentRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var existing = await _context.Incidents.FindAsync(request.Id);
                if (existing is null)
                {
                    return ApiResult.ResponseNotFound("Incident not found to update.");
                }

                if (existing.UserId != parentId)
                {
                    return ApiResult.ResponseNotFound("Incident not found to update.");
                }

                var dateOfIncident = request.DateOfIncident;

                existing.Title = request.Title;
                existing.Category = request.Category;
                existing.IncidentType = request.IncidentType;
                existing.IncidentDetail = request.IncidentDetail;
                existing.DateAndTimeOfIncident = dateOfIncident;
                existing.UpdatedAt = DateTime.UtcNow;

                // Update marks the whole entity as modified, so a found incident normally makes
                // the final save report at least one row.
                _context.Incidents.Update(existing);

                // Handle document updates
                var existingDocuments = await _context.ComplianceDocuments
                    .Where(p => p.IncidentId == existing.Id && p.EntityType == EntityTypeEnum.Incident 
                        && p.UserId == parentId && !p.IsDeleted)
                    .ToListAsync();

                // Check which existing documents should be kept based on ExistingFileUrls
                var existingFileUrls = request.ExistingFileUrls?.Where(url => !string.IsNullOrWhiteSpace(url)).ToList() ?? new List<string>();

                // Identify documents to keep and documents to remove
                if (existingDocuments.Any())
                {
                    // Each active stored document ends up in exactly one of these lists, depending
                    // on whether its regenerated link matches a URL the client sent back.
                    var documentsToKeep = new List<ComplianceDocument>();
                    var documentsToRemove = new List<ComplianceDocument>();

                    foreach (var existingDoc in existingDocuments)
                    {
                        // Skip documents with invalid unique file names
                        if (string.IsNullOrEmpty(existingDoc.UniqueFileName))
                        {
                            // A row with no stored file name is removed from the database; the
                            // deletion loop below skips the storage call for it.
                            documentsToRemove.Add(existingDoc);
                            continue;
                        }

                        try
                        {
                            // Generate the same URL format that would be in ExistingFileUrls
                            var fileUrlResult = await _fileStorage.GetFileUrlAsync(existingDoc.UniqueFileName, 30);
                            // Any status other than 200 or a null result marks the document for
                            // removal; an exception keeps it.
                            if (fileUrlResult != null && fileUrlResult.Status == 200)
                            {
                                string generatedUrl = fileUrlResult.Location;
                                string generatedPath = generatedUrl.Split('?')[0];

                                // Check if this generated URL matches any of the ExistingFileUrls
                                // Compare both full URL and just the path portion for flexibility
                                bool shouldKeep = existingFileUrls.Any(url =>
                                    url.Equals(generatedUrl, StringComparison.OrdinalIgnoreCase) ||
                                    url.Split('?')[0].Equals(generatedPath, StringComparison.OrdinalIgnoreCase) ||
                                    url.Contains(generatedUrl, StringComparison.OrdinalIgnoreCase) ||
                                    generatedUrl.Contains(url, StringComparison.OrdinalIgnoreCase));

                                if (shouldKeep)
                                {
                                    documentsToKeep.Add(existingDoc);
                                }
                                else
                                {
                                    documentsToRemove.Add(existingDoc);
                                }
                            }
                            else
                            {
                                documentsToRemove.Add(existingDoc);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, $"Error resolving document link {{UniqueFileName}}", existingDoc.UniqueFileName);
                            // Because a failure to resolve the link keeps the document, a storage
                            // outage cannot make an update wipe every attachment.
                            documentsToKeep.Add(existingDoc);
                        }
                    }

                    // Remove documents that are not in ExistingFileUrls
                    foreach (var docToRemove in documentsToRemove)
                    {
                        // Files are deleted from storage before the database save. A failed
                        // storage delete is ignored, and the row is still removed below.
                        if (!string.IsNullOrEmpty(docToRemove.UniqueFileName))
                        {
                            try
                            {
                                await _fileStorage.DeleteFileAsync(docToRemove.UniqueFileName);
                            }
                            catch
                            {
                                // Continue even if deletion fails
                            }
                        }
                    }

                    if (documentsToRemove.Any() == true)
                    {
                        // Kept documents are left untouched; only the unmatched rows are marked
                        // for deletion here.
                        _context.ComplianceDocuments.RemoveRange(documentsToRemove);
                    }
                }

                // Upload new documents
                if (request.SupportiveDocuments != null && request.SupportiveDocuments.Any())
                {
                    foreach (var supportiveDocument in request.SupportiveDocuments)
                    {
                        if (supportiveDocument.Length > 0)
                        {
                            // New uploads are added alongside the kept documents, so the client
                            // must list every existing file it wants to keep in ExistingFileUrls.
                            var (uniqueFileName, documentName) = await UploadIncidentDocument(supportiveDocument);
                            if (!string.IsNullOrEmpty(uniqueFileName) && !string.IsNullOrEmpty(documentName))
                            {
                                var complianceDocument = new ComplianceDocument
                                {
                                    CreatedById = user.Id,
                                    FileName = documentName,
                                    UniqueFileName = uniqueFileName,
                                    IncidentId = existing.Id,
                                    EntityType = EntityTypeEnum.Incident,
                                    UserId = parentId,
                                    CreatedAt = DateTime.UtcNow
                                };
                                _context.ComplianceDocuments.Add(complianceDocument);
                            }
                        }
                    }
                }

                // One save commits the field changes, the removed document rows and the new
                // document rows together.
                var saved = await _context.SaveChangesAsync();
                if (saved == 0)
                {
                    return ApiResult.ResponseNotModified("Unable to update Incident.");
                }

                return ApiResult.ResponseSuccess($"Incident updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error in IncidentService: {{Message}}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns 401 for an unknown session user, and 404 for a missing id or an incident owned
        /// by another parent account.
        /// </summary>
        public async Task<ApiResult> DeleteAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                var existing = await _context.Incidents.FindAsync(id);
                if (existing is null)
                {
                    return ApiResult.ResponseNotFound("Incident not found to delete.");
                }

                if (existing.UserId != parentId)
                {
                    return ApiResult.ResponseNotFound("Incident not found to delete.");
                }


                // Unlike Update, this query ignores EntityType and IsDeleted, so every document
                // row for this incident under the parent is removed. Only the database rows are
                // removed here; no storage call is made.
                var documents = await _context.ComplianceDocuments.Where(p => p.IncidentId == id && p.UserId == parentId).ToListAsync();

                if (documents.Any())
                {
                    _context.ComplianceDocuments.RemoveRange(documents);
                }


                // Documents and the incident are removed in the same save, so both are committed
                // together or neither is.
                _context.Incidents.Remove(existing);

                var saved = await _context.SaveChangesAsync();
                if (saved == 0)
                { 
                    return ApiResult.ResponseNotModified("Unable to delete incident.");
                }


                return ApiResult.ResponseSuccess($"Incident deleted successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error in IncidentService: {{Message}}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Tells the reporter about a status change. Any exception is logged and not rethrown, so a
        /// failed notification never fails the caller.
        /// </summary>
        private async Task NotifyReporterStatusChangedAsync(
            Incident incident,
            string statusTitle,
            string description,
            string triggeringEvent)
        {
            try
            {
                // An empty reporter id means there is no one to notify, so no notification and no
                // dashboard update are sent.
                if (incident.ReportedByUserId == Guid.Empty)
                {
                    return;
                }

                // The notification goes to the reporter, not the investigator. AssociatedItemTitle
                // falls back to the title when the incident has no number, and statusTitle appears
                // in both the title text and the labels.
                var notificationRequest = new CreateSystemNotificationRequest
                {
                    UserId = incident.ReportedByUserId,
                    NotificationType = SystemNotificationTypeEnum.ComplianceIncidentActionRequired,
                    Module = NotificationModuleEnum.IncidentManagement,
                    Audience = NotificationAudienceEnum.User,
                    Title = $"Incident status updated: {statusTitle}",
                    Description = description,
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = triggeringEvent,
                    AssociatedItemType = "Incident",
                    AssociatedItemId = incident.Id,
                    AssociatedItemTitle = incident.IncidentNumber ?? incident.Title,
                    Labels = new List<string> { "Incident", "StatusUpdate", statusTitle }
                };

                await _systemNotificationService.CreateNotificationAsync(notificationRequest);
                // The dashboard update is sent only after the notification is created; if creation
                // throws, this call is skipped.
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error sending reporter status notification for incident {{IncidentId}}", incident.Id);
            }
        }
    }
}
