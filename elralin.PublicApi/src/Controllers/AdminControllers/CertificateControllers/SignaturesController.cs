/*
 * Lets admins upload, list and delete certificate signatures under api/Signatures. Each action
 * hands its input to the injected signature service and converts the returned result with
 * ToActionResult. Every call needs an authenticated user. Uploading needs the create permission,
 * listing needs view and deleting needs delete.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Requests.CertificateRequests;
using elralin.Application.Responses.CertificateResponses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.ValidationAttributes;

namespace elralin.PublicApi.Controllers.AdminControllers.CertificateControllers
{
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class SignaturesController : ControllerBase
    {
        private readonly ICertificateSignatureService _signatureService;

        public SignaturesController(ICertificateSignatureService signatureService)
        {
            _signatureService = signatureService;
        }

        /// <summary>
        /// Binds the upload from multipart form data. Under [ApiController], an invalid request
        /// model is answered with 400 before the service runs.
        /// </summary>
        [HttpPost]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse<SignatureDetailResponse>), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse), 400)]
        [ProducesResponseType(typeof(Models.ApiResponse), 500)]
        [HasPermission("certificates.create")]
        public async Task<IActionResult> UploadSignature([FromForm] UploadSignatureRequest request)
        {
            var result = await _signatureService.UploadSignatureAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Takes no paging or filter parameters and returns whatever list the service gives back.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse<SignatureListResponse>), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse), 500)]
        [HasPermission("certificates.view")]
        public async Task<IActionResult> GetSignatures()
        {
            var result = await _signatureService.GetAllSignaturesAsync();
            return result.ToActionResult();
        }

        /// <summary>
        /// A malformed id never matches this route. A well-formed id with no stored signature is
        /// for the service to report, which is the 404 case listed above.
        /// </summary>
        [HttpDelete("{id:guid}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse), 404)]
        [ProducesResponseType(typeof(Models.ApiResponse), 500)]
        [HasPermission("certificates.delete")]
        public async Task<IActionResult> DeleteSignature(Guid id)
        {
            var result = await _signatureService.DeleteSignatureAsync(id);
            return result.ToActionResult();
        }
    }
}
