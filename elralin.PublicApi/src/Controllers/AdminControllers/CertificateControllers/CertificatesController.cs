/*
 * Exposes admin endpoints under api/Certificates for listing, reading and updating certificates,
 * with the logo and the signature changed through their own sub-routes. Each action is a thin
 * pass-through. It hands the bound route, form or query values to the injected certificate service
 * and turns the returned result into the HTTP response with ToActionResult, so status codes and
 * bodies come from the service result rather than from the controller. Callers must be
 * authenticated, and each action also checks a permission string, with reads and writes using
 * different ones.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Requests.CertificateRequests;
using elralin.Application.Responses.CertificateResponses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;

namespace elralin.PublicApi.Controllers.AdminControllers.CertificateControllers;

[Route("api/[controller]")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class CertificatesController : ControllerBase
{
    /// <summary>
    /// Injected by the DI container. The same service type also backs UserCertificatesController,
    /// so changes to its contract affect both controllers.
    /// </summary>
    private readonly ICertificateService _certificateService;

    public CertificatesController(ICertificateService certificateService)
    {
        _certificateService = certificateService;
    }

    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<List<CertificateListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("certificates.view")]
    public async Task<IActionResult> GetCertificates()
    {
        var result = await _certificateService.GetAllAsync();
        return result.ToActionResult();
    }

    /// <summary>
    /// The guid route constraint means a path segment that is not a GUID does not match this
    /// action, so the service is only called with a parsed id.
    /// </summary>
    [HttpGet("{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<CertificateDetailResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("certificates.view")]
    public async Task<IActionResult> GetCertificateById(Guid id)
    {
        var result = await _certificateService.GetByIdAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Values are bound from multipart form data rather than JSON, so clients must send form
    /// fields. The logo and signature have their own endpoints, which require the same update
    /// permission.
    /// </summary>
    [HttpPut("{id:guid}")]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("certificates.update")]
    public async Task<IActionResult> UpdateCertificate(Guid id, [FromForm] UpdateCertificateRequest request)
    {
        var result = await _certificateService.UpdateAsync(id, request);
        return result.ToActionResult();
    }

    /// <summary>
    /// This sub-route replaces only the logo and keeps the file upload apart from the main field
    /// update. The service receives the certificate id from the route and the upload request from
    /// the form.
    /// </summary>
    [HttpPut("{id:guid}/logo")]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("certificates.update")]
    public async Task<IActionResult> UpdateCertificateLogo(Guid id, [FromForm] CertificateLogoUpdateRequest request)
    {
        var result = await _certificateService.UpdateLogoAsync(id, request);
        return result.ToActionResult();
    }

    [HttpPut("{id:guid}/signature")]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("certificates.update")]
    public async Task<IActionResult> UpdateCertificateSignature(Guid id, [FromForm] CertificateSignatureUpdateRequest request)
    {
        var result = await _certificateService.UpdateSignatureAsync(id, request);
        return result.ToActionResult();
    }
}
