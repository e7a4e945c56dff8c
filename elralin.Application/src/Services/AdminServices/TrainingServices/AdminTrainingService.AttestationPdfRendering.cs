/*
 * Turns an assigned training's attestation into a PDF. Access is checked against the current
 * user's license plan, then an HTML page is either built from checklist items or taken from the
 * stored form HTML. Headless Chromium prints that page, and the bytes are uploaded to blob storage
 * and recorded as a media attachment. Failures inside the try, including the not-found exceptions
 * thrown there, come back as a failed ApiResult rather than escaping. A separate helper saves an
 * event log, then stores a binary snapshot of its fields on the same row.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Mappers;
using elralin.Application.Responses.TenantManagementResponses;
using elralin.Application.Responses.TrainingResponses;
using elralin.Application.Responses.UserResponses;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TenantAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Enums;
using elralin.Domain.Enums.EU_Evidence;
using elralin.Infrastructure.Helpers.AppSettings;
using elralin.Infrastructure.Helpers.Utils;
using elralin.Infrastructure.Services.FileUploadService;
using elralin.Shared.Abstractions;
using elralin.Shared.AppConstants;
using elralin.Shared.DynamicEntities;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using OneOf.Types;
using PuppeteerSharp;
using PuppeteerSharp.Media;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;

namespace elralin.Application.Services.AdminServices.TrainingServices
{
    public partial class AdminTrainingService : IAdminTrainingService, IAppService
    {
        /// <summary>
        /// The response holds a path derived from the uploaded blob URL, while the new
        /// MediaAttachment stores the full URL and is keyed to the assigned training's Id.
        /// </summary>
        public async Task<ApiResult<AttestationPdfDownloadResponse>> DownloadAssignedTrainingAsAttestationPdfAsync(Guid assignedTrainingId)
        {
            string generatedHtml = null;
            string pdfUrl = null;

            try
            {
                // If no user is found, the property reads below throw, and the catch turns that
                // into a Failure result.
                var currentUser = await _userService.FindOrNullAsync(_currentUser.UserId);
                // A missing training throws ApiException, which the catch below converts into a
                // Failure carrying its message.
                var assignedTraining = await _currentRequestDbContext.assignedTrainings.FirstOrDefaultAsync(x => x.Id == assignedTrainingId)
                        ?? throw new ApiException($"Assigned training {assignedTrainingId} not found");

                // The user's LicensePlanCode must appear in AvailableFor; an empty list makes All
                // true, so access is forbidden.
                if (assignedTraining.AvailableFor!.All(c => c != currentUser.LicensePlanCode))
                    return ApiResult<AttestationPdfDownloadResponse>.Forbidden("Access denied");

                string attestationData = "";
                var organization = await _currentRequestDbContext.organizations.FirstOrDefaultAsync(x => x.Id == currentUser.OrganizationId)
                    ?? throw new ApiException($"Organization {currentUser.OrganizationId} not found");

                StringBuilder htmlBuilder;
                htmlBuilder = new StringBuilder();

                // Only the checklist type builds HTML here. Every other type appends the stored
                // form HTML unchanged, and a null value appends nothing.
                switch (assignedTraining.TrainingQuestionType)
                {
                    case TrainingQuestionType.AttestationChecklist:
                        foreach (var item in assignedTraining.AttachedAttestationFormItems)
                        {
                            // Each item becomes one line: checked items show &#10004; (a check
                            // mark) and unchecked ones show &#9744; (an empty box). The title is
                            // HTML-encoded, so a title like a<b prints literally.
                            attestationData += $"<i class=\"d-block mt-2\">( {(item.IsChecked ? "&#10004;" : "&#9744;")}) {System.Net.WebUtility.HtmlEncode(item.Title)}</i>";
                        }
                        // A missing title or description falls back to fixed text. The heading
                        // reads "Additional Attestation:" for regulator organizations and
                        // "Attestation Checklist:" otherwise.
                        htmlBuilder.Append(elralin.Infrastructure.Helpers.Utils.TrainingHtmlTemplateUtils.WrapAiHtml(assignedTraining.Title ?? "Untitled", assignedTraining.Description ?? "No Description",
                            $"<br><br><div class=\"col-12 col-lg-9\">" +
                            $"<h4 class=\"fs-5 fw-semibold mb-2\">{(organization.OrganizationType == OrganizationType.Regulator ? "Additional Attestation:" : "Attestation Checklist:")}</h4>" +
                            $"<div class=\"row g-3\"><div class=\"row g-3\">{attestationData}" +
                            $"</div></div></div>"));
                        break;
                    default:
                        htmlBuilder.Append(assignedTraining.AttestationFormHtml);
                        break;
                }

                generatedHtml = htmlBuilder.ToString();

                // Throws FileNotFoundException when neither Chromium path exists, which also ends
                // in the catch.
                var fileBytes = await RenderHtmlAsPdfAsync(generatedHtml);

                //Upload to cloud storage
                var blobClient = _blobStorageProvider.GetAdminClient();
                // The upload goes into the AttestationFiles folder, and that same folder name is
                // later the start marker when the download path is derived.
                pdfUrl = await _blobStorageProvider.UploadFileBytesAsync(fileBytes, $"{ CommonApplicationUtils.GenerateSafeFileNameWithRandomString(assignedTraining.Title ?? "AttestationFile", "application/pdf")}",
                                "application/pdf", blobClient, AppStrings.CloudFolderNames.AttestationFiles);

                //Create new attachment for this resource
                var attestationFileAttachment = new MediaAttachment
                {
                    Name = System.IO.Path.GetFileName(pdfUrl!),
                    Url = pdfUrl!,
                    UploadedFor = MediaAttachmentReferenceType.AttestationFormResponseFile,
                    ResourceReferenceId = assignedTraining.Id,
                };

                // The attachment is saved before the download path is built, so a later failure
                // still leaves the upload and its record in place.
                _currentRequestDbContext.mediaAttachments.Add(attestationFileAttachment);
                await _currentRequestDbContext.SaveChangesAsync();

                // The stored URL is cut from the folder name onward, with includeStart keeping the
                // folder name itself and an empty end.
                var pdfDownloadUrl = $"{CommonApplicationUtils.ExtractQueryBetweenStartAndEnd(
                            start: AppStrings.CloudFolderNames.AttestationFiles,
                            end: "",
                            url: attestationFileAttachment.Url,
                            includeStart: true)}";
                _currentRequestDbContext.assignedTrainings.Update(assignedTraining);
                await _currentRequestDbContext.SaveChangesAsync();

                return ApiResult<AttestationPdfDownloadResponse>.Success(new AttestationPdfDownloadResponse
                {
                    PdfUrl = pdfDownloadUrl,
                });
            }
            catch (Exception ex)
            {
                // Only the fixed message and ex.Message leave this method; the exception itself is
                // not rethrown.
                return ApiResult<AttestationPdfDownloadResponse>.Failure("Failed to generate attestation PDF", ex.Message);
            }
        }
        /// <summary>
        /// Saves the log, builds a binary record of its fields into EventData, then saves again, so
        /// each call makes two database round trips. Errors return Failure with the exception text
        /// instead of throwing.
        /// </summary>
        private async Task<ApiResult> CreateEventLogAsync(EventLog eventLog)
        {
            try
            {
                // The first save happens before the bytes are built, so the row exists even if the
                // second save fails.
                _currentRequestDbContext.eventLogs.Add(eventLog);
                await _currentRequestDbContext.SaveChangesAsync();

                // Append eventLog as raw bytes into EventData
                using var ms = new MemoryStream();
                using var writer = new BinaryWriter(ms, System.Text.Encoding.UTF8);
                // Each Guid is written as its 16 raw bytes with no length prefix, so the four ids
                // fill the first 64 bytes at fixed offsets.
                writer.Write(eventLog.Id.ToByteArray());
                writer.Write(eventLog.DoerId.ToByteArray());
                writer.Write(eventLog.OrganizationId.ToByteArray());
                writer.Write(eventLog.ResourceId.ToByteArray());
                // Strings are written length-prefixed in UTF-8, and null becomes an empty string
                // taking one byte for its zero length. A reader must take the strings in this
                // order: EventType, EventAction, Note, Payload.
                writer.Write(eventLog.EventType ?? "");
                writer.Write(eventLog.EventAction ?? "");
                writer.Write(eventLog.Note ?? "");
                writer.Write(eventLog.Payload ?? "");
                var bytes = ms.ToArray();
                eventLog.EventData = bytes;

                _currentRequestDbContext.eventLogs.Update(eventLog);
                await _currentRequestDbContext.SaveChangesAsync();

                return ApiResult.Success("Log success.");
            }
            catch (Exception ex)
            {
                return ApiResult.Failure("Failed to emit event: Error Message: " + ex.Message);
            }
        }
        /// <summary>
        /// Renders the fully structured attestation page in memory and returns the result as a flattened PDF.
        /// </summary>
        private async Task<byte[]> RenderHtmlAsPdfAsync(string html)
        {
            // Resolved before launch, so a missing browser fails early with both checked paths in
            // the message.
            var browserPath = ResolveChromiumBrowser();

            // The sandbox and zygote are off and the browser runs as a single process, with
            // extensions, sync and background work disabled. The srgb color profile keeps colors
            // consistent in the output.
            var launchOptions = new LaunchOptions
            {
                Headless = true,
                Args = new[]
                {
                    "--no-sandbox",
                    "--disable-setuid-sandbox",
                    "--single-process",
                    "--no-zygote",
                    "--no-first-run",
                    "--disable-extensions",
                    "--disable-background-networking",
                    "--disable-background-timer-throttling",
                    "--disable-renderer-backgrounding",
                    "--disable-backgrounding-occluded-windows",
                    "--disable-client-side-phishing-detection",
                    "--disable-default-apps",
                    "--disable-hang-monitor",
                    "--disable-popup-blocking",
                    "--disable-prompt-on-repost",
                    "--disable-sync",
                    "--force-color-profile=srgb",
                    "--hide-scrollbars",
                    "--metrics-recording-only",
                    "--mute-audio",
                    "--no-pings"
                },
                ExecutablePath = browserPath
            };

            // A new browser is launched for each call; it and the page are disposed through await
            // using when the method returns.
            await using var browser = await Puppeteer.LaunchAsync(launchOptions);

            var htmlDocument = html;

            await using var page = await browser.NewPageAsync();

            // Networkidle0 makes SetContentAsync wait until the page has had no network
            // connections for a short quiet period, so linked styles or images load before
            // printing.
            await page.SetContentAsync(htmlDocument, new NavigationOptions
            {
                WaitUntil = new[] { WaitUntilNavigation.Networkidle0 }
            });

            // Backgrounds are printed and the header and footer templates are enabled. Chromium
            // fills the pageNumber and totalPages spans, so the second page of three reads Page 2
            // of 3. Side margins are 20mm, the top 0mm and the bottom 4mm.
            var pdfOptions = new PdfOptions
            {
                PrintBackground = true,
                DisplayHeaderFooter = true,
                MarginOptions = new MarginOptions
                {
                    Top = "0mm",
                    Right = "20mm",
                    Bottom = "4mm",
                    Left = "20mm"
                },
                HeaderTemplate =
                    "<style>; font-size: 6px; height: 8px;width:100%; display: flex;justify-content: end; padding:  0;> <span style=\"display:flex; align-itens:center; color:white;\">Page <span class=\"pageNumber\"></span> of <span class=\"totalPages\"></span> &nbsp;&nbsp; </span></div>",
                FooterTemplate =
                    "<style>; font-size: 6px; height: 8px;width:100%; display: flex;justify-content: end; padding:  0;> <span style=\"display:flex; align-itens:center; color:white;\">Page <span class=\"pageNumber\"></span> of <span class=\"totalPages\"></span> &nbsp;&nbsp; </span></div>"
            };

            // The PDF is returned as bytes in memory; nothing is written to disk here.
            return await page.PdfDataAsync(pdfOptions);
        }

        /// <summary>
        /// Checks /usr/bin/chromium first, then /usr/bin/chromium-browser, and returns the first
        /// that exists.
        /// </summary>
        private static string ResolveChromiumBrowser()
        {
            var sharedBrowser = "/usr/bin/chromium";
            if (File.Exists(sharedBrowser)) return sharedBrowser;

            var dockerBrowser = "/usr/bin/chromium-browser";
            if (File.Exists(dockerBrowser)) return dockerBrowser;

            throw new FileNotFoundException(
                $"Browser not found. Checked {sharedBrowser} and {dockerBrowser}.");
        }
    }
}
