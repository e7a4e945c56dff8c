/*
 * Serves two anonymous endpoints that let anyone check a training certificate by its GUID and
 * fetch its PDF. Both read the certificate straight from the database context with its training,
 * assignee and signature loaded, and treat a soft-deleted row as missing. Verification builds a
 * summary and a download URL that points back at the second endpoint, so the two routes must stay
 * in step. Download asks the certificate service for a link, fetches the PDF bytes from it over
 * HTTP and returns them as a file with a cleaned-up name.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces.AdminInterfaces.CertificateInterfaces;
using elralin.Application.Responses.CertificateResponses;
using elralin.Infrastructure.Data.Context;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Result;

namespace elralin.PublicApi.Controllers.PublicControllers;

[Route("api/public/certificates")]
[ApiVersion("1.0")]
[ApiController]
[AllowAnonymous]
public class CertificateVerificationController : ControllerBase
{
    /// <summary>
    /// Queried directly with EF Core rather than through the certificate service, for the existence
    /// check and the fields shown to the caller.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly ICertificateService _certificateService;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public CertificateVerificationController(DatabaseContext context, ICertificateService certificateService, IHttpContextAccessor httpContextAccessor)
    {
        _context = context;
        _certificateService = certificateService;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Public endpoint to verify a certificate by its ID and get download URL
    /// </summary>
    [HttpGet("verify/{certificateId:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<CertificateVerificationResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> VerifyCertificate(Guid certificateId)
    {
        try
        {
            // The same query appears in DownloadCertificate; the includes are needed because the
            // response reads the training and assignee navigations.
            var certificate = await _context.AssignedTrainingCertificates
                .Include(c => c.AssignedTraining)
                    .ThenInclude(at => at.Training)
                .Include(c => c.AssignedTraining)
                    .ThenInclude(at => at.AssignedTo)
                .Include(c => c.Signature)
                .Where(c => c.Id == certificateId && !c.IsDeleted)
                .FirstOrDefaultAsync();

            // A deleted certificate gets the same 404 as an unknown ID, so callers cannot tell the
            // two apart.
            if (certificate is null)
            {
                return ApiResult.ResponseNotFound("Certificate not found or has been deleted.").ToActionResult();
            }

            // Generate download URL
            var baseUrl = _httpContextAccessor.HttpContext?.Request != null 
                ? $"{_httpContextAccessor.HttpContext.Request.Scheme}://{_httpContextAccessor.HttpContext.Request.Host}"
                : "https://elralin.example";
            
            var downloadUrl = $"{baseUrl}/api/public/certificates/download/{certificate.Id}";

            // Build verification response
            var verificationResponse = new CertificateVerificationResponse
            {
                CertificateId = certificate.Id,
                IsValid = true,
                UserName = certificate.AssignedTraining.AssignedTo.FirstName + " " + certificate.AssignedTraining.AssignedTo.LastName,
                TrainingTitle = certificate.AssignedTraining.Training.Title,
                TrainingCategory = certificate.AssignedTraining.Training.Category.ToString(),
                IssueDate = certificate.IssueDate,
                ExpirationDate = certificate.ExpirationDate,
                CertificateTitle = certificate.Title,
                CertificateDescription = certificate.Description,
                DownloadUrl = downloadUrl
            };

            // IsValid is set to true for every certificate found and not deleted; the expiration
            // date is returned but not compared here.
            return ApiResult.ResponseSuccess(verificationResponse).ToActionResult();
        }
        catch (Exception)
        {
            // A generic message is returned so that internal error details are not sent to the caller.
            return ApiResult.ResponseServerError("An unexpected error occurred.").ToActionResult();
        }
    }

    /// <summary>
    /// Public endpoint to download a certificate PDF
    /// </summary>
    [HttpGet("download/{certificateId:guid}")]
    [Produces("application/pdf", "application/json")]
    [ProducesResponseType(typeof(FileResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> DownloadCertificate(Guid certificateId)
    {
        try
        {
            // The lookup comes first so a missing or deleted certificate returns 404 before the
            // service is asked for a link, and so its title is at hand for the file name.
            var certificate = await _context.AssignedTrainingCertificates
                .Include(c => c.AssignedTraining)
                    .ThenInclude(at => at.Training)
                .Include(c => c.AssignedTraining)
                    .ThenInclude(at => at.AssignedTo)
                .Include(c => c.Signature)
                .Where(c => c.Id == certificateId && !c.IsDeleted)
                .FirstOrDefaultAsync();

            if (certificate is null)
            {
                return ApiResult.ResponseNotFound("Certificate not found or has been deleted.").ToActionResult();
            }

            // Get the certificate link from the service
            var certificateLinkResult = await _certificateService.GetPublicCertificateLink(certificateId);
            
            // Any failure from the service, or a success with no value, is reported as 404
            // whatever the underlying cause.
            if (!certificateLinkResult.IsSuccess || certificateLinkResult.Value is null)
            {
                return ApiResult.ResponseNotFound("Failed to generate certificate PDF.").ToActionResult();
            }

            // Download the PDF from the generated link
            using var httpClient = new HttpClient();
            // Fetches the whole PDF into memory from the link the service returned; a failed fetch
            // throws and ends in the 500 response below.
            var pdfBytes = await httpClient.GetByteArrayAsync(certificateLinkResult.Value.CertificateLink);

            // Generate a descriptive filename
            var certificateTitle = certificate.Title ?? certificate.AssignedTraining.Training.Title ?? "Certificate";
            // The last six digits of the current tick count, zero-padded, e.g. ticks ending in
            // 000789 give "000789".
            var uniqueId = (DateTime.UtcNow.Ticks % 1000000).ToString("D6");
            // Swaps spaces and characters not allowed in file names for underscores, e.g. "Fire
            // Safety: Level 1" becomes "Fire_Safety__Level_1_-_Certificate_123456.pdf".
            var fileName = $"{certificateTitle} - Certificate {uniqueId}.pdf"
                .Replace(" ", "_")
                .Replace("/", "_")
                .Replace("\\", "_")
                .Replace(":", "_")
                .Replace("*", "_")
                .Replace("?", "_")
                .Replace("\"", "_")
                .Replace("<", "_")
                .Replace(">", "_")
                .Replace("|", "_");

            return File(pdfBytes, "application/pdf", fileName);
        }
        catch (Exception)
        {
            // Database, service and HTTP errors all end here with the same generic message.
            return ApiResult.ResponseServerError("An unexpected error occurred.").ToActionResult();
        }
    }
} 
