/*
 * Updates and soft-deletes attestation tracking records through the shared EF Core context, as
 * part of the policy service. Both methods first resolve the signed-in user against the Users
 * table. They then load the record by id, skipping rows already flagged as deleted, change it and
 * save. Checks that fail return early before anything is written. Any exception is logged and
 * returned as a server error.
 */
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace elralin.Application.Services.ComplianceServices
{
    public partial class PolicyService : IPolicyService, IAppService
    {
        /// <summary>
        /// The checks run in a fixed order: request rules, session user, the tracking record, the
        /// target policy, then the target user. Only after every check passes are fields changed
        /// and saved.
        /// </summary>
        public async Task<ApiResult> UpdateAttestationTrackingAsync(Guid id, UpdateAttestationTrackingRequest request)
        {
            try
            {
                // ✅ Validate Request
                await request.ValidateAsync();
                // IsValid is only meaningful after the awaited ValidateAsync call has filled in
                // ValidationResult.
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                // A session whose user id no longer exists in Users is treated as unauthorized
                // rather than as an error.
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // ✅ Check if Attestation Tracking record exists
                var attestationTracking = await _context.AttestationTrackings
                    .Include(at => at.Policy)
                    .FirstOrDefaultAsync(at => at.Id == id && !at.IsDeleted);
                // Because of the IsDeleted filter, a soft-deleted record gives the same not-found
                // result as an unknown id.
                if (attestationTracking == null)
                {
                    return ApiResult.ResponseNotFound("No attestation tracking found on the server!");
                }

                // ✅ Validate Policy exists
                var policyExists = await _context.Policies.FirstOrDefaultAsync(p => p.Id == request.PolicyId);
                // The request may move the record to a different policy. A missing policy or user
                // is reported as a conflict, not as not-found, which keeps it apart from a missing
                // tracking record.
                if (policyExists == null)
                {
                    return ApiResult.ResponseConflict($"No policy found against the provided policy id '{request.PolicyId}'");
                }

                // ✅ Validate User exists
                var userExists = await _context.Users.FirstOrDefaultAsync(u => u.Id == request.UserId);
                if (userExists == null)
                {
                    return ApiResult.ResponseConflict($"No user found against the provided user id '{request.UserId}'");
                }

                // ✅ Update Tracking Details

                attestationTracking.PolicyId = request.PolicyId;
                // PolicyId, UserId and AttestedAt are overwritten outright from the request, not
                // merged with the stored values.
                attestationTracking.UserId = request.UserId;
                attestationTracking.AttestedAt = request.AttestedAt;
                attestationTracking.UpdatedAt = _dateTimeService.Now;

                // Update marks the whole entity as modified, so SaveChangesAsync writes every
                // mapped column, not only the ones changed above.
                _context.AttestationTrackings.Update(attestationTracking);
                var result = await _context.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Attestation tracking updated successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                // When the exception wraps another one, for example a database error inside an EF
                // Core update exception, the inner message is returned, since it usually carries
                // the underlying cause.
                return ApiResult.ResponseServerError((ex.InnerException?.Message ?? ex.Message));
            }
        }
        /// <summary>
        /// Takes no request body, so there is no validation step, only the session and existence
        /// checks.
        /// </summary>
        public async Task<ApiResult> DeleteAttestationTrackingAsync(Guid id)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // ✅ Check if Attestation Tracking record exists
                var attestationTracking = await _context.AttestationTrackings
                    .Include(at => at.Policy)
                    .FirstOrDefaultAsync(at => at.Id == id && !at.IsDeleted);
                if (attestationTracking == null)
                {
                    return ApiResult.ResponseNotFound("No attestation tracking found on the server!");
                }

                // ✅ Soft Delete (Mark as Deleted)
                attestationTracking.IsDeleted = true;
                attestationTracking.UpdatedAt = _dateTimeService.Now;

                // No Update call is needed here, because the entity loaded by the query is already
                // tracked and its changed properties are detected on save.
                await _context.SaveChangesAsync();
                return ApiResult.ResponseSuccess("Attestation tracking deleted successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError((ex.InnerException?.Message ?? ex.Message));
            }
        }
    }
}
