/*
 * Integration tests for the member-facing training API under /api/user/trainings. AssignedAsync
 * signs up an admin and a member, makes the member part of the admin's organisation, and creates
 * and assigns a training through the admin procedures route. It then switches the training's
 * category in the database to the one under test. The tests then drive the member's flow: listing,
 * detail, starting and posting assessments, marking modules or trainings completed, downloading
 * PDFs and retaking an expired training. They check each step through API responses, database
 * reads and written mail files.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.Training;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Shared.Enums;

namespace elralin.Tests;

/// <summary>
/// Each test instance owns a new ProgramFactory, so the accounts and data of one test do not leak
/// into the next.
/// </summary>
public class UserTrainingTests : IDisposable
{
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public UserTrainingTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// The token is set per request, so the same client alternates between the admin and the
    /// member.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string bearer, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return await _accounts.Client.SendAsync(request);
    }

    /// <summary>
    /// A fresh scope per call reads current rows. Changes made in the callback are saved before its
    /// result is returned.
    /// </summary>
    private T Seed<T>(Func<DatabaseContext, T> seed)
    {
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var result = seed(context);
        context.SaveChanges();
        return result;
    }

    /// <summary>
    /// This form has no attachment, enables certificate and attestation download, and allows at
    /// most 2 attempts. The tests below depend on that limit.
    /// </summary>
    private static MultipartFormDataContent TrainingForm(string title, params (string Name, string Value)[] more)
    {
        var form = new MultipartFormDataContent
    {
        { new StringContent(title), "Title" },
        { new StringContent("30"), "Duration" },
        { new StringContent("true"), "HasAttestation" },
        { new StringContent("true"), "IsCertificateAttestationDownloadEnabled" },
        { new StringContent("I have read {{policy_title}}."), "AttestationText" },
        { new StringContent("0"), "Modules[0].Index" },
        { new StringContent("Privacy basics"), "Modules[0].Title" },
        { new StringContent("<p>Protect patient data.</p>"), "Modules[0].MainContent" },
        { new StringContent("Module quiz"), "Modules[0].Assessment.Title" },
        { new StringContent("80"), "Modules[0].Assessment.PassingPercentage" },
        { new StringContent("2"), "Modules[0].Assessment.MaxAttemptCount" },
        { new StringContent("Is PHI protected?"), "Modules[0].Assessment.Questions[0].Title" },
        { new StringContent("YesNo"), "Modules[0].Assessment.Questions[0].QuestionType" },
        { new StringContent("10"), "Modules[0].Assessment.Questions[0].Score" },
        { new StringContent("A"), "Modules[0].Assessment.Questions[0].AcceptedAnswerLabels[0]" },
        { new StringContent("Yes"), "Modules[0].Assessment.Questions[0].Answers[0].Title" },
        { new StringContent("A"), "Modules[0].Assessment.Questions[0].Answers[0].Label" },
        { new StringContent("No"), "Modules[0].Assessment.Questions[0].Answers[1].Title" },
        { new StringContent("B"), "Modules[0].Assessment.Questions[0].Answers[1].Label" },
    };
        // "Simple" is added only when the caller gives no TrainingType, so an "Advanced" override
        // is not sent alongside a second, conflicting value.
        if (!more.Any(m => m.Name == "TrainingType")) form.Add(new StringContent("Simple"), "TrainingType");
        foreach (var (name, value) in more) form.Add(new StringContent(value), name);
        return form;
    }

    /// <summary>
    /// An admin creates a training through the admin route (as a procedure, then moved to the
    /// category under test) and assigns it to a member of the organisation, who is logged in.
    /// </summary>
    private async Task<(string Member, Guid TrainingId, Guid AssignedId)> AssignedAsync(TrainingCategoryEnum category, string title, params (string Name, string Value)[] more)
    {
        // The emails embed the category's number, so the two AssignedAsync calls in one test, with
        // different categories, create separate accounts instead of signing up the same email
        // twice.
        var (adminEmail, memberEmail) = ($"admin-{(int)category}@clinic.test", $"nurse-{(int)category}@clinic.test");
        var admin = (string)(await _accounts.SignUpAsync(adminEmail))["accessToken"]!;
        var member = (string)(await _accounts.SignUpAsync(memberEmail))["accessToken"]!;
        // Setting ParentId places the member under the admin, so the admin can assign the training
        // to them.
        var (adminId, memberId) = Seed(context =>
        {
            var adminUser = context.Users.Single(u => u.Email.Address == adminEmail);
            var memberUser = context.Users.Single(u => u.Email.Address == memberEmail);
            memberUser.ParentId = adminUser.Id;
            return (adminUser.Id, memberUser.Id);
        });
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, "/api/trainings/procedures", admin, TrainingForm(title, more)));
        var list = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, "/api/trainings/procedures?PageNumber=1&PageSize=50", admin));
        var trainingId = Guid.Parse((string)list["items"]!.Single(item => (string)item["title"]! == title)["id"]!);
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, "/api/trainings/procedures/assign", admin,
            JsonContent.Create(new { trainingId, userIds = new[] { memberId } })));
        var assignedId = Seed(context =>
        {
            // Trainings are always created under the procedures route, and the category is changed
            // directly in the database afterwards. The assignment row's id is returned because the
            // member endpoints address the assignment by it.
            context.Trainings.Single(t => t.Id == trainingId).Category = category;
            return context.AssignedTrainings.Single(a => a.TrainingId == trainingId && a.AssignedToId == memberId).Id;
        });
        return (member, trainingId, assignedId);
    }

    /// <summary>
    /// Any category other than the two policy categories maps to "procedures".
    /// </summary>
    private static string Area(TrainingCategoryEnum category) => category switch
    {
        TrainingCategoryEnum.HippaPolicies => "hippa-policies",
        TrainingCategoryEnum.Policies => "policies",
        _ => "procedures"
    };

    [Theory]
    [InlineData(TrainingCategoryEnum.HippaPolicies)]
    [InlineData(TrainingCategoryEnum.Policies)]
    [InlineData(TrainingCategoryEnum.Procedures)]
    public async Task A_member_lists_opens_and_reads_the_analytics_of_an_assigned_training(TrainingCategoryEnum category)
    {
        var (member, trainingId, assignedId) = await AssignedAsync(category, "Breach response");
        var area = Area(category);

        var list = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}?PageNumber=1&PageSize=10", member));
        var item = list["items"]!.Single();
        // A new assignment is listed with the assignment's id, not the training's, and with status
        // Pending.
        Assert.Equal(("Breach response", assignedId.ToString(), "Pending"), ((string)item["title"]!, (string)item["assignedTrainingId"]!, (string)item["status"]!));

        var detail = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}/{trainingId}", member));
        Assert.Equal("Privacy basics", (string)detail["modules"]!.Single()["title"]!);
        Assert.Equal("Is PHI protected?", (string)detail["assessments"]!.Single()["questions"]![0]!["title"]!);
        // Removing the member's assigned assessments must leave the module in the detail but drop
        // the assessment list to zero. This shows that assessments come from the assignment's
        // rows, not from the training's definition.
        Seed(context => { context.AssignedAssessments.RemoveRange(context.AssignedAssessments.Where(a => a.AssignedTrainingModule.AssignedTrainingId == assignedId)); return 0; });
        detail = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}/{trainingId}", member));
        Assert.Equal(("Privacy basics", 0), ((string)detail["modules"]!.Single()["title"]!, detail["assessments"]!.Count()));

        var analytics = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}/analytics", member));
        // The analytics keys combine a prefix with a per-category suffix, for example
        // "assignedPolicy" and "pendingPolicy". One assignment gives 1 assigned and 1 pending.
        var suffix = category switch { TrainingCategoryEnum.HippaPolicies => "HippaPolicy", TrainingCategoryEnum.Policies => "Policy", _ => "Procedure" };
        Assert.Equal((1, 1), ((int)analytics["assigned" + suffix]!, (int)analytics["pending" + suffix]!));
    }

    /// <summary>
    /// Posts one answer for the assessment's first question. The answer id is chosen by its label,
    /// so "A" is the accepted answer and "B" is wrong. The submission is addressed by the assigned
    /// assessment id taken from the detail.
    /// </summary>
    private async Task<JObject> PostAnswerAsync(string area, string member, Guid trainingId, JToken assessment, string label)
    {
        var question = assessment["questions"]![0]!;
        var answerId = (string)question["answers"]!.Single(a => (string)a["label"]! == label)["id"]!;
        return (JObject)await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/user/trainings/{area}/post-assessment", member, JsonContent.Create(new
        {
            trainingId, assessmentId = (string)assessment["assignedAssessmentId"]!, timeTaken = "60", assessmentType = "module",
            questions = new[] { new { id = (string)question["id"]!, answerIds = new[] { answerId } } }
        })));
    }

    [Theory]
    [InlineData(TrainingCategoryEnum.HippaPolicies)]
    [InlineData(TrainingCategoryEnum.Policies)]
    [InlineData(TrainingCategoryEnum.Procedures)]
    public async Task A_member_takes_the_assessment_completes_the_training_downloads_its_pdfs_and_retakes_it_when_expired(TrainingCategoryEnum category)
    {
        // Retakes are enabled here, which makes a failed first attempt leave one retake.
        var (member, trainingId, assignedId) = await AssignedAsync(category, "Hand-off", ("Modules[0].Assessment.IsRetakeEnabled", "true"));
        var area = Area(category);
        var detail = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}/{trainingId}", member));
        var moduleId = (string)detail["modules"]![0]!["id"]!;
        var assessment = detail["assessments"]![0]!;

        // The module assessment and the main assessment are both started before any answers are
        // posted.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/user/trainings/{area}/start-assessment", member, JsonContent.Create(new { trainingId, moduleId })));
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/user/trainings/{area}/start-main-assessment", member, JsonContent.Create(new { trainingId, assessmentId = (string)assessment["id"]! })));
        // With a limit of 2, a wrong first answer returns status 1 with 1 retake remaining. The
        // correct second answer returns status 0 with "100.00" percent, the full 10 of 10 points.
        var failed = await PostAnswerAsync(area, member, trainingId, assessment, "B");
        Assert.Equal((1, 1), ((int)failed["assessmentStatus"]!, (int)failed["remainingRetake"]!));
        var passed = await PostAnswerAsync(area, member, trainingId, assessment, "A");
        Assert.Equal((0, "100.00"), ((int)passed["assessmentStatus"]!, (string)passed["obtainedPercentage"]!));

        // Marking the only module completed, with a signature file, must move the assignment to
        // Completed both in the database and in the member's list.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/user/trainings/{area}/mark-module-as-completed", member, new MultipartFormDataContent
        {
            { new StringContent(moduleId), "ModuleId" }, { new StringContent(trainingId.ToString()), "TrainingId" },
            { new ByteArrayContent("sig"u8.ToArray()), "Signature", "sig.png" }
        }));
        Assert.Equal(TrainingProgressStatus.Completed, Seed(context => context.AssignedTrainings.Single(a => a.Id == assignedId).ProgressStatus));
        var list = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}?PageNumber=1&PageSize=10", member));
        Assert.Equal("Completed", (string)list["items"]!.Single()["status"]!);

        // Both the attestation PDF and the training PDF are fetched by assignment id and must be
        // served as application/pdf with a body starting with "%PDF".
        foreach (var download in new[] { "download-attestation", "download-training" })
        {
            var pdf = await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}/{download}/{assignedId}", member);
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType!.MediaType);
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await pdf.Content.ReadAsByteArrayAsync()));
        }

        // The assignment is flagged as expired in the database so that the expired-retake route
        // will start a new attempt.
        Seed(context => context.AssignedTrainings.Single(a => a.Id == assignedId).IsExpired = true);
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/user/trainings/{area}/{assignedId}/start-expired-retake", member));
        // The attempts list keeps the earlier Completed attempt, while the assignment itself must
        // no longer be Completed after the retake starts.
        var attempts = JObject.Parse(await (await SendAsync(HttpMethod.Get, $"/api/user/trainings/{area}/{assignedId}/attempts", member)).Content.ReadAsStringAsync());
        Assert.Equal("Completed", (string)attempts["data"]!.Single()["progressStatus"]!);
        Assert.NotEqual(TrainingProgressStatus.Completed, Seed(context => context.AssignedTrainings.Single(a => a.Id == assignedId).ProgressStatus));
    }

    [Fact]
    public async Task A_question_of_another_training_is_not_scored_in_a_module_assessment()
    {
        // A second training in another category gives a question that does not belong to the first
        // training's assessment.
        var (member, trainingId, _) = await AssignedAsync(TrainingCategoryEnum.Policies, "Hand-off");
        var (otherMember, otherTrainingId, _) = await AssignedAsync(TrainingCategoryEnum.Procedures, "Breach response");
        var assessment = (await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/policies/{trainingId}", member)))["assessments"]![0]!;
        var other = (await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/procedures/{otherTrainingId}", otherMember)))["assessments"]![0]!["questions"]![0]!;
        // The own question gets the wrong label B and the foreign question gets its accepted label
        // A. A score of 0 with status 1 therefore shows that the correct foreign answer earned no
        // points.
        var questions = new[] { (assessment["questions"]![0]!, "B"), (other, "A") }.Select(pair => new
        {
            id = (string)pair.Item1["id"]!,
            answerIds = new[] { (string)pair.Item1["answers"]!.Single(a => (string)a["label"]! == pair.Item2)["id"]! }
        });

        var posted = await Accounts.DataAsync(await SendAsync(HttpMethod.Post, "/api/user/trainings/policies/post-assessment", member, JsonContent.Create(new
        {
            trainingId, assessmentId = (string)assessment["assignedAssessmentId"]!, timeTaken = "60", assessmentType = "module", questions
        })));
        Assert.Equal((1, 0), ((int)posted["assessmentStatus"]!, (int)posted["obtainedScore"]!));
    }

    /// <summary>
    /// Posts the module id, the training id and a small signature file, in the same shape as the
    /// completion step in the test above.
    /// </summary>
    private async Task MarkModuleAsync(string area, string member, Guid trainingId, string moduleId) =>
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/user/trainings/{area}/mark-module-as-completed", member, new MultipartFormDataContent
        {
            { new StringContent(moduleId), "ModuleId" }, { new StringContent(trainingId.ToString()), "TrainingId" },
            { new ByteArrayContent("sig"u8.ToArray()), "Signature", "sig.png" }
        }));

    [Fact]
    public async Task Answers_stop_counting_after_the_attempt_limit_and_an_advanced_training_completes_only_after_every_module()
    {
        // Advanced type, retakes enabled and a second module without an assessment. The progress
        // check then depends on both modules being marked.
        var (member, trainingId, assignedId) = await AssignedAsync(TrainingCategoryEnum.Policies, "Two parts",
            ("TrainingType", "Advanced"), ("Modules[0].Assessment.IsRetakeEnabled", "true"), ("Modules[1].Index", "1"), ("Modules[1].Title", "Part two"), ("Modules[1].MainContent", "<p>More.</p>"));
        var detail = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/policies/{trainingId}", member));
        var assessment = detail["assessments"]![0]!;
        // The service is called directly, as the member, through AsUserAsync. It must report
        // NotFound for this assigned training at this point.
        Assert.Equal(ResultStatus.NotFound, (await _accounts.AsUserAsync(member, services => services.GetRequiredService<IUserTrainingService>()
            .TrainingContentsCompletionAsync(TrainingCategoryEnum.Policies, new() { TrainingId = assignedId }))).Status);

        // Two wrong answers use up the limit of 2. The third post, even with the correct label A,
        // returns status 3 with a score of 0 and no retakes left.
        await PostAnswerAsync("policies", member, trainingId, assessment, "B");
        await PostAnswerAsync("policies", member, trainingId, assessment, "B");
        var third = await PostAnswerAsync("policies", member, trainingId, assessment, "A");
        Assert.Equal((3, 0, 0), ((int)third["assessmentStatus"]!, (int)third["obtainedScore"]!, (int)third["remainingRetake"]!));

        var modules = detail["modules"]!.Select(m => (string)m["id"]!).ToList();
        // The progress status is read after each module. It must be Pending after the first module
        // and Completed after the second, so one module alone does not complete an advanced
        // training.
        await MarkModuleAsync("policies", member, trainingId, modules[0]);
        var afterFirst = Seed(context => context.AssignedTrainings.Single(a => a.Id == assignedId).ProgressStatus);
        await MarkModuleAsync("policies", member, trainingId, modules[1]);
        var afterSecond = Seed(context => context.AssignedTrainings.Single(a => a.Id == assignedId).ProgressStatus);
        Assert.Equal((TrainingProgressStatus.Pending, TrainingProgressStatus.Completed), (afterFirst, afterSecond));
        // Marking an already completed training as completed again must give Conflict.
        var again = await SendAsync(HttpMethod.Post, "/api/user/trainings/policies/mark-training-as-completed", member,
            new MultipartFormDataContent { { new StringContent(trainingId.ToString()), "TrainingId" } });
        Assert.Equal(System.Net.HttpStatusCode.Conflict, again.StatusCode);
    }

    [Fact]
    public async Task A_member_marks_a_training_completed_and_a_policy_has_no_certificate_to_download()
    {
        var (member, trainingId, assignedId) = await AssignedAsync(TrainingCategoryEnum.HippaPolicies, "Minimum necessary");
        var detail = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/user/trainings/hippa-policies/{trainingId}", member));
        // Retakes are not enabled here, so after a wrong first answer, the second post returns
        // status 3 with 0 retakes left, even though it uses the accepted label A.
        await PostAnswerAsync("hippa-policies", member, trainingId, detail["assessments"]![0]!, "B");
        var second = await PostAnswerAsync("hippa-policies", member, trainingId, detail["assessments"]![0]!, "A");
        Assert.Equal((3, 0), ((int)second["assessmentStatus"]!, (int)second["remainingRetake"]!));

        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, "/api/user/trainings/hippa-policies/mark-training-as-completed", member,
            new MultipartFormDataContent { { new StringContent(trainingId.ToString()), "TrainingId" } }));
        // Starting an assessment after the training is marked completed must not move the
        // assignment away from Completed.
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, "/api/user/trainings/hippa-policies/start-assessment", member,
            JsonContent.Create(new { trainingId, moduleId = (string)detail["modules"]![0]!["id"]! })));
        Assert.Equal(TrainingProgressStatus.Completed, Seed(context => context.AssignedTrainings.Single(a => a.Id == assignedId).ProgressStatus));
        // Exactly one mail file must carry the subject "Policy Completed". The folder is read
        // right away, without the delay the other tests use.
        Assert.Single(Directory.GetFiles(_factory.MailFolder, "*.eml"), path => MimeKit.MimeMessage.Load(path).Subject == "Policy Completed");
        // For a policy, the certificate download must return Conflict even though the training is
        // completed.
        var certificate = await SendAsync(HttpMethod.Get, $"/api/user/trainings/hippa-policies/download-certificate/{trainingId}", member);
        Assert.Equal(System.Net.HttpStatusCode.Conflict, certificate.StatusCode);
    }
}
