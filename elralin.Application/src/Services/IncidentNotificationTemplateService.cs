/*
 * Builds three HTML breach-notice documents for a stored incident: a letter to affected
 * individuals, a report form for the HHS Office for Civil Rights, and a media release. Each public
 * method loads the non-deleted incident with its breach assessments and refuses unless the newest
 * assessment by creation time has a Breach result. It then fetches the non-deleted deadline row of
 * the matching type and hands both to a private builder that returns one interpolated HTML string.
 * The media method adds a gate on the affected count stored on its deadline. Failures come back as
 * ApiResult values rather than exceptions: not-found, bad-request, or a server error after
 * logging.
 */
using elralin.Shared.Abstractions;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Result;

namespace elralin.Application.Services;

/// <summary>
/// Holds no state between calls beyond the injected context and logger, so the three public methods
/// are independent and need no call order.
/// </summary>
public class IncidentNotificationTemplateService : IAppService
{
    /// <summary>
    /// Used only to read incidents and deadlines; nothing in this class saves changes through it.
    /// </summary>
    private readonly DatabaseContext _context;
    /// <summary>
    /// Receives the exception logged by each public method's catch block before that method turns
    /// it into a server-error result.
    /// </summary>
    private readonly ILogger<IncidentNotificationTemplateService> _logger;

    /// <summary>
    /// Both dependencies are stored as given; nothing here checks them for null.
    /// </summary>
    public IncidentNotificationTemplateService(DatabaseContext context, ILogger<IncidentNotificationTemplateService> logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Returns the individual notice letter; customContent, when non-empty, becomes an HTML-encoded
    /// Additional Information section.
    /// </summary>
    public async Task<ApiResult<string>> GenerateIndividualNoticeLetterAsync(Guid incidentId, string? customContent = null)
    {
        try
        {
            // Assessments are included because both the breach gate below and the template read
            // the newest one; the IsDeleted filter makes a soft-deleted incident indistinguishable
            // from a missing ID.
            var incident = await _context.Incidents
                .Include(i => i.BreachAssessments)
                .Include(i => i.ReportedBy)
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted);

            if (incident == null)
                return ApiResult.ResponseNotFound("Incident not found.");

            // Verify this incident requires breach notification
            if (incident.BreachAssessments == null || 
                incident.BreachAssessments.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.Result != BreachAssessmentResultEnum.Breach)
            {
                // Reached when there are no assessments at all or the newest lacks a Breach
                // result; an empty collection makes FirstOrDefault null, so the null-conditional
                // Result is null and compares unequal to Breach.
                return ApiResult.ResponseBadRequest("Individual notice letter can only be generated for incidents with a breach determination.");
            }

            // The deadline is optional here because the builder accepts null. No ordering is
            // applied, so which row is returned among several matches is left to the database.
            var deadline = await _context.IncidentDeadlines
                .FirstOrDefaultAsync(d => d.IncidentId == incidentId && 
                                        d.DeadlineType == DeadlineTypeEnum.IndividualNotification && 
                                        !d.IsDeleted);

            return ApiResult.ResponseSuccess<string>(GenerateIndividualNoticeTemplate(incident, deadline, customContent));
        }
        catch (Exception ex)
        {
            // Logs the full exception, with its message also passed as a structured property.
            _logger.LogError(ex, "Error in IncidentNotificationTemplateService: {Message}", ex.Message);
            // The caller sees the inner exception's message when one exists, otherwise the outer
            // message.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns the fillable OCR report form; loading and the breach gate match the individual
    /// letter, but no custom text is accepted.
    /// </summary>
    public async Task<ApiResult<string>> GenerateOcrNotificationFormAsync(Guid incidentId)
    {
        try
        {
            var incident = await _context.Incidents
                .Include(i => i.BreachAssessments)
                .Include(i => i.ReportedBy)
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted);

            if (incident == null)
                return ApiResult.ResponseNotFound("Incident not found.");

            // Only a Breach result on the newest assessment by CreatedAt passes, so an older
            // Breach followed by a newer non-Breach assessment is rejected.
            if (incident.BreachAssessments == null || 
                incident.BreachAssessments.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.Result != BreachAssessmentResultEnum.Breach)
            {
                return ApiResult.ResponseBadRequest("OCR notification form can only be generated for incidents with a breach determination.");
            }

            // The OcrNotification deadline may be absent; the builder then derives a deadline date
            // from the affected count.
            var deadline = await _context.IncidentDeadlines
                .FirstOrDefaultAsync(d => d.IncidentId == incidentId && 
                                        d.DeadlineType == DeadlineTypeEnum.OcrNotification && 
                                        !d.IsDeleted);

            // The form is produced for any affected count, including zero when no deadline row
            // exists.
            return ApiResult.ResponseSuccess<string>(GenerateOcrNotificationTemplate(incident, deadline));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in IncidentNotificationTemplateService: {Message}", ex.Message);
            // Same error mapping as the other public methods: inner message first, then the outer
            // one.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns the media release, which, unlike the other two documents, requires a
    /// MediaNotification deadline row carrying an affected count.
    /// </summary>
    public async Task<ApiResult<string>> GenerateMediaNoticeAsync(Guid incidentId)
    {
        try
        {
            var incident = await _context.Incidents
                .Include(i => i.BreachAssessments)
                .Include(i => i.ReportedBy)
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted);

            if (incident == null)
                return ApiResult.ResponseNotFound("Incident not found.");

            // The breach gate runs before the deadline query, so a non-breach incident gets the
            // breach message even when its stored count exceeds 500.
            if (incident.BreachAssessments == null || 
                incident.BreachAssessments.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.Result != BreachAssessmentResultEnum.Breach)
            {
                return ApiResult.ResponseBadRequest("Media notice can only be generated for incidents with a breach determination.");
            }

            // Media notice is required for breaches affecting more than 500 individuals
            var deadline = await _context.IncidentDeadlines
                .FirstOrDefaultAsync(d => d.IncidentId == incidentId && 
                                        d.DeadlineType == DeadlineTypeEnum.MediaNotification && 
                                        !d.IsDeleted);

            // Rejects a missing row, a null count, or a count of 500 or less, so 500 is refused
            // and 501 accepted. Past this check the deadline is non-null, which is why the media
            // builder takes it as non-nullable.
            if (deadline == null || !deadline.AffectedIndividualCount.HasValue || deadline.AffectedIndividualCount.Value <= 500)
            {
                return ApiResult.ResponseBadRequest("Media notice is only required for breaches affecting more than 500 individuals.");
            }

            return ApiResult.ResponseSuccess<string>(GenerateMediaNoticeTemplate(incident, deadline));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in IncidentNotificationTemplateService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Builds the letter from incident fields. Free text is HTML-encoded, and dates use the
    /// month-name, day, year pattern formatted in the current culture.
    /// </summary>
    private string GenerateIndividualNoticeTemplate(Incident incident, IncidentDeadline? deadline, string? customContent = null)
    {
        // Reads DeterminedAt from the same newest assessment the public gate checked; when it is
        // null, the current UTC time is used instead.
        var determinationDate = incident.BreachAssessments?.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.DeterminedAt ?? DateTime.UtcNow;
        var affectedCount = deadline?.AffectedIndividualCount ?? 0;
        var deadlineDate = deadline?.DeadlineDate ?? determinationDate.AddDays(60);

        // A verbatim interpolated string: CSS braces are doubled so they are not read as
        // interpolation holes, and attribute quotes are doubled for the verbatim literal. The
        // header date is the UTC time of generation. A null or empty customContent yields an empty
        // string, so the Additional Information heading is left out entirely rather than shown
        // empty.
        return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"">
    <title>HIPAA Breach Notification - Individual Notice</title>
    <style>
        body {{ font-family: Arial, sans-serif; margin: 40px; line-height: 1.6; }}
        .header {{ margin-bottom: 30px; }}
        .content {{ margin: 20px 0; }}
        .footer {{ margin-top: 40px; font-size: 0.9em; color: #666; }}
    </style>
</head>
<body>
    <div class=""header"">
        <h1>HIPAA Breach Notification</h1>
        <p><strong>Date:</strong> {DateTime.UtcNow:MMMM dd, yyyy}</p>
    </div>

    <div class=""content"">
        <p>Dear [Affected Individual],</p>

        <p>We are writing to inform you of a breach of your Protected Health Information (PHI) that occurred on or about {incident.DateAndTimeOfIncident:MMMM dd, yyyy}.</p>

        <h2>Incident Details</h2>
        <ul>
            <li><strong>Incident Number:</strong> {WebUtility.HtmlEncode(incident.IncidentNumber ?? "N/A")}</li>
            <li><strong>Date of Incident:</strong> {incident.DateAndTimeOfIncident:MMMM dd, yyyy}</li>
            <li><strong>Date Reported:</strong> {incident.DateReported:MMMM dd, yyyy}</li>
            <li><strong>Breach Determination Date:</strong> {determinationDate:MMMM dd, yyyy}</li>
        </ul>

        <h2>What Happened</h2>
        <p>{WebUtility.HtmlEncode(incident.IncidentDetail ?? "Details of the incident are being investigated.")}</p>

        <h2>What Information Was Involved</h2>
        <p>Based on our investigation, the following types of information may have been involved:</p>
        <ul>
            <li>Protected Health Information (PHI)</li>
            <li>Other sensitive personal information</li>
        </ul>

        <h2>What We Are Doing</h2>
        <p>We have taken immediate steps to address this incident and prevent similar occurrences in the future. Our investigation is ongoing, and we will continue to take all necessary measures to protect your information.</p>

        {(string.IsNullOrEmpty(customContent) ? "" : $"<h2>Additional Information</h2><p>{WebUtility.HtmlEncode(customContent)}</p>")}

        <h2>What You Can Do</h2>
        <p>We recommend that you:</p>
        <ul>
            <li>Review your account statements and explanation of benefits for any suspicious activity</li>
            <li>Monitor your credit reports</li>
            <li>Report any suspicious activity to the appropriate authorities</li>
        </ul>

        <h2>For More Information</h2>
        <p>If you have questions about this incident, please contact us at [Contact Information].</p>

        <p>We sincerely apologize for any inconvenience this may cause and appreciate your understanding.</p>
    </div>

    <div class=""footer"">
        <p>Sincerely,</p>
        <p>[Organization Name]</p>
        <p>[Contact Information]</p>
        <p><em>This notice is being sent in compliance with HIPAA breach notification requirements (45 CFR §§ 164.400-414).</em></p>
    </div>
</body>
</html>";
    }

    /// <summary>
    /// Builds the OCR form with incident data pre-filled into input values and textareas, leaving
    /// bracketed placeholders for the organization details.
    /// </summary>
    private string GenerateOcrNotificationTemplate(Incident incident, IncidentDeadline? deadline)
    {
        // Same newest-assessment rule and UTC fallback as the letter.
        var determinationDate = incident.BreachAssessments?.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.DeterminedAt ?? DateTime.UtcNow;
        // Zero when there is no deadline row or it carries no count; that zero feeds both the
        // fallback deadline and the form's count field.
        var affectedCount = deadline?.AffectedIndividualCount ?? 0;
        // Used only when deadline?.DeadlineDate is null. Under 500 affected, the deadline is March
        // 1 of the year after determination; otherwise it is determination plus 60 days. A count
        // of 499 gives the following March 1, while exactly 500 takes the 60-day path.
        var deadlineDate = deadline?.DeadlineDate ?? (affectedCount < 500 ? 
            new DateTime(determinationDate.Year + 1, 3, 1) : 
            determinationDate.AddDays(60));

        // The media checkbox is checked only for counts above 500, so a count of exactly 500 gets
        // the 60-day deadline above but an unchecked box. Section 4 reads MitigationSummary from
        // the same newest assessment and falls back to N/A. The deadline field is readonly, and
        // the date-sent and signature-date inputs are left empty.
        return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"">
    <title>HIPAA Breach Report to HHS - OCR Notification Form</title>
    <style>
        body {{ font-family: Arial, sans-serif; margin: 40px; line-height: 1.6; }}
        .form-section {{ margin: 20px 0; padding: 15px; border: 1px solid #ddd; }}
        .form-field {{ margin: 10px 0; }}
        label {{ font-weight: bold; display: block; margin-bottom: 5px; }}
        input, textarea {{ width: 100%; padding: 8px; margin-top: 5px; }}
        textarea {{ min-height: 100px; }}
    </style>
</head>
<body>
    <h1>HIPAA Breach Report to HHS</h1>
    <p><strong>Office for Civil Rights (OCR) Breach Notification Form</strong></p>

    <div class=""form-section"">
        <h2>Section 1: Covered Entity Information</h2>
        <div class=""form-field"">
            <label>Name of Covered Entity:</label>
            <input type=""text"" value=""[Organization Name]"" />
        </div>
        <div class=""form-field"">
            <label>Address:</label>
            <textarea>[Organization Address]</textarea>
        </div>
        <div class=""form-field"">
            <label>Contact Person:</label>
            <input type=""text"" value=""[Contact Name]"" />
        </div>
        <div class=""form-field"">
            <label>Phone Number:</label>
            <input type=""text"" value=""[Phone]"" />
        </div>
        <div class=""form-field"">
            <label>Email:</label>
            <input type=""email"" value=""[Email]"" />
        </div>
    </div>

    <div class=""form-section"">
        <h2>Section 2: Breach Information</h2>
        <div class=""form-field"">
            <label>Incident Number:</label>
            <input type=""text"" value=""{WebUtility.HtmlEncode(incident.IncidentNumber ?? "N/A")}"" />
        </div>
        <div class=""form-field"">
            <label>Date of Breach:</label>
            <input type=""text"" value=""{incident.DateAndTimeOfIncident:yyyy-MM-dd}"" />
        </div>
        <div class=""form-field"">
            <label>Date Breach Was Discovered:</label>
            <input type=""text"" value=""{incident.DateReported:yyyy-MM-dd}"" />
        </div>
        <div class=""form-field"">
            <label>Date of Breach Determination:</label>
            <input type=""text"" value=""{determinationDate:yyyy-MM-dd}"" />
        </div>
        <div class=""form-field"">
            <label>Number of Individuals Affected:</label>
            <input type=""number"" value=""{affectedCount}"" />
        </div>
        <div class=""form-field"">
            <label>Type of Breach:</label>
            <input type=""text"" value=""{incident.IncidentType}"" />
        </div>
        <div class=""form-field"">
            <label>Description of Breach:</label>
            <textarea>{WebUtility.HtmlEncode(incident.IncidentDetail ?? "N/A")}</textarea>
        </div>
    </div>

    <div class=""form-section"">
        <h2>Section 3: Notification Information</h2>
        <div class=""form-field"">
            <label>Individual Notifications Sent:</label>
            <input type=""checkbox"" /> Yes
            <label>Date Sent:</label>
            <input type=""date"" />
        </div>
        <div class=""form-field"">
            <label>Media Notification Required:</label>
            <input type=""checkbox"" {(affectedCount > 500 ? "checked" : "")} /> Yes (Required for breaches affecting 500+ individuals)
        </div>
        <div class=""form-field"">
            <label>OCR Notification Deadline:</label>
            <input type=""text"" value=""{deadlineDate:yyyy-MM-dd}"" readonly />
        </div>
    </div>

    <div class=""form-section"">
        <h2>Section 4: Remedial Actions</h2>
        <div class=""form-field"">
            <label>Actions Taken to Mitigate Harm:</label>
            <textarea>{WebUtility.HtmlEncode(incident.BreachAssessments?.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.MitigationSummary ?? "N/A")}</textarea>
        </div>
        <div class=""form-field"">
            <label>Preventive Measures Implemented:</label>
            <textarea>{WebUtility.HtmlEncode(incident.PreventionSuggestions ?? "N/A")}</textarea>
        </div>
    </div>

    <div class=""form-section"">
        <h2>Section 5: Certification</h2>
        <p>I certify that the information provided in this report is accurate and complete to the best of my knowledge.</p>
        <div class=""form-field"">
            <label>Signature:</label>
            <input type=""text"" value=""[Signature]"" />
        </div>
        <div class=""form-field"">
            <label>Date:</label>
            <input type=""date"" />
        </div>
    </div>

    <p><em>This form should be submitted to OCR within the required timeframe based on the number of affected individuals.</em></p>
</body>
</html>";
    }

    /// <summary>
    /// Builds the press release; the deadline must be non-null, which GenerateMediaNoticeAsync
    /// guarantees after its count check.
    /// </summary>
    private string GenerateMediaNoticeTemplate(Incident incident, IncidentDeadline deadline)
    {
        var determinationDate = incident.BreachAssessments?.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.DeterminedAt ?? DateTime.UtcNow;
        // Through the public path the count is already known to exceed 500, so the zero fallback
        // does not come into play there.
        var affectedCount = deadline.AffectedIndividualCount ?? 0;

        // The count uses the N0 format, giving group separators and no decimals, so 1234 renders
        // as 1,234 in an English culture. The listed information types and the bracketed contact
        // placeholders are fixed text, not drawn from the incident.
        return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset=""utf-8"">
    <title>HIPAA Breach Notification - Media Notice</title>
    <style>
        body {{ font-family: Arial, sans-serif; margin: 40px; line-height: 1.6; }}
        .header {{ margin-bottom: 30px; }}
        .content {{ margin: 20px 0; }}
        .highlight {{ background-color: #fff3cd; padding: 15px; border-left: 4px solid #ffc107; margin: 20px 0; }}
    </style>
</head>
<body>
    <div class=""header"">
        <h1>HIPAA Breach Notification - Media Notice</h1>
        <p><strong>FOR IMMEDIATE RELEASE</strong></p>
        <p><strong>Date:</strong> {DateTime.UtcNow:MMMM dd, yyyy}</p>
    </div>

    <div class=""highlight"">
        <p><strong>REQUIRED NOTICE:</strong> This media notice is required by HIPAA for breaches affecting more than 500 residents of a single state or jurisdiction.</p>
    </div>

    <div class=""content"">
        <h2>HIPAA Breach Notification</h2>
        
        <p>[Organization Name] is providing notice of a breach of Protected Health Information (PHI) that occurred on or about {incident.DateAndTimeOfIncident:MMMM dd, yyyy}.</p>

        <h2>Incident Summary</h2>
        <ul>
            <li><strong>Incident Number:</strong> {WebUtility.HtmlEncode(incident.IncidentNumber ?? "N/A")}</li>
            <li><strong>Date of Breach:</strong> {incident.DateAndTimeOfIncident:MMMM dd, yyyy}</li>
            <li><strong>Date Breach Was Discovered:</strong> {incident.DateReported:MMMM dd, yyyy}</li>
            <li><strong>Date of Breach Determination:</strong> {determinationDate:MMMM dd, yyyy}</li>
            <li><strong>Number of Individuals Affected:</strong> {affectedCount:N0}</li>
            <li><strong>Type of Breach:</strong> {incident.IncidentType}</li>
        </ul>

        <h2>What Happened</h2>
        <p>{WebUtility.HtmlEncode(incident.IncidentDetail ?? "Details of the incident are being investigated.")}</p>

        <h2>What Information Was Involved</h2>
        <p>The breach may have involved Protected Health Information (PHI) including, but not limited to:</p>
        <ul>
            <li>Names</li>
            <li>Dates of birth</li>
            <li>Social Security numbers</li>
            <li>Medical record numbers</li>
            <li>Health information</li>
        </ul>

        <h2>What We Are Doing</h2>
        <p>We have taken immediate steps to address this incident and prevent similar occurrences in the future. Our investigation is ongoing, and we will continue to take all necessary measures to protect information.</p>

        <h2>What Affected Individuals Can Do</h2>
        <p>Affected individuals are encouraged to:</p>
        <ul>
            <li>Review their account statements and explanation of benefits for any suspicious activity</li>
            <li>Monitor their credit reports</li>
            <li>Report any suspicious activity to the appropriate authorities</li>
        </ul>

        <h2>For More Information</h2>
        <p>Individuals who believe they may be affected by this breach can contact us at:</p>
        <ul>
            <li>Phone: [Toll-free number]</li>
            <li>Email: [Email address]</li>
            <li>Website: [Website URL]</li>
        </ul>

        <p>We sincerely apologize for any inconvenience this may cause and appreciate your understanding.</p>
    </div>

    <div style=""margin-top: 40px; font-size: 0.9em; color: #666;"">
        <p><strong>Contact Information:</strong></p>
        <p>[Organization Name]</p>
        <p>[Address]</p>
        <p>[Phone] | [Email]</p>
        <p><em>This notice is being provided in compliance with HIPAA breach notification requirements (45 CFR §§ 164.400-414).</em></p>
    </div>
</body>
</html>";
    }
}
