/*
 * Returns paged lists for the signed-in user's organisation: policies, and the attestations
 * recorded against one policy. Both methods follow the same path. They resolve the current user
 * from userContextService, build a QueryableRequest whose condition is scoped to that user's
 * OrganisationId, and pass it to the unit of work's paged query. The page is then mapped into
 * response items and wrapped in an ApiResult. Validation problems come back as validation errors,
 * while any other exception is reported to errorService and turned into a 500 failure.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Constants;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace elralin.Application.Services.ComplianceServices
{
    public partial class PolicyService : IPolicyService, IAppService
    {
        /// <summary>
        /// Lists policies for the caller's organisation, narrowed by any location, item status or
        /// module filters the request supplies, one page at a time.
        /// </summary>
        public async Task<ApiResult<PagedResult<PolicyResponse>>> GetPagedPoliciesAsync(GetPoliciesRequest request)
        {
            try
            {
                // A missing user throws ValidationException rather than returning directly, so the
                // catch below turns it into a validation error instead of a logged 500.
                var user = await unitOfWork.User.GetSingleByCondition(x => x.Id == userContextService.UserId)
                ?? throw new ValidationException(MessageConstants.CommonMessages.InvalidUserContext);

                // Each optional filter drops out when its request value is null. For example,
                // LocationId null, ItemStatusId 3 and Module null leave only the organisation and
                // status tests. Module is matched by casting the entity's enum to int against the
                // request's integer.
                var queryableRequest = new QueryableRequest<Policy>
                {
                    PageNumber = request.PageNumber,
                    PageSize = request.PageSize,
                    Includes = new List<string> { },
                    Conditions = new List<System.Linq.Expressions.Expression<Func<Policy, bool>>> {
                                    x => x.OrganisationId == user.OrganisationId &&
                                         (!request.LocationId.HasValue || x.LocationId == request.LocationId.Value) &&
                                         (!request.ItemStatusId.HasValue || x.ItemStatusId == request.ItemStatusId.Value) &&
                                         (!request.Module.HasValue || (int)x.Module == request.Module.Value) }
                };

                // Paging is done by the repository query, so only the requested page of rows comes
                // back along with its total.
                var policies = await unitOfWork.Policy.GetQueryablePagedAsync(
                    queryableRequest
                );


                // Only the items go through the mapper. Page, PageSize and Total are copied
                // unchanged from the repository result so the client sees the query's own paging
                // values.
                var response = new PagedResult<PolicyResponse>
                {
                    Items = mapper.Map<List<PolicyResponse>>(policies.Items),
                    Page = policies.Page,
                    PageSize = policies.PageSize,
                    Total = policies.Total
                };
                return ApiResult<PagedResult<PolicyResponse>>.Success(response);
            }
            catch (ValidationException ex)
            {
                return ApiResult<PagedResult<PolicyResponse>>.ValidationError(ex.Errors);
            }
            catch (Exception ex)
            {

                // Records the exception with the request and the caller's device, operating system
                // and IPv4 address before a generic failure is returned, so the response body
                // carries no exception details.
                await errorService.HandleExceptionAsync(ex, new ErrorContext
                {
                    ExceptionPath = "PolicyService.GetPolicyExportAsync",
                    Params = new
                    {
                        request
                    },
                    DeviceType = userContextService.DeviceId.ToString(),
                    OperatingSystem = userContextService.OperatingSystemId.ToString(),
                    IPV4Address = userContextService.GetIpV4Address(),
                });

                return ApiResult<PagedResult<PolicyResponse>>.Failure("Error in geting paged policy", HttpStatusCodeEnum.InternalServerError);

            }
        }


        /// <summary>
        /// Lists attestations for one policy in the caller's organisation. Unlike the policy list,
        /// PolicyId is a required filter rather than an optional one.
        /// </summary>
        public async Task<ApiResult<PagedResult<AttestationTrackingListResponse>>> GetAttestationTrackingByPolicyIdAsync(GetAttestationTrackingRequest request)
        {
            try
            {
                var userId = userContextService.UserId;
                var user = await unitOfWork.User.GetSingleByCondition(
                  x => x.Id == userId
                  )
                ?? throw new ValidationException(MessageConstants.CommonMessages.InvalidUserContext);


                // Includes names the related Policy and User records to load alongside each
                // attestation. The organisation test keeps a policy id from another organisation
                // from returning that organisation's attestations.
                var queryableRequest = new QueryableRequest<PolicyAttestation>
                {
                    PageNumber = request.PageNumber,
                    PageSize = request.PageSize,
                    Includes = new List<string> { "Policy", "User" },
                    Conditions = new List<System.Linq.Expressions.Expression<Func<PolicyAttestation, bool>>> { x => x.OrganisationId == user.OrganisationId && x.PolicyId == request.PolicyId }
                };

                var attestations = await unitOfWork.PolicyAttestation.GetQueryablePagedAsync(
                    queryableRequest
                );

                var response = new PagedResult<AttestationTrackingListResponse>
                {
                    Items = mapper.Map<List<AttestationTrackingListResponse>>(attestations.Items),
                    Page = attestations.Page,
                    PageSize = attestations.PageSize,
                    Total = attestations.Total
                };

                return ApiResult<PagedResult<AttestationTrackingListResponse>>.Success(response);
            }
            catch (ValidationException ex)
            {
                return ApiResult<PagedResult<AttestationTrackingListResponse>>.ValidationError(ex.Errors);
            }
            catch (Exception ex)
            {

                // Same reporting as the policy list, under this method's own path name, before the
                // 500 failure below.
                await errorService.HandleExceptionAsync(ex, new ErrorContext
                {
                    ExceptionPath = "PolicyService.GetAttestationTrackingByPolicyIdAsync",
                    Params = new
                    {
                        request
                    },
                    DeviceType = userContextService.DeviceId.ToString(),
                    OperatingSystem = userContextService.OperatingSystemId.ToString(),
                    IPV4Address = userContextService.GetIpV4Address(),
                });

                return ApiResult<PagedResult<AttestationTrackingListResponse>>.Failure("Error in geting paged attestation tracking for policy", HttpStatusCodeEnum.InternalServerError);

            }
        }
    }
}
