/*
 * Exposes endpoints under api/UserCertificates through which a user lists certificates and gets a
 * link for one. It uses the same certificate service as the admin controller but checks separate
 * my-certificates permissions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Requests.UserRequests.CertificateRequest;
using elralin.Application.Responses.CertificateResponses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;
using elralin.Shared.Responses;

namespace elralin.PublicApi.Controllers.UserControllers.CertificateControllers;

[Route("api/[controller]")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class UserCertificatesController : ControllerBase
{
    private readonly ICertificateService _certificateService;

    public UserCertificatesController(ICertificateService certificateService)
    {
        _certificateService = certificateService;
    }

    /// <summary>
    /// Filtering and paging values come from the query string into GetCertificatesRequest and are
    /// passed unchanged to GetNewUserCertificates.
    /// </summary>
    [HttpGet("GetUserCertificates")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<List<CertificateListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-certificates.view")]
    public async Task<IActionResult> GetUserCertificates([FromQuery] GetCertificatesRequest request)
    {
        var result = await _certificateService.GetNewUserCertificates(request);
        return result.ToActionResult();
    }


    /// <summary>
    /// The id binds from the query parameter named certificatId, so callers must use that exact
    /// spelling, for example GetUserCertificateLink?certificatId=&lt;guid&gt;. The download
    /// permission is checked before the service is asked for the link.
    /// </summary>
    [HttpGet("GetUserCertificateLink")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<List<CertificateListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-certificates.download")]
    public async Task<IActionResult> GetUserCertificateLink( Guid certificatId)
    {
        var result = await _certificateService.GetNewUserCertificateLink(certificatId);
        return result.ToActionResult();
    }
}
