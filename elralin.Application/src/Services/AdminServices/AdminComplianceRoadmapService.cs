/*
 * Serves an organization's HIPAA compliance roadmap, a nine-step checklist stored as
 * ComplianceRoadmaps rows keyed by a parent account id rather than the signed-in user.
 * GetComplianceRoadmapAsync resolves the caller to that parent id and seeds the nine default steps
 * when no rows exist. When exactly eight rows exist, it renumbers them into the nine-step layout.
 * It then syncs step 4 with the remediation state of the latest completed annual assessment and
 * returns the steps plus progress. UpdateComplianceStepStatusAsync writes one step's status and
 * then raises an admin notification and a dashboard update. Exceptions in both public methods are
 * logged and returned as server-error results.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.ComplianceRequests;
using elralin.Application.Responses.AdminResponses.ComplianceResponses;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using elralin.Shared.Abstractions;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices
{
    /// <summary>
    /// Both public methods follow the same order: check the current user exists, resolve the parent
    /// id, and only then read or write roadmap rows.
    /// </summary>
    public class AdminComplianceRoadmapService : IAdminComplianceRoadmapService, IAppService
    {
        /// <summary>
        /// Used directly for Users, ComplianceRoadmaps, assessment instances and remediations, and
        /// every save in this class goes through this one context.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly ICurrentUserProvider _currentUser;
        /// <summary>
        /// Turns the signed-in user's id into the parent id stored as UserId on roadmap rows, so
        /// users that resolve to the same parent read and edit the same steps.
        /// </summary>
        private readonly IExtractParentService _extractParent;
        private readonly ISystemNotificationService _systemNotificationService;
        /// <summary>
        /// Called only after a status change is saved, to push a dashboard refresh.
        /// </summary>
        private readonly IComplianceDashboardRepository _complianceDashboardRepository;
        private readonly ILogger<AdminComplianceRoadmapService> _logger;

        public AdminComplianceRoadmapService(
            DatabaseContext context,
            ICurrentUserProvider currentUser,
            IExtractParentService extractParent,
            ISystemNotificationService systemNotificationService,
            IComplianceDashboardRepository complianceDashboardRepository,
            ILogger<AdminComplianceRoadmapService> logger)
        {
            _context = context;
            _currentUser = currentUser;
            _extractParent = extractParent;
            _systemNotificationService = systemNotificationService;
            _complianceDashboardRepository = complianceDashboardRepository;
            _logger = logger;
        }

        /// <summary>
        /// Writes to the database even though it is a read. It can seed rows, renumber an
        /// eight-step set, or flip step 4's status, so two calls in a row can return different
        /// data.
        /// </summary>
        public async Task<ApiResult<ComplianceRoadmapResponse>> GetComplianceRoadmapAsync()
        {
            try
            {
                // The id comes from the current session, but it must also match a Users row.
                // Otherwise the call ends as unauthorized before any roadmap work.
                CurrentUser userInfo = _currentUser.GetCurrentUser();

                var existingUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (existingUser == null)
                {
                    return ApiResult<ComplianceRoadmapResponse>.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }

                // Every roadmap query below filters on this parent id, not on the caller's own id.
                Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Retrieve steps sorted by StepNumber ascending
                var steps = await _context.ComplianceRoadmaps
                    .Where(cr => cr.UserId == parentId)
                    .OrderBy(cr => cr.StepNumber)
                    .ToListAsync();

                // Si el usuario tiene el número base de 8 pasos, insertar/actualizar automáticamente a 9
                if (steps.Count == 0)
                {
                    // First read for this parent: all nine default rows are created and saved
                    // together. The tracked list is then reused, so no reload is needed here.
                    var defaultSteps = CreateDefaultRoadmapSteps(parentId);
                    
                    await _context.ComplianceRoadmaps.AddRangeAsync(defaultSteps);
                    await _context.SaveChangesAsync();
                    steps = defaultSteps;
                }
                else if (steps.Count == 8)
                {
                    // Migrar de forma segura y reasignar los números/títulos correctos a los 8 existentes
                    await MigrateRoadmapStepsFrom8To9Async(parentId, steps);
                    
                    // Recargar la lista de pasos después de migrar
                    steps = await _context.ComplianceRoadmaps
                        .Where(cr => cr.UserId == parentId)
                        .OrderBy(cr => cr.StepNumber)
                        .ToListAsync();
                }

                // Automatización para el Paso 4: Implement Remediation Plan
                var step4 = steps.FirstOrDefault(s => s.StepNumber == 4);
                // Row counts other than 0 and 8 are used as loaded. Step 4 can be missing from
                // such a set, in which case the automatic sync is skipped.
                if (step4 != null)
                {
                    // True only when the latest completed annual assessment has at least one
                    // remediation and every one of them is Completed.
                    bool isRemediationComplete = await CheckRemediationCompletionAsync(parentId);
                    // Only Implemented is set or cleared here. A step 4 marked Implemented by hand
                    // through UpdateComplianceStepStatusAsync is turned back on the next read
                    // unless remediation is complete. Likewise, NotStarted or InProgress is
                    // promoted as soon as it is complete.
                    if (isRemediationComplete && step4.Status != ComplianceStepStatusEnum.Implemented)
                    {
                        // Saved at once, so the reload below and later reads see the derived
                        // status.
                        step4.Status = ComplianceStepStatusEnum.Implemented;
                        step4.UpdatedAt = DateTime.UtcNow;
                        _context.ComplianceRoadmaps.Update(step4);
                        await _context.SaveChangesAsync();
                    }
                    else if (!isRemediationComplete && step4.Status == ComplianceStepStatusEnum.Implemented)
                    {
                        // Revert to in progress if remediation is incomplete or removed
                        step4.Status = ComplianceStepStatusEnum.InProgress;
                        // The revert always lands on InProgress, whatever status step 4 had before
                        // it became Implemented.
                        step4.UpdatedAt = DateTime.UtcNow;
                        _context.ComplianceRoadmaps.Update(step4);
                        await _context.SaveChangesAsync();
                    }
                }

                // Refrescar los pasos después de la potencial actualización
                steps = await _context.ComplianceRoadmaps
                    .Where(cr => cr.UserId == parentId)
                    .OrderBy(cr => cr.StepNumber)
                    .ToListAsync();

                // The steps were reloaded just above, so they are in StepNumber order. Status is
                // sent as the enum member name, not a display name.
                var responseSteps = steps.Select(step => new ComplianceStepResponse
                {
                    StepNumber = step.StepNumber,
                    Title = step.Title,
                    Description = step.Description,
                    Status = step.Status.ToString()
                }).ToList();

                // Only rows whose status is exactly Implemented count toward progress.
                int completedSteps = steps.Count(s => s.Status == ComplianceStepStatusEnum.Implemented);
                // The denominator is fixed at nine rather than the number of rows. For example, 3
                // implemented steps give 3 / 9 * 100, about 33.33 as an unrounded decimal.
                int totalSteps = 9;

                var response = new ComplianceRoadmapResponse
                {
                    Steps = responseSteps,
                    Progress = new ComplianceProgressResponse
                    {
                        CompletedSteps = completedSteps,
                        TotalSteps = totalSteps,
                        Percentage = steps.Count > 0 ? ((decimal)completedSteps / totalSteps) * 100 : 0m
                    }
                };

                return ApiResult<ComplianceRoadmapResponse>.ResponseSuccess(response);
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the caller receives only a message
                // string.
                _logger.LogError(ex, "Error in AdminComplianceRoadmapService: {Message}", ex.Message);
                // Prefers the inner exception's message, which for a failed SaveChanges usually
                // carries the database error, and falls back to the outer message.
                return ApiResult<ComplianceRoadmapResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Sets any allowed status on one step of the caller's parent roadmap. For step 4 the value
        /// can be overridden by the remediation sync on the next GetComplianceRoadmapAsync.
        /// </summary>
        public async Task<ApiResult> UpdateComplianceStepStatusAsync(UpdateComplianceStepStatusRequest request)
        {
            try
            {
                // Validation must run before IsValid and ValidationResult are read. Invalid input
                // returns bad request without touching the database.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                CurrentUser userInfo = _currentUser.GetCurrentUser();

                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized(
                        "There is no active user session found. Please log in to continue.");
                }

                Guid parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Matches on the parent id and step number only, so the caller cannot edit another
                // parent's rows through this call.
                var step = await _context.ComplianceRoadmaps
                    .Where(cr => cr.UserId == parentId && cr.StepNumber == request.StepNumber)
                    .FirstOrDefaultAsync();

                if (step == null)
                {
                    // Rows are created only by GetComplianceRoadmapAsync, so a parent that has
                    // never loaded its roadmap gets not found here.
                    return ApiResult.ResponseNotFound(
                        $"Compliance step {request.StepNumber} not found for your organization.");
                }

                // The requested enum value is stored as given, with no check against the current
                // status.
                step.Status = request.Status;
                step.UpdatedAt = DateTime.UtcNow;

                _context.ComplianceRoadmaps.Update(step);
                // The status is committed before the notification and dashboard calls. If either
                // of those throws, the caller gets a server error even though the change is
                // already saved.
                await _context.SaveChangesAsync();

                // Fetch user full name fallback to email
                string fullName = string.Join(" ", new[] { user.FirstName, user.LastName }.Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
                // The name is built from the non-blank first and last name parts. With a blank
                // last name it is the first name alone; with both blank it falls back to the email
                // address, then to "A user".
                if (string.IsNullOrWhiteSpace(fullName))
                {
                    fullName = user.Email?.Address ?? "A user";
                }

                // Create standard system notification
                var notifRequest = new CreateSystemNotificationRequest
                {
                    UserId = parentId,
                    NotificationType = Shared.Enums.SystemNotificationTypeEnum.ComplianceRoadmapStepUpdated,
                    Module = Shared.Enums.NotificationModuleEnum.HipaaCompliance,
                    Audience = Shared.Enums.NotificationAudienceEnum.Admin,
                    Title = "HIPAA Compliance Roadmap step updated",
                    Description = $"{fullName} updated step {step.StepNumber}: {step.Title} to {request.Status}.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "ComplianceRoadmapStepUpdated",
                    AssociatedItemType = "Compliance Roadmap",
                    AssociatedItemId = step.Id,
                    AssociatedItemTitle = step.Title,
                    Labels = new List<string>
                    {
                        "Compliance",
                        "Roadmap",
                        "HIPAA"
                    }
                };

                // The notification is addressed to the parent id with an admin audience. It names
                // the user, the step and the new status, and links back to the step row by its Id.
                await _systemNotificationService.CreateNotificationAsync(notifRequest);

                // Notify compliance dashboard to reflect step changes
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

                return ApiResult.ResponseSuccess(
                    $"Compliance step {request.StepNumber} status has been updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminComplianceRoadmapService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Only the single most recent completed annual assessment is checked; older ones and
        /// in-progress ones are ignored. For example, with three linked remediations of which two
        /// are Completed, the result is false.
        /// </summary>
        private async Task<bool> CheckRemediationCompletionAsync(Guid parentId)
        {
            // 1. Find the latest completed SRA (Annual Risk Assessment) for the parent
            var annualSRA = await _context.ComplianceAssessmentInstances
                .Where(i => !i.IsDeleted && i.UserId == parentId && i.Type == ComplianceAssessmentInstanceType.Annual && i.Status == ComplianceAssessmentInstanceStatus.Completed)
                .OrderByDescending(i => i.CompletedAt ?? i.CreatedAt)
                .FirstOrDefaultAsync();

            // With no completed annual assessment, or one that has no linked non-deleted
            // remediations, step 4 is treated as not complete.
            if (annualSRA == null) return false;

            // 2. Query all remediations linked to the latest completed SRA
            var remediations = await _context.ComplianceRemediations
                .Where(r => !r.IsDeleted && r.UserId == parentId && r.LinkedAssessmentInstanceId == annualSRA.Id)
                .ToListAsync();

            // 3. Verify if there is any remediation associated with the annual SRA
            if (!remediations.Any()) return false;

            // 4. Evaluate if all are completed
            return remediations.All(r => r.Status == ComplianceRemediationStatus.Completed);
        }

        /// <summary>
        /// Builds unsaved entities for all nine steps, each starting as NotStarted. The titles must
        /// stay the same as the keys in the renumbering map and the asset step text, because both
        /// matches are done by title.
        /// </summary>
        private static List<ComplianceRoadmap> CreateDefaultRoadmapSteps(Guid userId)
        {
            return new List<ComplianceRoadmap>
            {
                new ComplianceRoadmap
                {
                    // The parent id is stored here, so the whole roadmap belongs to the
                    // organization rather than to one user.
                    UserId = userId,
                    StepNumber = 1,
                    Title = "Assign Compliance Officers",
                    Description = "Organizations designate their HIPAA Officers (Privacy Officer, Security Officer, and/or Compliance Officer) based on their size or program structure. These roles oversee all HIPAA compliance obligations.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 2,
                    Title = "Complete HIPAA Risk Assessment",
                    Description = "Organization completes its HIPAA Risk Assessment, identifying risks, vulnerabilities, and gaps across administrative, physical, and technical safeguards.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 3,
                    Title = "Review and Approve Risk Findings",
                    Description = "The organization reviews the assessment results, validates the identified findings, and approves the required remediation actions. This step remains separate and precedes remediation.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 4,
                    Title = "Implement Remediation Plan",
                    Description = "Organization implements mitigation actions based on the approved findings. This includes administrative safeguards, physical safeguards, technical safeguards, and any operational HIPAA-required corrections.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 5,
                    Title = "Deliver Workforce HIPAA Training",
                    Description = "Organization delivers ongoing HIPAA Privacy and Security training to both new and existing workforce members. This includes assessments and certificate issuance when configured.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 6,
                    Title = "Deploy Required HIPAA Policies & Procedures (with Attestations)",
                    Description = "Organization adopts HIPAA-required Policies & Procedures using the shared Policies & Procedures engine. Workforce attestation is handled through the Training module.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 7,
                    Title = "Maintain HIPAA-Compliant Asset Management",
                    Description = "Organization maintains an inventory of hardware and software assets that store, process, or transmit PHI. This includes classification, safeguards assessment, and ongoing risk-based updates.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 8,
                    Title = "Execute and Maintain Business Associate Agreements",
                    Description = "Organization establishes and maintains BAAs with all service providers handling PHI. Includes executed BAAs, renewals, inventory of providers, and review cycles.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                },
                new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 9,
                    Title = "Deploy Incident Response & Breach Reporting Processes",
                    Description = "Organization configures and maintains internal HIPAA incident and breach reporting processes. Includes detection, documentation, response, and escalation workflow setup.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                }
            };
        }

        /// <summary>
        /// Renumbers an existing eight-row set into the nine-step layout by title and makes sure an
        /// asset-management step sits at number 7. Saves once at the end; the caller reloads
        /// afterwards.
        /// </summary>
        private async Task MigrateRoadmapStepsFrom8To9Async(Guid userId, List<ComplianceRoadmap> existingSteps)
        {
            // Mapping from old 8 organizer icons to the required new 9-icon plan
            var titleToNewStepMap = new Dictionary<string, int>
            {
                { "Assign Compliance Officers", 1 },
                { "Complete HIPAA Risk Assessment", 2 },
                { "Review and Approve Risk Findings", 3 },
                { "Implement Remediation Plan", 4 },
                { "Deploy Required HIPAA Policies & Procedures (with Attestations)", 6 },
                { "Deliver Workforce HIPAA Training", 5 },
                { "Execute and Maintain Business Associate Agreements", 8 },
                { "Deploy Incident Response & Breach Reporting Processes", 9 }
            };

            // Step 7 needs to be fetched or initialized
            foreach (var step in existingSteps)
            {
                // The dictionary uses its default case-sensitive ordinal comparer, so a title must
                // match exactly. A row whose title is not in the map keeps its current number.
                if (titleToNewStepMap.TryGetValue(step.Title, out int newStepNumber))
                {
                    // For example, a row titled "Deliver Workforce HIPAA Training" becomes step 5
                    // whatever number it held before.
                    step.StepNumber = newStepNumber;
                    step.UpdatedAt = DateTime.UtcNow;
                    _context.ComplianceRoadmaps.Update(step);
                }
            }

            // Add the new Asset Management step (Step 7)
            // Find if there is a placeholder, or just add
            var assetStep = existingSteps.FirstOrDefault(s => s.Title.Contains("Asset Management", StringComparison.OrdinalIgnoreCase));
            // This search is case-insensitive and looks for a substring, unlike the exact-title
            // map above. An existing row containing "Asset Management" is moved to 7 instead of a
            // new row being added.
            if (assetStep == null)
            {
                // Uses the same title and description as the step 7 entry in
                // CreateDefaultRoadmapSteps, so seeded and migrated roadmaps look the same.
                var newAssetStepEntity = new ComplianceRoadmap
                {
                    UserId = userId,
                    StepNumber = 7,
                    Title = "Maintain HIPAA-Compliant Asset Management",
                    Description = "Organization maintains an inventory of hardware and software assets that store, process, or transmit PHI. This includes classification, safeguards assessment, and ongoing risk-based updates.",
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                };
                // The insert is only tracked here and is written by the single SaveChangesAsync
                // below.
                await _context.ComplianceRoadmaps.AddAsync(newAssetStepEntity);
            }
            else
            {
                assetStep.StepNumber = 7;
                assetStep.UpdatedAt = DateTime.UtcNow;
                _context.ComplianceRoadmaps.Update(assetStep);
            }

            // Commits the renumbering and any insert in one call, so a failure leaves the stored
            // numbers unchanged.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Reads the Name of a [Display] attribute on the enum member through reflection, and falls
        /// back to the member name when the attribute or its Name is absent.
        /// </summary>
        private static string GetStatusDisplayName(ComplianceStepStatusEnum status)
        {
            var field = status.GetType().GetField(status.ToString());
            // GetField returns null when the value is not a named member, for example an integer
            // cast to the enum. ToString then gives the number itself.
            if (field == null)
                return status.ToString();

            var displayAttr = field.GetCustomAttributes(typeof(DisplayAttribute), false)
                .FirstOrDefault() as DisplayAttribute;

            return displayAttr?.Name ?? status.ToString();
        }

    }
}
