/*
 * Exposes admin HTTP endpoints under api/NewCertificate that read and update certificates. Each
 * action forwards its input to the injected certificate service and turns the service's result
 * into an HTTP response with ToActionResult. Every action needs an authenticated caller plus a
 * permission checked by HasPermission: "certificates.view" for the two reads and
 * "certificates.update" for the two writes. The controller holds no state beyond the service
 * reference, so the actions need no particular call order.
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
    public class NewCertificateController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor and shared by all four actions, which do no validation or
        /// mapping of their own.
        /// </summary>
        private readonly ICertificateService _certificateService;

        public NewCertificateController(ICertificateService certificateService)
        {
            _certificateService = certificateService;
        }

        // GET All Certificates
        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse<List<CertificateListResponse>>), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse), 500)]
        [HasPermission("certificates.view")]
        public async Task<IActionResult> GetCertificates()
        {
            var result = await _certificateService.GetAllNewAsync();
            return result.ToActionResult();
        }

        // update certificate
        [HttpPut("{id:guid}")]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse), 400)]
        [ProducesResponseType(typeof(Models.ApiResponse), 404)]
        [ProducesResponseType(typeof(Models.ApiResponse), 500)]
        [HasPermission("certificates.update")]
        public async Task<IActionResult> UpdateCertificate(Guid id, [FromForm] UpdateNewCertificateRequest request)
        {
            // The {id:guid} constraint keeps a non-GUID id from matching this route at all.
            // Because of [ApiController], a form that fails model validation gets a 400 before
            // this call.
            var result = await _certificateService.UpdateAsync(id, request);
            return result.ToActionResult();
        }

        //Update Training Certificate
        [HttpPut("UpdateTrainingCertificate/{id:guid}")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse), 400)]
        [ProducesResponseType(typeof(Models.ApiResponse), 404)]
        [ProducesResponseType(typeof(Models.ApiResponse), 500)]
        [HasPermission("certificates.update")]
        public async Task<IActionResult> UpdateTrainingCertificate(Guid id, [FromBody] UpdateTrainingCertificateRequest request)
        {
            // Takes the same GUID id as UpdateCertificate but reads a JSON body instead of form
            // data. The extra UpdateTrainingCertificate/ segment keeps it from clashing with the
            // plain {id} PUT.
            var result = await _certificateService.UpdateTrainingCertificate(id, request);
            return result.ToActionResult();
        }


        // GET training certificate
        [HttpGet("GetTrainingCertificate")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(Models.ApiResponse<List<CertificateListResponse>>), 200)]
        [ProducesResponseType(typeof(Models.ApiResponse), 500)]
        [HasPermission("certificates.view")]
        public async Task<IActionResult> GetTrainingCertificate(Guid TrainingId)
        {
            // TrainingId is not part of the route, so it binds from the query string, as in
            // GetTrainingCertificate?TrainingId=<guid>. If the parameter is omitted, the value is
            // Guid.Empty and is passed to the service unchanged.
            var result = await _certificateService.GetTrainingCertificate(TrainingId);
            return result.ToActionResult();
        }
    }
}
