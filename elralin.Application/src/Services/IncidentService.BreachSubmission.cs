/*
 * Records a breach risk assessment for an incident and carries its effects through the incident's
 * lifecycle. SubmitBreachAssessmentAsync checks the request, the caller and the incident. It then
 * updates or inserts one assessment per kind, initial or final, moves the incident status and
 * notifies the owning account. After a single save it writes audit entries, creates or
 * recalculates deadlines for a final breach, and may close the incident. Lookups are scoped by the
 * parent account id resolved for the current user, and failures while notifying the owning account
 * or compliance officers are logged without stopping the submission.
 */
using FluentValidation.Results;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Google.Cloud.Storage.V1;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Domain.Entities;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Interfaces;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.User;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;
using OneOf;

namespace elralin.Application.Services;

public partial class IncidentService : IIncidentService, IAppService
{
    #region Public Methods

    /// <summary>
    /// Returns bad request when validation fails. Returns unauthorized when the session's user has
    /// no row, and not found when the incident is missing, soft-deleted or owned by another parent
    /// account. Returns bad request when the incident status is neither Investigating nor Breach.
    /// Any exception thrown later is logged and returned as a server error instead of propagating.
    /// </summary>
    public async Task<ApiResult> SubmitBreachAssessmentAsync(SubmitBreachAssessmentRequest request)
    {
        try
        {
            // ValidateAsync fills IsValid and ValidationResult on the request itself, so the check
            // below reads state left by this call.
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
            }

            var userInfo = _currentUser.GetCurrentUser();
            
            // A session whose user id has no row in Users is answered as unauthorized here, rather
            // than failing later on user.Id.
            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue.");
            }

            // Incidents and assessments are owned by the parent account, not the individual user.
            // parentId scopes the incident lookup, the compliance officer check, new assessment
            // ownership and the deadline calls.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // BreachAssessments are loaded eagerly because the assessment to update is picked from
            // this collection in memory below.
            var incident = await _context.Incidents
                .Include(i => i.BreachAssessments)
                .FirstOrDefaultAsync(i => i.Id == request.IncidentId && i.UserId == parentId && !i.IsDeleted);

            if (incident is null)
            {
                return ApiResult.ResponseNotFound("Incident not found.");
            }

            // Only these two statuses accept a submission; for example, an incident already marked
            // NotABreach is turned away here.
            if (incident.Status != IncidentStatusEnum.Investigating &&
                incident.Status != IncidentStatusEnum.Breach)
            {
                return ApiResult.ResponseBadRequest(
                    "Breach assessment can only be submitted for incidents under investigation or already marked as breach.");
            }

            var isCurrentComplianceOfficer =
                await IsCurrentUserComplianceOfficerAsync(user.Id, parentId);

            // True only for an officer submitting a final (non-initial) assessment. At the end it
            // decides whether a Not a Breach result closes the incident straight away.
            var isComplianceOfficerCompletingDirectly =
                isCurrentComplianceOfficer && !request.IsInitialDetermination;

            if (isCurrentComplianceOfficer)
            {
                // Only officers face this check, and only for Breach or NotABreach. Text in either
                // Justification or DeterminationNarrative is enough, and other results pass
                // without it.
                if (request.Result == BreachAssessmentResultEnum.Breach ||
                    request.Result == BreachAssessmentResultEnum.NotABreach)
                {
                    if (string.IsNullOrWhiteSpace(request.Justification) &&
                        string.IsNullOrWhiteSpace(request.DeterminationNarrative))
                    {
                        return ApiResult.ResponseBadRequest(new ErrorList(new List<ValidationFailure>
                        {
                            new(
                                "Justification",
                                "Justification is required when submitting a determination.")
                        }));
                    }
                }
            }

            var existingAssessment = incident.BreachAssessments
                .FirstOrDefault();
            
            // Initial and final assessments are kept apart. The first stored assessment whose
            // IsInitialDetermination matches the request is the one edited, and when none matches
            // a new row is added.
            if (request.IsInitialDetermination)
            {
                existingAssessment = incident.BreachAssessments
                    .Where(x => x.IsInitialDetermination)
                    .FirstOrDefault();
            }
            else
            {
                existingAssessment = incident.BreachAssessments
                    .Where(x => !x.IsInitialDetermination)
                    .FirstOrDefault();
            }

            // Stays null whenever a new row is created, including when the matching assessment is
            // soft-deleted. The deadline step below reads null as no result change.
            BreachAssessmentResultEnum? previousResult = null;

            // A soft-deleted match is not revived; the else branch adds a fresh row instead.
            if (existingAssessment is not null && !existingAssessment.IsDeleted)
            {
                // The stored result is copied into PreviousResult before being overwritten.
                // ChangedById and ChangedAt record who made the edit, while the original
                // AssessorId is left as it was.
                previousResult = existingAssessment.Result;
                existingAssessment.PreviousResult = previousResult;
                existingAssessment.ChangedById = user.Id;
                existingAssessment.ChangedAt = DateTime.UtcNow;
                existingAssessment.Result = request.Result;
                existingAssessment.Justification = request.Justification;
                existingAssessment.DeterminedAt = DateTime.UtcNow;
                existingAssessment.MitigationSummary = request.MitigationSummary;
                // Final reasoning belongs only to a final assessment, so an initial one stores
                // null here and clears any earlier value.
                existingAssessment.FinalReasoning = request.IsInitialDetermination
                    ? null
                    : request.FinalReasoning;
                // Every factor flag and note is overwritten from the request, so a field the
                // client leaves out replaces the stored value with whatever the request carries.
                existingAssessment.Factor1IncludesPHI = request.Factor1IncludesPHI;
                existingAssessment.Factor1IncludesSensitiveIdentifiers = request
                    .Factor1IncludesSensitiveIdentifiers;
                existingAssessment.Factor1PotentiallyInvolvesMoreThan500 = request
                    .Factor1PotentiallyInvolvesMoreThan500;
                existingAssessment.Factor1WasPHIUnreadableOrUnusable = request
                    .Factor1WasPHIUnreadableOrUnusable;
                existingAssessment.Factor1Notes = request.Factor1Notes;
                existingAssessment.Factor2DisclosedToUnauthorizedPerson =
                    request.Factor2DisclosedToUnauthorizedPerson;
                existingAssessment.Factor2WasPHIAccessedByMaliciousActor = request
                    .Factor2WasPHIAccessedByMaliciousActor;
                existingAssessment.Factor2RecipientIdentityKnown =
                    request.Factor2RecipientIdentityKnown;
                existingAssessment.Factor2RecipientObligatedToProtectPHI = request
                    .Factor2RecipientObligatedToProtectPHI;
                existingAssessment.Factor2Notes = request.Factor2Notes;
                existingAssessment.Factor3EvidencePHIAccessed = request.Factor3EvidencePHIAccessed;
                existingAssessment.Factor3EvidencePHIWasViewedOrUnderstood = request
                    .Factor3EvidencePHIWasViewedOrUnderstood;
                existingAssessment.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated = request
                    .Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated;
                existingAssessment.Factor3EvidencePHIWasUsedInHarmfulManner = request
                    .Factor3EvidencePHIWasUsedInHarmfulManner;
                existingAssessment.Factor3Notes = request.Factor3Notes;
                existingAssessment.Factor4WereSafeguardsInPlace =
                    request.Factor4WereSafeguardsInPlace;
                existingAssessment.Factor4WereMitigationStepsTakenPromptly = request
                    .Factor4WereMitigationStepsTakenPromptly;
                existingAssessment.Factor4RecipientAskedToDeleteOrDestroy = request
                    .Factor4RecipientAskedToDeleteOrDestroy;
                existingAssessment.Factor4RecipientConfirmedCompliance = request
                    .Factor4RecipientConfirmedCompliance;
                existingAssessment.Factor4Notes = request.Factor4Notes;
                if (request.IsInitialDetermination)
                {
                    existingAssessment.IsInitialDetermination = true;
                }
                existingAssessment.UpdatedAt = DateTime.UtcNow;
                // Update marks the entity modified; nothing is written until SaveChangesAsync
                // further down.
                _context.BreachAssessments.Update(existingAssessment);
            }
            else
            {
                // A new row records the submitter as AssessorId and the parent account as owner,
                // matching the incident's own UserId.
                var breachAssessment = new BreachAssessment
                {
                    IncidentId = request.IncidentId,
                    AssessorId = user.Id,
                    Result = request.Result,
                    Justification = request.Justification,
                    DeterminedAt = DateTime.UtcNow,
                    UserId = parentId,
                    CreatedAt = DateTime.UtcNow,
                    MitigationSummary = request.MitigationSummary,
                    FinalReasoning = request.IsInitialDetermination
                        ? null
                        : request.FinalReasoning,
                    Factor1IncludesPHI = request.Factor1IncludesPHI,
                    Factor1IncludesSensitiveIdentifiers = request
                        .Factor1IncludesSensitiveIdentifiers,
                    Factor1PotentiallyInvolvesMoreThan500 = request
                        .Factor1PotentiallyInvolvesMoreThan500,
                    Factor1WasPHIUnreadableOrUnusable = request
                        .Factor1WasPHIUnreadableOrUnusable,
                    Factor1Notes = request.Factor1Notes,
                    Factor2DisclosedToUnauthorizedPerson =
                        request.Factor2DisclosedToUnauthorizedPerson,
                    Factor2WasPHIAccessedByMaliciousActor = request
                        .Factor2WasPHIAccessedByMaliciousActor,
                    Factor2RecipientIdentityKnown =
                        request.Factor2RecipientIdentityKnown,
                    Factor2RecipientObligatedToProtectPHI = request
                        .Factor2RecipientObligatedToProtectPHI,
                    Factor2Notes = request.Factor2Notes,
                    Factor3EvidencePHIAccessed = request.Factor3EvidencePHIAccessed,
                    Factor3EvidencePHIWasViewedOrUnderstood = request
                        .Factor3EvidencePHIWasViewedOrUnderstood,
                    Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated = request
                        .Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated,
                    Factor3EvidencePHIWasUsedInHarmfulManner = request
                        .Factor3EvidencePHIWasUsedInHarmfulManner,
                    Factor3Notes = request.Factor3Notes,
                    Factor4WereSafeguardsInPlace = request.Factor4WereSafeguardsInPlace,
                    Factor4WereMitigationStepsTakenPromptly = request
                        .Factor4WereMitigationStepsTakenPromptly,
                    Factor4RecipientAskedToDeleteOrDestroy = request
                        .Factor4RecipientAskedToDeleteOrDestroy,
                    Factor4RecipientConfirmedCompliance = request
                        .Factor4RecipientConfirmedCompliance,
                    Factor4Notes = request.Factor4Notes,
                    IsInitialDetermination = request.IsInitialDetermination
                };

                _context.BreachAssessments.Add(breachAssessment);
            }

            // A compliance officer's final confirmed breach sets the final determination and
            // overwrites the discovery date and size class. Missing values keep whatever is stored.
            if (request.Result == BreachAssessmentResultEnum.Breach
                && !request.IsInitialDetermination
                && isCurrentComplianceOfficer)
            {
                incident.FinalDeterminationResult = request.Result;
                // FinalReasoning becomes the incident's final narrative even when the request
                // leaves it null.
                incident.FinalDeterminationNarrative = request.FinalReasoning;
                incident.FinalDeterminationDate = DateTime.UtcNow;
                incident.FinalDeterminerId = user.Id;

                if (request.DiscoveryDate.HasValue)
                {
                    incident.DiscoveryDate = request.DiscoveryDate.Value;
                }

                if (request.BreachSizeClassification.HasValue)
                {
                    incident.BreachSizeClassification = request.BreachSizeClassification.Value;
                }
            }

            // An initial determination always fills the incident's initial fields, whatever the
            // result value, and then tries to move the incident to PendingComplianceReview.
            if (request.IsInitialDetermination)
            {
                incident.InitialDeterminationResult = request.Result;
                incident.InitialDeterminationNarrative = request.DeterminationNarrative;
                incident.InitialDeterminationDate = DateTime.UtcNow;

                // Captured before the status changes, so the audit entry records the real starting
                // status.
                var initialDeterminationPreviousStatus = incident.Status;

                // If ValidateTransition throws InvalidStatusTransitionException, the status
                // change, audit entry and notifications are all skipped. The assessment and
                // initial determination fields are still saved. Any other exception reaches the
                // outer catch.
                try
                {
                    _statusTransitionService.ValidateTransition(
                        incident.Status,
                        IncidentStatusEnum.PendingComplianceReview);

                    incident.Status = IncidentStatusEnum.PendingComplianceReview;
                    incident.UpdatedAt = DateTime.UtcNow;

                    await _auditLogService.LogStatusUpdatedAsync(
                        incident.Id,
                        user.Id,
                        initialDeterminationPreviousStatus,
                        IncidentStatusEnum.PendingComplianceReview);

                    await NotifyReporterStatusChangedAsync(
                        incident,
                        "Pending Compliance Review",
                        $"Your reported incident {incident.IncidentNumber} is now pending compliance review.",
                        "IncidentStatusPendingComplianceReview");
                    // This call catches and logs its own exceptions, so an officer notification
                    // failure cannot abort the submission.
                    await NotifyComplianceOfficersOfPendingReviewAsync(incident);
                }
                catch (InvalidStatusTransitionException)
                {
                }
            }
            else
            {
                // A final assessment moves the status only for Breach or NotABreach. Any other
                // result leaves the status alone but is still saved and audited.
                if (request.Result == BreachAssessmentResultEnum.Breach)
                {
                    var previousStatusForBreach = incident.Status;
                    try
                    {
                        // Same sequence as the initial path: validate, set the status, audit, then
                        // notify the reporter. A rejected transition leaves the status unchanged.
                        _statusTransitionService.ValidateTransition(
                            incident.Status,
                            IncidentStatusEnum.Breach);

                        incident.Status = IncidentStatusEnum.Breach;
                        incident.UpdatedAt = DateTime.UtcNow;

                        await _auditLogService.LogStatusUpdatedAsync(
                            incident.Id,
                            user.Id,
                            previousStatusForBreach,
                            IncidentStatusEnum.Breach);

                        await NotifyReporterStatusChangedAsync(
                            incident,
                            "Breach (Assessment)",
                            $"Your reported incident {incident.IncidentNumber} has an assessment result of Breach.",
                            "IncidentStatusBreachAssessment");
                    }
                    catch (InvalidStatusTransitionException)
                    {
                    }
                }
                else if (request.Result == BreachAssessmentResultEnum.NotABreach)
                {
                    // Mirrors the Breach branch with NotABreach as the target status.
                    var previousStatusForNotBreach = incident.Status;
                    try
                    {
                        _statusTransitionService.ValidateTransition(
                            incident.Status,
                            IncidentStatusEnum.NotABreach);

                        incident.Status = IncidentStatusEnum.NotABreach;
                        incident.UpdatedAt = DateTime.UtcNow;

                        await _auditLogService.LogStatusUpdatedAsync(
                            incident.Id,
                            user.Id,
                            previousStatusForNotBreach,
                            IncidentStatusEnum.NotABreach);

                        await NotifyReporterStatusChangedAsync(
                            incident,
                            "Not a Breach (Assessment)",
                            $"Your reported incident {incident.IncidentNumber} has an assessment result of Not a Breach.",
                            "IncidentStatusNotABreachAssessment");
                    }
                    catch (InvalidStatusTransitionException)
                    {
                    }
                }
            }

            
            // Send notification only when:
            // - The determination is an initial determination, or
            // - The assessment result is Breach Confirmed, or
            // - The assessment result is Not a Breach.
            if (incident.UserId != Guid.Empty &&
                (request.IsInitialDetermination ||
                 request.Result == BreachAssessmentResultEnum.Breach ||
                 request.Result == BreachAssessmentResultEnum.NotABreach))
            {
                // The owning account receives one notification. incident.UserId equals parentId
                // here because the incident was loaded with that filter.
                string title;
                string message;

                if (request.IsInitialDetermination)
                {
                    // The result enum is interpolated by its name; for example, a Breach result
                    // yields "has been submitted: Breach."
                    title = $"Initial determination completed";
                    message =
                        $"Initial determination for incident {incident.IncidentNumber} has been submitted: {request.Result}.";
                }
                else
                {
                    // In this branch the outer condition leaves only Breach or NotABreach, so any
                    // non-Breach result here is NotABreach.
                    if (request.Result != BreachAssessmentResultEnum.Breach)
                    {
                        message = $"Incident {incident.IncidentNumber} has been assessed as Not a Breach.";
                        title = $"Not a breach assessment submitted";
                    }
                    else
                    {
                        message = $"Incident {incident.IncidentNumber} has been assessed as Breach.";
                        title = $"Breach assessment submitted";
                    }
                }

                // A failed notification is logged and the submission carries on to the save.
                try
                {
                    await _systemNotificationService.CreateNotificationAsync(
                        new CreateSystemNotificationRequest
                        {
                            UserId = incident.UserId,
                            NotificationType = SystemNotificationTypeEnum.ComplianceIncidentActionRequired,
                            Module = NotificationModuleEnum.IncidentManagement,
                            Audience = NotificationAudienceEnum.User,
                            Title = title,
                            Description = message,
                            Priority = NotificationPriorityEnum.High,
                            TriggeringEvent = "BreachAssessmentSubmitted",
                            AssociatedItemType = "Incident Review",
                            AssociatedItemId = incident.Id,
                            AssociatedItemTitle = incident.IncidentNumber ?? incident.Title,
                            Labels = new List<string> { "Incident", "Breach Assessment" }
                        });
                }
                catch (Exception exception)
                {
                    _logger.LogError(
                        exception,
                        "Error sending admin notification for breach assessment on incident {IncidentId}",
                        incident.Id);
                }
            }

            // One save persists the assessment insert or update together with every incident field
            // and status change made above.
            await _context.SaveChangesAsync();
            
            // The assessment audit entries are written only after the save succeeds, so a failed
            // save records neither of them.
            if (request.IsInitialDetermination)
            {
                await _auditLogService.LogInitialDeterminationSubmittedAsync(
                    incident.Id,
                    user.Id,
                    request.Result,
                    request.DeterminationNarrative);
            }
            else
            {
                await _auditLogService.LogAssessmentCompletedAsync(
                    incident.Id,
                    user.Id,
                    request.Result,
                    request.Justification);
            }

            // Deadlines are handled only for a final Breach and only after the save, so the
            // queries below see the assessment just written.
            if (!request.IsInitialDetermination &&
                request.Result == BreachAssessmentResultEnum.Breach)
            {
                // Active (non-deleted) deadlines for this incident.
                var existingDeadlines = await _context.IncidentDeadlines
                    .Where(d => d.IncidentId == request.IncidentId && !d.IsDeleted)
                    .ToListAsync();

                // No ordering is applied, so when both an initial and a final assessment exist
                // either may come back. The row just saved normally carries today's DeterminedAt,
                // so the different-day flag usually turns true only through another row, such as
                // an initial determination made on an earlier day.
                var currentAssessment = await _context.BreachAssessments
                    .FirstOrDefaultAsync(ba => ba.IncidentId == request.IncidentId && !ba.IsDeleted);

                // Recalculate existing deadlines when the result changed from a previous
                // assessment, or when the stored assessment was determined on another day.
                var determinedOnDifferentDayThanDiscovery = currentAssessment is not null &&
                    currentAssessment.DeterminedAt.Date != DateTime.UtcNow.Date;

                // && binds tighter than ||, so the test reads: deadlines exist and either the
                // result changed from a stored value or the different-day flag is set. For
                // example, a final assessment changed from NotABreach to Breach with three active
                // deadlines recalculates them, while a first final Breach with none falls to
                // creation below.
                if (existingDeadlines.Count != 0 &&
                    (previousResult.HasValue && previousResult.Value != request.Result
                    || determinedOnDifferentDayThanDiscovery))
                {
                    await _deadlineService.RecalculateDeadlinesAsync(
                        request.IncidentId,
                        DateTime.UtcNow,
                        parentId,
                        request.AffectedIndividualCount);
                }
                else if (existingDeadlines.Count is 0)
                {
                    // The current UTC time is passed here, not incident.DiscoveryDate.
                    await _deadlineService.CreateDeadlinesAsync(
                        incident.Id,
                        DateTime.UtcNow,
                        parentId,
                        affectedIndividualCount: request.AffectedIndividualCount);

                }
                else if (request.AffectedIndividualCount is not null)
                {
                    // Deadlines exist and nothing above triggered, so they are recalculated only
                    // when the requested affected count differs from the one on the
                    // IndividualNotification deadline. For example, stored 400 and requested 650
                    // recalculates. A null count or a missing IndividualNotification deadline
                    // leaves them untouched.
                    var existingDeadline = existingDeadlines.FirstOrDefault(
                        d => d.DeadlineType is DeadlineTypeEnum.IndividualNotification);

                    if (existingDeadline is not null &&
                        existingDeadline.AffectedIndividualCount !=
                        request.AffectedIndividualCount.Value)
                    {
                        await _deadlineService.RecalculateDeadlinesAsync(
                            request.IncidentId,
                            DateTime.UtcNow,
                            parentId,
                            request.AffectedIndividualCount);
                    }
                }
            }

            // An officer's final Not a Breach closes the incident immediately; every other path is
            // handed to CloseIncidentIfAllDateNotificaitonCompleted.
            if (isComplianceOfficerCompletingDirectly &&
                request.Result == BreachAssessmentResultEnum.NotABreach)
            {
                await CloseIncidentAsync(
                    request.IncidentId,
                    "Incident closed directly by compliance officer after not a breach assessment.");
            }
            else
            {
                await CloseIncidentIfAllDateNotificaitonCompleted(request.IncidentId);
            }
            // The dashboard is signalled on every successful path, including ones where the status
            // did not change.
            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

            return ApiResult.ResponseSuccess("Breach assessment submitted successfully.");
        }
        catch (Exception exception)
        {
            // For wrapped failures, such as a DbUpdateException from SaveChangesAsync, the caller
            // receives the inner exception's message rather than the wrapper's.
            _logger.LogError(exception, "Error in IncidentService: {Message}", exception.Message);
            return ApiResult.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
        }
    }

    /// <summary>
    /// Sends an in-app notification and an email to every active compliance officer when an
    /// incident has an initial determination and is pending compliance review.
    /// </summary>
    private async Task NotifyComplianceOfficersOfPendingReviewAsync(Incident incident)
    {
        try
        {
            // The current user and parent account are resolved again from the session rather than
            // taken from the caller.
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            // parentId filters both the officer's user and the role. A user qualifies as a child
            // of the parent, as a user with no parent at all, or as the parent itself. The role
            // must belong to the parent and be named exactly "Compliance Officer", and only Active
            // users are included.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // Active users of the parent organisation holding its Compliance Officer role.
            var complianceOfficers = await _context.ComplianceOfficers
                .Include(co => co.User)
                .Include(co => co.ComplianceRole)
                .Where(co =>
                    (co.User.ParentId == parentId ||
                     co.User.Parent == null ||
                     co.User.Id == parentId) &&
                    co.ComplianceRole.UserId == parentId &&
                    co.ComplianceRole.Name == "Compliance Officer" &&
                    co.User.Status == UserStatus.Active)
                .ToListAsync();

            // FrontEnd:LocalURL is used in Development and FrontEnd:URL elsewhere. A missing key
            // yields null, and String.Replace with a null value removes the placeholder text.
            string frontendUrl1 = _configuration["FrontEnd:URL"];
            string frontendUrlLocal1 = _configuration["FrontEnd:LocalURL"];
            var frontendUrl = _env.IsDevelopment() ? frontendUrlLocal1 : frontendUrl1;

            // The template is loaded once and shared across officers. Only {frontendUrl} is filled
            // here, since {UserName} differs per officer; a single Replace already substitutes
            // every occurrence.
            var emailBody = await _templateLoader.LoadAsync("Compliance", "IncidentStatusChanged.html");
            while (emailBody.Contains("{frontendUrl}"))
            {
                emailBody = emailBody.Replace("{frontendUrl}", frontendUrl);
            }

            // With no matching officers nothing is sent and nothing is logged.
            if (complianceOfficers is not null && complianceOfficers.Any())
            {
                foreach (var complianceOfficerAssignment in complianceOfficers)
                {
                    // User was included in the query, so a null here means the assignment has no
                    // linked user row.
                    if (complianceOfficerAssignment.User is null)
                        continue;
                    
                    // The placeholder is filled per officer on a copy of the shared body; officers
                    // with no first or last name get an empty string after Trim.
                    var officerEmailBody = emailBody.Replace("{UserName}", ($"{complianceOfficerAssignment.User?.FirstName} {complianceOfficerAssignment.User?.LastName}").Trim());
                    // Each request carries both the in-app fields and the email subject and body.
                    // Because the whole loop sits inside one try, an exception for one officer
                    // stops the remaining officers from being notified.
                    await _systemNotificationService.CreateNotificationAsync(
                        new CreateSystemNotificationRequest
                        {
                            UserId = complianceOfficerAssignment.User!.Id,
                            NotificationType = SystemNotificationTypeEnum.ComplianceIncidentActionRequired,
                            Module = NotificationModuleEnum.IncidentManagement,
                            Audience = NotificationAudienceEnum.User,
                            Title = "Incident Pending Compliance Review",
                            Description =
                                $"Incident {incident.IncidentNumber} has an initial determination and is pending your review.",
                            Priority = NotificationPriorityEnum.High,
                            TriggeringEvent = "IncidentPendingComplianceReview",
                            AssociatedItemType = "Incident Review",
                            AssociatedItemId = incident.Id,
                            AssociatedItemTitle = incident.IncidentNumber ?? incident.Title,
                            Labels = new List<string> { "Incident", "Compliance Review" },
                            EmailSubject =$"Incident {incident.IncidentNumber} Pending Compliance Review",
                            EmailBody =officerEmailBody
                        });
                }
            }
        }
        catch (Exception exception)
        {
            // The failure is logged and swallowed, so the caller's status change, save and later
            // steps still go ahead.
            _logger.LogError(
                exception,
                "Error notifying compliance officers of pending review for incident {IncidentId}: {Message}",
                incident.Id,
                exception.Message);
        }
    }

    #endregion
}
