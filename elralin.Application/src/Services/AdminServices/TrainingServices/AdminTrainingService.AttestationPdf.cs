/*
 * Generates a PDF attestation for one training assignment and returns its bytes and a download
 * file name. It checks that the caller's resolved parent id owns the organization of the user who
 * made the assignment. It then fills the training's attestation template and builds an HTML page
 * with an organization logo and an optional signature image. Headless Chromium, driven through
 * PuppeteerSharp, renders the page to A4 while only approved image hosts may load. Any exception
 * along the way is logged and returned as a server-error result instead of propagating.
 */
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using AutoMapper;
using FluentEmail.Core;
using Google.Apis.Storage.v1.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace elralin.Application.Services.AdminServices.TrainingServices;

public partial class AdminTrainingService : IAdminTrainingService, IAppService
{
    public async Task<ApiResult<AttestationPdfDownloadResponse>> DownloadAttestationPdfAsync(Guid assignedTrainingId)
    {
        try
        {
            // The session user must still exist in the database; otherwise the call stops with an
            // unauthorized result before any assignment data is read.
            var userInfo = _currentUser.GetCurrentUser();
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // The parent id is the ownership key compared against the assigner's organization
            // below.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            // The trainee's departments and the assigner's owned organization are eager-loaded
            // because the placeholders and the access check below read them.
            var assignment = await _context.AssignedTrainings
                .Include(at => at.Training)
                .Include(at => at.AssignedTo)
                .ThenInclude(u => u.UserDepartments)
                .ThenInclude(ud => ud.Department)
                .Include(at => at.AssignedBy)
                .ThenInclude(ab => ab.OwnedOrganization)
                .FirstOrDefaultAsync(at => at.Id == assignedTrainingId);

            if (assignment is null)
                return ApiResult.ResponseNotFound("Attestation record not found.");

            // Access requires the assigner's owned organization to have UserId equal to the
            // caller's parent id; a missing assigner or organization makes the left side null.
            if (assignment.AssignedBy?.OwnedOrganization?.UserId != parentId)
                return ApiResult.ResponseUnauthorized("You do not have access to this attestation.");

            // A null template becomes empty. A blank template skips substitution entirely and
            // yields an empty content block.
            var template = assignment.Training.AttestationText ?? string.Empty;
            string resolved = template;
            if (!string.IsNullOrWhiteSpace(resolved))
            {
                // Each value is HTML-encoded before substitution, but the template text itself is
                // written into the page unencoded, so it can carry its own markup. Both title
                // placeholders take the training title. Departments are joined with ", ", so
                // departments Sales and HR give "Sales, HR". A null department contributes an
                // empty entry. A missing AttestedAt prints "N/A".
                resolved = resolved
                    .Replace("{{userfirstname}}", WebUtility.HtmlEncode(assignment.AssignedTo.FirstName ?? ""))
                    .Replace("{{userlastname}}", WebUtility.HtmlEncode(assignment.AssignedTo.LastName ?? ""))
                    .Replace("{{email}}", WebUtility.HtmlEncode(assignment.AssignedTo.Email?.Address ?? ""))
                    .Replace("{{policy_title}}", WebUtility.HtmlEncode(assignment.Training.Title ?? ""))
                    .Replace("{{procedure_title}}", WebUtility.HtmlEncode(assignment.Training.Title ?? ""))
                    .Replace("{{department}}", WebUtility.HtmlEncode(assignment.AssignedTo.UserDepartments != null
                        ? string.Join(", ", assignment.AssignedTo.UserDepartments.Select(d => d.Department?.Name ?? ""))
                        : ""))
                    .Replace("{{attestation_timestamp}}", WebUtility.HtmlEncode(assignment.AttestedAt?.ToString("MM/dd/yyyy") ?? "N/A"))
                    .Replace("{{organization_name}}", WebUtility.HtmlEncode(assignment.AssignedBy?.OwnedOrganization?.Name ?? ""));
            }

            string? orgLogoUrl = null;
            var ownerOrg = assignment.AssignedBy?.OwnedOrganization;
            if (ownerOrg is not null)
            {
                // Only an attachment with a non-empty FilePath becomes the logo URL.
                var logo = await _media.GetAttachmentForAsync<Organization>(ownerOrg.Id);
                if (logo is not null && !string.IsNullOrEmpty(logo.FilePath))
                    orgLogoUrl = logo.FilePath;
            }

            // Request interception below lets through only hosts in this case-insensitive set. The
            // built-in host serves the fixed header image. The logo host is added only when its
            // path parses as an absolute URI.
            var allowedHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "assets.example" };
            if (orgLogoUrl is not null && Uri.TryCreate(orgLogoUrl, UriKind.Absolute, out var logoUri))
                allowedHosts.Add(logoUri.Host);

            // The encoded name, or the fallback "Organization", is used both as the logo alt text
            // and as the visible heading.
            var orgName = WebUtility.HtmlEncode(ownerOrg?.Name ?? "Organization");
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset='utf-8'><style>");
            html.AppendLine("body { font-family: 'Segoe UI', Arial, sans-serif; margin: 0; padding: 0; color: #384860; background: #fff; }");
            html.AppendLine(".page { max-width: 650px; margin: 0 auto; padding: 0 40px 40px; box-sizing: border-box; }");
            html.AppendLine(".page-header { display: flex; justify-content: space-between; align-items: center; padding: 20px 0 24px; }");
            html.AppendLine(".org-branding { display: flex; align-items: center; gap: 12px; }");
            html.AppendLine(".org-logo { width: 48px; height: 48px; border-radius: 50%; object-fit: cover; border: 2px solid #e0e0e0; }");
            html.AppendLine(".org-name { font-size: 18px; font-weight: 700; color: #071829; }");
            html.AppendLine(".page-logo img { height: 24px; width: auto; }");
            html.AppendLine(".heading { text-align: center; font-size: 22px; font-weight: 700; color: #071829; margin: 0 0 32px; letter-spacing: -0.5px; }");
            html.AppendLine(".attestation-content { padding: 0 24px; line-height: 1.7; font-size: 14px; }");
            html.AppendLine(".attestation-content p { margin: 0 0 12px; }");
            html.AppendLine(".signature-section { margin-top: 48px; padding-top: 24px; border-top: 2px solid #e0e0e0; padding-left: 24px; padding-right: 24px; }");
            html.AppendLine(".signature-label { font-size: 12px; font-weight: 600; color: #384860; text-transform: uppercase; letter-spacing: 0.5px; margin-bottom: 12px; }");
            html.AppendLine(".signature-image { max-width: 280px; max-height: 90px; display: block; }");
            html.AppendLine("</style></head><body>");
            html.AppendLine("<div class='page'>");
            html.AppendLine("<div class='page-header'>");
            html.AppendLine("<div class='org-branding'>");
            // The logo image is emitted only when an attachment path was found; the name span is
            // always written.
            if (!string.IsNullOrEmpty(orgLogoUrl))
                html.AppendLine($"<img src='{WebUtility.HtmlEncode(orgLogoUrl)}' class='org-logo' alt='{orgName}' />");
            html.AppendLine($"<span class='org-name'>{orgName}</span>");
            html.AppendLine("</div>");
            html.AppendLine("<div class='page-logo'>");
            html.AppendLine("<img src='https://assets.example/public-bucket/lms-images/EzEltaVikNewLogo.png' alt='EzEltaVik' />");
            html.AppendLine("</div>");
            html.AppendLine("</div>");
            html.AppendLine("<h1 class='heading'>Attestation Statement</h1>");
            html.AppendLine("<div class='attestation-content'>");
            // The resolved template is inserted as raw HTML here.
            html.AppendLine(resolved);
            html.AppendLine("</div>");
            if (!string.IsNullOrWhiteSpace(assignment.SignaturePath))
            {
                // The result is read dynamically, so a missing Status or Location member fails at
                // runtime and lands in the outer catch. Any non-200 status or null location
                // silently omits the signature section.
                dynamic sigUrl = await _fileStorage.GetFileUrlAsync(assignment.SignaturePath, 30);
                if (sigUrl.Status == 200 && sigUrl.Location != null)
                {
                    html.AppendLine("<div class='signature-section'>");
                    html.AppendLine("<div class='signature-label'>Signature:</div>");
                    string signatureRaw = sigUrl.Location.ToString();
                    // The signature host must be added before rendering, or interception would
                    // abort the image request.
                    if (Uri.TryCreate(signatureRaw, UriKind.Absolute, out var signatureUri))
                        allowedHosts.Add(signatureUri.Host);
                    string sigLocation = WebUtility.HtmlEncode(sigUrl.Location.ToString());
                    html.AppendLine($"<img src='{sigLocation}' class='signature-image' alt='Signature' />");
                    html.AppendLine("</div>");
                }
            }
            html.AppendLine("</div></body></html>");

            // The first existing path is used. If none exists, ExecutablePath stays unset and
            // PuppeteerSharp falls back to its own default browser lookup.
            var candidatePaths = new[]
            {
                "/usr/bin/google-chrome",
                "/usr/bin/google-chrome-stable",
                "/usr/bin/chromium",
                "/usr/bin/chromium-browser",
                "/snap/bin/chromium",
                "/usr/local/bin/chrome",
                "/usr/local/bin/chromium"
            };
            var chromeExe = candidatePaths.FirstOrDefault(File.Exists);

            // The sandbox flags let Chromium start in environments where its sandbox cannot be set
            // up, such as when running as root in a container.
            var launchOptions = new LaunchOptions
            {
                Headless = true,
                Args = new[] { "--no-sandbox", "--disable-setuid-sandbox" }
            };
            if (!string.IsNullOrEmpty(chromeExe))
                launchOptions.ExecutablePath = chromeExe;

            IBrowser? browser = null;
            Exception? lastError = null;
            try
            {
                browser = await Puppeteer.LaunchAsync(launchOptions);
            }
            catch (Exception ex)
            {
                lastError = ex;
            }
            // A retry over the candidates happens only when no explicit path was used. Each failed
            // candidate resets the path, and the loop stops at the first successful launch.
            if (lastError is not null)
            {
                if (string.IsNullOrEmpty(launchOptions.ExecutablePath))
                {
                    foreach (var path in candidatePaths)
                    {
                        if (!File.Exists(path)) continue;
                        launchOptions.ExecutablePath = path;
                        try
                        {
                            browser = await Puppeteer.LaunchAsync(launchOptions);
                            break;
                        }
                        catch { launchOptions.ExecutablePath = null; }
                    }
                }
                // If nothing launched, the first launch error is rethrown with its original stack
                // trace and is handled by the outer catch.
                if (browser is null)
                    ExceptionDispatchInfo.Capture(lastError).Throw();
            }

            byte[] pdfBytes;
            // Past this point browser is non-null, because a failed launch has already thrown.
            // Both browser and page are disposed once the PDF bytes are captured.
            using (browser)
            using (var page = await browser!.NewPageAsync())
            {
                // With interception on, every request waits for the handler, which must either
                // continue or abort it. Only non-navigation http or https requests to an allowed
                // host continue. A data URI, an unlisted host or any navigation request is
                // aborted.
                await page.SetJavaScriptEnabledAsync(false);
                await page.SetRequestInterceptionAsync(true);
                page.Request += async (sender, e) =>
                {
                    if (!e.Request.IsNavigationRequest
                        && Uri.TryCreate(e.Request.Url, UriKind.Absolute, out var reqUri)
                        && (reqUri.Scheme == Uri.UriSchemeHttps || reqUri.Scheme == Uri.UriSchemeHttp)
                        && allowedHosts.Contains(reqUri.Host))
                        await e.Request.ContinueAsync();
                    else
                        await e.Request.AbortAsync();
                };
                await page.SetContentAsync(html.ToString());
                // Waiting for network idle lets the allowed images finish loading before the page
                // is printed.
                await page.WaitForNetworkIdleAsync();
                // Portrait A4 keeps CSS backgrounds and uses 20mm top and bottom and 15mm side
                // margins, overriding any CSS page size.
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

            // Spaces become underscores, so first name "A B" and last name "C" give "A_B_C". Both
            // names missing still produce "_", because the separator is always present.
            var userName = $"{assignment.AssignedTo.FirstName}_{assignment.AssignedTo.LastName}".Trim().Replace(" ", "_");
            if (string.IsNullOrWhiteSpace(userName))
                userName = "User";

            // The date comes from UTC, so the file name can differ from the local calendar day.
            var date = DateTime.UtcNow.ToString("yyyyMMdd");
            var fileName = $"Attestation_{userName}_{date}.pdf";

            return ApiResult.ResponseSuccess(new AttestationPdfDownloadResponse
            {
                PdfBytes = pdfBytes,
                FileName = fileName
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "DownloadAttestationPdfAsync failed for AssignedTraining {AssignedTrainingId}: {Message}", assignedTrainingId, ex.Message);
            // The inner exception's message is preferred when present; otherwise the outer message
            // is returned to the caller.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
