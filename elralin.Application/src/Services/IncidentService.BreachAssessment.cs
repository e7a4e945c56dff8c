/*
 * Returns one incident's breach assessment as a response with four factor blocks, limited to
 * records owned by the caller's parent user. The lookups run in a fixed order: first the current
 * user, then the parent id, then the incident, then the assessment. A failed user or incident
 * lookup returns early with an unauthorized or not-found result. With no assessment row, a
 * placeholder is built from the incident's investigator; with a row whose answers are all
 * untouched, the factor answers are sent as null. Any exception is logged and returned as a
 * server-error result.
 */
using MediatR;
using System.Linq.Expressions;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Data.Context;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.User;
using elralin.Shared.Result;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using elralin.Application.Interfaces;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace elralin.Application.Services
{
	/// <summary>
	/// Service for managing incident service-related operations.
	/// </summary>
	public partial class IncidentService : IIncidentService, IAppService
	{
    /// <summary>
    /// Only reads data and saves nothing. A success result does not prove a stored assessment
    /// exists, because the no-row case also returns success with placeholder values.
    /// </summary>
    public async Task<ApiResult<BreachAssessmentResponse>> GetBreachAssessmentAsync(Guid incidentId)
    {
        try
        {
            // The session's user id is checked against the Users table, so a session whose user
            // row no longer exists gets unauthorized before any incident data is read.
            var userInfo = _currentUser.GetCurrentUser();
            var validateUser = await _context.Users
                .Where(query => query.Id == userInfo.Id)
                .FirstOrDefaultAsync();

            if (validateUser is null)
            {
                return ApiResult.ResponseUnauthorized(
                    "There is no active user session found. Please log in to continue."
                );
            }

            // The assessment lookup is filtered by the parent user id, which scopes it to the
            // caller's organisation. The incident lookup below uses the same filter, so an incident
            // from another organisation is not found.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // The investigator is loaded eagerly because only the placeholder branch uses it to
            // fill the assessor name. Soft-deleted incidents and incidents of other parents both
            // give the same not-found result, so the two cases look alike to the caller.
            var incident = await _context.Incidents
                .Include(i => i.InvestigatorUser)
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.UserId == parentId);

            if (incident is null)
            {
                return ApiResult.ResponseNotFound("Incident not found.");
            }

            // Get the breach assessment
            var assessment = await _context.BreachAssessments
                .Include(b => b.Assessor)
                .Where(b => b.IncidentId == incidentId && !b.IsDeleted && b.UserId == parentId)
                .FirstOrDefaultAsync();

            // The placeholder's Id is a fresh GUID on every call, so it matches no stored row and
            // changes between requests. DeterminedAt is the current UTC time. Justification, notes
            // and all factor answers keep their defaults. AssessorId falls back to the incident's
            // investigator id, even when that user was not loaded.
            if (assessment is null)
            {
                // Return empty response for incidents without assessment
                return ApiResult.ResponseSuccess<BreachAssessmentResponse>(
                    new BreachAssessmentResponse
                    {
                        Id = Guid.NewGuid(),
                        IncidentId = incidentId,
                        AssessorName = incident.InvestigatorUser != null
                            ? $"{incident.InvestigatorUser.FirstName} {incident.InvestigatorUser.LastName}".Trim()
                            : "Unknown",
                        AssessorId = incident.InvestigatorUserId,
                        Result = BreachAssessmentResultEnum.Pending,
                        ResultDisplayName = "Pending",
                        DeterminedAt = DateTime.UtcNow,
                        // Initialize all 4 factors with empty data
                        Factors = new List<FactorResponseBase>
                        {
                            new Factor1Response { FactorNumber = 1, FactorName = "Nature and Extent of PHI" },
                            new Factor2Response { FactorNumber = 2, FactorName = "Unauthorized Person/Entity" },
                            new Factor3Response { FactorNumber = 3, FactorName = "Acquisition or Access" },
                            new Factor4Response { FactorNumber = 4, FactorName = "Extent of Risk Mitigation" }
                        }
                    }
                );
            }

            // Check if assessment has any meaningful data (all answers are Unknown and no justification)
            // If so, treat it as an empty assessment
            bool isEmptyAssessment = assessment.Result == BreachAssessmentResultEnum.Pending
                && string.IsNullOrWhiteSpace(assessment.Justification)
                && assessment.Factor1IncludesPHI == FactorAnswerEnum.Unsure
                && assessment.Factor1IncludesSensitiveIdentifiers == FactorAnswerEnum.Unsure
                && assessment.Factor1PotentiallyInvolvesMoreThan500 == FactorAnswerEnum.Unsure
                && assessment.Factor1WasPHIUnreadableOrUnusable == FactorAnswerEnum.Unsure
                && assessment.Factor2DisclosedToUnauthorizedPerson == FactorAnswerEnum.Unsure
                && assessment.Factor2WasPHIAccessedByMaliciousActor == FactorAnswerEnum.Unsure
                && assessment.Factor2RecipientIdentityKnown == FactorAnswerEnum.Unsure
                && assessment.Factor2RecipientObligatedToProtectPHI == FactorAnswerEnum.Unsure
                && assessment.Factor3EvidencePHIAccessed == FactorAnswerEnum.Unsure
                && assessment.Factor3EvidencePHIWasViewedOrUnderstood == FactorAnswerEnum.Unsure
                && assessment.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated == FactorAnswerEnum.Unsure
                && assessment.Factor3EvidencePHIWasUsedInHarmfulManner == FactorAnswerEnum.Unsure
                && assessment.Factor4WereSafeguardsInPlace == FactorAnswerEnum.Unsure
                && assessment.Factor4WereMitigationStepsTakenPromptly == FactorAnswerEnum.Unsure
                && assessment.Factor4RecipientAskedToDeleteOrDestroy == FactorAnswerEnum.Unsure
                && assessment.Factor4RecipientConfirmedCompliance == FactorAnswerEnum.Unsure;

            // ResultDisplayName is the enum member's name, so a stored Pending result yields
            // "Pending", the same text the placeholder sets by hand. The assessor name trims the
            // joined first and last names, so a missing last name leaves no trailing space.
            var response = new BreachAssessmentResponse
            {
                Id = assessment.Id,
                IncidentId = assessment.IncidentId,
                AssessorName = assessment.Assessor != null
                    ? $"{assessment.Assessor.FirstName} {assessment.Assessor.LastName}".Trim()
                    : "Unknown",
                AssessorId = assessment.AssessorId,
                Result = assessment.Result,
                ResultDisplayName = assessment.Result.ToString(),
                DeterminedAt = assessment.DeterminedAt,
                Justification = assessment.Justification,
                MitigationSummary = assessment.MitigationSummary,
                FinalReasoning = assessment.FinalReasoning,
                IsInitialDetermination = assessment.IsInitialDetermination,
                IsFinalDetermination = assessment.IsFinalDetermination,
            };

            // The factor numbers and names here repeat the placeholder's list above. The two lists
            // must be changed together, or clients would see different labels depending on whether
            // a row exists.
            var factors = new List<FactorResponseBase>();

            // The isEmptyAssessment check needs three things: a Pending result, a blank or
            // whitespace Justification, and all sixteen answers equal to Unsure. For example, a
            // row with Justification "  " and every answer Unsure sends null for all sixteen
            // answers. If just one answer holds any other value, all sixteen are sent as stored,
            // including those still Unsure. Notes, MitigationSummary and FinalReasoning play no
            // part in the check and are always copied.
            factors.Add(new Factor1Response
            {
                FactorNumber = 1,
                FactorName = "Nature and Extent of PHI",
                IncludesPHI = isEmptyAssessment ? null : assessment.Factor1IncludesPHI,
                IncludesSensitiveIdentifiers = isEmptyAssessment ? null : assessment.Factor1IncludesSensitiveIdentifiers,
                PotentiallyInvolvesMoreThan500 = isEmptyAssessment ? null : assessment.Factor1PotentiallyInvolvesMoreThan500,
                WasPHIUnreadableOrUnusable = isEmptyAssessment ? null : assessment.Factor1WasPHIUnreadableOrUnusable,
                Notes = assessment.Factor1Notes
            });

            factors.Add(new Factor2Response
            {
                FactorNumber = 2,
                FactorName = "Unauthorized Person/Entity",
                DisclosedToUnauthorizedPerson = isEmptyAssessment ? null : assessment.Factor2DisclosedToUnauthorizedPerson,
                WasPHIAccessedByMaliciousActor = isEmptyAssessment ? null : assessment.Factor2WasPHIAccessedByMaliciousActor,
                RecipientIdentityKnown = isEmptyAssessment ? null : assessment.Factor2RecipientIdentityKnown,
                RecipientObligatedToProtectPHI = isEmptyAssessment ? null : assessment.Factor2RecipientObligatedToProtectPHI,
                Notes = assessment.Factor2Notes
            });

            factors.Add(new Factor3Response
            {
                FactorNumber = 3,
                FactorName = "Acquisition or Access",
                EvidencePHIAccessed = isEmptyAssessment ? null : assessment.Factor3EvidencePHIAccessed,
                EvidencePHIWasViewedOrUnderstood = isEmptyAssessment ? null : assessment.Factor3EvidencePHIWasViewedOrUnderstood,
                EvidencePHIWasCopiedDownloadedOrExfiltrated = isEmptyAssessment ? null : assessment.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated,
                EvidencePHIWasUsedInHarmfulManner = isEmptyAssessment ? null : assessment.Factor3EvidencePHIWasUsedInHarmfulManner,
                Notes = assessment.Factor3Notes
            });

            factors.Add(new Factor4Response
            {
                FactorNumber = 4,
                FactorName = "Extent of Risk Mitigation",
                WereSafeguardsInPlace = isEmptyAssessment ? null : assessment.Factor4WereSafeguardsInPlace,
                WereMitigationStepsTakenPromptly = isEmptyAssessment ? null : assessment.Factor4WereMitigationStepsTakenPromptly,
                RecipientAskedToDeleteOrDestroy = isEmptyAssessment ? null : assessment.Factor4RecipientAskedToDeleteOrDestroy,
                RecipientConfirmedCompliance = isEmptyAssessment ? null : assessment.Factor4RecipientConfirmedCompliance,
                Notes = assessment.Factor4Notes
            });

            // Factors is assigned after the response is built, so the list always holds four
            // entries, in order from factor 1 to factor 4.
            response.Factors = factors;

            return ApiResult.ResponseSuccess<BreachAssessmentResponse>(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
            // The caller receives the inner exception's message when there is one, for example a
            // database error wrapped by Entity Framework, and otherwise the outer message. The
            // full exception goes only to the log.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
  }
}
