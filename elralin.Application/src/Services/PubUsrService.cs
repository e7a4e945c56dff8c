/*
 * Serves the outside party of an agreement: one method returns an agreement's details with storage
 * URLs for its document and signatures, marking a sent agreement as viewed, and the other records
 * that party's signature and completes the agreement. Agreements are read and written through the
 * EF Core DatabaseContext, while files go through IFileStorageService, whose results are read
 * dynamically and count as success only at Status 200. Signing accepts either a finished PDF from
 * the client or a lone signature image. In the second case a private helper renders the agreement
 * body and signature images to HTML, prints it to an A4 PDF with headless Chrome via
 * PuppeteerSharp, and uploads it under the folder configured as FilePaths:Signature.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using Newtonsoft.Json.Linq;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;
using PuppeteerSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace elralin.Application.Services;

public class PubUsrService : IPubUsrService, IAppService
{
    private readonly IDateTimeService _dateTimeService;
    private readonly IHashService _hashService;
    private readonly ITokenClaimsService _tokenClaimsService;

    /// <summary>
    /// Tracks loaded agreements, so property changes made on them are written only when
    /// SaveChangesAsync runs near the end of each public method.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Its calls return objects read through dynamic: Status 200 means success, Location holds a
    /// URL and Message an error text; a missing member throws at run time and falls into the
    /// callers' catch blocks.
    /// </summary>
    private readonly IFileStorageService _fileStorage;
    private readonly IMapper _mapper;
    private readonly ILogger<PubUsrService> _logger;
    public PubUsrService(IDateTimeService dateTimeService, IHashService hashService, ITokenClaimsService tokenClaimsService, DatabaseContext context, IConfiguration configuration, IFileStorageService fileStorage, IMapper mapper, ILogger<PubUsrService> logger)
    {
        _dateTimeService = dateTimeService;
        _hashService = hashService;
        _tokenClaimsService = tokenClaimsService;
        _context = context;
        _configuration = configuration;
        _fileStorage = fileStorage;
        _mapper = mapper;
        _logger = logger;
    }

    /// <summary>
    /// Looks up the agreement by id and returns not-found when it is absent. Each storage lookup
    /// fills its URL field only when it answers 200, so a failed lookup leaves that field null
    /// instead of failing the call.
    /// </summary>
    public async Task<ApiResult<PublicUserAgreementDetailResponse>> GetPublicUserAgreementDetailsAsync(Guid agreementId)
    {
        try
        {
            var agreement = await _context.Agreements
                .Where(q => q.Id == agreementId)
                .FirstOrDefaultAsync();
            
            if (agreement == null)
            {
                return ApiResult.ResponseNotFound("No such agreement found on the server!");
            }

            // Mark as read if not already
            if (agreement.Status == AgreementStatusEnum.Sent)
            {
                agreement.Status = AgreementStatusEnum.Viewed;
            }

            // Persists the Sent to Viewed change before the response is built; for any other
            // status EF Core finds no modified entity and writes nothing.
            await _context.SaveChangesAsync();

            var newResponse = new PublicUserAgreementDetailResponse();
            newResponse.Id = agreement.Id;
            newResponse.Type = agreement.Type;
            newResponse.Status = agreement.Status;

            // Handle agreement content based on type
            if (agreement.Type == ServiceProviderUploadTypeEnum.Create)
            {
                // Editor-created agreements keep their HTML in Body, which is returned unchanged
                // unless the fallback below finds a storage path there.
                newResponse.Body = agreement.Body;
                
                // Include PDF URL if available
                // Check SignedAgreementPath first, but if it doesn't exist and Body looks like a file path, use Body as fallback
                string? contentFilePath = agreement.SignedAgreementPath;
                // The fallback runs only when SignedAgreementPath is blank. Example: Body
                // "Signatures/a.pdf" contains a slash and ends in .pdf, so it becomes the file
                // path and Body is cleared; "<p>Terms</p>" has a slash but passes none of the
                // suffix or prefix tests, so it stays as the body.
                if (string.IsNullOrWhiteSpace(contentFilePath) && !string.IsNullOrWhiteSpace(agreement.Body))
                {
                    // Fallback: If SignedAgreementPath is null but Body contains a file path (not HTML), 
                    // the file was uploaded from the frontend and stored in Body incorrectly
                    if (agreement.Body.Contains("/") && 
                        (agreement.Body.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) || 
                         agreement.Body.StartsWith("Signatures/", StringComparison.OrdinalIgnoreCase) ||
                         agreement.Body.StartsWith("UserSignatures/", StringComparison.OrdinalIgnoreCase) ||
                         agreement.Body.StartsWith("ServiceProviderDocs/", StringComparison.OrdinalIgnoreCase)))
                    {
                        contentFilePath = agreement.Body;
                        // Clear Body since it's a file path, not HTML content
                        newResponse.Body = null;
                    }
                }
                
                // When neither source yields a path, PdfUrl stays null and only Body is returned.
                if (!string.IsNullOrWhiteSpace(contentFilePath))
                {
                    dynamic fileUrl = await _fileStorage.GetFileUrlAsync(contentFilePath);
                    if (fileUrl.Status == 200)
                    {
                        newResponse.PdfUrl = fileUrl.Location;
                    }
                }
            }
            else if (agreement.Type == ServiceProviderUploadTypeEnum.Upload)
            {
                // For DocUpload type, Body contains the file path
                dynamic fileUrl = await _fileStorage.GetFileUrlAsync(agreement.Body);
                // No Body is copied for uploaded agreements, so PdfUrl is their only content and
                // stays null if storage does not answer 200.
                if (fileUrl.Status == 200)
                {
                    newResponse.PdfUrl = fileUrl.Location;
                }
            }

            // User sender signature
            newResponse.SenderCompanyName = agreement.SenderCompanyName;
            newResponse.SenderName = agreement.SenderName;
            // SenderSignedAt is copied only together with a resolved signature URL, so an
            // unresolved signature shows neither image nor time, while the names are returned
            // regardless.
            if (agreement.SenderSignature != null)
            {
                dynamic senderSignatureResponse = await _fileStorage.GetFileUrlAsync(agreement.SenderSignature);
                if (senderSignatureResponse.Status == 200)
                {
                    newResponse.SenderSignatureUrl = senderSignatureResponse.Location;
                    newResponse.SenderSignedAt = agreement.SenderSignedAt;
                }
            }

            // Service provider sender signature
            newResponse.ProviderCompanyName = agreement.ProviderCompanyName;
            newResponse.ProviderName = agreement.ProviderName;
            // Same rule for the provider side; the signature-image signing path below stores the
            // public user's signature in these Provider fields.
            if (agreement.ProviderSignature != null)
            {
                dynamic providerSignatureResponse = await _fileStorage.GetFileUrlAsync(agreement.ProviderSignature);
                if (providerSignatureResponse.Status == 200)
                {
                    newResponse.ProviderSignatureUrl = providerSignatureResponse.Location;
                    newResponse.ProviderSignedAt = agreement.ProviderSignedAt;
                }
            }

            return ApiResult.ResponseSuccess(newResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in GetPublicUserAgreementDetailsAsync: {Message}", ex.Message);
            // Any failure, including a dynamic member lookup or storage exception, becomes a
            // server error; the inner message is preferred because EF Core wraps database errors
            // such as DbUpdateException around the detailed cause.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// A non-empty FinalDoc takes priority, otherwise a non-empty signature image is required, and
    /// with neither the call returns bad request. Only after one branch succeeds are the Completed
    /// status and the changed fields saved in a single SaveChangesAsync.
    /// </summary>
    public async Task<ApiResult> PublicUserSignAgreementAsync(PublicUserSignAgreementRequest request)
    {
        try
        {
            var agreement = await _context.Agreements
                .Where(q => q.Id == request.Id)
                .FirstOrDefaultAsync();
            
            if (agreement == null)
            {
                return ApiResult.ResponseNotFound("No such agreement found on the server!");
            }

            // Check if agreement can be signed
            if (agreement.Type != ServiceProviderUploadTypeEnum.Create)
            {
                // Only Create-type agreements pass; Upload-type ones hold a file path in Body
                // rather than HTML.
                return ApiResult.ResponseBadRequest("Signing is only available for agreements created through the editor.");
            }

            // Handle final document uploaded from frontend (after signing)
            string? finalDocFilePath = null;
            if (request.FinalDoc != null && request.FinalDoc.Length > 0)
            {
                try
                {
                    var signaturePath = _configuration["FilePaths:Signature"];
                    // The name carries the agreement id and a UTC time to the second
                    // (yyyyMMddHHmmss, 14 digits), so two uploads for one agreement within the
                    // same second get the same storage path.
                    var fileName = $"SignedAgreement_{agreement.Id}_{DateTime.UtcNow:yyyyMMddHHmmss}.pdf";
                    // Path.Combine throws ArgumentNullException if FilePaths:Signature is not
                    // configured, and the inner catch below turns that into a server error.
                    finalDocFilePath = Path.Combine(signaturePath!, fileName);
                    dynamic uploadResult = await _fileStorage.UploadFileAsync(request.FinalDoc, finalDocFilePath);
                    
                    if (uploadResult.Status == 200)
                    {
                        // The path is recorded only after storage reports 200, so a failed upload
                        // leaves SignedAgreementPath as it was.
                        agreement.SignedAgreementPath = finalDocFilePath;
                        _logger.LogInformation("Final document uploaded successfully from frontend for agreement {AgreementId}", agreement.Id);
                    }
                    else
                    {
                        string errorMessage = uploadResult.Message?.ToString() ?? "Unknown error";
                        _logger.LogError("Failed to upload final document from frontend: {Message}", errorMessage);
                        // Returning here skips SaveChangesAsync, so neither the path nor the
                        // Completed status is stored.
                        return ApiResult.ResponseServerError("Failed to upload final document: " + errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error uploading final document from frontend: {Message}", ex.Message);
                    return ApiResult.ResponseServerError("Error uploading final document: " + ex.Message);
                }
            }
            // Fallback: Handle signature uploaded separately (if frontend doesn't send final doc)
            else if (request.PublicUserSignature != null && request.PublicUserSignature.Length > 0)
            {
                // In this branch the public user is recorded on the provider side: the signing
                // time comes from the request and the image path goes into ProviderSignature.
                agreement.ProviderSignedAt = request.SignedAt;
                
                var signaturePath = _configuration["FilePaths:Signature"];
                // A fresh GUID prefix keeps two uploads with the same original file name from
                // landing on one storage path.
                var fileName = Guid.NewGuid().ToString() + "_" + request.PublicUserSignature.FileName;
                finalDocFilePath = Path.Combine(signaturePath!, fileName);
                dynamic signatureUpload = await _fileStorage.UploadFileAsync(request.PublicUserSignature, finalDocFilePath);
                
                if (signatureUpload.Status == 200)
                {
                    // This must be set before GenerateSignedAgreementPdfAsync runs, because that
                    // helper reads ProviderSignature to add the provider block and image to the
                    // PDF.
                    agreement.ProviderSignature = finalDocFilePath;
                }
                else
                {
                    string errorMessage = signatureUpload.Message?.ToString() ?? "Unknown error";
                    _logger.LogError("Failed to upload public user signature: {Message}", errorMessage);
                    return ApiResult.ResponseServerError("Failed to upload signature: " + errorMessage);
                }
                
                // Generate PDF with signatures embedded
                try
                {
                    // The helper returns null on failure; SignedAgreementPath then keeps its prior
                    // value, yet the agreement is still completed with the signature image stored.
                    var signedPdfPath = await GenerateSignedAgreementPdfAsync(agreement);
                    if (!string.IsNullOrEmpty(signedPdfPath))
                    {
                        agreement.SignedAgreementPath = signedPdfPath;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to generate signed PDF: {Message}", ex.Message);
                    // Continue even if PDF generation fails
                }
            }
            else
            {
                // Reached when both FinalDoc and the signature image are null or empty.
                return ApiResult.ResponseBadRequest("Either final document or public user signature is required.");
            }
            
            agreement.Status = AgreementStatusEnum.Completed;

            await _context.SaveChangesAsync();
            return ApiResult.ResponseSuccess("Congrats! You have successfully signed the agreement.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in PublicUserSignAgreementAsync: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Renders Body plus the stored signatures to HTML, prints it to PDF in headless Chrome,
    /// uploads the bytes and returns the storage path. It returns null instead of throwing, so
    /// callers test the result.
    /// </summary>
    private async Task<string?> GenerateSignedAgreementPdfAsync(Agreement agreement)
    {
        try
        {
            // Build HTML content with agreement body and signatures
            var htmlContent = new System.Text.StringBuilder();
            // The inline styles cap signature images at 300 by 100 pixels and set the signature
            // section apart with a top border.
            htmlContent.AppendLine("<!DOCTYPE html>");
            htmlContent.AppendLine("<html><head><meta charset='utf-8'><style>");
            htmlContent.AppendLine("body { font-family: Arial, sans-serif; margin: 20px; line-height: 1.6; }");
            htmlContent.AppendLine(".signature-section { margin-top: 40px; padding-top: 20px; border-top: 2px solid #ccc; }");
            htmlContent.AppendLine(".signature-block { margin: 20px 0; }");
            htmlContent.AppendLine(".signature-label { font-weight: bold; margin-bottom: 10px; }");
            htmlContent.AppendLine(".signature-image { max-width: 300px; max-height: 100px; margin-top: 10px; }");
            // Body follows as raw markup so its editor formatting renders; a null Body yields a
            // page with only the signature section.
            htmlContent.AppendLine("</style></head><body>");
            
            // Add agreement body
            htmlContent.AppendLine(agreement.Body ?? "");
            
            // Add signatures section
            htmlContent.AppendLine("<div class='signature-section'>");
            
            // Sender signature
            if (!string.IsNullOrEmpty(agreement.SenderSignature))
            {
                // A block appears only when a signature path is stored; names are HTML-encoded so
                // they print as text, and a missing name prints N/A.
                htmlContent.AppendLine("<div class='signature-block'>");
                htmlContent.AppendLine($"<div class='signature-label'>Sender: {System.Net.WebUtility.HtmlEncode(agreement.SenderName ?? "N/A")}</div>");
                if (!string.IsNullOrEmpty(agreement.SenderCompanyName))
                    htmlContent.AppendLine($"<div>{System.Net.WebUtility.HtmlEncode(agreement.SenderCompanyName)}</div>");
                // The time is printed as MM/dd/yyyy HH:mm from the stored value with no time-zone
                // conversion.
                if (agreement.SenderSignedAt.HasValue)
                    htmlContent.AppendLine($"<div>Signed at: {agreement.SenderSignedAt.Value:MM/dd/yyyy HH:mm}</div>");
                
                // Get signature image URL
                dynamic senderSigUrl = await _fileStorage.GetFileUrlAsync(agreement.SenderSignature);
                // The image tag points at the storage URL, so Chrome must download it while
                // rendering; without status 200 the block keeps its text but has no image.
                if (senderSigUrl.Status == 200)
                {
                    htmlContent.AppendLine($"<img src='{((dynamic)senderSigUrl).Location}' class='signature-image' alt='Sender Signature' />");
                }
                htmlContent.AppendLine("</div>");
            }
            
            // Provider signature
            if (!string.IsNullOrEmpty(agreement.ProviderSignature))
            {
                htmlContent.AppendLine("<div class='signature-block'>");
                htmlContent.AppendLine($"<div class='signature-label'>Provider: {System.Net.WebUtility.HtmlEncode(agreement.ProviderName ?? "N/A")}</div>");
                if (!string.IsNullOrEmpty(agreement.ProviderCompanyName))
                    htmlContent.AppendLine($"<div>{System.Net.WebUtility.HtmlEncode(agreement.ProviderCompanyName)}</div>");
                if (agreement.ProviderSignedAt.HasValue)
                    htmlContent.AppendLine($"<div>Signed at: {agreement.ProviderSignedAt.Value:MM/dd/yyyy HH:mm}</div>");
                
                // Get signature image URL
                dynamic providerSigUrl = await _fileStorage.GetFileUrlAsync(agreement.ProviderSignature);
                if (providerSigUrl.Status == 200)
                {
                    htmlContent.AppendLine($"<img src='{((dynamic)providerSigUrl).Location}' class='signature-image' alt='Provider Signature' />");
                }
                htmlContent.AppendLine("</div>");
            }
            
            htmlContent.AppendLine("</div>");
            htmlContent.AppendLine("</body></html>");

            // Convert HTML to PDF using Puppeteer
            // Find Chrome/Chromium browser executable path
            string? executablePath = null;
            // Candidates are checked in this order and the first existing file wins; if both
            // google-chrome and chromium exist, google-chrome is used.
            var possiblePaths = new[]
            {
                "/usr/bin/google-chrome",
                "/usr/bin/google-chrome-stable",
                "/usr/bin/chromium",
                "/usr/bin/chromium-browser",
                "/snap/bin/chromium",
                "/usr/local/bin/chrome",
                "/usr/local/bin/chromium",
            };
            
            foreach (var path in possiblePaths)
            {
                if (File.Exists(path))
                {
                    executablePath = path;
                    break;
                }
            }
            
            // Use the found browser executable, if any
            var launchOptions = new LaunchOptions { Headless = true, Args = new[] { "--no-sandbox", "--disable-setuid-sandbox" } };
            // When no candidate exists, ExecutablePath stays unset and the browser choice is left
            // to PuppeteerSharp's default.
            if (!string.IsNullOrEmpty(executablePath) && File.Exists(executablePath))
            {
                launchOptions.ExecutablePath = executablePath;
            }
            
            // Try to create browser instance
            IBrowser? browser = null;
            try
            {
                browser = await Puppeteer.LaunchAsync(launchOptions);
            }
            catch (Exception launchEx)
            {
                // If launch without a specific path failed because the browser was missing, try the known paths
                if (string.IsNullOrEmpty(launchOptions.ExecutablePath) && 
                    launchEx.Message.Contains("No such file or directory"))
                {
                    // Try each path explicitly if the first attempt failed
                    foreach (var path in possiblePaths)
                    {
                        // The retry runs only when no explicit path was set and the launch error
                        // reports a missing file. Each existing candidate is tried in order, and
                        // ExecutablePath is reset to null after a failed attempt.
                        if (File.Exists(path))
                        {
                            try
                            {
                                launchOptions.ExecutablePath = path;
                                browser = await Puppeteer.LaunchAsync(launchOptions);
                                break;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Failed to launch browser with path {Path}, trying next path", path);
                                launchOptions.ExecutablePath = null;
                            }
                        }
                    }
                    
                    // If still failed, throw original exception
                    if (browser == null)
                    {
                        // The bare throw rethrows the original launch exception with its stack;
                        // the method's outer catch logs it and returns null.
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
            
            byte[] pdfBytes;
            // Disposing the browser and page closes Chrome even when rendering throws; browser is
            // non-null here because a failed launch has already rethrown.
            using (browser)
            using (var page = await browser.NewPageAsync())
            {
                await page.SetContentAsync(htmlContent.ToString());
                // Waits for network activity to settle so the signature images referenced by URL
                // have loaded before printing; otherwise the PDF could show empty image areas.
                await page.WaitForNetworkIdleAsync();
                
                // Prints A4 portrait at scale 1 with 20 mm top and bottom and 15 mm side margins,
                // including backgrounds.
                pdfBytes = await page.PdfDataAsync(new PdfOptions
                {
                    Format = PuppeteerSharp.Media.PaperFormat.A4,
                    Landscape = false,
                    PrintBackground = true,
                    PreferCSSPageSize = false,
                    Scale = 1.0M,
                    MarginOptions = new PuppeteerSharp.Media.MarginOptions
                    {
                        Top = "20mm",
                        Right = "15mm",
                        Bottom = "20mm",
                        Left = "15mm"
                    }
                });
            }

            // Save PDF to cloud storage
            var signaturePath = _configuration["FilePaths:Signature"];
            // Uses the same naming scheme as a client-supplied final document, so both kinds of
            // signed PDF land in the FilePaths:Signature folder.
            var fileName = $"SignedAgreement_{agreement.Id}_{DateTime.UtcNow:yyyyMMddHHmmss}.pdf";
            var pdfFilePath = Path.Combine(signaturePath!, fileName);
            
            // Upload PDF bytes directly to cloud storage
            using var pdfStream = new MemoryStream(pdfBytes);
            // The bytes are wrapped in a MemoryStream and uploaded with content type
            // application/pdf, so no temporary file is written.
            dynamic pdfUpload = await _fileStorage.UploadStreamFileAsync(pdfStream, pdfFilePath, "application/pdf");
            
            if (pdfUpload.Status == 200)
            {
                return pdfFilePath;
            }
            else
            {
                string errorMessage = pdfUpload.Message?.ToString() ?? "Unknown error";
                _logger.LogError("Failed to upload signed PDF to cloud storage: {Message}", errorMessage);
                // An upload failure is logged and reported as null rather than as an exception,
                // the same outcome as the outer catch below.
                return null;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating signed PDF: {Message}", ex.Message);
            return null;
        }
    }
}
