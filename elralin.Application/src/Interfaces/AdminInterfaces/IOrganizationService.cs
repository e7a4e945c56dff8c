/*
 * Declares creating, reading and updating the organization, with each call returning an
 * OrganizationDetailResponse.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces;

public interface IOrganizationService : IAppService
{
    Task<ApiResult<OrganizationDetailResponse>> CreateOrganizationAsync(CreateOrganizationRequest request);
    /// <summary>
    /// Takes no id despite its name, so the caller's arguments do not choose which organization
    /// comes back.
    /// </summary>
    Task<ApiResult<OrganizationDetailResponse>> GetOrganizationByIdAsync();
    Task<ApiResult<OrganizationDetailResponse>> UpdateOrganizationAsync(UpdateOrganizationRequest request);
}
