/*
 * Integration tests for compliance management, with one pure unit test of the assessment summary
 * at the end. They cover assessment templates and instances, reports, gaps and remediations, the
 * annual SRA, report export, the vendor token flow, dashboard figures, inventories, assets and
 * policies. Most tests call the API with a bearer through SendAsync, GetAsync and DataOf. Others
 * resolve services directly in Accounts.AsUserAsync, passing a token and a callback. Rows the API
 * can't create are seeded through a DatabaseContext scope before the calls that read them.
 * CompleteAsync always answers the same pattern, and the report, gap and dashboard tests assert
 * counts that follow from it.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Services.ComplianceServices;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.Training;

namespace elralin.Tests;

public class ComplianceTests : IDisposable
{
    private const string Assessments = "/api/ComplianceAssessments";
    /// <summary>
    /// The factory is built without a port; xUnit makes a new instance per test, so each test
    /// starts on its own host.
    /// </summary>
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public ComplianceTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// Signs up a fresh account and returns its access token; each test uses its own emails.
    /// </summary>
    private async Task<string> AdminAsync(string email) => (string)(await _accounts.SignUpAsync(email))["accessToken"]!;

    /// <summary>
    /// Content stays null for GET and DELETE calls.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string bearer, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return await _accounts.Client.SendAsync(request);
    }

    private async Task<JToken> GetAsync(string path, string bearer) =>
        (await DataOf(await SendAsync(HttpMethod.Get, path, bearer)))!;

    /// <summary>
    /// The body is parsed before the status is checked so a failure message shows the server's
    /// reply. A non-JSON body throws in JObject.Parse instead. It returns null when the body has no
    /// "data".
    /// </summary>
    private static async Task<JToken?> DataOf(HttpResponseMessage response)
    {
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.True(response.IsSuccessStatusCode, body.ToString());
        return body["data"];
    }

    private async Task<JArray> TemplatesAsync(string bearer) => (JArray)await GetAsync($"{Assessments}/get-all", bearer);

    /// <summary>
    /// Starts an assessment of the shipped template; answers its id and its questions in order.
    /// </summary>
    private async Task<(string Id, JArray Questions)> StartAsync(string bearer)
    {
        var templateId = (string)(await TemplatesAsync(bearer))[0]["id"]!;
        var started = await DataOf(await SendAsync(HttpMethod.Post, $"{Assessments}/start-new", bearer,
            JsonContent.Create(new { templateId })));
        return ((string)started!["id"]!, (JArray)started["questions"]!);
    }

    /// <summary>
    /// Posts answers the way the front end does: one JSON string in the "Answers" form field.
    /// </summary>
    private Task<HttpResponseMessage> SubmitAsync(string bearer, string instanceId, IEnumerable<(JToken Question, string Answer)> answers, bool completed)
    {
        // Each answer carries the question id, the answer's display text and the notes "checked",
        // which the continue test reads back.
        var json = new JArray(answers.Select(a => new JObject { ["questionId"] = a.Question["id"], ["answer"] = a.Answer, ["answerNotes"] = "checked" }));
        // IsCompleted is sent as "true" or "false"; with false the instance stays open for later
        // submits.
        return SendAsync(HttpMethod.Post, $"{Assessments}/submit", bearer, new MultipartFormDataContent
        {
            { new StringContent(instanceId), "InstanceId" },
            { new StringContent(completed ? "true" : "false"), "IsCompleted" },
            { new StringContent(json.ToString()), "Answers" }
        });
    }

    /// <summary>
    /// Completes an assessment: the first (high-risk) question "No", the fourth (high-risk)
    /// "I Don't Know", the fifth (low-risk) "N/A", every other "Yes".
    /// </summary>
    private async Task<string> CompleteAsync(string bearer)
    {
        var (id, questions) = await StartAsync(bearer);
        string AnswerAt(int i) => i switch { 0 => "No", 3 => "I Don't Know", 4 => "N/A", _ => "Yes" };
        (await SubmitAsync(bearer, id, questions.Select((q, i) => (q, AnswerAt(i))), completed: true)).EnsureSuccessStatusCode();
        return id;
    }

    [Fact]
    public async Task An_admin_lists_the_templates_and_their_questions_by_category()
    {
        var bearer = await AdminAsync("lib@clinic.test");
        // Single asserts the seeded data holds exactly one template.
        var template = (await TemplatesAsync(bearer)).Single();
        Assert.Equal("Security Risk Assessment", (string)template["name"]!);
        Assert.Equal(7, (int)template["questionCount"]!);

        var id = (string)template["id"]!;
        Assert.Equal("Security Risk Assessment", (string)(await GetAsync($"{Assessments}/get-template/{id}", bearer))["name"]!);
        // The questions come back grouped by category: five categories, the first holding two of
        // the seven questions.
        var categories = (JArray)(await GetAsync($"{Assessments}/get-template-questions/{id}", bearer))["categories"]!;
        Assert.Equal(5, categories.Count);
        Assert.Equal(2, ((JArray)categories[0]["questions"]!).Count);
        // An unknown template id answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, $"{Assessments}/get-template/{Guid.NewGuid()}", bearer)).StatusCode);
    }

    [Fact]
    public async Task A_started_assessment_is_continued_with_its_saved_answers_and_listed_by_type()
    {
        var bearer = await AdminAsync("start@clinic.test");
        var (id, questions) = await StartAsync(bearer);
        Assert.Equal(7, questions.Count);

        (await SendAsync(HttpMethod.Post, $"{Assessments}/submit", bearer, new MultipartFormDataContent
        {
            { new StringContent(id), "InstanceId" }, { new StringContent((string)questions[3]["id"]!), "Answers[0].QuestionId" },
            { new StringContent("Yes"), "Answers[0].Answer" }, { new ByteArrayContent("%PDF-1.4"u8.ToArray()), "Answers[0].SupportingDocuments", "policy.pdf" }
        })).EnsureSuccessStatusCode();
        (await SubmitAsync(bearer, id, [(questions[2], "Yes")], completed: false)).EnsureSuccessStatusCode();
        // Continuing after the second, partial submit shows the first submit's answer to question
        // 3 and its document still saved.
        var continued = await GetAsync($"{Assessments}/continue/{id}", bearer);
        Assert.Single(continued["questionsAndAnswers"]![3]!["supportingDocumentUrls"]!);
        // The last answered category is PhysicalSafeguards after question 2 is answered.
        Assert.Equal((int)ComplianceAssessmentCategory.PhysicalSafeguards, (int)continued["lastAnsweredCategory"]!);
        Assert.Equal(((int)ComplianceAssessmentAnswerType.Yes, "checked"), ((int)continued["questionsAndAnswers"]![2]!["answer"]!, (string)continued["questionsAndAnswers"]![2]!["answerNotes"]!));
        // The never-answered first question comes back with a null answer.
        Assert.Equal(JTokenType.Null, continued["questionsAndAnswers"]![0]!["answer"]!.Type);

        // Type 0 lists the instance with the id "ETC-0001", and type 1 lists nothing.
        var page = await GetAsync($"{Assessments}/get-by-type?type=0&pageNumber=1&pageSize=10", bearer);
        Assert.Equal("ETC-0001", (string)page["items"]![0]!["assessmentId"]!);
        Assert.Empty((JArray)(await GetAsync($"{Assessments}/get-by-type?type=1", bearer))["items"]!);
    }

    [Fact]
    public async Task A_submitted_assessment_reports_its_answers_and_gaps_and_is_closed()
    {
        var bearer = await AdminAsync("report@clinic.test");
        var id = await CompleteAsync(bearer);

        // Counts follow CompleteAsync's pattern: four Yes count as correct, one I Don't Know. The
        // No and the I Don't Know are the two gaps, and both fall on high-risk questions.
        var report = await GetAsync($"{Assessments}/get-report/{id}", bearer);
        Assert.Equal(4, (int)report["summaryMetrics"]!["correctAnswers"]!);
        Assert.Equal(1, (int)report["summaryMetrics"]!["iDontKnowAnswers"]!);
        Assert.Equal(2, (int)report["totalGapsIdentified"]!);
        Assert.Equal(2, (int)report["gapRiskBreakdown"]!["highRiskGaps"]!);
        Assert.NotEqual("", (string)report["completedByName"]!);

        // A completed assessment can't be continued or submitted again; both answer BadRequest.
        // get-instance still serves its questions so the resubmit can be built.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Get, $"{Assessments}/continue/{id}", bearer)).StatusCode);
        var questions = (JArray)(await GetAsync($"{Assessments}/get-instance/{id}", bearer))["questions"]!;
        Assert.Equal(HttpStatusCode.BadRequest, (await SubmitAsync(bearer, id, [(questions[0], "Yes")], completed: true)).StatusCode);
    }

    [Fact]
    public async Task The_gap_summary_and_remediation_list_hold_the_no_and_dont_know_answers()
    {
        var bearer = await AdminAsync("gaps@clinic.test");
        var id = await CompleteAsync(bearer);

        var gaps = (JArray)await GetAsync($"{Assessments}/get-gap-summary/{id}", bearer);
        // The gap summary holds the No and the I Don't Know answers, in that order.
        Assert.Equal(["No", "I Don't Know"], gaps.Select(g => (string)g["answerDisplay"]!));

        var questionId = (Guid)gaps[0]["questionId"]!;
        // A remediation is linked straight to the first gap to test the list's
        // isRemediationCreated flag.
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            db.ComplianceRemediations.Add(new ComplianceRemediation { Title = "Risk analysis", LinkedAssessmentInstanceId = Guid.Parse(id), QuestionId = questionId });
            await db.SaveChangesAsync();
        }

        var list = (JArray)await GetAsync($"{Assessments}/get-remediation-list/{id}", bearer);
        Assert.Equal(2, list.Count);
        Assert.True((bool)list[0]["isRemediationCreated"]!);
        Assert.False((bool)list[1]["isRemediationCreated"]!);
        // The second gap, left without a remediation, carries the High weight.
        Assert.Equal((int)ComplianceRemediationRiskWeight.High, (int)list[1]["hhsRiskWeight"]!);

        var answerId = (Guid)gaps[0]["answerId"]!;
        // The prefill comes from the gap's answer id and gives back the question id for the
        // assessment's owner.
        Assert.Equal(questionId, (await _accounts.AsUserAsync(bearer, s => s.GetRequiredService<IComplianceRemediationService>().GetRemediationPreFillFromGapAsync(answerId))).Value!.QuestionId);
        var other = await AdminAsync("other-gaps@clinic.test");
        // A second account sees NotFound for both the prefill and creating a remediation on either
        // gap, so these calls are limited to the assessment's account.
        await _accounts.AsUserAsync(other, async services =>
        {
            var remediations = services.GetRequiredService<IComplianceRemediationService>();
            Assert.Equal(ResultStatus.NotFound, (await remediations.GetRemediationPreFillFromGapAsync(answerId)).Status);
            foreach (var gap in gaps)
                Assert.Equal(ResultStatus.NotFound, (await remediations.CreateRemediationItemAsync(new() { InstanceId = Guid.Parse(id), QuestionId = (Guid)gap["questionId"]!, Title = "Gap", Description = "Gap" })).Status);
            // AsUserAsync expects the callback to return a value; this test ignores it.
            return 0;
        });
        // The owner can still create a remediation for the second gap, which had none.
        Assert.Equal(ResultStatus.Ok, (await _accounts.AsUserAsync(bearer, s => s.GetRequiredService<IComplianceRemediationService>().CreateRemediationItemAsync(
            new() { InstanceId = Guid.Parse(id), QuestionId = (Guid)gaps[1]["questionId"]!, Title = "Gap", Description = "Gap" }))).Status);

        await _accounts.AsUserAsync(bearer, async services =>
        {
            var db = services.GetRequiredService<DatabaseContext>();
            var (remediation, adminId) = (await db.ComplianceRemediations.SingleAsync(r => r.Title == "Gap"), (await db.Users.SingleAsync(u => u.Email.Address == "gaps@clinic.test")).Id);
            // The same assignee is sent twice, first with new notes and then with edited notes.
            // The test expects exactly one RemediationAssigned notification, so the notes-only
            // edit must not add another.
            foreach (var notes in new[] { "Assigned", "Notes edited" })
                Assert.Equal(ResultStatus.Ok, (await services.GetRequiredService<IComplianceRemediationService>().UpdateRemediationAsync(new UpdateRemediationRequest
                    { Id = remediation.Id, Title = "Gap", Description = "Gap", Status = remediation.Status, UserIds = [adminId], Notes = notes })).Status);
            Assert.Equal(1, await db.SystemNotifications.CountAsync(n => n.UserId == adminId && n.NotificationType == SystemNotificationTypeEnum.RemediationAssigned));
            return 0;
        });
    }

    [Fact]
    public async Task Only_a_completed_assessment_becomes_the_annual_SRA_and_replaces_that_years_other()
    {
        var bearer = await AdminAsync("sra@clinic.test");
        var (open, _) = await StartAsync(bearer);
        // An instance that was only started can't be marked as the annual SRA; the request answers
        // BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, $"{Assessments}/mark-as-annual-sra/{open}", bearer)).StatusCode);

        // Both completed instances fall in the same year. Marking the second turns the first from
        // Annual to Supplemental.
        var first = await CompleteAsync(bearer);
        var second = await CompleteAsync(bearer);
        (await SendAsync(HttpMethod.Post, $"{Assessments}/mark-as-annual-sra/{first}", bearer)).EnsureSuccessStatusCode();
        (await SendAsync(HttpMethod.Post, $"{Assessments}/mark-as-annual-sra/{second}", bearer)).EnsureSuccessStatusCode();

        Assert.Equal((int)ComplianceAssessmentInstanceType.Supplemental, (int)(await GetAsync($"{Assessments}/get-report/{first}", bearer))["type"]!);
        Assert.Equal((int)ComplianceAssessmentInstanceType.Annual, (int)(await GetAsync($"{Assessments}/get-report/{second}", bearer))["type"]!);
    }

    [Fact]
    public async Task The_report_exports_as_csv_and_pdf_only()
    {
        var bearer = await AdminAsync("export@clinic.test");
        var id = await CompleteAsync(bearer);

        // The csv format returns text/csv, with answer texts in double quotes.
        var csv = await SendAsync(HttpMethod.Get, $"{Assessments}/export-report/{id}?format=csv", bearer);
        Assert.Equal("text/csv", csv.Content.Headers.ContentType!.MediaType);
        Assert.Contains("\"I Don't Know\"", await csv.Content.ReadAsStringAsync());

        // Without a format query the export is a PDF, checked by its first four bytes "%PDF".
        var pdf = await SendAsync(HttpMethod.Get, $"{Assessments}/export-report/{id}", bearer);
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await pdf.Content.ReadAsByteArrayAsync())[..4]));

        // Any other format, here xlsx, answers BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Get, $"{Assessments}/export-report/{id}?format=xlsx", bearer)).StatusCode);
    }

    [Fact]
    public async Task A_vendor_opens_starts_and_submits_its_assessment_with_the_mailed_token()
    {
        var bearer = await AdminAsync("vendor@clinic.test");
        var templateId = (Guid)(await TemplatesAsync(bearer))[0]["id"]!;
        string token;
        Guid instanceId;
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            // The vendor instance is seeded in the Sent state with a new ServiceProviderId. Its
            // token comes from IJWTService for that instance and the recipient's email.
            var instance = new ComplianceAssessmentInstance
            {
                ComplianceAssessmentTemplateId = templateId, AssessmentId = "ETC-0001", ServiceProviderId = Guid.NewGuid(),
                AssessmentType = ComplianceAssessmentType.Vendor, VendorStatus = VendorRiskAssessmentStatus.Sent, RecipientEmail = "it@vendor.test"
            };
            db.ComplianceAssessmentInstances.Add(instance);
            await db.SaveChangesAsync();
            (token, instanceId) = (scope.ServiceProvider.GetRequiredService<IJWTService>().GenerateVendorAssessmentToken(instance, "it@vendor.test"), instance.Id);
        }

        // A token that isn't valid is refused with Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _accounts.Client.GetAsync("/api/public/vendor-assessment?token=forged")).StatusCode);
        var opened = await DataOf(await _accounts.Client.GetAsync($"/api/public/vendor-assessment?token={token}"));
        // Opening the assessment with a valid token moves it from Sent to Viewed.
        Assert.Equal("Viewed", (string)opened!["status"]!);

        // The vendor routes take the token in the JSON body and need no bearer.
        var started = await DataOf(await _accounts.PostAsync("/api/public/vendor-assessment/start-new", new { token }));
        var questions = (JArray)started!["questions"]!;
        var answers = questions.Select(q => new { questionId = (Guid)q["id"]!, answer = ComplianceAssessmentAnswerType.Yes });
        (await _accounts.PostAsync("/api/public/vendor-assessment/submit", new { token, instanceId, answers, isCompleted = true })).EnsureSuccessStatusCode();

        using var check = _factory.Services.CreateScope();
        // Answers are loaded with Include from a fresh scope, and there must be one per question
        // after a completed submit.
        var stored = await check.ServiceProvider.GetRequiredService<DatabaseContext>().ComplianceAssessmentInstances
            .Include(i => i.Answers).SingleAsync(i => i.Id == instanceId);
        Assert.Equal(VendorRiskAssessmentStatus.Completed, stored.VendorStatus);
        Assert.Equal(questions.Count, stored.Answers.Count);
    }

    [Fact]
    public async Task The_dashboard_counts_open_high_risk_findings_remediations_and_assets()
    {
        var bearer = await AdminAsync("dash@clinic.test");
        // A new account has no open high-risk findings and shows the compliance officer as not yet
        // assigned.
        var empty = await GetAsync("/api/ComplianceDashboard", bearer);
        Assert.Equal(0, (int)empty["highRiskFindingsOpen"]!);
        Assert.True((bool)empty["complianceOfficerPendingAssignment"]!);

        var id = await CompleteAsync(bearer);
        // A second, unfinished assessment makes riskAssessmentsPendingCompletion true.
        await StartAsync(bearer);
        var gaps = (JArray)await GetAsync($"{Assessments}/get-gap-summary/{id}", bearer);
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            // Each test has its own database, so the first instance belongs to this test's
            // account, and its UserId owns all seeded rows.
            var parentId = (await db.ComplianceAssessmentInstances.FirstAsync()).UserId;
            // Two high-risk gaps exist, and the first gets a completed remediation, leaving one
            // open high-risk finding. The remediations make two assigned: one completed and one
            // open, which is pending and past due.
            db.ComplianceRemediations.AddRange(
                new ComplianceRemediation { UserId = parentId, Status = ComplianceRemediationStatus.Completed, LinkedAssessmentInstanceId = Guid.Parse(id), QuestionId = (Guid)gaps[0]["questionId"]! },
                new ComplianceRemediation { UserId = parentId, Status = ComplianceRemediationStatus.Open, DueDate = DateTime.UtcNow.AddDays(-1) });
            // One high-risk hardware asset, and one vendor-owned software system whose HIPAA
            // agreement is required but missing.
            db.Assets.AddRange(
                new Asset { UserId = parentId, Name = "Laptop", AssetTypeId = (int)InventoryTypes.HardwareInventory, RiskLevel = RiskLevel.High },
                new Asset { UserId = parentId, Name = "EHR", AssetTypeId = (int)InventoryTypes.SoftwareInventory, SystemOwnershipType = SystemOwnershipTypeEnum.Vendor, HipaaAgreementStatus = HipaaAgreementStatusEnum.RequiredMissing });
            Incident Incident(IncidentTypeEnum type, IncidentStatusEnum status) => new() { UserId = parentId, Title = "Lost laptop", IncidentDetail = "Lost", IncidentType = type, Status = status };
            // One incident each is pending compliance review, open as privacy and investigating as
            // security. The first has a deadline a day past and two breach notification settings,
            // one past its internal deadline and one not.
            var breach = Incident(IncidentTypeEnum.NotSure, IncidentStatusEnum.PendingComplianceReview);
            db.Incidents.AddRange(breach, Incident(IncidentTypeEnum.Privacy, IncidentStatusEnum.Open), Incident(IncidentTypeEnum.Security, IncidentStatusEnum.Investigating));
            db.IncidentDeadlines.Add(new IncidentDeadline { IncidentId = breach.Id, UserId = parentId, DeadlineDate = DateTime.UtcNow.AddDays(-1) });
            db.BreachNotificationSettings.AddRange(
                new BreachNotificationSetting { IncidentId = breach.Id, UserId = parentId, RegulatoryContext = "HHS", InternalDeadline = DateTime.UtcNow.AddDays(-1) },
                new BreachNotificationSetting { IncidentId = breach.Id, UserId = parentId, RegulatoryContext = "Media", InternalDeadline = DateTime.UtcNow.AddDays(9) });
            // Each assignment gets its own Training through the navigation, so no separate
            // training rows are added.
            AssignedTraining Assigned(TrainingCategoryEnum category, TrainingProgressStatus progress, AttestationStatusEnum attestation = AttestationStatusEnum.Pending) =>
                new() { Training = new Training { Title = "HIPAA", Category = category, UserId = parentId }, AssignedToId = parentId, AssignedById = parentId, ProgressStatus = progress, AttestationStatus = attestation };
            var course = Assigned(TrainingCategoryEnum.HippaCourses, TrainingProgressStatus.Completed);
            // The expected figures count policies and procedures together. That gives two
            // assigned, one pending and one needing re-attestation, plus two HIPAA courses with
            // one pending.
            db.AssignedTrainings.AddRange(course, Assigned(TrainingCategoryEnum.HippaCourses, TrainingProgressStatus.Pending), Assigned(TrainingCategoryEnum.HippaPolicies, TrainingProgressStatus.Pending),
                Assigned(TrainingCategoryEnum.HippaProcedures, TrainingProgressStatus.Completed, AttestationStatusEnum.ReAttestationRequired));
            // The completed course's certificate expired a year ago, which gives one user with an
            // expired HIPAA certification.
            db.AssignedTrainingCertificates.Add(new AssignedTrainingCertificate { AssignedTraining = course, UserId = parentId, IssueDate = DateTime.UtcNow.AddYears(-2), ExpirationDate = DateTime.UtcNow.AddYears(-1) });
            await db.SaveChangesAsync();
        }

        var figures = await GetAsync("/api/ComplianceDashboard", bearer);
        Assert.Equal(1, (int)figures["highRiskFindingsOpen"]!);
        Assert.True((bool)figures["riskAssessmentsPendingCompletion"]!);
        Assert.Equal(2, (int)figures["assignedRemediations"]!);
        Assert.Equal(1, (int)figures["remediationsPendingCompletion"]!);
        Assert.Equal(1, (int)figures["overdueRemediations"]!);
        Assert.Equal(1, (int)figures["totalHighRiskHardwareAssets"]!);
        Assert.Equal(1, (int)figures["softwareSystemVendorsMissingHipaaAgreement"]!);
        int[] Figures(params string[] names) => names.Select(n => (int)figures[n]!).ToArray();
        Assert.Equal([2, 1, 1, 2, 1], Figures("assignedPolicies", "policiesPendingCompletion", "policiesPendingReAttestation", "assignedHipaaCourses", "coursesPendingCompletion"));
        // Every assignment goes to the same user, so each users-with figure is 1.
        Assert.Equal([1, 1, 1, 1], Figures("usersWithPendingPolicyAttestations", "usersWithPendingPolicyReAttestations", "usersWithPendingHipaaCourses", "usersWithExpiredHipaaCertifications"));
        Assert.Equal([1, 1, 1, 1, 2, 1], Figures("incidentsPendingPrivacyInvestigation", "incidentsPendingSecurityInvestigation", "incidentsPendingComplianceReview",
            "overdueIncidentActions", "breachNotificationsPending", "overdueBreachNotifications"));
    }

    [Fact]
    public async Task An_admin_creates_lists_filters_reads_updates_and_deletes_inventories()
    {
        var bearer = await AdminAsync("inventory@clinic.test");
        foreach (var (name, type) in new[] { ("Front desk PC", InventoryTypes.HardwareInventory), ("Server rack", InventoryTypes.HardwareInventory), ("Billing system", InventoryTypes.SoftwareInventory) })
            (await SendAsync(HttpMethod.Post, "/api/Inventories/create-inventory", bearer,
                JsonContent.Create(new { name, inventoryType = type, inventoryId = 7, riskLevel = RiskLevel.High }))).EnsureSuccessStatusCode();
        // An empty name is rejected with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, "/api/Inventories/create-inventory", bearer, JsonContent.Create(new { name = "" }))).StatusCode);

        Assert.Equal(3, ((JArray)await GetAsync("/api/Inventories/get-all-inventories", bearer)).Count);
        var page = await GetAsync($"/api/Inventories/get-inventory-by-filter?pageNumber=1&pageSize=10&inventoryType={(int)InventoryTypes.SoftwareInventory}", bearer);
        var billing = page["items"]!.Single();
        Assert.Equal("Billing system", (string)billing["name"]!);
        // The search "desk" must match only "Front desk PC" by name.
        var byName = await GetAsync("/api/Inventories/get-inventory-by-filter?pageNumber=1&pageSize=10&queryType=2&searchQuery=desk", bearer);
        Assert.Equal("Front desk PC", (string)byName["items"]!.Single()["name"]!);

        var id = (string)billing["id"]!;
        (await SendAsync(HttpMethod.Put, "/api/Inventories/update-inventory", bearer,
            JsonContent.Create(new { id, name = "Billing suite", inventoryType = InventoryTypes.SoftwareInventory, riskLevel = RiskLevel.Low }))).EnsureSuccessStatusCode();
        var updated = await GetAsync($"/api/Inventories/get-inventory-by-id?id={id}", bearer);
        Assert.Equal("Billing suite", (string)updated["name"]!);
        // The update changes the risk level, which is read back as the name "Low".
        Assert.Equal("Low", (string)updated["riskLevelName"]!);

        var clerk = await AdminAsync("clerk@clinic.test");
        // The clerk is made a member under the inventory account and loses its Admin-type
        // permissions, so create, update and delete must answer Forbidden.
        using (var scope = _factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var member = context.Users.Single(u => u.Email.Address == "clerk@clinic.test");
            member.ParentId = context.Users.Single(u => u.Email.Address == "inventory@clinic.test").Id;
            context.RolePermissions.RemoveRange(context.RolePermissions.Where(rp => rp.Role.UserId == member.Id && rp.Permission.Type == elralin.Shared.Enums.PermissionType.Admin));
            await context.SaveChangesAsync();
        }
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Post, "/api/Inventories/create-inventory", clerk, JsonContent.Create(new { name = "Fax", inventoryType = InventoryTypes.HardwareInventory }))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Put, "/api/Inventories/update-inventory", clerk, JsonContent.Create(new { id, name = "Fax" }))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Delete, $"/api/Inventories/delete-inventory?id={id}", clerk)).StatusCode);

        (await SendAsync(HttpMethod.Delete, $"/api/Inventories/delete-inventory?id={id}", bearer)).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, $"/api/Inventories/get-inventory-by-id?id={id}", bearer)).StatusCode);
        // After deletion the id answers NotFound for the owner and for an unrelated account alike.
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, $"/api/Inventories/get-inventory-by-id?id={id}", await AdminAsync("other@clinic.test"))).StatusCode);
    }

    [Fact]
    public async Task A_software_assets_HIPAA_agreement_is_kept_apart_from_its_attachments()
    {
        var bearer = await AdminAsync("asset@clinic.test");
        // Builds an eight-byte FormFile; the length 8 is the byte count of "%PDF-1.4".
        static IFormFile File(string name) => new FormFile(new MemoryStream("%PDF-1.4"u8.ToArray()), 0, 8, "file", name) { Headers = new HeaderDictionary(), ContentType = "application/pdf" };
        await _accounts.AsUserAsync(bearer, async services =>
        {
            var assets = services.GetRequiredService<IAssetService>();
            Assert.Equal(ResultStatus.Ok, (await assets.CreateAsync(new CreateAssetRequest
            {
                AssetName = "EHR", AssetType = InventoryTypes.SoftwareInventory, SoftwareSystemType = SoftwareSystemTypeEnum.EhrPracticeManagement,
                HostingEnvironment = HostingEnvironmentEnum.CloudHosted, SystemOwnershipType = SystemOwnershipTypeEnum.Vendor,
                EstimatedRecords = EstimatedRecordsEnum.LessThan500, Attachments = [File("manual.pdf"), File("contract.pdf")]
            })).Status);
            var assetId = services.GetRequiredService<DatabaseContext>().Assets.Single(a => a.Name == "EHR").Id;
            // Attachments given at creation don't count as the HIPAA agreement, so none is found
            // yet.
            Assert.Equal(ResultStatus.NotFound, (await assets.GetHipaaAgreementAsync(assetId)).Status);

            Assert.Equal(ResultStatus.Ok, (await assets.AddHipaaAgreementAsync(new AddHipaaAgreementRequest { AssetId = assetId, AgreementFile = File("baa.pdf") })).Status);
            Assert.Equal("baa.pdf", (await assets.GetHipaaAgreementAsync(assetId)).Value!.FileName);
            // The agreement is stored as a third media attachment on the asset, yet it is read
            // back apart from the two attachments.
            Assert.Equal(3, services.GetRequiredService<DatabaseContext>().MediaAttachments.Count(m => m.MediaAttachmentableId == assetId));
            return 0;
        });
    }

    [Fact]
    public async Task A_team_and_department_whose_members_all_review_a_policy_in_one_request_are_marked_reviewed()
    {
        var bearer = await AdminAsync("policy@clinic.test");
        // The team and department share one policy, and both users belong to both, so reviewing
        // all users in one request completes each group.
        var (policyId, team, department) = (Guid.NewGuid(), new PolicyTeam(), new PolicyDepartment());
        Guid[] users = [Guid.NewGuid(), Guid.NewGuid()];
        using (var scope = _factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            (team.PolicyId, department.PolicyId) = (policyId, policyId);
            db.AddRange(team, department);
            db.PolicyUsers.AddRange(users.Select(u => new PolicyUser { PolicyId = policyId, UserId = u, PolicyTeamId = team.Id, PolicyDepartmentId = department.Id }));
            await db.SaveChangesAsync();
        }

        await _accounts.AsUserAsync(bearer, async services =>
        {
            Assert.Equal(ResultStatus.Ok, (await services.GetRequiredService<IPolicyService>().UpdatePolicyUserAsync(
                new UpdatePolicyUserRequest { PolicyId = policyId, UserIdList = users, ReviewedAt = DateTime.UtcNow.AddMinutes(-1) })).Status);
            var db = services.GetRequiredService<DatabaseContext>();
            // AsNoTracking reads the stored row rather than an entity the service may have tracked
            // in this scope.
            Assert.Equal(PolicyStatus.Reviewed, (await db.PolicyTeams.AsNoTracking().SingleAsync(t => t.Id == team.Id)).Status);
            Assert.Equal(PolicyStatus.Reviewed, (await db.PolicyDepartments.AsNoTracking().SingleAsync(d => d.Id == department.Id)).Status);

            var policies = services.GetRequiredService<IPolicyService>();
            Assert.Equal(ResultStatus.Ok, (await policies.CreateAsync(new CreatePolicyRequest { PolicyName = "Access", PolicyCategoryId = Guid.NewGuid() })).Status);
            var created = await db.Policies.AsNoTracking().SingleAsync(p => p.PolicyName == "Access");
            // Updating with a PDF document sets IsUploadedDocument on the policy.
            Assert.Equal(ResultStatus.Ok, (await policies.UpdateAsync(new UpdatePolicyRequest { Id = created.Id, PolicyName = "Access", PolicyCategoryId = created.PolicyCategoryId,
                PolicyDocument = new FormFile(new MemoryStream("%PDF-1.4"u8.ToArray()), 0, 8, "file", "access.pdf") { Headers = new HeaderDictionary(), ContentType = "application/pdf" } })).Status);
            Assert.True((await db.Policies.AsNoTracking().SingleAsync(p => p.Id == created.Id)).IsUploadedDocument);
            return 0;
        });
    }

    [Fact]
    public void No_and_dont_know_answers_are_gaps_weighted_by_the_questions_risk_rating()
    {
        // No HTTP here: Summarize and RiskWeightFor are called statically on plain entities.
        var high = new ComplianceAssessmentQuestion { HhsRiskRating = RiskRatingHHS.High };
        var medium = new ComplianceAssessmentQuestion { HhsRiskRating = RiskRatingHHS.Medium };
        var unrated = new ComplianceAssessmentQuestion();
        ComplianceAssessmentAnswer Answer(ComplianceAssessmentQuestion q, ComplianceAssessmentAnswerType a) => new() { ComplianceAssessmentQuestionId = q.Id, Answer = a };

        // Of the three answers, I Don't Know on the high question and No on the unrated one are
        // gaps; N/A is not.
        var (metrics, breakdown, gaps) = ComplianceAssessmentService.Summarize([high, medium, unrated],
            [Answer(high, ComplianceAssessmentAnswerType.IDontKnow), Answer(medium, ComplianceAssessmentAnswerType.NotApplicable), Answer(unrated, ComplianceAssessmentAnswerType.No)]);

        Assert.Equal(2, gaps);
        // The unrated question's No is counted as a low-risk gap.
        Assert.Equal((1, 0, 1), (breakdown.HighRiskGaps, breakdown.MediumRiskGaps, breakdown.LowRiskGaps));
        // One N/A out of three answers is 1/3, rounded to 33.33 percent.
        Assert.Equal(33.33m, metrics.NotApplicablePercentage);
        Assert.Equal(ComplianceRemediationRiskWeight.Medium, ComplianceAssessmentService.RiskWeightFor(RiskRatingHHS.Medium));
        // A question with no HHS rating maps to no remediation weight.
        Assert.Null(ComplianceAssessmentService.RiskWeightFor(null));
    }
}
