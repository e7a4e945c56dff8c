/*
 * Turns one assigned training into a downloadable PDF and marks a user's training modules as
 * completed, both for the user taken from _currentUser after checking that a matching Users row
 * exists. DownloadTrainingPdfAsync first tries the copy stored in cloud storage under a path keyed
 * by the assigned training id. Otherwise it builds HTML from the modules, screenshots it in
 * headless Chrome through PuppeteerSharp, cuts the image into A4 slices, builds a PDF with iText,
 * then encrypts and watermarks it. It uploads the result to the same path so later calls can serve
 * it. Both methods catch every exception, log it and return it as a server error.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Security.Claims;
using FluentEmail.Core;
using Google.Cloud.Storage.V1;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Extgstate;
using iText.Layout;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests;
using elralin.Application.Requests.AuthRequests;
using elralin.Application.Requests.UserRequests;
using elralin.Application.Responses;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Domain.Entities;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using OneOf;
using QRCoder;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace elralin.Application.Services.UserServices.TrainingServices;

public partial class UserTrainingService : IUserTrainingService, IAppService
{
    /// <summary>
    /// Generates a watermarked PDF for a training.
    /// When the trainee has already downloaded before, the stored file is served.
    /// Otherwise, or when replaceCloudFile is set, a new PDF is rendered and
    /// uploaded to cloud storage.
    /// </summary>
    public async Task<ApiResult<TrainingPdfDownloadResponse>> DownloadTrainingPdfAsync(
        TrainingCategoryEnum type, Guid assignedTrainingId, bool replaceCloudFile = false)
    {
        // Any exception in the steps below, including a browser launch failure that is rethrown,
        // ends in the server error response at the bottom.
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            // A token whose user id has no Users row is reported as a missing session, not as a
            // missing training.
            var userExists = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
            if (userExists is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // 1. Fetch assigned training with all modules
            var assignedTraining = await _context.AssignedTrainings
                .Include(at => at.Training)
                .ThenInclude(t => t.Modules)
                .Where(at => at.Id == assignedTrainingId && at.AssignedToId == userInfo.Id && !at.IsDeleted)
                .FirstOrDefaultAsync();

            // Filtering on AssignedToId and IsDeleted means another user's assignment, a
            // soft-deleted one and an unknown id all give the same NotFound.
            if (assignedTraining is null)
                return ApiResult.ResponseNotFound("Training assignment not found or you do not have access to it.");

            // The category check runs after the lookup, so a wrong type for an existing assignment
            // gives BadRequest instead of NotFound.
            if (assignedTraining.Training.Category != type)
                return ApiResult.ResponseBadRequest("Training category does not match.");

            // Every later step runs only when download is enabled. This check also decides
            // hasWatermark below.
            if (!assignedTraining.Training.IsTrainingDownloadEnabled)
                return ApiResult.ResponseConflict("Training content download is not enabled for this training.");

            var training = assignedTraining.Training;

            // Build the canonical cloud filename for this assigned training
            var safeTitle = string.Join("_", (training.Title ?? "Training").Split(Path.GetInvalidFileNameChars()));
            // Lookup and upload both use this path. It holds one file per assigned training and is
            // independent of the requested type. The title becomes safeTitle by replacing each
            // character from Path.GetInvalidFileNameChars with an underscore, so "Q1/Q2" becomes
            // "Q1_Q2".
            var cloudFileName = $"training-downloads/{assignedTrainingId}/{safeTitle}.pdf";

            // 2. Try to serve from cloud storage first.
            //    When replaceCloudFile is true, skip this and always re-render.
            if (!replaceCloudFile)
            {
                try
                {
                    // The result is read dynamically, so Status and Location are bound at run
                    // time. A status other than 200 falls through to rendering without a log
                    // entry.
                    dynamic signedUrl = await _fileStorage.GetFileUrlAsync(cloudFileName, 30);
                    if (signedUrl.Status == 200)
                    {
                        // The signed URL is downloaded here so the response carries the bytes
                        // themselves, not a link.
                        using var httpClient = new HttpClient();
                        var cloudPdfBytes = await httpClient.GetByteArrayAsync((string)signedUrl.Location);

                        _logger.LogInformation(
                            "Training PDF served from cloud: {FileName} ({Size} bytes) for AssignedTraining {AssignedTrainingId}, User {UserId}",
                            cloudFileName, cloudPdfBytes.Length, assignedTrainingId, userInfo.Id);

                        // A stored copy is named safeTitle.pdf, while a freshly rendered one gets
                        // the dated name built further down.
                        return ApiResult.ResponseSuccess(new TrainingPdfDownloadResponse
                        {
                            PdfBytes = cloudPdfBytes,
                            FileName = safeTitle + ".pdf"
                        });
                    }
                }
                catch (Exception cloudEx)
                {
                    // Any failure in the lookup or the download is only logged, and the method
                    // goes on to render a new PDF.
                    _logger.LogWarning(cloudEx,
                        "Cloud file not found or error fetching, will generate fresh PDF for AssignedTraining {AssignedTrainingId}: {Message}",
                        assignedTrainingId, cloudEx.Message);
                    // Fall through — generate a fresh one
                }
            }
            else
            {
                // With replaceCloudFile set, the stored copy is never read. The upload below
                // replaces what the lookup would return.
                _logger.LogInformation(
                    "Forcing PDF regeneration (replaceCloudFile=true) for AssignedTraining {AssignedTrainingId}, User {UserId}",
                    assignedTrainingId, userInfo.Id);
                // Fall through — generate a fresh one
            }

            // 3. Sort modules by index
            var modules = training.Modules?.OrderBy(m => m.Index).ToList() ?? new List<TrainingModule>();

            // 4. Build HTML for all modules — A4 portrait (794x1123 at 96 DPI)
            const int pageWidth = 794;
            // pageHeight is also the slice height used when the screenshot is cut. Each 1123-pixel
            // band becomes one PDF page.
            const int pageHeight = 1123;
            // The return at the download check leaves this always true on this path, so every
            // generated PDF is watermarked.
            var hasWatermark = training.IsTrainingDownloadEnabled;
            // An assignment without its own watermark text is stamped with "Confidential".
            var watermarkText = assignedTraining.WaterMarkText ?? "Confidential";
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset='utf-8'><style>");
            html.AppendLine("body { font-family: 'Segoe UI', Arial, sans-serif; margin: 0; padding: 0; color: #384860; background: #fff; }");
            html.AppendLine(".page { max-width: 800px; margin: 0 auto; padding: 20px 40px 40px; box-sizing: border-box; position: relative; z-index: 1; }");
            html.AppendLine(".module-title { font-size: 18px; font-weight: 700; color: #071829; margin: 24px 0 12px; }");
            html.AppendLine(".module-content { line-height: 1.7; font-size: 14px; }");
            html.AppendLine(".module-content p { margin: 0 0 12px; }");
            html.AppendLine("</style></head><body>");
            html.AppendLine("<div class='page'>");
            // Titles are HTML-encoded so characters such as < or & show as text and do not become
            // markup.
            html.AppendLine($"<h1 style='font-size: 22px; margin-bottom: 24px;'>{WebUtility.HtmlEncode(training.Title ?? "Training")}</h1>");
            foreach (var module in modules)
            {
                // A module without a title is named from its zero-based Index, so Index 0 shows as
                // "Module 1".
                html.AppendLine($"<div class='module-title'>{WebUtility.HtmlEncode(module.Title ?? $"Module {module.Index + 1}")}</div>");
                html.AppendLine("<div class='module-content'>");
                // MainContent is inserted without encoding so its markup renders. Empty or
                // whitespace-only content becomes an empty paragraph.
                html.AppendLine(string.IsNullOrWhiteSpace(module.MainContent) ? "<p></p>" : module.MainContent);
                html.AppendLine("</div>");
            }
            html.AppendLine("</div></body></html>");

            // 3. Render HTML to a full-page PNG screenshot with Puppeteer
            var commonChromePaths = new[] {
                "/usr/bin/google-chrome",       // Most Linux distros
                "/usr/bin/google-chrome-stable",// Debian/Ubuntu
                "/usr/bin/chromium",                // Chromium on Linux
                "/usr/bin/chromium-browser",        // Some distros
                "/snap/bin/chromium",               // Snap on Ubuntu
                "/usr/local/bin/chrome",            // Manual installs
                "/usr/local/bin/chromium"
            };
            // The first listed path that exists is used. When none exists, chromePath is null and
            // PuppeteerSharp's own default browser location applies.
            var chromePath = commonChromePaths.FirstOrDefault(File.Exists);

            // The two flags run Chrome without its sandbox.
            var launchOptions = new PuppeteerSharp.LaunchOptions
            {
                Headless = true,
                Args = new[] { "--no-sandbox", "--disable-setuid-sandbox" }
            };
            if (!string.IsNullOrEmpty(chromePath))
            {
                launchOptions.ExecutablePath = chromePath;
            }

            // If no Chrome found at common paths, PuppeteerSharp will auto-detect
            // Only override if we confirmed a path exists
            PuppeteerSharp.IBrowser browser = null;
            try
            {
                // Launch failure is handled below: a retry over the known paths, else the
                // exception is rethrown.
                browser = await PuppeteerSharp.Puppeteer.LaunchAsync(launchOptions);
            }
            catch (Exception launchEx)
            {
                // The retry runs only when no explicit path was set. It tries each listed path
                // that exists and clears ExecutablePath again after each failed attempt.
                if (string.IsNullOrEmpty(launchOptions.ExecutablePath))
                {
                    // Already using auto-detect — check if browser exists in cache
                    foreach (var path in commonChromePaths)
                    {
                        if (File.Exists(path))
                        {
                            launchOptions.ExecutablePath = path;
                            try
                            {
                                browser = await PuppeteerSharp.Puppeteer.LaunchAsync(launchOptions);
                                break;
                            }
                            catch { launchOptions.ExecutablePath = null; }
                        }
                    }
                }
                // The bare throw rethrows the first launch exception, not one from the retries.
                if (browser is null)
                    throw;
            }

            byte[] screenshotBytes;
            // Disposing the browser here closes Chrome once the screenshot bytes are held, before
            // the slow PDF work starts.
            using (browser)
            {
                using var page = await browser.NewPageAsync();
                // The viewport width fixes the layout width at 794 pixels. The height only sets
                // the first screen, since the screenshot below captures the full page.
                await page.SetViewportAsync(new PuppeteerSharp.ViewPortOptions
                {
                    Width = pageWidth,
                    Height = pageHeight
                });

                await page.SetContentAsync(html.ToString());
                // Waiting for network idle lets images referenced by module HTML load before the
                // screenshot is taken.
                await page.WaitForNetworkIdleAsync();

                screenshotBytes = await page.ScreenshotDataAsync(new PuppeteerSharp.ScreenshotOptions
                {
                    FullPage = true,
                    Type = PuppeteerSharp.ScreenshotType.Png
                });
            }

            // 4. Slice full-page screenshot into A4 pages and build PDF with iText
            // 5. Apply watermark to every page if enabled
            byte[] pdfBytes;
            int pageCount;
            using (var screenshotStream = new MemoryStream(screenshotBytes))
            using (var fullImage = Image.Load<Rgba32>(screenshotStream))
            {
                var totalImageHeight = fullImage.Height;
                // For example, a screenshot 2500 pixels tall gives ceiling(2500 / 1123) = 3 pages,
                // with slices of 1123, 1123 and 254 pixels.
                pageCount = (int)Math.Ceiling(totalImageHeight / (double)pageHeight);

                using var pdfOutputStream = new MemoryStream();
                var writer = new PdfWriter(pdfOutputStream);
                var pdfDoc = new PdfDocument(writer);

                var pageSize = iText.Kernel.Geom.PageSize.A4;
                var doc = new Document(pdfDoc, pageSize);
                doc.SetMargins(0, 0, 0, 0);

                for (int i = 0; i < pageCount; i++)
                {
                    var startY = i * pageHeight;
                    var sliceHeight = Math.Min(pageHeight, totalImageHeight - startY);

                    // Each slice starts at i × 1123 and is cropped to 794 pixels wide, so the
                    // image must be at least that wide.
                    using var slice = fullImage.Clone(ctx => ctx.Crop(new Rectangle(0, startY, pageWidth, sliceHeight)));

                    using var pngStream = new MemoryStream();
                    slice.SaveAsPng(pngStream);
                    var iTextImage = new iText.Layout.Element.Image(iText.IO.Image.ImageDataFactory.Create(pngStream.ToArray()));
                    iTextImage.SetWidth(pageSize.GetWidth());
                    // A short last slice keeps the same scale as full pages: 254 / 1123 of A4's
                    // 842-point height is about 190 points. Because 794 / 1123 and 595 / 842 are
                    // both about 0.707, slices are not stretched.
                    var heightScale = sliceHeight / (float)pageHeight;
                    var scaledPageHeight = pageSize.GetHeight() * heightScale;
                    iTextImage.SetHeight(scaledPageHeight);

                    // The page break is added before every slice except the first, so no empty
                    // page appears at the start.
                    if (i > 0) doc.Add(new iText.Layout.Element.AreaBreak(iText.Layout.Properties.AreaBreakType.NEXT_PAGE));
                    doc.Add(iTextImage);
                }

                // Closing the document flushes the PDF into pdfOutputStream. The bytes are read
                // only after that, so they form a complete file.
                doc.Close();
                var rawPdfBytes = pdfOutputStream.ToArray();

                // Apply password protection, optionally with watermark
                using (var protectedStream = new MemoryStream())
                {
                    var writerProps = new WriterProperties();
                    // With a null user password the PDF opens without a prompt. The owner password
                    // is a random GUID that is never stored, and the only permission granted is
                    // printing, with AES-256.
                    writerProps.SetStandardEncryption(
                        userPassword: null,
                        ownerPassword: System.Text.Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N")),
                        permissions: EncryptionConstants.ALLOW_PRINTING,
                        encryptionAlgorithm: EncryptionConstants.ENCRYPTION_AES_256);

                    using var pdfReaderStream = new MemoryStream(rawPdfBytes);
                    using var writer3 = new PdfWriter(protectedStream, writerProps);

                    using var pdfReader3 = new PdfReader(pdfReaderStream);
                    // The raw PDF is read and written again through writer3, so the encryption and
                    // the watermark are applied in one pass.
                    using var pdfDoc3 = new PdfDocument(pdfReader3, writer3);

                    if (hasWatermark)
                    {
                        var font = PdfFontFactory.CreateFont("Helvetica");
                        // Watermark text is drawn at 35% fill opacity in grey so the page content
                        // stays readable beneath it.
                        var gs = new PdfExtGState().SetFillOpacity(0.35f);

                        var totalPages = pdfDoc3.GetNumberOfPages();
                        for (int pageNum = 1; pageNum <= totalPages; pageNum++)
                        {
                            var page = pdfDoc3.GetPage(pageNum);
                            var pageSize3 = page.GetPageSize();

                            var canvas3 = new iText.Kernel.Pdf.Canvas.PdfCanvas(page);
                            // SaveState and RestoreState keep the opacity, colour and font from
                            // affecting anything drawn on the page afterwards.
                            canvas3.SaveState();
                            canvas3.SetExtGState(gs);
                            canvas3.SetFillColor(new iText.Kernel.Colors.DeviceRgb(153, 153, 153));
                            canvas3.BeginText();
                            canvas3.SetFontAndSize(font, 36);

                            // The angle is in radians, about -35 degrees. The text matrix built
                            // from its cosine and sine rotates each copy of the text.
                            var angle = -0.6112047964182478;
                            // The grid starts before the page edges and runs past them so the
                            // tilted text also covers the corners. On a 595 × 842 page this gives
                            // 9 rows and 4 columns, 36 copies.
                            for (float y = -100; y < pageSize3.GetHeight() + 200; y += 140)
                            {
                                for (float x = -200; x < pageSize3.GetWidth() + 400; x += 320)
                                {
                                    canvas3.SetTextMatrix((float)Math.Cos(angle), (float)Math.Sin(angle),
                                        -(float)Math.Sin(angle), (float)Math.Cos(angle), x, y);
                                    canvas3.ShowText(watermarkText);
                                }
                            }

                            canvas3.EndText();
                            canvas3.RestoreState();
                        }
                    }

                    // Closing pdfDoc3 writes the encrypted, watermarked file into protectedStream
                    // before its bytes are taken.
                    pdfDoc3.Close();
                    pdfBytes = protectedStream.ToArray();
                }
            }

            // 6. Upload to cloud storage for future retrieval (same path as signed URL lookup)
            var dateStr = DateTime.UtcNow.ToString("yyyyMMdd");
            // This dated name is only the file name returned to the caller. The stored copy keeps
            // cloudFileName so the lookup at the top can find it.
            var fileName = $"Training_{safeTitle}_{dateStr}.pdf";

            try
            {
                using var uploadStream = new MemoryStream(pdfBytes);
                // Storing at cloudFileName lets the next call without replaceCloudFile serve this
                // PDF instead of rendering again.
                await _fileStorage.UploadStreamFileAsync(uploadStream, cloudFileName, "application/pdf");
                _logger.LogInformation(
                    "Training PDF uploaded to cloud: {CloudPath} ({Size} bytes) for AssignedTraining {AssignedTrainingId}, User {UserId}",
                    cloudFileName, pdfBytes.Length, assignedTrainingId, userInfo.Id);
            }
            catch (Exception uploadEx)
            {
                // Non-critical: if upload fails, the user still gets the PDF
                _logger.LogWarning(uploadEx,
                    "Failed to upload training PDF to cloud for AssignedTraining {AssignedTrainingId}: {Message}",
                    assignedTrainingId, uploadEx.Message);
            }

            _logger.LogInformation("Training PDF generated: {FileName} ({Pages} pages, {Size} bytes) for AssignedTraining {AssignedTrainingId}, User {UserId}",
                fileName, pageCount, pdfBytes.Length, assignedTrainingId, userInfo.Id);

            // The new PDF is returned whether or not the upload succeeded.
            return ApiResult.ResponseSuccess(new TrainingPdfDownloadResponse
            {
                PdfBytes = pdfBytes,
                FileName = fileName
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "DownloadTrainingPdfAsync failed for AssignedTraining {AssignedTrainingId}: {Message}",
                assignedTrainingId, ex.Message);
            // When there is an inner exception, its message is returned in place of the outer one.
            return ApiResult.ResponseServerError(
                ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// training module completion by module (content or practical).
    /// </summary>
    /// <param name="type">Training category type (TRAINING, RESOURCE_CENTRE).</param>
    /// <param name="request">Completion request.</param>
    /// <returns></returns>
    public async Task<ApiResult> TrainingContentsCompletionAsync(TrainingCategoryEnum type,
       MarkUploadedContentAsCompletedRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var userExists = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            if (userExists is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            await _extractParent.GetParentIdAsync(userInfo.Id);

            // The query has no module id. It takes every NotStarted module of this training across
            // the user's assignments. Modules InProgress or already Completed are left as they
            // are.
            var training = await _context.AssignedTrainingModules
                .Where(q => q.AssignedTraining.AssignedToId == userInfo.Id && q.AssignedTraining.TrainingId == request.TrainingId && q.Status == TrainingProgressStatus.NotStarted
                ).ToListAsync();

            // Once all matching modules are completed, a repeated call finds none and returns
            // NotFound.
            if (training.Count <= 0)
                return ApiResult.ResponseNotFound($"No such module found against the provided id.");

            foreach (var data in training)
            {
                data.Status = TrainingProgressStatus.Completed;
                // CompletedAt is stored in UTC.
                data.CompletedAt = DateTime.UtcNow;
                // Saving inside the loop commits each module on its own. A failure part-way leaves
                // the modules saved before it completed.
                await _context.SaveChangesAsync();
            }

            return ApiResult.ResponseSuccess("The requested module has been marked as completed successfully!");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in UserTrainingService: {Message}", ex.Message);
            // The inner exception message takes the place of the outer one in the response, as in
            // the download method.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
