/*
 * Builds a downloadable evidence pack for one incident, either as a PDF printed from generated
 * HTML in headless Chromium or as a ZIP of plain-text summaries plus downloaded attachments.
 * GenerateEvidencePackAsync loads the incident with its people, breach assessments and
 * investigation notes in one query, then passes that graph to the PDF or ZIP builder. The builders
 * and their HTML and text helpers read the loaded navigations and run a few queries of their own
 * for deadlines, notification settings, documents, note media and the final determiner. Both paths
 * return the same tuple: the bytes, a file name built from the incident number (or id) and the
 * current UTC date, and a MIME type. HTML output encodes free-text and name fields through
 * HtmlText, while the ZIP text files write values unencoded.
 */
using elralin.Shared.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Shared.Enums.ComplianceManagement;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace elralin.Application.Services;

/// <summary>
/// Holds only injected dependencies and keeps no per-call state, so each call works solely from the
/// incident it loads and the queries it makes.
/// </summary>
public class IncidentEvidencePackService : IAppService
{
    /// <summary>
    /// EF Core context used for the eager-loaded incident query and for the follow-up queries
    /// inside the builders.
    /// </summary>
    private readonly DatabaseContext _context;
    /// <summary>
    /// Turns stored file names and paths into download results for the ZIP attachment steps.
    /// </summary>
    private readonly IFileStorageService _fileStorage;
    private readonly IConfiguration _configuration;
    private readonly ITimezoneHelper _timezoneHelper;

    public IncidentEvidencePackService(
        DatabaseContext context,
        IFileStorageService fileStorage,
        IConfiguration configuration,
        ITimezoneHelper timezoneHelper)
    {
        _context = context;
        _fileStorage = fileStorage;
        _configuration = configuration;
        _timezoneHelper = timezoneHelper;
    }

    /// <summary>
    /// Generates an evidence pack for an incident in the specified format (PDF or ZIP)
    /// </summary>
    public async Task<(byte[] Content, string FileName, string ContentType)> GenerateEvidencePackAsync(Guid incidentId, EvidencePackFormat format)
    {
        // Eager-loads the people, assessments and notes that the builders read, so the HTML and
        // text helpers need no further queries for them; soft-deleted incidents are filtered out
        // here and so count as not found.
        var incident = await _context.Incidents
            .Include(i => i.ReportedBy)
            .Include(i => i.InvestigatorUser)
            .Include(i => i.CreatedBy)
            .Include(i => i.ClosedBy)
            .Include(i => i.BreachAssessments)
                .ThenInclude(b => b.Assessor)
            .Include(i => i.InvestigationNotes)
                .ThenInclude(n => n.CreatedBy)
            .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted);

        // A missing or soft-deleted incident ends the call with InvalidOperationException before
        // any rendering starts.
        if (incident == null)
        {
            throw new InvalidOperationException("Incident not found.");
        }

        // Only PDF takes the browser path; every other enum value, not just ZIP, falls through to
        // the ZIP builder.
        if (format == EvidencePackFormat.PDF)
        {
            return await GeneratePdfEvidencePackAsync(incident);
        }
        else
        {
            return await GenerateZipEvidencePackAsync(incident);
        }
    }

    /// <summary>
    /// Generates a single PDF evidence pack
    /// </summary>
    private async Task<(byte[] Content, string FileName, string ContentType)> GeneratePdfEvidencePackAsync(Incident incident)
    {
        // The HTML, including its database lookups, is built before any browser is started, so a
        // query failure never leaves a Chromium process behind.
        var html = await GenerateEvidencePackHtmlAsync(incident);
        
        // Try to find Chrome/Chromium in common locations
        string? executablePath = null;
        // Candidate Chromium binaries are checked in this order and the first one that exists is
        // used; when none exists ExecutablePath stays unset and PuppeteerSharp falls back to its
        // default browser lookup.
        var chromiumPaths = new[]
        {
            "/usr/bin/google-chrome",
            "/usr/bin/google-chrome-stable",
            "/usr/bin/chromium",
            "/usr/bin/chromium-browser",
            "/snap/bin/chromium",
            "/usr/local/bin/chrome",
            "/usr/local/bin/chromium"
        };

        foreach (var path in chromiumPaths)
        {
            if (System.IO.File.Exists(path))
            {
                executablePath = path;
                break;
            }
        }

        // --no-sandbox and --disable-setuid-sandbox turn off Chromium's sandbox, which otherwise
        // can refuse to start when running as root or inside many containers.
        var launchOptions = new LaunchOptions
        {
            Headless = true,
            Args = new[] { "--no-sandbox", "--disable-setuid-sandbox" }
        };

        if (!string.IsNullOrEmpty(executablePath) && System.IO.File.Exists(executablePath))
        {
            launchOptions.ExecutablePath = executablePath;
        }

        IBrowser browser = null;
        try
        {
            browser = await Puppeteer.LaunchAsync(launchOptions);
        }
        catch (Exception ex)
        {
            // Without a configured executable, retry with each known path in sequence
            if (string.IsNullOrEmpty(launchOptions.ExecutablePath) && ex.Message.Contains("No such file or directory"))
            {
                foreach (var path in chromiumPaths)
                {
                    if (System.IO.File.Exists(path))
                    {
                        launchOptions.ExecutablePath = path;
                        try
                        {
                            browser = await Puppeteer.LaunchAsync(launchOptions);
                            break;
                        }
                        catch (Exception)
                        {
                            launchOptions.ExecutablePath = null; // Try next path
                        }
                    }
                }
            }

            // Reaching here without a browser means no launch succeeded; the bare throw rethrows
            // the first launch exception with its original stack trace.
            if (browser == null)
            {
                throw;
            }
        }

        byte[] pdfBytes;
        // Disposing the browser closes the Chromium process even when page rendering or PDF output
        // throws.
        using (browser)
        {
            using (var page = await browser.NewPageAsync())
            {
                // The HTML is set directly as page content, with no URL, and the network-idle wait
                // lets any requests the page starts settle before printing.
                await page.SetContentAsync(html);
                await page.WaitForNetworkIdleAsync();

                // A4 portrait with fixed margins; PrintBackground is needed for the grey shading
                // of the label column to appear in print, and PreferCSSPageSize false keeps these
                // options ahead of any CSS page size.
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
        }

        // Example: IncidentNumber INC-42 gives Incident_INC-42_EvidencePack_ followed by the UTC
        // date as yyyyMMdd and .pdf; a null number falls back to the incident's Guid string.
        var fileName = $"Incident_{incident.IncidentNumber ?? incident.Id.ToString()}_EvidencePack_{DateTime.UtcNow:yyyyMMdd}.pdf";
        return (pdfBytes, fileName, "application/pdf");
    }

    /// <summary>
    /// Generates a ZIP file containing incident text summaries and attachments
    /// </summary>
    private async Task<(byte[] Content, string FileName, string ContentType)> GenerateZipEvidencePackAsync(Incident incident)
    {
        using var memoryStream = new MemoryStream();
        // leaveOpen true lets disposing the archive write the ZIP central directory while the
        // MemoryStream stays readable for ToArray afterwards.
        using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
        {
            // 1. Add incident summary text file
            var summaryEntry = archive.CreateEntry("Incident_Summary.txt");
            // In Create mode ZipArchive allows only one entry stream open at a time, so each
            // writer is disposed before the next CreateEntry; disposing the StreamWriter also
            // flushes its text into the entry.
            using (var entryStream = summaryEntry.Open())
            using (var writer = new StreamWriter(entryStream, Encoding.UTF8))
            {
                await writer.WriteAsync(await GenerateIncidentSummaryTextAsync(incident));
            }

            // 2. Add breach assessment summary if available
            if (incident.BreachAssessments != null)
            {
                // This entry is added whenever the collection is non-null, so an incident with
                // zero assessments still gets a Breach_Assessment.txt with no text.
                var assessmentEntry = archive.CreateEntry("Breach_Assessment.txt");
                using (var entryStream = assessmentEntry.Open())
                using (var writer = new StreamWriter(entryStream, Encoding.UTF8))
                {
                    await writer.WriteAsync(GenerateAssessmentSummaryText(incident.BreachAssessments));
                }
            }

            // 3. Add investigation notes as a text file
            if (incident.InvestigationNotes != null && incident.InvestigationNotes.Any())
            {
                // The notes are copied to a list and sorted inside the helper, so their order in
                // the loaded collection does not matter.
                var notesEntry = archive.CreateEntry("Investigation_Notes.txt");
                using (var entryStream = notesEntry.Open())
                using (var writer = new StreamWriter(entryStream, Encoding.UTF8))
                {
                    await writer.WriteAsync(GenerateNotesSummaryText(incident.InvestigationNotes.ToList()));
                }
            }

            // 4. Add deadlines information
            var deadlines = await _context.IncidentDeadlines
                .Where(d => d.IncidentId == incident.Id && !d.IsDeleted)
                .ToListAsync();
            
            // Unlike the PDF, the ZIP lists these deadlines whether or not breach notification
            // settings exist for the incident.
            if (deadlines.Any())
            {
                var deadlinesEntry = archive.CreateEntry("Deadlines.txt");
                using (var entryStream = deadlinesEntry.Open())
                using (var writer = new StreamWriter(entryStream, Encoding.UTF8))
                {
                    await writer.WriteAsync(GenerateDeadlinesSummaryText(deadlines));
                }
            }

            // 5. Add incident attachments (documents stored with EntityType = Incidents)
            var incidentDocuments = await _context.ComplianceDocuments
                .Where(d => d.IncidentId == incident.Id
                    && d.EntityType == EntityTypeEnum.Incident
                    && !d.IsDeleted)
                .ToListAsync();

            // documentIndex counts only documents actually added and feeds the fallback name;
            // example: the first added document has a name and the second has none, so the second
            // becomes document_2.pdf.
            int documentIndex = 1;
            // Documents are matched to the incident by IncidentId and EntityType Incident, and the
            // query above already excludes soft-deleted rows.
            foreach (var doc in incidentDocuments)
            {
                // Any failure for one document, whether in the storage call, the download or the
                // entry write, is swallowed so the pack still completes with the other files.
                try
                {
                    // The storage result is read dynamically: only a Status of 200 continues, and
                    // its Location is then fetched as the file's bytes; any other status skips the
                    // document without an entry.
                    dynamic downloadUrl = await _fileStorage.GetFileUrlAsync(doc.UniqueFileName, 30);
                    if (downloadUrl.Status == 200)
                    {
                        // Download the file content
                        using var httpClient = new HttpClient();
                        // GetByteArrayAsync throws on a non-success HTTP status, which lands in
                        // the catch below and skips this document.
                        var fileBytes = await httpClient.GetByteArrayAsync(downloadUrl.Location);
                        
                        // Derive the entry name from the original filename
                        var originalFileName = doc.FileName ?? $"document_{documentIndex}.pdf";
                        // Sanitizing strips characters the host file system rejects, so the entry
                        // can be extracted under Documents/ without path errors.
                        var sanitizedFileName = SanitizeFileName(originalFileName);
                        
                        var attachmentEntry = archive.CreateEntry($"Documents/{sanitizedFileName}");
                        // The using declaration closes this entry stream at the end of the if
                        // block, before the loop can create the next entry.
                        using var attachmentStream = attachmentEntry.Open();
                        await attachmentStream.WriteAsync(fileBytes, 0, fileBytes.Length);
                        documentIndex++;
                    }
                }
                catch
                {
                    // Skip this attachment if there's an error downloading it
                }
            }

            // 6. Add note attachments (InvestigationNote media attachments)
            var noteMediaAttachments = await _context.MediaAttachments
                .Where(a => a.MediaAttachmentableType == typeof(InvestigationNote).Name &&
                           incident.InvestigationNotes != null &&
                           incident.InvestigationNotes.Select(n => n.Id).Contains(a.MediaAttachmentableId) &&
                           !a.IsDeleted)
                .ToListAsync();

            // Media rows are matched by the type name InvestigationNote and by id against the
            // notes already loaded, so only attachments of this incident's notes are collected.
            int noteAttachmentIndex = 1;
            foreach (var attachment in noteMediaAttachments)
            {
                try
                {
                    // Same flow as the documents, but keyed by FilePath, and the entry name comes
                    // from the last segment of that path.
                    dynamic downloadUrl = await _fileStorage.GetFileUrlAsync(attachment.FilePath, 30);
                    if (downloadUrl.Status == 200)
                    {
                        // Download the file content
                        using var httpClient = new HttpClient();
                        var fileBytes = await httpClient.GetByteArrayAsync(downloadUrl.Location);
                        
                        // Derive the entry name from the original filename
                        var originalFileName = Path.GetFileName(attachment.FilePath);
                        // The attachment_N.pdf fallback applies only when FilePath is null, since
                        // Path.GetFileName returns null just for null input.
                        var sanitizedFileName = SanitizeFileName(originalFileName ?? $"attachment_{noteAttachmentIndex}.pdf");
                        
                        var noteAttachmentEntry = archive.CreateEntry($"Note_Attachments/{sanitizedFileName}");
                        using var attachmentStream = noteAttachmentEntry.Open();
                        await attachmentStream.WriteAsync(fileBytes, 0, fileBytes.Length);
                        noteAttachmentIndex++;
                    }
                }
                catch
                {
                    // Skip this attachment if there's an error downloading it
                }
            }
        }

        memoryStream.Position = 0;
        // ToArray runs after the archive's disposal has written the central directory; reading the
        // stream inside the archive block would give an incomplete ZIP.
        var bytes = memoryStream.ToArray();
        
        // Same naming rule as the PDF, with a .zip extension.
        var fileName = $"Incident_{incident.IncidentNumber ?? incident.Id.ToString()}_EvidencePack_{DateTime.UtcNow:yyyyMMdd}.zip";
        return (bytes, fileName, "application/zip");
    }

    /// <summary>
    /// Generates the HTML content for the PDF evidence report
    /// </summary>
    private async Task<string> GenerateEvidencePackHtmlAsync(Incident incident)
    {
        // The report is one HTML string with inline CSS, so the page renders from the content
        // Puppeteer is given without separate stylesheet files.
        var sb = new StringBuilder();
        
        sb.AppendLine("<!DOCTYPE html>");
        sb.AppendLine("<html><head><meta charset='utf-8'><style>");
        sb.AppendLine("body { font-family: Arial, sans-serif; margin: 20px; }");
        sb.AppendLine("h1 { color: #333; border-bottom: 2px solid #333; padding-bottom: 10px; }");
        sb.AppendLine("h2 { color: #666; margin-top: 30px; }");
        sb.AppendLine("table { width: 100%; border-collapse: collapse; margin: 15px 0; }");
        sb.AppendLine("td { padding: 8px; border: 1px solid #ddd; }");
        // The first cell of each row is the label column: bold, shaded and fixed at 30% width.
        sb.AppendLine("td:first-child { font-weight: bold; background-color: #f5f5f5; width: 30%; }");
        // page-break-inside avoid asks Chromium to keep each section on one printed page when it
        // fits.
        sb.AppendLine(".section { margin: 20px 0; page-break-inside: avoid; }");
        sb.AppendLine("</style></head><body>");
        
        sb.AppendLine("<h1>Incident Evidence Pack</h1>");
        // Only this timestamp is labelled UTC; the incident dates below are printed as stored,
        // with no conversion.
        sb.AppendLine($"<p><strong>Generated:</strong> {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC</p>");
        
        // Incident Information
        sb.AppendLine("<div class='section'><h2>1. Incident Details</h2>");
        sb.AppendLine("<table>");
        // Free text and names pass through HtmlText so markup in user input shows as text; enum
        // values such as Status print through their ToString.
        sb.AppendLine($"<tr><td>Incident Number</td><td>{HtmlText(incident.IncidentNumber ?? "N/A")}</td></tr>");
        sb.AppendLine($"<tr><td>Title</td><td>{HtmlText(incident.Title ?? "N/A")}</td></tr>");
        sb.AppendLine($"<tr><td>Status</td><td>{incident.Status}</td></tr>");
        sb.AppendLine($"<tr><td>Incident Type</td><td>{incident.IncidentType}</td></tr>");
        sb.AppendLine($"<tr><td>Category</td><td>{incident.Category}</td></tr>");
        sb.AppendLine($"<tr><td>Date Reported</td><td>{incident.DateReported:yyyy-MM-dd HH:mm:ss}</td></tr>");
        sb.AppendLine($"<tr><td>Date & Time of Incident</td><td>{incident.DateAndTimeOfIncident:yyyy-MM-dd HH:mm:ss}</td></tr>");
        // A missing user renders as an empty cell, since HtmlText turns null into an empty string.
        sb.AppendLine($"<tr><td>Reported By</td><td>{HtmlText(incident.ReportedBy?.FirstName)} {HtmlText(incident.ReportedBy?.LastName)}</td></tr>");
        sb.AppendLine($"<tr><td>Investigator</td><td>{HtmlText(incident.InvestigatorUser?.FirstName)} {HtmlText(incident.InvestigatorUser?.LastName)}</td></tr>");
        sb.AppendLine($"<tr><td>Description</td><td>{HtmlText(incident.IncidentDetail ?? "N/A")}</td></tr>");
        
        // Optional narrative rows appear only when the field is non-empty.
        if (!string.IsNullOrEmpty(incident.WhenDiscovered))
            sb.AppendLine($"<tr><td>When Discovered</td><td>{HtmlText(incident.WhenDiscovered)}</td></tr>");
        if (!string.IsNullOrEmpty(incident.WhenInformedSuperior))
            sb.AppendLine($"<tr><td>When Informed Superior</td><td>{HtmlText(incident.WhenInformedSuperior)}</td></tr>");
        if (!string.IsNullOrEmpty(incident.ImmediateActionsTaken))
            sb.AppendLine($"<tr><td>Immediate Actions Taken</td><td>{HtmlText(incident.ImmediateActionsTaken)}</td></tr>");
        if (!string.IsNullOrEmpty(incident.PreventionSuggestions))
            sb.AppendLine($"<tr><td>Prevention Suggestions</td><td>{HtmlText(incident.PreventionSuggestions)}</td></tr>");
        
        // Closure rows depend only on ClosedAt having a value, not on Status.
        if (incident.ClosedAt.HasValue)
        {
            sb.AppendLine($"<tr><td>Closed At</td><td>{incident.ClosedAt:yyyy-MM-dd HH:mm:ss}</td></tr>");
            sb.AppendLine($"<tr><td>Closed By</td><td>{HtmlText(incident.ClosedBy?.FirstName)} {HtmlText(incident.ClosedBy?.LastName)}</td></tr>");
            if (!string.IsNullOrEmpty(incident.ClosureSummary))
                sb.AppendLine($"<tr><td>Closure Summary</td><td>{HtmlText(incident.ClosureSummary)}</td></tr>");
        }
        
        sb.AppendLine("</table></div>");
        
        // Breach Assessment
        if (incident.BreachAssessments != null && incident.BreachAssessments.Count > 0)
        {
            // Each assessment writes its own section, every one headed 2, with four factor tables
            // whose values print as their raw ToString text.
            foreach (var assessment in incident.BreachAssessments)
            {
                sb.AppendLine("<div class='section'><h2>2. Four-Factor Breach Assessment</h2>");
                sb.AppendLine($"<p><strong>Result:</strong> {assessment.Result}</p>");
                sb.AppendLine($"<p><strong>Determined At:</strong> {assessment.DeterminedAt:yyyy-MM-dd HH:mm:ss}</p>");
                if (!string.IsNullOrEmpty(assessment.Justification))
                    sb.AppendLine($"<p><strong>Justification:</strong> {HtmlText(assessment.Justification)}</p>");
                
                sb.AppendLine("<h3>Factor 1: Nature and Extent of PHI</h3>");
                sb.AppendLine("<table>");
                sb.AppendLine($"<tr><td>Includes PHI</td><td>{assessment.Factor1IncludesPHI}</td></tr>");
                sb.AppendLine($"<tr><td>Includes Sensitive Identifiers</td><td>{assessment.Factor1IncludesSensitiveIdentifiers}</td></tr>");
                sb.AppendLine($"<tr><td>Potentially Involves More Than 500</td><td>{assessment.Factor1PotentiallyInvolvesMoreThan500}</td></tr>");
                sb.AppendLine($"<tr><td>Was PHI Unreadable or Unusable</td><td>{assessment.Factor1WasPHIUnreadableOrUnusable}</td></tr>");
                if (!string.IsNullOrEmpty(assessment.Factor1Notes))
                    sb.AppendLine($"<tr><td>Notes</td><td>{HtmlText(assessment.Factor1Notes)}</td></tr>");
                sb.AppendLine("</table>");
                
                sb.AppendLine("<h3>Factor 2: Unauthorized Person/Entity</h3>");
                sb.AppendLine("<table>");
                sb.AppendLine($"<tr><td>Disclosed to Unauthorized Person</td><td>{assessment.Factor2DisclosedToUnauthorizedPerson}</td></tr>");
                sb.AppendLine($"<tr><td>Was PHI Accessed by Malicious Actor</td><td>{assessment.Factor2WasPHIAccessedByMaliciousActor}</td></tr>");
                sb.AppendLine($"<tr><td>Recipient Identity Known</td><td>{assessment.Factor2RecipientIdentityKnown}</td></tr>");
                sb.AppendLine($"<tr><td>Recipient Obligated to Protect PHI</td><td>{assessment.Factor2RecipientObligatedToProtectPHI}</td></tr>");
                if (!string.IsNullOrEmpty(assessment.Factor2Notes))
                    sb.AppendLine($"<tr><td>Notes</td><td>{HtmlText(assessment.Factor2Notes)}</td></tr>");
                sb.AppendLine("</table>");
                
                sb.AppendLine("<h3>Factor 3: Acquisition or Access</h3>");
                sb.AppendLine("<table>");
                sb.AppendLine($"<tr><td>Evidence PHI Accessed</td><td>{assessment.Factor3EvidencePHIAccessed}</td></tr>");
                sb.AppendLine($"<tr><td>Evidence PHI Was Viewed or Understood</td><td>{assessment.Factor3EvidencePHIWasViewedOrUnderstood}</td></tr>");
                sb.AppendLine($"<tr><td>Evidence PHI Was Copied/Downloaded/Exfiltrated</td><td>{assessment.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated}</td></tr>");
                sb.AppendLine($"<tr><td>Evidence PHI Was Used in Harmful Manner</td><td>{assessment.Factor3EvidencePHIWasUsedInHarmfulManner}</td></tr>");
                if (!string.IsNullOrEmpty(assessment.Factor3Notes))
                    sb.AppendLine($"<tr><td>Notes</td><td>{HtmlText(assessment.Factor3Notes)}</td></tr>");
                sb.AppendLine("</table>");
                
                sb.AppendLine("<h3>Factor 4: Extent of Risk Mitigation</h3>");
                sb.AppendLine("<table>");
                sb.AppendLine($"<tr><td>Were Safeguards in Place</td><td>{assessment.Factor4WereSafeguardsInPlace}</td></tr>");
                sb.AppendLine($"<tr><td>Were Mitigation Steps Taken Promptly</td><td>{assessment.Factor4WereMitigationStepsTakenPromptly}</td></tr>");
                sb.AppendLine($"<tr><td>Recipient Asked to Delete/Destroy</td><td>{assessment.Factor4RecipientAskedToDeleteOrDestroy}</td></tr>");
                sb.AppendLine($"<tr><td>Recipient Confirmed Compliance</td><td>{assessment.Factor4RecipientConfirmedCompliance}</td></tr>");
                if (!string.IsNullOrEmpty(assessment.Factor4Notes))
                    sb.AppendLine($"<tr><td>Notes</td><td>{HtmlText(assessment.Factor4Notes)}</td></tr>");
                sb.AppendLine("</table></div>");
            }
        }

        // Determination History Section
        if (incident.InitialDeterminationResult.HasValue || incident.FinalDeterminationResult.HasValue)
        {
            // Shown when either determination exists; each subsection appears only for the
            // determination that has a result.
            sb.AppendLine("<div class='section'><h2>3. Determination History</h2>");
            
            if (incident.InitialDeterminationResult.HasValue)
            {
                sb.AppendLine("<h3>Initial Determination (Investigator)</h3>");
                sb.AppendLine("<table>");
                sb.AppendLine($"<tr><td>Result</td><td>{incident.InitialDeterminationResult.Value}</td></tr>");
                sb.AppendLine($"<tr><td>Date</td><td>{incident.InitialDeterminationDate:yyyy-MM-dd HH:mm:ss}</td></tr>");
                if (!string.IsNullOrEmpty(incident.InitialDeterminationNarrative))
                    sb.AppendLine($"<tr><td>Narrative</td><td>{HtmlText(incident.InitialDeterminationNarrative)}</td></tr>");
                sb.AppendLine("</table>");
            }
            
            if (incident.FinalDeterminationResult.HasValue)
            {
                sb.AppendLine("<h3>Final Determination (Compliance Officer)</h3>");
                sb.AppendLine("<table>");
                sb.AppendLine($"<tr><td>Result</td><td>{incident.FinalDeterminationResult.Value}</td></tr>");
                sb.AppendLine($"<tr><td>Date</td><td>{incident.FinalDeterminationDate:yyyy-MM-dd HH:mm:ss}</td></tr>");
                if (incident.FinalDeterminerId.HasValue)
                {
                    // The final determiner is not among the eager-loaded navigations, so it is
                    // fetched by id; a missing user simply omits the row.
                    var determiner = await _context.Users.FirstOrDefaultAsync(u => u.Id == incident.FinalDeterminerId.Value);
                    if (determiner != null)
                        sb.AppendLine($"<tr><td>Determined By</td><td>{HtmlText(determiner.FirstName)} {HtmlText(determiner.LastName)}</td></tr>");
                }
                if (!string.IsNullOrEmpty(incident.FinalDeterminationNarrative))
                    sb.AppendLine($"<tr><td>Narrative</td><td>{HtmlText(incident.FinalDeterminationNarrative)}</td></tr>");
                if (!string.IsNullOrEmpty(incident.DeterminationRevisionReason))
                    sb.AppendLine($"<tr><td>Revision Reason</td><td>{HtmlText(incident.DeterminationRevisionReason)}</td></tr>");
                sb.AppendLine("</table>");
            }
            
            sb.AppendLine("</div>");
        }

        // Breach Information Section
        if (incident.FinalDeterminationResult == elralin.Shared.Enums.ComplianceManagement.BreachAssessmentResultEnum.Breach)
        {
            // Breach details and notification obligations render only when the final determination
            // is Breach; the initial determination is not consulted.
            sb.AppendLine("<div class='section'><h2>4. Breach Information</h2>");
            sb.AppendLine("<table>");
            if (incident.DiscoveryDate.HasValue)
                sb.AppendLine($"<tr><td>Discovery Date</td><td>{incident.DiscoveryDate.Value:yyyy-MM-dd}</td></tr>");
            if (incident.BreachSizeClassification.HasValue)
                sb.AppendLine($"<tr><td>Breach Size Classification</td><td>{incident.BreachSizeClassification.Value}</td></tr>");
            sb.AppendLine("</table></div>");

            // Breach Notification Obligations Section
            var breachNotificationSettings = await _context.BreachNotificationSettings
                .Where(n => n.IncidentId == incident.Id && !n.IsDeleted)
                .OrderBy(n => n.NotificationType)
                .ToListAsync();

            // The query orders settings by NotificationType, which fixes the row order in this
            // table.
            if (breachNotificationSettings.Any())
            {
                sb.AppendLine("<div class='section'><h2>5. Breach Notification Obligations</h2>");
                sb.AppendLine("<table>");
                sb.AppendLine("<tr><td>Notification Type</td><td>Regulatory Context</td><td>Internal Deadline</td><td>Status</td><td>Indicator</td></tr>");
                
                foreach (var notification in breachNotificationSettings)
                {
                    // Overdue compares calendar dates only: a deadline on the current UTC day
                    // shows -, one on the previous day shows Overdue; the indicator is computed
                    // even for rows marked not applicable.
                    var indicator = notification.InternalDeadline.HasValue && notification.InternalDeadline.Value.Date < DateTime.UtcNow.Date 
                        ? "Overdue" : "-";
                    // IsNotApplicable overrides any stored deadline; otherwise a missing deadline
                    // shows Not Set.
                    var deadlineDisplay = notification.IsNotApplicable ? "N/A" : 
                        (notification.InternalDeadline?.ToString("yyyy-MM-dd") ?? "Not Set");
                    
                    // Type, context and status go through HtmlText; the deadline and indicator
                    // cells come from fixed strings and a date format.
                    sb.AppendLine($"<tr><td>{HtmlText(notification.NotificationType)}</td><td>{HtmlText(notification.RegulatoryContext)}</td><td>{deadlineDisplay}</td><td>{HtmlText(notification.Status)}</td><td>{indicator}</td></tr>");
                }
                
                sb.AppendLine("</table></div>");
            }
        }

        // Investigation Notes Section
        if (incident.InvestigationNotes != null && incident.InvestigationNotes.Any())
        {
            // Numbering follows the breach branch: with a Breach final determination the notes are
            // section 6, otherwise 3.
            var notesSectionNumber = incident.FinalDeterminationResult == elralin.Shared.Enums.ComplianceManagement.BreachAssessmentResultEnum.Breach ? "6" : "3";
            sb.AppendLine($"<div class='section'><h2>{notesSectionNumber}. Investigation Notes</h2>");
            int noteNumber = 1;
            // Notes are ordered by CreatedAt and numbered in that order, not in the order they
            // were loaded.
            foreach (var note in incident.InvestigationNotes.OrderBy(n => n.CreatedAt))
            {
                sb.AppendLine($"<h3>Note #{noteNumber} - {note.CreatedAt:yyyy-MM-dd HH:mm:ss}</h3>");
                sb.AppendLine($"<p><strong>Created By:</strong> {HtmlText(note.CreatedBy?.FirstName)} {HtmlText(note.CreatedBy?.LastName)}</p>");
                sb.AppendLine($"<p>{HtmlText(note.Note)}</p>");
                noteNumber++;
            }
            sb.AppendLine("</div>");
        }

        // Deadlines Section (only when no breach notification settings exist)
        var hasBreachNotificationSettings = await _context.BreachNotificationSettings
            .Where(n => n.IncidentId == incident.Id && !n.IsDeleted)
            .AnyAsync();

        // The legacy deadlines table appears only when no breach notification settings exist for
        // the incident, checked by a separate query that runs whether or not the incident is a
        // breach.
        if (!hasBreachNotificationSettings)
        {
            var deadlines = await _context.IncidentDeadlines
                .Where(d => d.IncidentId == incident.Id && !d.IsDeleted)
                .ToListAsync();
            
            if (deadlines.Any())
            {
                // Example: a Breach incident with no settings renders sections 4 and 6 and numbers
                // this one 7; a non-breach incident numbers it 4.
                var deadlinesSectionNumber = incident.FinalDeterminationResult == elralin.Shared.Enums.ComplianceManagement.BreachAssessmentResultEnum.Breach ? "7" : "4";
                sb.AppendLine($"<div class='section'><h2>{deadlinesSectionNumber}. Notification Deadlines (Legacy)</h2>");
                sb.AppendLine("<table>");
                sb.AppendLine("<tr><td>Deadline Type</td><td>Deadline Date</td><td>Status</td></tr>");
                foreach (var deadline in deadlines)
                {
                    // Completed wins over dates; otherwise the full date and time is compared with
                    // the current UTC moment, so a deadline earlier today already shows Overdue,
                    // unlike the date-only check for notification rows.
                    var status = deadline.IsCompleted ? "Completed" : 
                        (deadline.DeadlineDate < DateTime.UtcNow ? "Overdue" : "Pending");
                    sb.AppendLine($"<tr><td>{HtmlText(deadline.DeadlineType)}</td><td>{deadline.DeadlineDate:yyyy-MM-dd}</td><td>{status}</td></tr>");
                }
                sb.AppendLine("</table></div>");
            }
        }
        
        sb.AppendLine("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// Generates a text summary of the incident for the ZIP file
    /// </summary>
    private async Task<string> GenerateIncidentSummaryTextAsync(Incident incident)
    {
        // Plain-text counterpart of the PDF's details table, limited to the core fields, with
        // values written unencoded.
        var sb = new StringBuilder();
        
        sb.AppendLine("INCIDENT EVIDENCE PACK SUMMARY");
        // PadRight on a one-character string yields a rule of 50 equals signs.
        sb.AppendLine("=".PadRight(50, '='));
        sb.AppendLine();
        sb.AppendLine($"Incident Number: {incident.IncidentNumber ?? "N/A"}");
        sb.AppendLine($"Title: {incident.Title ?? "N/A"}");
        sb.AppendLine($"Status: {incident.Status}");
        sb.AppendLine($"Incident Type: {incident.IncidentType}");
        sb.AppendLine($"Category: {incident.Category}");
        sb.AppendLine($"Date Reported: {incident.DateReported:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"Date & Time of Incident: {incident.DateAndTimeOfIncident:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"Reported By: {incident.ReportedBy?.FirstName} {incident.ReportedBy?.LastName}");
        sb.AppendLine($"Investigator: {incident.InvestigatorUser?.FirstName} {incident.InvestigatorUser?.LastName}");
        sb.AppendLine();
        sb.AppendLine("Description:");
        sb.AppendLine(incident.IncidentDetail ?? "N/A");
        
        return sb.ToString();
    }

    /// <summary>
    /// Generates a text summary of breach assessments for the ZIP file
    /// </summary>
    private string GenerateAssessmentSummaryText(ICollection<BreachAssessment> assessments)
    {
        var sb = new StringBuilder();
        
        // Each assessment gets a short block with result, date and optional justification; the
        // individual factor answers are not written to this file.
        foreach (var assessment in assessments)
        {
            sb.AppendLine("BREACH ASSESSMENT");
            sb.AppendLine("=".PadRight(50, '='));
            sb.AppendLine($"Result: {assessment.Result}");
            sb.AppendLine($"Determined At: {assessment.DeterminedAt:yyyy-MM-dd HH:mm:ss}");
            if (!string.IsNullOrEmpty(assessment.Justification))
                sb.AppendLine($"Justification: {assessment.Justification}");
            sb.AppendLine();
            sb.AppendLine("Four-Factor Assessment details included in full pack.");
        }
        
        return sb.ToString();
    }

    /// <summary>
    /// Generates a text summary of investigation notes for the ZIP file
    /// </summary>
    private string GenerateNotesSummaryText(List<InvestigationNote> notes)
    {
        var sb = new StringBuilder();
        
        sb.AppendLine("INVESTIGATION NOTES");
        sb.AppendLine("=".PadRight(50, '='));
        
        int noteNumber = 1;
        // Same CreatedAt ordering and numbering as the PDF notes section.
        foreach (var note in notes.OrderBy(n => n.CreatedAt))
        {
            sb.AppendLine($"Note #{noteNumber} - {note.CreatedAt:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"Created By: {note.CreatedBy?.FirstName} {note.CreatedBy?.LastName}");
            sb.AppendLine(note.Note);
            sb.AppendLine();
            noteNumber++;
        }
        
        return sb.ToString();
    }

    /// <summary>
    /// Generates a text summary of deadlines for the ZIP file
    /// </summary>
    private string GenerateDeadlinesSummaryText(List<IncidentDeadline> deadlines)
    {
        var sb = new StringBuilder();
        
        sb.AppendLine("NOTIFICATION DEADLINES");
        sb.AppendLine("=".PadRight(50, '='));
        
        foreach (var deadline in deadlines)
        {
            // Same status rule as the PDF legacy table: Completed first, then a full date-and-time
            // comparison against the current UTC time.
            var status = deadline.IsCompleted ? "Completed" : 
                (deadline.DeadlineDate < DateTime.UtcNow ? "Overdue" : "Pending");
            sb.AppendLine($"{deadline.DeadlineType}: {deadline.DeadlineDate:yyyy-MM-dd} - {status}");
        }
        
        return sb.ToString();
    }

    /// <summary>
    /// Sanitizes a filename to be safe for use in ZIP archives
    /// </summary>
    private string SanitizeFileName(string fileName)
    {
        // The invalid set comes from the host platform, so Windows rejects more characters than
        // Linux.
        var invalidChars = Path.GetInvalidFileNameChars();
        // Splitting on invalid characters and dropping empty pieces both removes them and
        // collapses runs; example on Windows: a:/b.pdf splits into a, empty and b.pdf, giving
        // a_b.pdf, and a leading or trailing invalid character is dropped rather than replaced.
        return string.Join("_", fileName.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Encodes a value as HTML text for the PDF report
    /// </summary>
    private static string HtmlText(object? value)
    {
        // Null becomes an empty string before encoding, and any other object is converted with
        // ToString first, so callers can pass names, text or enums alike.
        return WebUtility.HtmlEncode(value?.ToString() ?? string.Empty);
    }
}
