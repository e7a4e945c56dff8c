/*
 * Declares certificate signature management: upload from an UploadSignatureRequest, list all, and
 * delete by id, with delete returning a plain ApiResult and no payload.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.CertificateRequests;
using elralin.Application.Responses.CertificateResponses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;

public interface ICertificateSignatureService : IAppService
{
    Task<ApiResult<SignatureDetailResponse>> UploadSignatureAsync(UploadSignatureRequest request);
    Task<ApiResult<List<SignatureListResponse>>> GetAllSignaturesAsync();
    Task<ApiResult> DeleteSignatureAsync(Guid id);
}
