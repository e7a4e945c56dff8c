/*
 * Contract for the admin-side service provider service, covering providers, their agreements,
 * agreement categories and templates, HIPAA documentation, and risk assessments. Every method is
 * asynchronous and reports its outcome as an ApiResult, which carries a payload where the call
 * returns data.
 */
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services;

public interface IAdminServiceProviderService : IAppService
{
    Task<ApiResult> CreateAsync(CreateServiceProviderRequest request);
    /// <summary>
    /// Returns a paged list of providers for the given request.
    /// </summary>
    Task<ApiResult<PagedResult<ServiceProviderListResponse>>> GetAllAsync(GetServiceProviderRequest request);
    Task<ApiResult<ServiceProviderDetailResponse>> GetByIdAsync(Guid id);
    Task<ApiResult> UploadDocumentAsync (UploadServiceProviderDocRequest request);
    Task<ApiResult> RemoveProviderAsync(Guid id);
    /// <summary>
    /// Reuses GetServiceProviderRequest as its query object, so agreement listing takes the same
    /// inputs as provider listing.
    /// </summary>
    Task<ApiResult<PagedResult<GetAgreementListResponse>>> GetAllAgreementsAsync(GetServiceProviderRequest request);
    /// <summary>
    /// Takes both the agreement id and the service provider id spId.
    /// </summary>
    Task<ApiResult<GetAgreementDetailsResponse>> GetAgreementByIdAsync(Guid id, Guid spId);
    Task<ApiResult> CreateAgreementAsync(CreateAgreementRequest request);
    Task<ApiResult> UpdateAgreementAsync(UpdateAgreementRequest request);
    Task<ApiResult> DeleteAgreementAsync(Guid id);
    Task<ApiResult> ResendAgreementAsync(Guid id);
    /// <summary>
    /// Categories and templates come back as plain lists, not paged results.
    /// </summary>
    Task<ApiResult<List<GetCategoryResponse>>> GetAllCategoriesAsync();
    Task<ApiResult> CreateCategoryAsync(CreateCategoryRequest request);
    Task<ApiResult> UpdateCategoryAsync(UpdateCategoryRequest request);
    Task<ApiResult> DeleteCategoryAsync(Guid id);
    Task<ApiResult<List<GetTemplateResponse>>> GetAllTemplatesAsync();
    /// <summary>
    /// Returns the details of the single template identified by id.
    /// </summary>
    Task<ApiResult<GetTemplateDetailsResponse>> GetAllTemplateByIdAsync(Guid id);
    Task<ApiResult> CreateTemplateAsync(CreateTemplateRequest request);
    Task<ApiResult> UpdateTemplateAsync(UpdateTemplateRequest request);
    Task<ApiResult> DeleteTemplateAsync(Guid id);
    Task<ApiResult> UpdateProviderAsync(UpdateServiceProviderDetailRequest request);
    Task<ApiResult> DeleteUploadedDocumentAsync(Guid id);
    Task<ApiResult<List<HipaaDocumentationResponse>>> GetHipaaDocumentationsAsync(Guid serviceProviderId);
    Task<ApiResult<HipaaDocumentationResponse>> GetHipaaDocumentationByIdAsync(Guid docId);
    Task<ApiResult> CreateHipaaDocumentationAsync(CreateHipaaDocumentationRequest request);
    Task<ApiResult> UpdateHipaaDocumentationAsync(UpdateHipaaDocumentationRequest request);
    Task<ApiResult> DeleteHipaaDocumentationAsync(Guid docId);
    Task<ApiResult> AssignRiskAssessmentAsync(AssignRiskAssessmentRequest request);
    /// <summary>
    /// Takes an assessment instance id, not a service provider id.
    /// </summary>
    Task<ApiResult> ResendRiskAssessmentAsync(Guid assessmentInstanceId);
    Task<ApiResult> UploadVendorAssessmentAsync(UploadVendorAssessmentRequest request);
    Task<ApiResult> UpdateVendorAssessmentAsync(UpdateVendorAssessmentRequest request);
    /// <summary>
    /// Looked up by service provider id; returns a single RiskAssessmentResponse.
    /// </summary>
    Task<ApiResult<RiskAssessmentResponse>> GetRiskAssessmentAsync(Guid serviceProviderId);
    Task<ApiResult<List<GetSpAgreementResponse>>> GetServiceProviderAgreementsAsync(Guid serviceProviderId);
    /// <summary>
    /// Takes the provider id separately from the request body.
    /// </summary>
    Task<ApiResult> AddServiceProviderAgreementAsync(Guid serviceProviderId, AddAgreementRequest request);
    /// <summary>
    /// Identifies the agreement by both the provider id and the agreement id.
    /// </summary>
    Task<ApiResult> DeleteServiceProviderAgreementAsync(Guid serviceProviderId, Guid agreementId);
}
