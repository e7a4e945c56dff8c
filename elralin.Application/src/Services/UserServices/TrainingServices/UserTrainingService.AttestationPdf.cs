/*
 * Builds an attestation PDF for the current user's assigned training and returns its bytes with a
 * file name. The user, category metadata and assignment are checked first, then an HTML page is
 * assembled from the training's attestation text, the assigning organization's name and logo, and
 * an optional signature image. The page is rendered in a headless Chromium through PuppeteerSharp.
 * Images may load only from a set of allowed hosts, which is built up while the HTML is composed,
 * so it must be complete before rendering starts.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Shared.Abstractions;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using elralin.Application.Responses.UserResponses;
using PuppeteerSharp;
using PuppeteerSharp.Media;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace elralin.Application.Services.UserServices.TrainingServices
{
    public partial class UserTrainingService : IUserTrainingService, IAppService
    {
       /// <summary>
       /// Each early exit returns a typed ApiResult error instead of throwing; any exception thrown
       /// later is caught at the end and turned into a server-error result.
       /// </summary>
       public async Task<ApiResult<AttestationPdfDownloadResponse>> DownloadAttestationPdfAsync(TrainingCategoryEnum type, Guid assignedTrainingId)
        {
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // The session user is looked up again in the database, so a session whose user row
                // no longer exists is treated as unauthorized.
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (user == null)
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

                // The category metadata is checked before any assignment query, so a category
                // without attestation support is rejected without touching the assignment.
                var metadata = _metadataFactory.GetMetadata(type);
                if (!metadata.SupportsAttestation)
                    return ApiResult.ResponseConflict($"Attestation download is not available for the '{metadata.DisplayName}' category.");

                // Filtering on both the id and AssignedToId limits the lookup to the caller's own
                // assignment, and soft-deleted rows are excluded. The includes load everything the
                // HTML needs: the training, the assignee with department names, and the assigner's
                // owned organization.
                var assignedTraining = await _context.AssignedTrainings
                    .Include(at => at.Training)
                    .Include(at => at.AssignedTo)
                        .ThenInclude(u => u.UserDepartments)
                            .ThenInclude(ud => ud.Department)
                    .Include(at => at.AssignedBy)
                        .ThenInclude(ab => ab.OwnedOrganization)
                    .Where(at => at.Id == assignedTrainingId && at.AssignedToId == userInfo.Id && !at.IsDeleted)
                    .FirstOrDefaultAsync();

                // A missing record and someone else's record both produce the same not-found
                // message.
                if (assignedTraining == null)
                    return ApiResult.ResponseNotFound("Attestation record not found or you do not have access to it.");

                // The requested category must match the training's stored category, so an id
                // cannot be fetched through a different category route.
                if (assignedTraining.Training.Category != type)
                    return ApiResult.ResponseBadRequest("Training category does not match.");

                if (!assignedTraining.Training.IsCertificateAttestationDownloadEnabled)
                    return ApiResult.ResponseConflict("Attestation download is not enabled for this training.");

                // Without an assigner or an owned organization there is no logo, and the name
                // shown later falls back to "Organization".
                var organization = assignedTraining.AssignedBy?.OwnedOrganization;
                string orgLogoPath = null;
                if (organization != null)
                {
                    var orgMedia = await _media.GetAttachmentForAsync<Organization>(organization.Id);
                    if (orgMedia != null && !string.IsNullOrEmpty(orgMedia.FilePath))
                        orgLogoPath = orgMedia.FilePath;
                }

                // Hosts are compared case-insensitively. The logo host is added only when the path
                // parses as an absolute URI, so a relative path does not widen the list.
                var allowedHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "assets.example" };
                if (orgLogoPath != null && Uri.TryCreate(orgLogoPath, UriKind.Absolute, out var logoUri))
                    allowedHosts.Add(logoUri.Host);

                // Encoded once here and reused both as the visible name and as the logo's alt
                // attribute.
                var orgName = WebUtility.HtmlEncode(organization?.Name ?? "Organization");

                // Styles are inlined in the head so the page needs no external stylesheet while
                // JavaScript is off and requests are filtered.
                var htmlContent = new StringBuilder();
                htmlContent.AppendLine("<!DOCTYPE html>");
                htmlContent.AppendLine("<html><head><meta charset='utf-8'><style>");
                htmlContent.AppendLine("body { font-family: 'Segoe UI', Arial, sans-serif; margin: 0; padding: 0; color: #384860; background: #fff; }");
                htmlContent.AppendLine(".page { max-width: 650px; margin: 0 auto; padding: 0 40px 40px; box-sizing: border-box; }");
                htmlContent.AppendLine(".page-header { display: flex; justify-content: space-between; align-items: center; padding: 20px 0 24px; }");
                htmlContent.AppendLine(".org-branding { display: flex; align-items: center; gap: 12px; }");
                htmlContent.AppendLine(".org-logo { width: 48px; height: 48px; border-radius: 50%; object-fit: cover; border: 2px solid #e0e0e0; }");
                htmlContent.AppendLine(".org-name { font-size: 18px; font-weight: 700; color: #071829; }");
                htmlContent.AppendLine(".page-logo img { height: 24px; width: auto; }");
                htmlContent.AppendLine(".heading { text-align: center; font-size: 22px; font-weight: 700; color: #071829; margin: 0 0 32px; letter-spacing: -0.5px; }");
                htmlContent.AppendLine(".attestation-content { padding: 0 24px; line-height: 1.7; font-size: 14px; }");
                htmlContent.AppendLine(".attestation-content p { margin: 0 0 12px; }");
                htmlContent.AppendLine(".signature-section { margin-top: 48px; padding-top: 24px; border-top: 2px solid #e0e0e0; padding-left: 24px; padding-right: 24px; }");
                htmlContent.AppendLine(".signature-label { font-size: 12px; font-weight: 600; color: #384860; text-transform: uppercase; letter-spacing: 0.5px; margin-bottom: 12px; }");
                htmlContent.AppendLine(".signature-image { max-width: 280px; max-height: 90px; display: block; }");
                htmlContent.AppendLine("</style></head><body>");
                htmlContent.AppendLine("<div class='page'>");
                htmlContent.AppendLine("<div class='page-header'>");
                htmlContent.AppendLine("<div class='org-branding'>");
                // The logo element is emitted only when a file path was found; the organization
                // name is always shown.
                if (!string.IsNullOrEmpty(orgLogoPath))
                    htmlContent.AppendLine($"<img src='{WebUtility.HtmlEncode(orgLogoPath)}' class='org-logo' alt='{orgName}' />");
                htmlContent.AppendLine($"<span class='org-name'>{orgName}</span>");
                htmlContent.AppendLine("</div>");
                htmlContent.AppendLine("<div class='page-logo'>");
                htmlContent.AppendLine("<img src='https://assets.example/images/logo.png' alt='EzEltaVik' />");
                htmlContent.AppendLine("</div>");
                htmlContent.AppendLine("</div>");

                htmlContent.AppendLine("<h1 class='heading'>Attestation Statement</h1>");

                // Placeholders are substituted only in non-blank text. The text itself is inserted
                // as raw HTML, while user-derived values are HTML-encoded before substitution.
                var attestationHtml = assignedTraining.Training.AttestationText ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(attestationHtml))
                {
                    // Both policy_title and procedure_title map to the training title. Departments
                    // are joined with commas, so "Sales" and "Ops" become "Sales, Ops". The
                    // timestamp uses MM/dd/yyyy, or "N/A" when the assignment has not been
                    // attested.
                    attestationHtml = attestationHtml
                        .Replace("{{userfirstname}}", WebUtility.HtmlEncode(assignedTraining.AssignedTo.FirstName ?? ""))
                        .Replace("{{userlastname}}", WebUtility.HtmlEncode(assignedTraining.AssignedTo.LastName ?? ""))
                        .Replace("{{email}}", WebUtility.HtmlEncode(assignedTraining.AssignedTo.Email?.Address ?? ""))
                        .Replace("{{policy_title}}", WebUtility.HtmlEncode(assignedTraining.Training.Title ?? ""))
                        .Replace("{{procedure_title}}", WebUtility.HtmlEncode(assignedTraining.Training.Title ?? ""))
                        .Replace("{{department}}", WebUtility.HtmlEncode(assignedTraining.AssignedTo.UserDepartments != null
                            ? string.Join(", ", assignedTraining.AssignedTo.UserDepartments.Select(d => d.Department?.Name ?? ""))
                            : ""))
                        .Replace("{{attestation_timestamp}}", assignedTraining.AttestedAt?.ToString("MM/dd/yyyy") ?? "N/A")
                        .Replace("{{organization_name}}", WebUtility.HtmlEncode(assignedTraining.AssignedBy?.OwnedOrganization?.Name ?? ""));
                }

                // The attestation block is written even when the text is empty, which leaves an
                // empty div under the heading.
                htmlContent.AppendLine("<div class='attestation-content'>");
                htmlContent.AppendLine(attestationHtml);
                htmlContent.AppendLine("</div>");

                // The stored signature path is turned into a URL with an argument of 30. The
                // result is read dynamically through its Status and Location members, and the
                // section is added only when Status is 200 and Location is set.
                if (!string.IsNullOrWhiteSpace(assignedTraining.SignaturePath))
                {
                    dynamic signatureUrl = await _fileStorage.GetFileUrlAsync(assignedTraining.SignaturePath, 30);
                    if (signatureUrl.Status == 200 && signatureUrl.Location != null)
                    {
                        htmlContent.AppendLine("<div class='signature-section'>");
                        htmlContent.AppendLine("<div class='signature-label'>Signature:</div>");
                        string signatureRaw = signatureUrl.Location.ToString();
                        // The signature URL's host joins the allowed set before rendering.
                        // Otherwise the request filter would abort the image load.
                        if (Uri.TryCreate(signatureRaw, UriKind.Absolute, out var signatureUri))
                            allowedHosts.Add(signatureUri.Host);
                        string signatureLocation = WebUtility.HtmlEncode(signatureUrl.Location.ToString());
                        htmlContent.AppendLine($"<img src='{signatureLocation}' class='signature-image' alt='Signature' />");
                        htmlContent.AppendLine("</div>");
                    }
                }

                htmlContent.AppendLine("</div></body></html>");

                // These are common Linux install locations for Chrome and Chromium, checked in
                // this order.
                var chromePaths = new[] {
                    "/usr/bin/google-chrome",
                    "/usr/bin/google-chrome-stable",
                    "/usr/bin/chromium",
                    "/usr/bin/chromium-browser",
                    "/snap/bin/chromium",
                    "/usr/local/bin/chrome",
                    "/usr/local/bin/chromium"
                };

                // When none of the paths exists, ExecutablePath stays unset and PuppeteerSharp
                // uses its own default browser location.
                var existingPath = chromePaths.FirstOrDefault(System.IO.File.Exists);

                // The two sandbox flags disable Chromium's sandboxing, as is often needed when
                // running as root in containers.
                var launchOptions = new LaunchOptions
                {
                    Headless = true,
                    Args = new[] { "--no-sandbox", "--disable-setuid-sandbox" }
                };

                if (!string.IsNullOrEmpty(existingPath))
                {
                    launchOptions.ExecutablePath = existingPath;
                }

                IBrowser browser = null;
                try
                {
                    browser = await Puppeteer.LaunchAsync(launchOptions);
                }
                catch (Exception)
                {
                    // The fallback runs only when the first launch had no explicit path. It tries
                    // each listed path that exists, clearing the path again after a failed
                    // attempt.
                    if (string.IsNullOrEmpty(launchOptions.ExecutablePath))
                    {
                        foreach (var fp in chromePaths)
                        {
                            if (System.IO.File.Exists(fp))
                            {
                                launchOptions.ExecutablePath = fp;
                                try
                                {
                                    browser = await Puppeteer.LaunchAsync(launchOptions);
                                    break;
                                }
                                catch { launchOptions.ExecutablePath = null; }
                            }
                        }
                    }

                    // Rethrowing keeps the first launch exception, which the outer catch then logs
                    // and reports.
                    if (browser == null)
                        throw;
                }

                byte[] pdfBytes;
                try
                {
                    // The page is disposed when the block ends, and the browser is disposed in the
                    // finally, even when rendering throws.
                    using var page = await browser.NewPageAsync();
                    // JavaScript is off, so the page content can run no scripts while rendering.
                    await page.SetJavaScriptEnabledAsync(false);
                    // Interception has to be on before the Request handler is attached and before
                    // content is set, or requests would go out unchecked.
                    await page.SetRequestInterceptionAsync(true);
                    page.Request += async (sender, e) =>
                    {
                        // A request continues only if it is not a navigation, is an absolute http
                        // or https URL, and targets an allowed host. Everything else is aborted,
                        // so a broken image shows up instead of a failed render.
                        if (!e.Request.IsNavigationRequest
                            && Uri.TryCreate(e.Request.Url, UriKind.Absolute, out var reqUri)
                            && (reqUri.Scheme == Uri.UriSchemeHttps || reqUri.Scheme == Uri.UriSchemeHttp)
                            && allowedHosts.Contains(reqUri.Host))
                            await e.Request.ContinueAsync();
                        else
                            await e.Request.AbortAsync();
                    };
                    // Setting the content starts the image requests, which pass through the
                    // interception handler above.
                    await page.SetContentAsync(htmlContent.ToString());
                    // Waiting for network idle lets the allowed images finish loading before the
                    // PDF is captured.
                    await page.WaitForNetworkIdleAsync();

                    // Portrait A4 at scale 1 with 20mm top and bottom and 15mm side margins.
                    // PrintBackground keeps the CSS borders and colours, and the CSS page size is
                    // ignored in favour of A4.
                    pdfBytes = await page.PdfDataAsync(new PdfOptions
                    {
                        Format = PaperFormat.A4,
                        Landscape = false,
                        PrintBackground = true,
                        PreferCSSPageSize = false,
                        Scale = 1.0m,
                        MarginOptions = new MarginOptions
                        {
                            Top = "20mm",
                            Right = "15mm",
                            Bottom = "20mm",
                            Left = "15mm"
                        }
                    });
                }
                finally
                {
                    // The browser is disposed whether or not the PDF was produced, so no Chromium
                    // process outlives the request.
                    browser.Dispose();
                }

                // The names are joined with an underscore and spaces become underscores, so "Ana
                // Maria" and "Lopez" give "Ana_Maria_Lopez". The name falls back to "User" only
                // when the result is blank.
                var safeFirstName = $"{assignedTraining.AssignedTo.FirstName}_{assignedTraining.AssignedTo.LastName}".Trim().Replace(" ", "_");
                if (string.IsNullOrWhiteSpace(safeFirstName))
                    safeFirstName = "User";

                // The date stamp is the UTC server date in yyyyMMdd form, not the attestation
                // date, so files like Attestation_Ana_Maria_Lopez_yyyyMMdd.pdf differ only by
                // download day.
                var timestamp = DateTime.UtcNow.ToString("yyyyMMdd");
                var fileName = $"Attestation_{safeFirstName}_{timestamp}.pdf";

                return ApiResult.ResponseSuccess(new AttestationPdfDownloadResponse
                {
                    PdfBytes = pdfBytes,
                    FileName = fileName
                });
            }
            catch (Exception ex)
            {
                // The assignment id is logged as a structured property. The response carries the
                // inner exception's message when there is one, otherwise the outer message.
                _logger.LogError(ex, "DownloadAttestationPdfAsync failed for AssignedTraining {AssignedTrainingId}: {Message}", assignedTrainingId, ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
