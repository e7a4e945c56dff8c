/*
 * Declares the admin certificate operations on top of IAppService: listing and reading
 * certificates, updating them by id, reading and updating the certificate tied to a training,
 * paging a user's certificates, and returning certificate links. Two storage members complete it,
 * one to store a certificate PDF and one to sign a stored path. Every member except those two
 * returns its data wrapped in ApiResult.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.CertificateRequests;
using elralin.Application.Requests.UserRequests.CertificateRequest;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.CertificateResponses;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;

public interface ICertificateService : IAppService
{   
    
    Task<ApiResult<List<CertificateListResponse>>> GetAllNewAsync();
    Task<ApiResult<TrainingCertificateResponse>> GetTrainingCertificate(Guid TrainingId);

    Task<ApiResult<CertificateDetailResponse>> GetByIdNewAsync(Guid id);
    Task<ApiResult<UpdateCertificateResponse>> UpdateAsync(Guid id, UpdateNewCertificateRequest request);
    /// <summary>
    /// Takes its own request type, unlike UpdateAsync, yet returns the same
    /// UpdateCertificateResponse.
    /// </summary>
    Task<ApiResult<UpdateCertificateResponse>> UpdateTrainingCertificate(Guid id, UpdateTrainingCertificateRequest request);

    Task<ApiResult<Shared.Responses.PagedResult<GarroReningCertificateListResponse>>> GetNewUserCertificates(GetCertificatesRequest request);
    Task<ApiResult<CertificateLinkResponse>> GetNewUserCertificateLink(Guid certificateId);
    /// <summary>
    /// Has exactly the same signature as GetNewUserCertificateLink, so callers choose between the
    /// two by name alone.
    /// </summary>
    Task<ApiResult<CertificateLinkResponse>> GetPublicCertificateLink(Guid certificateId);

    /// <summary>Ensures the certificate PDF is stored.</summary>
    Task EnsureCertificatePdfStoredAsync(Guid assignedTrainingCertificateId);

    /// <summary>Signed URL for a stored certificate path.</summary>
    Task<string> GetSignedUrlForStoredCertificatePathAsync(string storagePath);

}
