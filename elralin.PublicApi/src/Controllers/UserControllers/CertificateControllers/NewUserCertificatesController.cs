/*
 * Exposes the signed-in user's certificates through two read-only endpoints. The controller
 * requires an authenticated caller, and each action also carries its own permission check: listing
 * needs the view permission and fetching a link needs the download permission. Both actions pass
 * their input straight to the certificate service and turn its result into the HTTP response with
 * ToActionResult.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Requests.UserRequests.CertificateRequest;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;

namespace elralin.PublicApi.Controllers.UserControllers.CertificateControllers;

[Route("api/[controller]")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class NewUserCertificatesController : ControllerBase
{
    private readonly ICertificateService _certificateService;

    public NewUserCertificatesController(ICertificateService certificateService)
    {
        _certificateService = certificateService;
    }

    [HttpGet("GetUserCertificates")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<List<elralin.Application.Responses.CertificateResponses.CertificateListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-certificates.view")]
    public async Task<IActionResult> GetUserCertificates([FromQuery] GetCertificatesRequest request)
    {
        // Paging and filtering come from the query string through GetCertificatesRequest.
        var result = await _certificateService.GetNewUserCertificates(request);
        return result.ToActionResult();
    }

    [HttpGet("GetUserCertificateLink")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<List<elralin.Application.Responses.CertificateResponses.CertificateListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-certificates.download")]
    public async Task<IActionResult> GetUserCertificateLink(Guid assignedTrainingCertificatId)
    {
        // The parameter has no route segment, so it is bound from the query string under its name
        // as spelled.
        var result = await _certificateService.GetNewUserCertificateLink(assignedTrainingCertificatId);
        return result.ToActionResult();
    }
}
