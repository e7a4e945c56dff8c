/*
 * Resends the invitation email for a vendor compliance assessment on behalf of the signed-in user.
 * The method confirms the caller exists, resolves their parent id and loads the non-deleted vendor
 * assessment. It then checks that the parent id matches the assessment's owner and that the
 * assessment holds a recipient email and access token. Only then does it republish the assignment
 * notification and signal a dashboard refresh; every failed check returns its own ApiResult.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;

namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        public async Task<ApiResult> ResendRiskAssessmentAsync(Guid assessmentInstanceId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // The session's user id must also match a stored user row, otherwise the call is
                // rejected as unauthorized.
                var user = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The ownership check below compares the assessment's UserId with this parent id,
                // not with the caller's own id.
                var clientId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Get the assessment
                var assessmentInstance = await _context.ComplianceAssessmentInstances
                    .Where(a => a.Id == assessmentInstanceId 
                        && a.AssessmentType == ComplianceAssessmentType.Vendor 
                        && !a.IsDeleted)
                    .FirstOrDefaultAsync();

                if (assessmentInstance == null)
                {
                    return ApiResult.ResponseNotFound("Assessment not found or has been deleted.");
                }

                // Verify ownership
                if (assessmentInstance.UserId != clientId)
                {
                    return ApiResult.ResponseUnauthorized("You do not have permission to resend this assessment.");
                }

                // Check the assessment has a recipient and an access token
                if (string.IsNullOrWhiteSpace(assessmentInstance.RecipientEmail) || string.IsNullOrWhiteSpace(assessmentInstance.AccessToken))
                {
                    return ApiResult.ResponseBadRequest("Cannot resend assessment. Assessment was not properly sent or token is missing.");
                }

                // Resend the email
                await _mediator.Publish(new VendorAssessmentAssigned(assessmentInstance, assessmentInstance.RecipientEmail));
                // Runs only after Publish completes without throwing, so a failed send skips the
                // dashboard update.
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

                return ApiResult.ResponseSuccess($"Risk assessment email has been resent successfully to {assessmentInstance.RecipientEmail}!");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // Returns the inner exception's message when there is one, else the outer message.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
