/*
 * End-to-end tests that drive the incident API over HTTP against the host built by ProgramFactory,
 * covering reporting, investigation, breach determination, notifications, generated documents,
 * categories, configuration and the daily digest. Each test first calls SignUpAsync, which stores
 * the new account's bearer token and user id in fields and registers that user as a compliance
 * officer; every later request reads the token from that field. ReportAsync, PendingReviewAsync
 * and ConfirmedBreachAsync build on one another, each returning the incident id after walking it
 * one stage further through the workflow. A few tests bypass the API, editing rows through a
 * DatabaseContext scope or calling a service or private method directly, to set up cases the
 * endpoints alone cannot reach.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.ComplianceManagement;
using Microsoft.EntityFrameworkCore;
using System.Reflection;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.ValueObjects;
using elralin.Infrastructure.BackgroundServices;
using elralin.Shared.Enums.User;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Shared.Enums;

namespace elralin.Tests;

public class IncidentTests : IDisposable
{
    /// <summary>
    /// Each test instance builds its own host, so sign-ups and incidents from one test do not
    /// appear in another.
    /// </summary>
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public IncidentTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// Empty until SignUpAsync runs; requests sent earlier carry a bearer header with no token.
    /// </summary>
    private string _token = "";
    private Guid _adminId;

    /// <summary>
    /// Signs up, keeps the access token, looks up the new user's id by email, then finds the
    /// "Compliance Officer" role owned by that user and adds the user to it through the API.
    /// SingleAsync throws unless exactly one such user and role exist. A second call overwrites
    /// _token and _adminId, so a test that needs the first account must copy them beforehand.
    /// </summary>
    private async Task SignUpAsync(string email)
    {
        var login = await _accounts.SignUpAsync(email);
        _token = (string)login["accessToken"]!;
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        _adminId = (await context.Users.SingleAsync(u => u.Email.Address == email)).Id;
        var role = await context.ComplianceRoles.SingleAsync(r => r.UserId == _adminId && r.Name == "Compliance Officer");
        await Accounts.DataAsync(await JsonAsync(HttpMethod.Post, "/api/Incidents/add-compliance-officer",
            new { userIdList = new[] { _adminId }, roleId = role.Id, officerType = "ComplianceOfficer" }));
    }

    /// <summary>
    /// The token is read on every call, so requests after a second sign-up act as the newer
    /// account.
    /// </summary>
    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return _accounts.Client.SendAsync(request);
    }

    private Task<HttpResponseMessage> GetAsync(string path) => SendAsync(HttpMethod.Get, path);
    private Task<HttpResponseMessage> JsonAsync(HttpMethod method, string path, object body) => SendAsync(method, path, JsonContent.Create(body));

    /// <summary>
    /// Each pair becomes a string part named after its field, for endpoints that bind multipart
    /// form data.
    /// </summary>
    private static MultipartFormDataContent Form(params (string Name, string Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value), name);
        return form;
    }

    /// <summary>
    /// Adds a small text/plain file part to the given form and returns that same form, so it can
    /// wrap a call to Form.
    /// </summary>
    private static MultipartFormDataContent WithFile(MultipartFormDataContent form, string name, string fileName)
    {
        var file = new ByteArrayContent("evidence"u8.ToArray());
        file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
        form.Add(file, name, fileName);
        return form;
    }

    /// <summary>
    /// Reports an incident with one supportive document and returns its id. The route parameter
    /// lets the same body go to create-Incident as well as report-incident.
    /// </summary>
    private async Task<Guid> ReportAsync(string title = "Fax sent to wrong number", string route = "report-incident")
    {
        var form = WithFile(Form(("IncidentType", "Privacy"), ("DateOfIncident", "2026-12-01T09:30:00Z"), ("Title", title),
            ("Category", "ErroneousReleaseOfInformationByFaxPhoneOrEmail"), ("IncidentDetail", "Lab results faxed to a pharmacy.")),
            "SupportiveDocuments", "fax_log.txt");
        var reported = await SendAsync(HttpMethod.Post, $"/api/Incidents/{route}", form);
        // The response body is the failure message, so a rejected report shows the server's
        // reason.
        Assert.True(reported.StatusCode == HttpStatusCode.Created, await reported.Content.ReadAsStringAsync());
        var list = await Accounts.DataAsync(await GetAsync("/api/Incidents/get-incidents-by-filter?PageNumber=1&PageSize=10"));
        // The id is taken from the first incident with the given title on the first page of ten;
        // First throws if no such item is on that page.
        return (Guid)list["items"]!.First(i => (string)i["title"]! == title)["id"]!;
    }

    /// <summary>
    /// Asserts success, using the body as the failure message, and returns the "data" member of a
    /// JSON object body. A body that is not an object, or one that has no "data" member, yields an
    /// empty JObject, so callers can chain without null checks.
    /// </summary>
    private static async Task<JToken> OkAsync(Task<HttpResponseMessage> call)
    {
        var response = await call;
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        return body.StartsWith('{') ? JObject.Parse(body)["data"] ?? new JObject() : new JObject();
    }

    private Task<HttpResponseMessage> PostAsync(string path, HttpContent? content = null) => SendAsync(HttpMethod.Post, path, content);

    private async Task<JToken> IncidentAsync(Guid id) => await OkAsync(GetAsync($"/api/Incidents/get-incident-detail/{id}"));

    /// <summary>Reports, investigates and submits an initial Breach determination.</summary>
    private async Task<Guid> PendingReviewAsync()
    {
        var id = await ReportAsync();
        await OkAsync(PostAsync($"/api/Incidents/{id}/begin-investigation"));
        await OkAsync(PostAsync($"/api/Incidents/{id}/submit-breach-assessment", Form(("Result", "Breach"), ("IsInitialDetermination", "true"),
            ("Justification", "PHI reached a pharmacy."), ("DeterminationNarrative", "Lab results were read by a third party."),
            ("AffectedIndividualCount", "12"), ("Factor1IncludesPHI", "Yes"), ("Factor2DisclosedToUnauthorizedPerson", "Yes"))));
        return id;
    }

    /// <summary>The compliance officer reviews and confirms the Breach determination.</summary>
    private async Task<Guid> ConfirmedBreachAsync()
    {
        var id = await PendingReviewAsync();
        await OkAsync(JsonAsync(HttpMethod.Post, $"/api/Incidents/{id}/compliance-review", new { reviewComments = "Reviewed." }));
        await OkAsync(PostAsync($"/api/Incidents/{id}/confirm-determination",
            Form(("FinalOutcome", "Breach confirmed."), ("DiscoveryDate", "2026-12-02"), ("BreachSizeClassification", "FewerThan500"))));
        return id;
    }

    [Fact]
    public async Task A_reported_incident_with_files_is_listed_filtered_and_read_in_detail()
    {
        await SignUpAsync("ada@clinic.test");
        var id = await ReportAsync();

        // The title search "fax" finds the report titled "Fax sent to wrong number", and exactly
        // one incident is open.
        var open = await Accounts.DataAsync(await GetAsync("/api/Incidents/get-incidents-by-filter?Status=Open&QueryType=Title&SearchQuery=fax"));
        Assert.Equal(1, (int)open["totalCount"]!);
        // Saved so the listed incident time can be compared with the time the detail view returns.
        var listedTime = (string)open["items"]![0]!["dateAndTimeOfIncidentTime"]!;
        // A filter that matches nothing answers NotFound rather than an empty list.
        Assert.Equal(HttpStatusCode.NotFound, (await GetAsync("/api/Incidents/get-incidents-by-filter?Status=Closed")).StatusCode);
        Assert.Equal(id, (Guid)(await OkAsync(GetAsync("/api/Incidents/get-all-incidents"))).Single()["id"]!);
        Assert.Equal("Ada Lovelace", (string)(await OkAsync(GetAsync($"/api/Incidents/get-incident-by-id?id={id}")))["reportedBy"]!);

        var detail = await Accounts.DataAsync(await GetAsync($"/api/Incidents/get-incident-detail/{id}"));
        Assert.Equal("Fax sent to wrong number", (string)detail["title"]!);
        Assert.Equal("fax_log.txt", (string)detail["supportiveDocumentUrls"]![0]!["fileName"]!);
        Assert.Equal((string)detail["dateAndTimeOfIncidentTime"]!, listedTime);

        // The update goes straight to the user incident service under the signed-up user's token,
        // with no files attached.
        Assert.Equal(ResultStatus.Ok, (await _accounts.AsUserAsync(_token, s => s.GetRequiredService<IUserIncidentService>().UpdateUserIncidentAsync(id, new()
        {
            IncidentType = IncidentTypeEnum.Privacy, DateOfIncident = DateTime.UtcNow.AddDays(-1), Title = "Fax sent to the wrong pharmacy",
            Category = IncidentCategoryEnum.ErroneousReleaseOfInformationByFaxPhoneOrEmail, IncidentDetail = "Lab results faxed."
        }))).Status);
        // An update without files keeps the one document attached at report time.
        Assert.Single((await IncidentAsync(id))["supportiveDocumentUrls"]!);
    }

    [Fact]
    public async Task The_investigator_is_reassigned_begins_the_investigation_and_adds_notes_and_files()
    {
        await SignUpAsync("grace@clinic.test");
        var id = await ReportAsync();

        // Only the signed-up admin is an officer here, since SignUpAsync registered just that
        // user.
        Assert.Equal(_adminId, (Guid)(await OkAsync(GetAsync("/api/Incidents/get-compliance-officers"))).Single()["id"]!);
        await OkAsync(JsonAsync(HttpMethod.Post, "/api/Incidents/reassign-incident", new { incidentId = id, newInvestigatorUserId = _adminId, reason = "Privacy lead" }));
        // A breach assessment is refused while the incident is still Open.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync($"/api/Incidents/{id}/submit-breach-assessment",
            Form(("Result", "Breach"), ("IsInitialDetermination", "true"), ("Justification", "Too early."), ("DeterminationNarrative", "Too early.")))).StatusCode);
        await OkAsync(PostAsync($"/api/Incidents/{id}/begin-investigation"));
        // Beginning the investigation a second time is refused once the status is Investigating.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync($"/api/Incidents/{id}/begin-investigation")).StatusCode);
        await OkAsync(JsonAsync(HttpMethod.Post, "/api/Incidents/add-investigation-note", new { incidentId = id, note = "Called the pharmacy." }));
        await OkAsync(PostAsync("/api/Incidents/upload-investigation-files", WithFile(Form(("IncidentId", id.ToString())), "Files", "call-notes.txt")));

        var detail = await IncidentAsync(id);
        Assert.Equal("Investigating", (string)detail["statusDisplayName"]!);
        Assert.Equal("Called the pharmacy.", (string)detail["investigationNotes"]![0]!["note"]!);
        // Files uploaded during investigation are listed with the incident's supportive documents.
        Assert.Contains(detail["supportiveDocumentUrls"]!, d => (string)d["fileName"]! == "call-notes.txt");
        var investigation = await OkAsync(GetAsync($"/api/Incidents/get-investigation?incidentId={id}"));
        Assert.Single(investigation["notes"]!);
    }

    [Fact]
    public async Task An_initial_breach_determination_is_reviewed_and_confirmed_by_the_compliance_officer()
    {
        await SignUpAsync("joan@clinic.test");
        var id = await PendingReviewAsync();
        Assert.Equal("PendingComplianceReview", (string)(await IncidentAsync(id))["statusDisplayName"]!);
        // Submitting the initial determination raises a notification for the review.
        Assert.Contains(await OkAsync(GetAsync("/api/Incidents/get-incident-notifications")), n => (string)n["title"]! == "Incident Pending Compliance Review");

        var assessment = await OkAsync(GetAsync($"/api/Incidents/{id}/get-breach-assessment"));
        Assert.Equal("PHI reached a pharmacy.", (string)assessment["justification"]!);
        Assert.True((bool)assessment["isInitialDetermination"]!);

        await OkAsync(JsonAsync(HttpMethod.Post, $"/api/Incidents/{id}/compliance-review", new { reviewComments = "Reviewed." }));
        // Confirming a breach without DiscoveryDate and BreachSizeClassification is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync($"/api/Incidents/{id}/confirm-determination", Form(("FinalOutcome", "Breach confirmed.")))).StatusCode);
        await OkAsync(PostAsync($"/api/Incidents/{id}/confirm-determination",
            Form(("FinalOutcome", "Breach confirmed."), ("DiscoveryDate", "2026-12-02"), ("BreachSizeClassification", "FewerThan500"))));
        Assert.Equal("Breach", (string)(await IncidentAsync(id))["statusDisplayName"]!);
    }

    [Fact]
    public async Task An_officer_record_whose_role_belongs_to_another_organisation_neither_reviews_confirms_nor_revises()
    {
        await SignUpAsync("ida@other.test");
        // Kept because the next sign-up overwrites _adminId.
        var otherAdminId = _adminId;
        await SignUpAsync("alice@clinic.test");
        var id = await PendingReviewAsync();
        using (var scope = _factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            // The second admin's officer row is pointed at the first admin's role, giving it a
            // role from another organisation while the user itself is unchanged.
            var officer = await context.ComplianceOfficers.SingleAsync(co => co.ComplianceUserId == _adminId);
            officer.ComplianceRoleId = (await context.ComplianceRoles.SingleAsync(r => r.UserId == otherAdminId && r.Name == "Compliance Officer")).Id;
            await context.SaveChangesAsync();
        }

        // Review, confirmation and revision must all be refused with Forbidden, and the status
        // must stay as it was.
        Assert.Equal(HttpStatusCode.Forbidden, (await JsonAsync(HttpMethod.Post, $"/api/Incidents/{id}/compliance-review", new { reviewComments = "Reviewed." })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await PostAsync($"/api/Incidents/{id}/confirm-determination",
            Form(("FinalOutcome", "Breach confirmed."), ("DiscoveryDate", "2026-12-02"), ("BreachSizeClassification", "FewerThan500")))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await PostAsync($"/api/Incidents/{id}/revise-determination",
            Form(("Result", "NotABreach"), ("RevisionReason", "The fax reached our own pharmacy."), ("FinalOutcome", "Not a breach.")))).StatusCode);
        Assert.Equal("PendingComplianceReview", (string)(await IncidentAsync(id))["statusDisplayName"]!);
    }

    [Fact]
    public async Task A_revised_determination_of_not_a_breach_closes_the_incident()
    {
        await SignUpAsync("mary@clinic.test");
        var id = await PendingReviewAsync();

        // Revision is used here without a prior compliance review, and a NotABreach result closes
        // the incident.
        await OkAsync(PostAsync($"/api/Incidents/{id}/revise-determination",
            Form(("Result", "NotABreach"), ("RevisionReason", "The fax reached our own pharmacy."), ("FinalOutcome", "Not a breach."))));

        Assert.Equal("Closed", (string)(await IncidentAsync(id))["statusDisplayName"]!);
    }

    [Fact]
    public async Task A_created_incident_is_investigated_and_a_final_breach_stays_open_for_its_notifications()
    {
        await SignUpAsync("katherine@clinic.test");
        var id = await ReportAsync(route: "create-Incident");

        await OkAsync(PostAsync($"/api/Incidents/{id}/begin-investigation"));
        // A final (not initial) breach submission without BreachSizeClassification is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync($"/api/Incidents/{id}/submit-breach-assessment", Form(("Result", "Breach"),
            ("IsInitialDetermination", "false"), ("Justification", "PHI reached a pharmacy."), ("DiscoveryDate", "2026-12-02")))).StatusCode);
        await OkAsync(PostAsync($"/api/Incidents/{id}/submit-breach-assessment", Form(("Result", "Breach"), ("IsInitialDetermination", "false"),
            ("Justification", "PHI reached a pharmacy."), ("DiscoveryDate", "2026-12-02"), ("BreachSizeClassification", "FewerThan500"))));

        // A final determination goes straight to Breach with no compliance review step, and stays
        // open for notifications.
        Assert.Equal("Breach", (string)(await IncidentAsync(id))["statusDisplayName"]!);
    }

    [Fact]
    public async Task Breach_notifications_are_read_updated_and_marked_before_the_incident_is_closed()
    {
        await SignUpAsync("lise@clinic.test");
        var id = await ConfirmedBreachAsync();
        // Closing is refused while the breach's notifications are still unhandled.
        Assert.Equal(HttpStatusCode.BadRequest, (await JsonAsync(HttpMethod.Post, $"/api/Incidents/{id}/close", new { closureSummary = "Too early." })).StatusCode);

        var notifications = (await OkAsync(GetAsync($"/api/Incidents/{id}/breach-notifications")))["notifications"]!;
        // A confirmed breach of 12 individuals, classed as fewer than 500, yields four
        // notification records.
        Assert.Equal(4, notifications.Count());
        foreach (var notification in notifications)
            await OkAsync(JsonAsync(HttpMethod.Put, $"/api/Incidents/{id}/breach-notifications/{notification["id"]}",
                new { internalDeadline = "2027-01-15T00:00:00Z", note = "Letters drafted." }));
        // Only the first notification is marked Completed, yet closing succeeds below once every
        // notification has a deadline and note.
        await OkAsync(JsonAsync(HttpMethod.Post, $"/api/Incidents/{id}/breach-notifications/{notifications[0]!["id"]}/changestatus", new { status = "Completed" }));

        var updated = (await OkAsync(GetAsync($"/api/Incidents/{id}/breach-notifications")))["notifications"]!;
        Assert.All(updated, n => Assert.Equal("Letters drafted.", (string)n["note"]!));
        Assert.Single(updated, n => (string)n["statusDisplayName"]! == "Completed");

        await OkAsync(JsonAsync(HttpMethod.Post, $"/api/Incidents/{id}/close", new { closureSummary = "Individuals and HHS notified." }));
        Assert.Equal("Closed", (string)(await IncidentAsync(id))["statusDisplayName"]!);
    }

    [Fact]
    public async Task Notice_letters_the_OCR_form_and_the_evidence_pack_are_generated_for_a_breach()
    {
        await SignUpAsync("rosalind@clinic.test");
        var id = await ConfirmedBreachAsync();

        var letter = await GetAsync($"/api/Incidents/{id}/notification-templates/individual-notice?customContent=Call%20us");
        Assert.Equal("text/html", letter.Content.Headers.ContentType!.MediaType);
        // The customContent query value is placed into the generated notice HTML.
        Assert.Contains("Call us", await letter.Content.ReadAsStringAsync());
        var form = await GetAsync($"/api/Incidents/{id}/notification-templates/ocr-form");
        // The OCR form carries the incident date sent by ReportAsync.
        Assert.Contains("2026-12-01", await form.Content.ReadAsStringAsync());
        // An unknown incident id gives NotFound for a template.
        Assert.Equal(HttpStatusCode.NotFound, (await GetAsync($"/api/Incidents/{Guid.NewGuid()}/notification-templates/media-notice")).StatusCode);

        var pack = await GetAsync($"/api/Incidents/{id}/evidence-pack");
        Assert.Equal("application/pdf", pack.Content.Headers.ContentType!.MediaType);
        // The pack is checked as a PDF by its leading "%PDF" bytes, not just by its content type.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString((await pack.Content.ReadAsByteArrayAsync())[..4]));
    }

    [Fact]
    public async Task A_confirmed_not_a_breach_closes_the_incident_and_shows_in_its_audit_log_and_history()
    {
        await SignUpAsync("emmy@clinic.test");
        var id = await ReportAsync();
        await OkAsync(PostAsync($"/api/Incidents/{id}/begin-investigation"));
        // A NotABreach determination is confirmed with only FinalOutcome, and with no compliance
        // review, which closes the incident.
        await OkAsync(PostAsync($"/api/Incidents/{id}/submit-breach-assessment", Form(("Result", "NotABreach"), ("IsInitialDetermination", "true"),
            ("Justification", "Encrypted fax."), ("DeterminationNarrative", "The PHI was unreadable."))));
        await OkAsync(PostAsync($"/api/Incidents/{id}/confirm-determination", Form(("FinalOutcome", "Not a breach."))));
        // A second close of an already closed incident is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await JsonAsync(HttpMethod.Post, $"/api/Incidents/{id}/close", new { closureSummary = "Again." })).StatusCode);

        Assert.Equal("Closed", (string)(await IncidentAsync(id))["statusDisplayName"]!);
        // Actions and entry types come back as numbers, so they are compared with the enum values
        // cast to int.
        var actions = (await OkAsync(GetAsync($"/api/Incidents/{id}/audit-logs"))).Select(l => (int)l["action"]!).ToList();
        Assert.Contains((int)IncidentActionEnum.InvestigationBegun, actions);
        Assert.Contains((int)IncidentActionEnum.Closed, actions);
        var history = await OkAsync(GetAsync($"/api/Incidents/{id}/history"));
        Assert.Equal((int)BreachAssessmentResultEnum.NotABreach, (int)history["finalDetermination"]!["result"]!);
        Assert.Contains(history["historyEntries"]!, e => (int)e["entryType"]! == (int)IncidentHistoryEntryTypeEnum.InvestigationStarted);
        Assert.Contains(history["historyEntries"]!, e => (int)e["entryType"]! == (int)IncidentHistoryEntryTypeEnum.DeterminationConfirmed);
    }

    [Fact]
    public async Task Incident_categories_are_created_listed_updated_and_deleted()
    {
        await SignUpAsync("hedy@clinic.test");
        // Only one category exists for this account, so Single below picks the one just created.
        await OkAsync(JsonAsync(HttpMethod.Post, "/api/IncidentCategories/create-incident-category", new { category = "Lost laptop", assigneeType = "User" }));
        var created = (await OkAsync(GetAsync("/api/IncidentCategories/get-all-incident-categories"))).Single();
        var id = (Guid)created["id"]!;

        await OkAsync(JsonAsync(HttpMethod.Put, "/api/IncidentCategories/update-incident-category", new { id, category = "Stolen laptop", assigneeType = "Team" }));
        Assert.Equal("Stolen laptop", (string)(await OkAsync(GetAsync($"/api/IncidentCategories/get-incident-category-by-id?id={id}")))["category"]!);

        await OkAsync(SendAsync(HttpMethod.Delete, $"/api/IncidentCategories/delete-incident-category?id={id}"));
        // A deleted category can no longer be read by id.
        Assert.Equal(HttpStatusCode.NotFound, (await GetAsync($"/api/IncidentCategories/get-incident-category-by-id?id={id}")).StatusCode);
    }

    [Fact]
    public async Task The_incident_configuration_is_read_and_updated()
    {
        await SignUpAsync("barbara@clinic.test");
        // The configuration must be readable before any update has saved it.
        await OkAsync(GetAsync("/api/admin/incidents/configuration"));

        await OkAsync(JsonAsync(HttpMethod.Put, "/api/admin/incidents/configuration",
            new { usersCanViewSubmittedIncidents = false, requiredFieldsJson = "[\"Title\"]", requireComplianceOfficerReview = true }));

        var configuration = await OkAsync(GetAsync("/api/admin/incidents/configuration"));
        Assert.True((bool)configuration["requireComplianceOfficerReview"]!);
        Assert.False((bool)configuration["usersCanViewSubmittedIncidents"]!);
    }

    [Fact]
    public async Task The_daily_digest_mails_the_organisations_compliance_officers_the_new_incidents()
    {
        await SignUpAsync("dorothy@clinic.test");
        // The officer is inserted directly with ParentId set to the admin, so it belongs to the
        // admin's organisation without going through sign-up.
        var officer = new User
        {
            FirstName = "Frances", LastName = "Allen", Email = new Email("frances@clinic.test"), JobTitle = "Privacy Officer",
            HashedPassword = "-", CountryCode = "+1", PhoneNumber = "5550000000", ParentId = _adminId, Status = UserStatus.Active
        };
        using (var scope = _factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            context.Users.Add(officer);
            await context.SaveChangesAsync();
            var role = await context.ComplianceRoles.SingleAsync(r => r.UserId == _adminId && r.Name == "Compliance Officer");
            // This request registers the new user as officer under the admin's role, without the
            // officerType used in SignUpAsync.
            await OkAsync(JsonAsync(HttpMethod.Post, "/api/Incidents/add-compliance-officer", new { userIdList = new[] { officer.Id }, roleId = role.Id }));
        }
        await ReportAsync("Unlocked records room");

        // The digest service is taken from the registered hosted services and its private send
        // method is invoked by reflection with a null argument, so the test need not wait for its
        // schedule.
        var digest = _factory.Services.GetServices<IHostedService>().OfType<IncidentDigestBackgroundService>().Single();
        typeof(IncidentDigestBackgroundService).GetMethod("SendDailyDigest", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(digest, [null]);

        // The new officer's digest mail must mention the incident reported just before.
        Assert.Contains("Unlocked records room", await _accounts.MailAsync("frances@clinic.test", "Daily Incident Management Digest"));
    }
}
