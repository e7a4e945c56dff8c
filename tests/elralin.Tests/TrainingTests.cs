/*
 * Integration tests for the admin training API under both the "hippa-courses" and "procedures"
 * route areas. Each test signs up an admin, creates trainings through multipart forms, and checks
 * the results through later API reads, direct database reads and the mail files the app writes.
 * Seed opens its own scope over DatabaseContext to plant or change rows between requests.
 * AssignedAsync builds a small organisation of four members reached through a user, a team, a
 * department and a location, and the assignment, assessment, attestation and versioning tests
 * start from it.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.ValueObjects;
using elralin.Infrastructure.Data.Context;
using Microsoft.EntityFrameworkCore;

namespace elralin.Tests;

/// <summary>
/// xUnit creates a new instance for every test, so each test gets its own ProgramFactory, database
/// and mail folder, and Dispose tears them down afterwards.
/// </summary>
public class TrainingTests : IDisposable
{
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public TrainingTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// The bearer token is attached per request rather than to the shared client, so one client can
    /// act for different signed-up users.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string bearer, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return await _accounts.Client.SendAsync(request);
    }

    /// <summary>
    /// Builds a one-module training in indexed multipart keys. The module has a PDF attachment sent
    /// as a base64 data URL and an assessment with one YesNo question worth 10 points, whose
    /// accepted label is A. Pairs in `more` are appended after these defaults.
    /// </summary>
    private static MultipartFormDataContent TrainingForm(string title, params (string Name, string Value)[] more)
    {
        // The attachment Size of 14 matches the length of the "%PDF-1.4 notes" bytes encoded in
        // the data URL.
        var form = new MultipartFormDataContent
        {
            { new StringContent(title), "Title" },
            { new StringContent("Simple"), "TrainingType" },
            { new StringContent("30"), "Duration" },
            { new StringContent("true"), "HasAttestation" },
            { new StringContent("I have read {{policy_title}}."), "AttestationText" },
            { new StringContent("0"), "Modules[0].Index" },
            { new StringContent("Privacy basics"), "Modules[0].Title" },
            { new StringContent("<p>Protect patient data.</p>"), "Modules[0].MainContent" },
            { new StringContent("data:application/pdf;base64," + Convert.ToBase64String("%PDF-1.4 notes"u8.ToArray())), "Modules[0].Attachments[0].ContentFileBase64" },
            { new StringContent("notes.pdf"), "Modules[0].Attachments[0].ContentFileName" },
            { new StringContent("14"), "Modules[0].Attachments[0].Size" },
            { new StringContent("pdf"), "Modules[0].Attachments[0].ExtensionType" },
            { new StringContent("Module quiz"), "Modules[0].Assessment.Title" },
            { new StringContent("80"), "Modules[0].Assessment.PassingPercentage" },
            { new StringContent("3"), "Modules[0].Assessment.MaxAttemptCount" },
            { new StringContent("Is PHI protected?"), "Modules[0].Assessment.Questions[0].Title" },
            { new StringContent("YesNo"), "Modules[0].Assessment.Questions[0].QuestionType" },
            { new StringContent("10"), "Modules[0].Assessment.Questions[0].Score" },
            { new StringContent("A"), "Modules[0].Assessment.Questions[0].AcceptedAnswerLabels[0]" },
            { new StringContent("Yes"), "Modules[0].Assessment.Questions[0].Answers[0].Title" },
            { new StringContent("A"), "Modules[0].Assessment.Questions[0].Answers[0].Label" },
            { new StringContent("No"), "Modules[0].Assessment.Questions[0].Answers[1].Title" },
            { new StringContent("B"), "Modules[0].Assessment.Questions[0].Answers[1].Label" },
        };
        // Extra fields carry per-test settings such as CategoryIds, Version or RevisionType that
        // the base form leaves out.
        foreach (var (name, value) in more) form.Add(new StringContent(value), name);
        return form;
    }

    private async Task<(string Token, Guid AdminId)> AdminAsync(string email)
    {
        // Sign-up yields the access token, but the admin's id is only reachable through the
        // database, so it is looked up by email in a fresh scope.
        var token = (string)(await _accounts.SignUpAsync(email))["accessToken"]!;
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        return (token, context.Users.Single(u => u.Email.Address == email).Id);
    }

    /// <summary>
    /// The create response is awaited only for success. The new training's row, including its id,
    /// is found by listing up to 50 items in the area and matching the title, so a title must be
    /// unique within one test's area or Single throws.
    /// </summary>
    private async Task<JObject> CreateAsync(string area, string token, string title, params (string Name, string Value)[] more)
    {
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/trainings/{area}", token, TrainingForm(title, more)));
        var list = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}?PageNumber=1&PageSize=50", token));
        return (JObject)list["items"]!.Single(item => (string)item["title"]! == title);
    }

    /// <summary>
    /// Members of the admin's organisation: users, a team, a department and a location holding them.
    /// </summary>
    private T Seed<T>(Func<DatabaseContext, T> seed)
    {
        // Each call gets a new scope and context, so the callback sees the current database.
        // SaveChanges runs after the callback, so any assignment made inside it, even in an
        // expression lambda, is persisted before the result is returned.
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var result = seed(context);
        context.SaveChanges();
        return result;
    }

    private static User Member(Guid adminId, string email) => new()
    {
        FirstName = email.Split('@')[0], LastName = "Staff", Email = new Email(email), JobTitle = "Nurse",
        AuthenticatorKey = "", ParentId = adminId, EmailVerifiedAt = DateTime.UtcNow, CreatedAt = DateTime.UtcNow
    };

    /// <summary>
    /// Fails the member's one assessment of the training and adds a second module whose assessment they passed.
    /// </summary>
    private void PassOneFailOne(Guid trainingId, Guid userId) => Seed(context =>
    {
        // Single requires exactly one assigned module for this training and user, which holds
        // right after AssignedAsync because the training has one module.
        var module = context.AssignedTrainingModules.Include(m => m.AssignedAssessments)
            .Single(m => m.AssignedTraining.TrainingId == trainingId && m.AssignedTraining.AssignedToId == userId);
        var failed = module.AssignedAssessments!.Single();
        failed.AssessmentStatus = elralin.Shared.Enums.Training.AssessmentStatusEnum.Fail;
        // The added module reuses the same TrainingModuleId and AssessmentId, so the trainee ends
        // up with two module rows for one module: one Fail and one Pass. The advanced views are
        // expected to report both, with Fail overall.
        context.AssignedTrainingModules.Add(new AssignedTrainingModule { AssignedTrainingId = module.AssignedTrainingId, TrainingModuleId = module.TrainingModuleId,
            AssignedAssessments = [new AssignedAssessment { AssessmentId = failed.AssessmentId, UserId = userId, TimeTaken = "", AssessmentStatus = elralin.Shared.Enums.Training.AssessmentStatusEnum.Pass }] });
        return module;
    });

    private async Task<int> MailCountAsync(string to, string subject)
    {
        // The 300 ms wait comes before the scan, so a mail written shortly after the API response
        // is still counted. The method returns 0 when no mail folder exists yet.
        await Task.Delay(300);
        // A mail counts only when both the subject and a To address match, so a message sent to
        // several recipients is counted once for each address asked about.
        return Directory.Exists(_factory.MailFolder)
            ? Directory.GetFiles(_factory.MailFolder, "*.eml").Select(path => MimeKit.MimeMessage.Load(path))
                .Count(m => m.Subject == subject && m.To.Mailboxes.Any(box => box.Address == to))
            : 0;
    }

    [Theory]
    [InlineData("hippa-courses")]
    [InlineData("procedures")]
    public async Task An_admin_creates_uploads_lists_reads_and_updates_trainings(string area)
    {
        var (token, _) = await AdminAsync($"creator-{area}@clinic.test");
        // The category is created and then read back from the first page, because the new
        // category's id is needed for CategoryIds[0]. A new database holds only this one category.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, "/api/Categories", token, JsonContent.Create(new { title = "Onboarding" })));
        var categoryId = (string)(await Accounts.DataAsync(await SendAsync(HttpMethod.Get, "/api/Categories?pageNumber=1&pageSize=10", token)))["items"]![0]!["id"]!;
        // Overriding Answers[0].Index to 1 gives "Yes" index 1 while "No" keeps 0, so the detail
        // later lists No before Yes. This checks that answers are ordered by index, not by form
        // position.
        var created = await CreateAsync(area, token, "Privacy rule", ("CategoryIds[0]", categoryId), ("Modules[0].Assessment.Questions[0].Answers[0].Index", "1"));
        var id = (string)created["id"]!;
        Assert.Equal("Onboarding", (string)created["categories"]!.Single()["title"]!);
        // One module was posted, so totalModulesCount is 1. A created training is expected to be
        // Published right away.
        Assert.Equal((1, "Ada Lovelace", "Published"), ((int)created["totalModulesCount"]!, (string)created["createdByName"]!, (string)created["status"]!));

        // The upload form has no assessment, attestation or duration, which shows the upload route
        // accepts a bare module.
        var upload = new MultipartFormDataContent
        {
            { new StringContent("Uploaded handbook"), "Title" },
            { new StringContent("Simple"), "TrainingType" },
            { new StringContent("0"), "Modules[0].Index" },
            { new StringContent("Handbook"), "Modules[0].Title" },
        };
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/trainings/{area}/upload", token, upload));
        var list = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}?PageNumber=1&PageSize=10", token));
        // The earlier created training plus the uploaded one give a total of 2.
        Assert.Equal(2, (int)list["totalCount"]!);
        // Midday UTC falls on the same calendar day in UTC and in the user's timezone, so the date search finds it either way.
        var createdAt = Seed(context => context.Trainings.Single(t => t.Id == Guid.Parse(id)).CreatedAt = DateTime.UtcNow.Date.AddHours(12));
        var byDate = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}?PageNumber=1&PageSize=10&QueryType=CreatedAt&SearchQuery={createdAt:yyyy-MM-dd}", token));
        Assert.Contains(byDate["items"]!, item => (string)item["id"]! == id);

        // The detail must return the posted module with its single attachment and the assessment's
        // question, answers, passing percentage (80) and attempt limit (3).
        var detail = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/{id}", token));
        var module = detail["modules"]!.Single();
        Assert.Equal("Privacy basics", (string)module["title"]!);
        Assert.Single(module["attachments"]!);
        Assert.Equal("Is PHI protected?", (string)module["assessment"]!["questions"]![0]!["title"]!);
        Assert.Equal(new[] { ("No", 0), ("Yes", 1) }, module["assessment"]!["questions"]![0]!["answers"]!.Select(a => ((string)a["title"]!, (int)a["index"]!)));
        Assert.Equal((80.0, 3), ((double)module["assessment"]!["passingPercentage"]!, (int)module["assessment"]!["maxAttemptCount"]!));

        // A new training reports version v1.0. The PUT then sets an explicit v2.0 with a
        // NonMaterial revision, and the title and version must both change.
        var edit = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/{id}/edit-details", token));
        Assert.Equal("v1.0", (string)edit["version"]!);
        await Accounts.DataAsync(await SendAsync(HttpMethod.Put, $"/api/trainings/{area}/{id}", token,
            TrainingForm("Privacy rule, revised", ("Version", "v2.0"), ("RevisionType", "NonMaterial"), ("RevisionSummary", "Wording"))));
        edit = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/{id}/edit-details", token));
        Assert.Equal(("Privacy rule, revised", "v2.0"), ((string)edit["title"]!, (string)edit["version"]!));
    }

    /// <summary>
    /// Creates a training and assigns it to one user, a team holding that user and another, a
    /// department and a location, each holding one more member.
    /// </summary>
    private async Task<(string Token, Guid Id, User[] Members)> AssignedAsync(string area, string title)
    {
        var (token, adminId) = await AdminAsync($"assigner-{area}@clinic.test");
        var id = Guid.Parse((string)(await CreateAsync(area, token, title))["id"]!);
        // ann and bob go into the team, cid into the department and dee into the location. ann is
        // also assigned directly, so she is reached twice. The location gets a random
        // OrganizationId.
        var (members, teamId, departmentId, locationId) = Seed(context =>
        {
            var users = new[] { "ann", "bob", "cid", "dee" }.Select(name => Member(adminId, $"{name}-{area}@clinic.test")).ToArray();
            context.Users.AddRange(users);
            var team = new Team { Name = "Ward A", UserId = adminId, CreatedAt = DateTime.UtcNow };
            team.TeamUsers.Add(new TeamUser { UserId = users[0].Id });
            team.TeamUsers.Add(new TeamUser { UserId = users[1].Id });
            var department = new Department { Name = "Records", UserId = adminId, CreatedAt = DateTime.UtcNow };
            var location = new Location { Name = "North clinic", UserId = adminId, OrganizationId = Guid.NewGuid(), CreatedAt = DateTime.UtcNow };
            context.AddRange(team, department, location,
                new UserDepartment { UserId = users[2].Id, Department = department },
                new UserLocation { UserId = users[3].Id, Location = location });
            return (users, team.Id, department.Id, location.Id);
        });

        // The single assign call targets all four kinds of recipients at once. The members are
        // reached through their team, department and location.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/trainings/{area}/assign", token, JsonContent.Create(new
        {
            trainingId = id, userIds = new[] { members[0].Id }, teamIds = new[] { teamId }, departmentIds = new[] { departmentId }, locationIds = new[] { locationId }
        })));
        return (token, id, members);
    }

    [Theory]
    [InlineData("hippa-courses", "Complaince Course Assigned")]
    [InlineData("procedures", "Procedure Assigned")]
    public async Task Assigning_to_users_teams_departments_and_locations_mails_each_member_once(string area, string subject)
    {
        // ann is reached both directly and through her team, yet each of the four members must get
        // exactly one mail, one assignment row and one progress entry.
        var (token, id, members) = await AssignedAsync(area, "Breach response");

        foreach (var member in members)
            Assert.Equal(1, await MailCountAsync(member.Email.Address, subject));
        // Four assignment rows means the duplicate target, ann, collapses into a single
        // assignment.
        Assert.Equal(4, Seed(context => context.AssignedTrainings.Count(a => a.TrainingId == id)));
        var progress = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/{id}/progress?PageNumber=1&PageSize=20", token));
        Assert.Equal(4, progress["items"]!.Count());
    }

    [Fact]
    public async Task A_course_shows_each_assignees_assessment_and_has_no_attestation()
    {
        var (token, id, members) = await AssignedAsync("hippa-courses", "Phishing");

        // Before anyone attempts the assessment, all four rows read "Not Attempted" with a
        // totalScore of 10, the one question's score.
        var assessments = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/hippa-courses/{id}/assessments?PageNumber=1&PageSize=10", token));
        var rows = assessments["items"]![0]!["simpleAssessments"]!;
        Assert.Equal(4, rows.Count());
        Assert.All(rows, row => Assert.Equal(("Not Attempted", 10), ((string)row["status"]!, (int)row["totalScore"]!)));

        // After ann gets one Fail and one Pass module result, the simple view must show Fail for
        // her.
        PassOneFailOne(id, members[0].Id);
        assessments = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/hippa-courses/{id}/assessments?PageNumber=1&PageSize=10", token));
        Assert.Equal("Fail", (string)assessments["items"]![0]!["simpleAssessments"]!.Single(row => ((string)row["traineeName"]!).StartsWith("ann"))["status"]!);
        // Switching the type to Advanced in the database moves the same data into
        // advanceAssessments, and ann still shows Fail.
        Seed(context => context.Trainings.Single(t => t.Id == id).TrainingType = elralin.Shared.Enums.TrainingTypeSimpleAdvncEnum.Advanced);
        assessments = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/hippa-courses/{id}/assessments?PageNumber=1&PageSize=10", token));
        Assert.Equal("Fail", (string)assessments["items"]![0]!["advanceAssessments"]!.Single(row => ((string)row["traineeName"]!).StartsWith("ann"))["status"]!);
        // Attestation results are asked for under the hippa-courses area and must be refused with
        // Forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Get, $"/api/trainings/hippa-courses/attestation/{id}?PageNumber=1&PageSize=10", token)).StatusCode);
    }

    [Fact]
    public async Task A_procedure_shows_versioned_assessments_attestation_results_and_an_attestation_pdf()
    {
        var (token, id, members) = await AssignedAsync("procedures", "Hand-off");

        // The versioned view groups rows by training version. A new procedure has one group, v1.0,
        // holding all four assignees.
        var assessments = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/{id}/versionedAssessments?PageNumber=1&PageSize=10", token));
        var version = assessments["items"]![0]!["simpleAssessmentWithVersion"]![0]!;
        Assert.Equal(("v1.0", 4), ((string)version["version"]!, version["simpleAssessments"]!.Count()));

        PassOneFailOne(id, members[0].Id);
        // The local function re-fetches on every call, so each assertion sees the database changes
        // made just before it.
        async Task<JToken> AnnAsync(string list, string rows) => (await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/{id}/versionedAssessments?PageNumber=1&PageSize=10", token)))
            ["items"]![0]![list]![0]![rows]!.Single(row => ((string)row["traineeName"]!).StartsWith("ann"));
        Assert.Equal("Fail", (string)(await AnnAsync("simpleAssessmentWithVersion", "simpleAssessments"))["status"]!);
        Seed(context => context.Trainings.Single(t => t.Id == id).TrainingType = elralin.Shared.Enums.TrainingTypeSimpleAdvncEnum.Advanced);
        var ann = await AnnAsync("advanceAssessmentsWithVersion", "advanceAssessments");
        Assert.Equal("Fail", (string)ann["status"]!);
        // The per-module statuses are sorted before comparing, because the order of ann's two
        // module rows is not fixed.
        Assert.Equal(new[] { "Fail", "Pass" }, ann["modules"]!.Select(module => (string)module["status"]!).Order());

        Seed(context => context.Trainings.Single(t => t.Id == id).AttestationText = "I have read {{policy_title}} for {{department}}.");
        var attestations = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/attestation/{id}?PageNumber=1&PageSize=10", token));
        var first = attestations["items"]![0]!;
        Assert.Equal("Pending", (string)first["status"]!);
        Assert.Equal("I have read Hand-off for Records.", (string)attestations["items"]!.Single(row => ((string)row["traineeName"]!).StartsWith("cid"))["attestationText"]!);
        // With four assignees, page 2 of size 1 must hold exactly one row, which checks the paging
        // arithmetic.
        Assert.Single((await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/attestation/{id}?PageNumber=2&PageSize=1", token)))["items"]!);

        // The PDF is fetched by the first row's assignedTrainingId. The body must start with
        // "%PDF", and a random id must give NotFound.
        var pdf = await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/attestation/download/{first["assignedTrainingId"]}", token);
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await pdf.Content.ReadAsByteArrayAsync())[..4]);
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/attestation/download/{Guid.NewGuid()}", token)).StatusCode);
    }

    [Fact]
    public async Task A_material_update_moves_assignees_to_the_new_version_and_mails_them_while_a_minor_one_keeps_progress()
    {
        var (token, id, members) = await AssignedAsync("procedures", "Incident logging");
        // All assignments are forced to InProgress so the test can tell whether the later updates
        // keep or reset progress.
        Seed(context =>
        {
            foreach (var assigned in context.AssignedTrainings.Where(a => a.TrainingId == id))
                assigned.ProgressStatus = elralin.Shared.Enums.Training.TrainingProgressStatus.InProgress;
            return 0;
        });

        // A NonMaterial revision to v1.1 must relabel every assignment's version while keeping
        // InProgress.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Put, $"/api/trainings/procedures/{id}", token,
            TrainingForm("Incident logging", ("Version", "v1.1"), ("RevisionType", "NonMaterial"), ("RevisionSummary", "Typos"))));
        Assert.All(Seed(context => context.AssignedTrainings.Where(a => a.TrainingId == id).ToList()), assigned =>
            Assert.Equal(("v1.1", elralin.Shared.Enums.Training.TrainingProgressStatus.InProgress), (assigned.Version, assigned.ProgressStatus)));

        // A Material revision to v2.0 must reset every assignment to Pending on the new version
        // and send bob exactly one update mail.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Put, $"/api/trainings/procedures/{id}", token,
            TrainingForm("Incident logging", ("Version", "v2.0"), ("RevisionType", "Material"), ("RevisionSummary", "New steps"))));
        Assert.All(Seed(context => context.AssignedTrainings.Where(a => a.TrainingId == id).ToList()), assigned =>
            Assert.Equal(("v2.0", elralin.Shared.Enums.Training.TrainingProgressStatus.Pending), (assigned.Version, assigned.ProgressStatus)));
        Assert.Equal(1, await MailCountAsync(members[1].Email.Address, "Training has been updated."));

        var history = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/history?Id={id}&PageNumber=1&PageSize=10", token));
        // History lists the newest version first, so index 2 is the v1.0 snapshot. Its assessment
        // must still hold the original question and the 80% pass mark.
        Assert.Equal(new[] { "v2.0", "v1.1", "v1.0" }, history["items"]!.Select(item => (string)item["version"]!));
        var snapshot = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/procedures/history/{history["items"]![2]!["id"]}", token));
        var quiz = snapshot["modules"]!.Single()["assessment"]!;
        Assert.Equal(("Is PHI protected?", 80.0), ((string)quiz["questions"]![0]!["title"]!, (double)quiz["passingPercentage"]!));
    }

    [Theory]
    [InlineData("hippa-courses")]
    [InlineData("procedures")]
    public async Task Reminder_settings_and_a_linked_knowledge_assessment_are_kept(string area)
    {
        var (token, adminId) = await AdminAsync($"reminder-{area}@clinic.test");
        var id = (string)(await CreateAsync(area, token, "Device security"))["id"]!;
        // Reminder settings do not exist until they are saved, so the first read gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/reminder-settings/{id}", token)).StatusCode);

        // The settings are posted as numbers and read back as names. A reminderRecurring of 1
        // comes back as "Weekly", and a reminderType of 2 comes back as "AfterDay".
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/trainings/{area}/update-training-reminder", token, JsonContent.Create(new
        {
            trainingId = id, reminderRecurring = 1, description = "Finish before audit",
            reminderSettings = new[] { new { index = 0, reminderType = 2 } }
        })));
        var reminder = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/reminder-settings/{id}", token));
        Assert.Equal(("Weekly", "Finish before audit", "AfterDay"),
            ((string)reminder["reminderRecurring"]!, (string)reminder["description"]!, (string)reminder["reminderSettings"]![0]!["reminderType"]!));

        // The knowledge assessment is inserted straight into the database. Its Id is taken inside
        // the callback and used after Seed returns.
        var assessmentId = Seed(context =>
        {
            var assessment = new elralin.Domain.Entities.AssessmentAggregate.Assessment
            {
                Title = "Security quiz", Description = "Checks", Version = "v1.0", UserId = adminId,
                AssessmentType = elralin.Shared.Enums.Training.AssessmentTypeEnum.OnlyAssessment
            };
            context.Assessments.Add(assessment);
            return assessment.Id;
        });
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/trainings/{area}/link-knowledge-assessment", token,
            JsonContent.Create(new { trainingId = id, assessmentId })));
        // The link is checked both on the training row and through the list, which must show the
        // linked assessment's title and id.
        Assert.Equal(assessmentId, Seed(context => context.Trainings.Single(t => t.Id == Guid.Parse(id)).AssessmentId));
        var row = (await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}?PageNumber=1&PageSize=10", token)))["items"]!.Single();
        Assert.Equal(("Security quiz", assessmentId.ToString()), ((string)row["linkedAssessment"]!, (string)row["linkedAssessmentId"]!));
    }

    [Theory]
    [InlineData("hippa-courses")]
    [InlineData("procedures")]
    public async Task A_training_is_archived_deleted_and_recovered(string area)
    {
        var (token, _) = await AdminAsync($"archiver-{area}@clinic.test");
        var id = Guid.Parse((string)(await CreateAsync(area, token, "Retention"))["id"]!);

        // After archiving, the status filter must return only this training.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Put, $"/api/trainings/{area}/archive/{id}", token));
        Assert.Equal(elralin.Shared.Enums.Training.TrainingStatusEnum.Archived, Seed(context => context.Trainings.Single(t => t.Id == id).Status));
        var archived = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}?PageNumber=1&PageSize=10&QueryType=Status&SearchQuery=Archived", token));
        Assert.Equal(id.ToString(), (string)archived["items"]!.Single()["id"]!);
        await Accounts.DataAsync(await SendAsync(HttpMethod.Delete, $"/api/trainings/{area}/{id}", token));
        // Deleting sets IsDeleted, and a deleted training stays hidden from normal queries, so
        // IgnoreQueryFilters is needed to read it back. Recover then clears the flag.
        Assert.True(Seed(context => context.Trainings.IgnoreQueryFilters().Single(t => t.Id == id).IsDeleted));
        await Accounts.DataAsync(await SendAsync(HttpMethod.Patch, $"/api/trainings/{area}/{id}/recover", token));
        Assert.False(Seed(context => context.Trainings.IgnoreQueryFilters().Single(t => t.Id == id).IsDeleted));
    }

    [Fact]
    public async Task A_training_reminder_is_mailed_under_its_category()
    {
        // The reminder event is published straight through MediatR, with no HTTP call. Its
        // HippaCourses category, not the event's own subject text, decides the mail subject that
        // the assertion looks for.
        using var scope = _factory.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<MediatR.IMediator>();
        await mediator.Publish(new elralin.Domain.Entities.ReminderAggregate.Events.ReminderNotificationSent(Guid.NewGuid(), Guid.NewGuid(),
            "Hand-off", "Training", "eve@clinic.test", "Eve", "Reminder: You have a pending training.",
            elralin.Shared.Enums.Training.TrainingCategoryEnum.HippaCourses));

        Assert.Contains("Hand-off", await _accounts.MailAsync("eve@clinic.test", "Reminder: Pending Compliance Course"));
    }
}
