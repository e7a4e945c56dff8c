/*
 * Adds two policy-assignment operations to the partial service: one stamps a batch of users' rows
 * for a policy as reviewed, the other returns one page of a policy's rows filtered by reviewed or
 * pending status. Both first require an active user session from GetActiveUserAsync. Both share
 * the context, mapper and logger fields, and turn any exception into a logged server error.
 */
using AutoMapper;
using FluentValidation.Results;
using Google.Apis.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using elralin.Shared.Responses;

namespace elralin.Application.Services.ComplianceServices;

public partial class PolicyService : IPolicyService, IAppService
{
    public async Task<ApiResult> GetPolicyUsersAsync(UpdatePolicyUserRequest request)
    {
        try
        {
            // Validation must run before IsValid is read, since IsValid and ValidationResult
            // reflect the result of this call.
            await request.ValidateAsync();
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var currentUser = await GetActiveUserAsync();
            if (currentUser == null)
                return ApiResult.ResponseUnauthorized("No active user session.");

            // Only rows matching both the policy and a listed user are loaded; listed users with
            // no row are skipped silently, and a user listed twice still matches one row.
            var entityList = await _context.PolicyUsers.Where(p => p.PolicyId == request.PolicyId && request.UserIdList.Contains(p.UserId)).ToListAsync();
            if (entityList == null)
            {
                return ApiResult.ResponseNotFound("Policy user not found.");
            }

            foreach (var item in entityList)
            {
                // Every matched row gets the same ReviewedAt value from the request, whatever each
                // row held before.
                item.ReviewedAt = request.ReviewedAt;
                item.Status = Shared.Enums.ComplianceManagement.PolicyStatus.Reviewed;
            }

            _context.PolicyUsers.UpdateRange(entityList);
            var updatedPolicy = await _context.SaveChangesAsync();
            // When no rows matched, nothing is marked for update, so the saved count is 0 and the
            // caller gets NotModified rather than success.
            if (updatedPolicy == 0)
            {
                return ApiResult.ResponseNotModified("Policy user not update.");
            }

            return ApiResult.ResponseSuccess("Policy user updated. successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            // The inner exception's message is preferred, so a database error wrapped by Entity
            // Framework reaches the caller instead of the generic outer text.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<PagedResult<PolicyUserProgressResponse>>> GetPolicyUsersProgress(GetUserPolicyProgressRequest request)
    {
        try
        {
            var currentUser = await GetActiveUserAsync();
            if (currentUser == null)
                return ApiResult.ResponseUnauthorized("No active user session.");

            if (request.PolicyId == Guid.Empty)
            {
                // Built by hand in the same ValidationFailure form that validators produce, so
                // callers get the same error list shape as from GetPolicyUsersAsync.
                var failure = new ValidationFailure("PolicyId", "PolicyId is required")
                {
                    AttemptedValue = request.PolicyId,
                    ErrorCode = "NotEmptyValidator"
                };
                return ApiResult.ResponseBadRequest(new ErrorList(new List<ValidationFailure>(1) { failure }));
            }

            // User is loaded with each row so the mapper has the user data when building
            // responses.
            var query = _context.PolicyUsers
                .Include(x => x.User)
                .Where(x => x.PolicyId == request.PolicyId).AsQueryable();

            // Filter on the Attested flag
            query = request.Attested
                ? query.Where(x => x.Status == PolicyStatus.Reviewed)
                : query.Where(x => x.Status == PolicyStatus.PendingReview);

            // Paging runs on the filtered query, so TotalCount counts only rows in the chosen
            // status.
            var pagedList = await query.ToPagedResultAsync(request.PageNumber, request.PageSize);
            // An empty page is reported as NotFound, including a page number past the last page.
            if (!pagedList.Items.Any())
            {
                return ApiResult.ResponseNotFound("No records found!");
            }

            // Only the items are mapped; the counts and page values are copied unchanged from the
            // entity page.
            var result = new PagedResult<PolicyUserProgressResponse>(
                _mapper.Map<List<PolicyUserProgressResponse>>(pagedList.Items),
                pagedList.TotalCount,
                pagedList.PageNumber,
                pagedList.PageSize
            );

            return ApiResult.ResponseSuccess(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
