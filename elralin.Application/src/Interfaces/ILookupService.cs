/*
 * Declares read-only lookup lists for users, teams, roles, locations, departments, training
 * content, service providers, compliance roles and users, incident and policy categories, and
 * investigators. Most calls take no input and return LookupResponse items.
 */
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces;

public interface ILookupService : IAppService
{
    Task<ApiResult<List<LookupResponse>>> GetUsersAsync();
    Task<ApiResult<List<LookupResponse>>> GetTeamsAsync();
    Task<ApiResult<List<LookupResponse>>> GetRolesAsync();
    Task<ApiResult<List<LookupResponse>>> GetLocationsAsync();
    Task<ApiResult<List<LookupResponse>>> GetDepartmentsAsync();
    Task<ApiResult<List<LookupResponse>>> GetKnowledgeAssessmentsAsync();
    Task<ApiResult<List<LookupResponse>>> GetLearningPathsAsync();
    Task<ApiResult<List<LookupResponse>>> GetServiceProvidersAsync();
    Task<ApiResult<List<LookupResponse>>> GetServiceProviderTemplatesAsync();
    Task<ApiResult<List<LookupResponse>>> GetServiceProviderCategoriesAsync();
    /// <summary>
    /// One of only two lookups that take an argument: the training category enum narrows the list.
    /// </summary>
    Task<ApiResult<List<LookupResponse>>> GetTrainingsAsync(TrainingCategoryEnum type);
    /// <summary>
    /// The only lookup with a different item type, RoleUsersResponse, rather than LookupResponse.
    /// </summary>
    Task<ApiResult<List<RoleUsersResponse>>> GetComplianceRolesAsync();

    Task<ApiResult<List<LookupResponse>>> GetComplianceUsersAsync();
    Task<ApiResult<List<LookupResponse>>> GetIncidentCategoriesAsync();
    Task<ApiResult<List<LookupResponse>>> GetPolicyTypesAsync();
    Task<ApiResult<List<LookupResponse>>> GetPolicyCategoriesAsync();
    Task<ApiResult<List<LookupResponse>>> GetCategoriesAsync();

    /// <summary>
    /// The investigator type enum selects which list is returned.
    /// </summary>
    Task<ApiResult<List<LookupResponse>>> GetInvestigatorsAsync(InvestigatorTypeEnum investigatorType);
}
