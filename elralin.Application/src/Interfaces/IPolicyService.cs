/*
 * Contract for compliance policies and their related records. It covers policy CRUD with filtered
 * paging and file download, compliance signatures, attestation tracking, and per-user policy
 * assignments with progress. Each record family has its own create, read, update and delete calls,
 * and the writes return only success or failure.
 */
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces
{
    public interface IPolicyService : IAppService
    {
        /// <summary>
        /// The filtered query is paged; GetAllAsync below returns every policy unpaged.
        /// </summary>
        Task<ApiResult<PagedResult<PolicyResponse>>> GetPoliciesByFilter(GetPoliciesRequest request);
        Task<ApiResult<ICollection<PolicyResponse>>> GetAllAsync();
        Task<ApiResult<PolicyResponse>> GetByIdAsync(Guid id);
        Task<ApiResult> CreateAsync(CreatePolicyRequest request);
        Task<ApiResult> UpdateAsync(UpdatePolicyRequest request);
        Task<ApiResult> DeleteAsync(Guid id);

        /// <summary>
        /// Signature members form a separate CRUD set inside the policy contract; there is no
        /// filtered or paged signature query.
        /// </summary>
        Task<ApiResult<ICollection<ComplianceSignatureResponse>>> GetAllSignaturesAsync();
        Task<ApiResult<ComplianceSignatureResponse>> GetSignatureByIdAsync(Guid id);
        Task<ApiResult> CreateSignatureAsync(CreatePolicySignatureRequest request);
        Task<ApiResult> UpdateSignatureAsync(UpdatePolicySignatureRequest request);
        Task<ApiResult> DeleteSignatureAsync(Guid id);

        /// <summary>
        /// The attestation tracking calls follow, with a paged filter query and an unpaged full
        /// list further down.
        /// </summary>
        Task<ApiResult> CreateAttestationTrackingAsync(CreateAttestationTrackingRequest request);
        Task<ApiResult<AttestationTrackingResponse>> GetAttestationTrackingByIdAsync(Guid id);
        Task<ApiResult<PagedResult<AttestationTrackingResponse>>> GetFilteredAttestationTrackingsAsync(GetAttestationTrackingsRequest request);
        /// <summary>
        /// Unlike the other updates here, this one takes the id as its own argument alongside the
        /// request.
        /// </summary>
        Task<ApiResult> UpdateAttestationTrackingAsync(Guid id, UpdateAttestationTrackingRequest request);
        Task<ApiResult> DeleteAttestationTrackingAsync(Guid id);

        /// <summary>
        /// Unpaged counterpart of GetFilteredAttestationTrackingsAsync.
        /// </summary>
        Task<ApiResult<List<AttestationTrackingResponse>>> GetAttestationTrackingsAsync();
        /// <summary>
        /// Keyed by policy id, this returns a DownloadFileResponse rather than policy data.
        /// </summary>
        Task<ApiResult<DownloadFileResponse>> DownloadPolicyAsync(Guid policyId);

        /// <summary>
        /// The request type is fully qualified and returns a list-shaped attestation response, not
        /// the AttestationTrackingResponse used by the other attestation queries.
        /// </summary>
        Task<ApiResult<PagedResult<AttestationTrackingListResponse>>> GetHippaAttestationTrackingsAsync(elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy.GetHippaAttestationsRequest request);
        /// <summary>
        /// Policy-user members link users to policies. Create and update return only success or
        /// failure.
        /// </summary>
        Task<ApiResult> CreatePolicyUserAsync(CreatePolicyUserRequest request);
        Task<ApiResult> UpdatePolicyUserAsync(UpdatePolicyUserRequest request);
        Task<ApiResult<PagedResult<PolicyUserResponse>>> GetPolicyUsersByFilter(GetUserPolicyRequest request);
        /// <summary>
        /// Paged progress view per policy user, separate from the paged policy-user listing above.
        /// </summary>
        Task<ApiResult<PagedResult<PolicyUserProgressResponse>>> GetPolicyUsersProgress(GetUserPolicyProgressRequest request);
    }
}
