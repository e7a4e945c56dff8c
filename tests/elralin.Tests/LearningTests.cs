/*
 * Drives knowledge assessments, learning paths, retake requests and reminders end to end against
 * an in-process host. Admin-side data is built through the admin services, run as a chosen
 * signed-in user, or written straight into DatabaseContext in a new scope. The user side is then
 * called over HTTP with the bearer token. Results are checked in the JSON "data", the database
 * rows and the .eml files in the factory's mail folder. AssignedAssessmentAsync signs up and calls
 * CreateAndAssignAsync, FailAsync spends an attempt through the API, AssignedAgoAsync backdates
 * assignments, and RunRemindersAsync restarts the reminder hosted service so that due mail goes
 * out at once.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;
using elralin.Application.Requests.AdminRequests.LearningPathRequests;
using elralin.Application.Requests.AdminRequests.RetakeRequests;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Reminders.BackgroundServices;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MimeKit;
using Newtonsoft.Json.Linq;

namespace elralin.Tests;

/// <summary>
/// Knowledge assessments, learning paths, retake requests and reminders. The admin side of these
/// jobs has no routes, so the tests put the admin's data in through the admin services, run as
/// the signed-in admin.
/// </summary>
public class LearningTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own factory,
    /// and with it its own host and data; Dispose tears it down afterwards.
    /// </summary>
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    /// <summary>
    /// Accounts needs the factory, so it is built here rather than in a field initializer.
    /// </summary>
    public LearningTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    [Fact]
    public async Task A_user_lists_opens_and_answers_an_assigned_knowledge_assessment_and_reads_the_result()
    {
        // Two attempts, so that the failed first attempt leaves one attempt and the assessment
        // stays open, unlike the default of one attempt used elsewhere.
        var (token, assessmentId) = await AssignedAssessmentAsync("kate@clinic.test", maxAttempts: 2);
        await FailAsync(token, assessmentId);
        // After one wrong answer with one attempt still left, the assessment is expected under the
        // InProgress status filter.
        Assert.Single((await GetDataAsync("/api/user/knowledge-assessments?pageNumber=1&pageSize=10&status=InProgress", token))["items"]!);

        var list = await GetDataAsync("/api/user/knowledge-assessments?pageNumber=1&pageSize=10", token);
        Assert.Contains(list["items"]!, item => (string)item["title"]! == "HIPAA basics");
        var detail = await GetDataAsync($"/api/user/knowledge-assessments/{assessmentId}", token);
        var question = detail["assessmentQuestions"]![0]!;
        // Label "A" is the accepted answer set by CreateAndAssignAsync; the answer id is read as a
        // string because the request sends it that way.
        var right = question["questionAnswers"]!.Single(answer => (string)answer["label"]! == "A");

        var submitted = await SendDataAsync(HttpMethod.Post, "/api/user/knowledge-assessments", token, new
        {
            assessmentId,
            assessmentQuestions = new[] { new { questionId = (Guid)question["id"]!, answerId = (string)right["id"]! } }
        });
        // The one question carries all 10 points, so the right answer scores 10 of 10, above the
        // 50% pass mark.
        Assert.Equal(10, (int)submitted["score"]!);

        var result = await GetDataAsync($"/api/user/knowledge-assessments/{assessmentId}/result", token);
        // The result reflects the second, passing attempt: overall "Pass" and its single question
        // "Correct".
        Assert.Equal("Pass", (string)result["status"]!);
        Assert.Equal("Correct", (string)result["assessmentResults"]![0]!["questionStatus"]!);
        // The assignment made in CreateAndAssignAsync is expected to have mailed the user this
        // subject.
        await _accounts.MailAsync("kate@clinic.test", "New Knowledge Assessment Assigned");
    }

    [Fact]
    public async Task A_user_lists_and_opens_an_assigned_learning_path()
    {
        var token = (string)(await _accounts.SignUpAsync("leo@clinic.test"))["accessToken"]!;
        var userId = UserId(token);
        // Two trainings owned by the user: both go into the path at creation, and the second is
        // dropped again by the update below.
        var (trainingId, droppedId) = await WithDatabaseAsync(async context =>
        {
            var training = new Training { Title = "Privacy rule", Category = TrainingCategoryEnum.Policies, UserId = userId };
            var dropped = new Training { Title = "Security rule", Category = TrainingCategoryEnum.Policies, UserId = userId };
            context.Trainings.AddRange(training, dropped);
            await context.SaveChangesAsync();
            return (training.Id, dropped.Id);
        });
        // The assessment is created first so that its id can be set as the path's final assessment
        // further down.
        var assessmentId = await CreateAndAssignAsync(token, "HIPAA basics", 1);
        var pathId = await _accounts.AsUserAsync(token, async services =>
        {
            var paths = services.GetRequiredService<IAdminLearningPathService>();
            Assert.True((await paths.CreateAsync(new CreateLearningPathRequest
            {
                Title = "New starters",
                VisibilityStatus = LearningPathVisibilityStatusEnum.Published,
                CategoryIds = [],
                SequenceRequests = [new LearningPathSequenceRequest { Category = TrainingCategoryEnum.Policies, TrainingId = trainingId.ToString() },
                    new LearningPathSequenceRequest { Category = TrainingCategoryEnum.Policies, TrainingId = droppedId.ToString() }]
            })).IsSuccess);
            var context = services.GetRequiredService<DatabaseContext>();
            var path = context.LearningPaths.Single(path => path.Title == "New starters");
            // The update request keeps only this sequence, matched by its existing Id, so the
            // sequence for the second training is expected to go.
            var kept = context.LearningSequences.Single(sequence => sequence.LearningPathId == path.Id && sequence.TrainingId == trainingId);
            Assert.True((await paths.UpdateAsync(path.Id, new UpdateLearningPathRequest
            {
                Title = "New starters",
                VisibilityStatus = LearningPathVisibilityStatusEnum.Published,
                SequenceRequests = [new UpdateLearningPathSequenceRequest { Id = kept.Id.ToString(), Category = TrainingCategoryEnum.Policies, TrainingId = trainingId.ToString() }]
            })).IsSuccess);
            // The final assessment is set on the entity directly, and saved before AssignAsync so
            // that the assignment sees it.
            path.AssessmentId = assessmentId;
            await context.SaveChangesAsync();
            Assert.True((await paths.AssignAsync(new AssignLearningPathRequest { LearningPathId = path.Id, UserIds = [userId] })).IsSuccess);
            return path.Id;
        });

        var list = await GetDataAsync("/api/user/learning-paths?pageNumber=1&pageSize=10", token);
        Assert.Contains(list["items"]!, item => (Guid)item["id"]! == pathId);
        // A freshly assigned path with no progress is expected under the Pending filter.
        var pending = await GetDataAsync("/api/user/learning-paths?pageNumber=1&pageSize=10&status=Pending", token);
        Assert.Contains(pending["items"]!, item => (Guid)item["id"]! == pathId);
        var detail = await GetDataAsync($"/api/user/learning-paths/{pathId}", token);
        Assert.Equal("New starters", (string)detail["title"]!);
        // The trainings list also holds the final assessment, flagged isFinalAssessment; the only
        // other item must be the kept training, which shows that the dropped one is gone.
        Assert.Equal("Privacy rule", (string)detail["trainings"]!["items"]!.Single(item => !(bool)item["isFinalAssessment"]!)["title"]!);
        await WithDatabaseAsync(async context =>
        {
            // The training is marked Completed in the database. With the final assessment still
            // untaken, the path's overall status becomes "IN PROGRESS" rather than done.
            await context.AssignedTrainings.Where(assigned => assigned.TrainingId == trainingId).ForEachAsync(assigned => assigned.ProgressStatus = TrainingProgressStatus.Completed);
            // The count is returned only because WithDatabaseAsync needs a result.
            return await context.SaveChangesAsync();
        });
        Assert.Equal("IN PROGRESS", (string)(await GetDataAsync($"/api/user/learning-paths/{pathId}", token))["overallStatus"]!);
        await _accounts.MailAsync("leo@clinic.test", "Assigned New Learning Path");
    }

    [Fact]
    public async Task An_employee_requests_a_retake_and_sees_it_and_the_admins_approval_is_mailed_to_them()
    {
        var admin = (string)(await _accounts.SignUpAsync("boss@clinic.test"))["accessToken"]!;
        var token = (string)(await _accounts.SignUpAsync("rita@clinic.test"))["accessToken"]!;
        // Setting ParentId ties the employee to the first user, who then acts as their admin for
        // assignment and approval.
        await WithDatabaseAsync(async context =>
        {
            (await context.Users.SingleAsync(user => user.Id == UserId(token))).ParentId = UserId(admin);
            return await context.SaveChangesAsync();
        });
        // Assigned to the employee through the assignee argument rather than to the admin who
        // creates it.
        var assessmentId = await CreateAndAssignAsync(admin, "HIPAA basics", 1, UserId(token));
        // With a single attempt allowed, this failure uses it up, so a retake may be asked at
        // once.
        await FailAsync(token, assessmentId);

        Assert.Equal(HttpStatusCode.Created, (await SendAsync(HttpMethod.Post, "/api/UserRetake", token,
            new { requestReason = "I misread a question", type = RetakeType.Assessment, assessmentId })).StatusCode);
        var requests = await GetDataAsync("/api/UserRetake?pageNumber=1&pageSize=10", token);
        // Single also asserts that exactly one request was stored for the user.
        var requestId = (Guid)requests["items"]!.Single()["id"]!;

        // The approval runs as the admin through the service, because the admin side has no route.
        var approved = await _accounts.AsUserAsync(admin, services => services.GetRequiredService<IAdminRetakeRequestService>()
            .ApproveAsync(new ApproveRetakeRequest { Id = requestId, Reason = "Granted" }));
        Assert.True(approved.IsSuccess, approved.Message);
        // The body is HTML, so the quotes are encoded. Approval and decline notices share a
        // subject, so the body text is matched instead.
        await MailContainingAsync("rita@clinic.test", "Your retake request for &quot;HIPAA basics&quot; has been approved.");
        // Once the retake is approved, opening the assessment succeeds; a closed one answers
        // BadRequest, as the failed-last-attempt test shows.
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Get, $"/api/user/knowledge-assessments/{assessmentId}", token)).StatusCode);
    }

    [Fact]
    public async Task Two_employees_of_one_admin_each_request_a_retake_of_the_same_training()
    {
        var adminId = UserId((string)(await _accounts.SignUpAsync("hana@clinic.test"))["accessToken"]!);
        var tokens = new[] { (string)(await _accounts.SignUpAsync("omar@clinic.test"))["accessToken"]!, (string)(await _accounts.SignUpAsync("pia@clinic.test"))["accessToken"]! };
        // One training of the admin, assigned to both employees, each of whom is made a child of
        // the admin.
        var trainingId = await WithDatabaseAsync(async context =>
        {
            var training = new Training { Title = "Privacy rule", Category = TrainingCategoryEnum.Policies, UserId = adminId };
            context.Trainings.Add(training);
            foreach (var token in tokens)
            {
                (await context.Users.SingleAsync(user => user.Id == UserId(token))).ParentId = adminId;
                context.AssignedTrainings.Add(new AssignedTraining { TrainingId = training.Id, AssignedToId = UserId(token), AssignedById = adminId });
            }
            await context.SaveChangesAsync();
            return training.Id;
        });

        // The second request, for the same training under the same admin, must also be Created and
        // not rejected as a duplicate of the first.
        foreach (var token in tokens)
            Assert.Equal(HttpStatusCode.Created, (await SendAsync(HttpMethod.Post, "/api/UserRetake", token,
                new { requestReason = "Please", type = RetakeType.Training, trainingId })).StatusCode);
    }

    [Fact]
    public async Task A_retake_waits_for_the_last_attempt_is_asked_once_and_a_decline_is_mailed()
    {
        var (token, assessmentId) = await AssignedAssessmentAsync("sam@clinic.test", maxAttempts: 2);
        await FailAsync(token, assessmentId);
        var retake = new { requestReason = "Please", type = RetakeType.Assessment, assessmentId };
        // The first request is Created; the identical second one is refused with Conflict while
        // the first is open.
        Assert.Equal(HttpStatusCode.Created, (await SendAsync(HttpMethod.Post, "/api/UserRetake", token, retake)).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await SendAsync(HttpMethod.Post, "/api/UserRetake", token, retake)).StatusCode);
        var requestId = (Guid)(await GetDataAsync("/api/UserRetake?pageNumber=1&pageSize=10", token))["items"]!.Single()["id"]!;

        // Run as the user, who owns the assessment. Approving is refused with BadRequest while one
        // of the two attempts is unused, and the message states the count.
        var early = await _accounts.AsUserAsync(token, services => services.GetRequiredService<IAdminRetakeRequestService>()
            .ApproveAsync(new ApproveRetakeRequest { Id = requestId, Reason = "Too soon" }));
        Assert.Equal(ResultStatus.BadRequest, early.Status);
        Assert.Contains("1 attempt(s) left", early.Message);

        // A decline is accepted even though an attempt remains.
        var declined = await _accounts.AsUserAsync(token, services => services.GetRequiredService<IAdminRetakeRequestService>()
            .DenyAsync(new DenyRetakeRequest { Id = requestId, Reason = "No" }));
        Assert.True(declined.IsSuccess, declined.Message);
        await MailContainingAsync("sam@clinic.test", "Your retake request for &quot;HIPAA basics&quot; has been declined.");
    }

    [Fact]
    public async Task A_failed_last_attempt_is_listed_as_failed_with_its_retake_delay_and_closes_the_assessment()
    {
        // The default of one attempt makes this failure the last one.
        var (token, assessmentId) = await AssignedAssessmentAsync("ned@clinic.test");
        await FailAsync(token, assessmentId);

        Assert.Equal("Fail", (string)(await GetDataAsync($"/api/user/knowledge-assessments/{assessmentId}/result", token))["status"]!);
        var failed = (await GetDataAsync("/api/user/knowledge-assessments?pageNumber=1&pageSize=10&status=Failed", token))["items"]!.Single();
        Assert.Equal("Failed", (string)failed["status"]!);
        // The delay text set in CreateAndAssignAsync is echoed back unchanged.
        Assert.Equal("1 day", (string)failed["retakeDelay"]!);
        // A closed assessment can be neither opened nor submitted; the empty answer list is
        // expected to get BadRequest as well.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Get, $"/api/user/knowledge-assessments/{assessmentId}", token)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, "/api/user/knowledge-assessments", token,
            new { assessmentId, assessmentQuestions = Array.Empty<object>() })).StatusCode);
    }

    [Fact]
    public async Task An_admin_reads_and_updates_reminder_settings_and_a_due_reminder_is_mailed()
    {
        var (token, assessmentId) = await AssignedAssessmentAsync("ivy@clinic.test");

        // Reminder settings do have a route; a single AfterHour slot at index 0 is set for the
        // assessment.
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Post, "/api/Reminder/update-reminder", token, new
        {
            reminderType = ReminderTypeEnum.KnowledgeAssessment,
            assessmentId,
            description = "Nudge",
            reminderSettings = new[] { new { index = 0, reminderType = ReminderTimeEnum.AfterHour } }
        })).StatusCode);
        var settings = await GetDataAsync($"/api/Reminder/reminder-settings/KnowledgeAssessment/{assessmentId}", token);
        Assert.Equal("Nudge", (string)settings["description"]!);

        // Backdating the assignment by an hour makes the AfterHour slot due.
        await AssignedAgoAsync(assessmentId, TimeSpan.FromHours(1));
        await RunRemindersAsync();
        // MailAsync's result is searched for the assessment title.
        Assert.Contains("HIPAA basics", await _accounts.MailAsync("ivy@clinic.test", "Reminder: Pending Knowledge Assessment"));
    }

    [Fact]
    public async Task A_reminder_goes_out_only_when_its_time_has_come()
    {
        var (token, dueId) = await AssignedAssessmentAsync("ada@clinic.test");
        var notDueId = await CreateAndAssignAsync(token, "Security awareness", 1);
        // Both assessments get the same AfterHour reminder, so only their assignment times differ.
        foreach (var id in new[] { dueId, notDueId })
            Assert.True((await _accounts.AsUserAsync(token, services => services.GetRequiredService<IAdminReminderService>().UpdateReminderSettingAsync(new()
            {
                ReminderType = ReminderTypeEnum.KnowledgeAssessment,
                AssessmentId = id,
                Description = "After an hour",
                ReminderSettings = [new() { Index = 0, ReminderType = ReminderTimeEnum.AfterHour }]
            }))).IsSuccess);
        // The test expects a reminder for the assignment made 70 minutes ago, but none for the one
        // made three hours ago.
        await AssignedAgoAsync(dueId, TimeSpan.FromMinutes(70));
        await AssignedAgoAsync(notDueId, TimeSpan.FromHours(3));
        var userId = UserId(token);
        var pathId = await WithDatabaseAsync(async context =>
        {
            var training = new Training { Title = "Privacy rule", Category = TrainingCategoryEnum.Policies, UserId = userId };
            // The path's only training is already completed and the user was assigned 70 minutes
            // ago, so an AfterHour path reminder would be due in time but there is nothing
            // pending.
            var path = new LearningPath { Title = "Done path", UserId = userId, CreatedById = userId, AssigneeType = TrainingAssigneeTypeEnum.User, LearningSequences = [new LearningSequence { Training = training }],
                UserLearnings = [new UserLearning { UserId = userId, CreatedAt = DateTime.UtcNow.AddMinutes(-70) }] };
            context.AddRange(path, new AssignedTraining { Training = training, AssignedToId = userId, AssignedById = userId, ProgressStatus = TrainingProgressStatus.Completed });
            await context.SaveChangesAsync();
            return path.Id;
        });
        Assert.True((await _accounts.AsUserAsync(token, services => services.GetRequiredService<IAdminReminderService>().UpdateReminderSettingAsync(new()
            { ReminderType = ReminderTypeEnum.LearningPath, LearningPathId = pathId, Description = "After an hour", ReminderSettings = [new() { Index = 0, ReminderType = ReminderTimeEnum.AfterHour }] }))).IsSuccess);

        await RunRemindersAsync();
        await _accounts.MailAsync("ada@clinic.test", "Reminder: Pending Knowledge Assessment");
        // MailAsync only proves that such a mail exists, so every .eml file is loaded to count the
        // reminders exactly.
        var reminders = Directory.GetFiles(_factory.MailFolder, "*.eml").Select(path => MimeMessage.Load(path))
            .Where(message => message.Subject == "Reminder: Pending Knowledge Assessment").ToList();
        Assert.Single(reminders);
        // The single reminder must name the due assessment, not "Security awareness".
        Assert.Contains("HIPAA basics", reminders[0].HtmlBody);
        // MailAsync throws XunitException when no such mail arrives, so the expected throw asserts
        // that no learning path reminder was sent.
        await Assert.ThrowsAsync<Xunit.Sdk.XunitException>(() => _accounts.MailAsync("ada@clinic.test", "Reminder: Pending Learning Path"));
    }

    [Fact]
    public async Task The_admin_lists_and_opens_their_knowledge_assessments()
    {
        var (token, assessmentId) = await AssignedAssessmentAsync("lena@clinic.test");

        // Both admin service calls run in one scope, as the user who created and assigned the
        // assessment.
        var (list, detail) = await _accounts.AsUserAsync(token, async services =>
        {
            var assessments = services.GetRequiredService<IAdminKnowledgeAssessmentService>();
            return (await assessments.GetAllAsync(new GetKnowledgeAssessmentsRequest { PageNumber = 1, PageSize = 10 }),
                await assessments.GetByIdAsync(assessmentId));
        });

        Assert.True(list.IsSuccess, list.Message);
        var item = list.Value!.Items.Single();
        Assert.Equal(assessmentId, item.Id);
        // The assessment was assigned to one user only, its creator.
        Assert.Single(item.UserIds!);
        Assert.True(detail.IsSuccess, detail.Message);
        // GetByIdAsync returns a sequence with one entry; the total score is the 10 set at
        // creation.
        Assert.Equal(10, detail.Value!.Single().KnowledgeAssessmentDetailResponse.TotalScore);
    }

    [Fact]
    public async Task Each_question_of_the_assessment_is_scored_once_and_a_question_of_another_assessment_not_at_all()
    {
        var (token, assessmentId) = await AssignedAssessmentAsync("una@clinic.test");
        var otherId = await CreateAndAssignAsync(token, "Security awareness", 1);
        var question = (await GetDataAsync($"/api/user/knowledge-assessments/{assessmentId}", token))["assessmentQuestions"]![0]!;
        var other = (await GetDataAsync($"/api/user/knowledge-assessments/{otherId}", token))["assessmentQuestions"]![0]!;
        // Sends the same question twice plus a question from another assessment, each with label
        // "A", the right answer in both.
        var answers = new[] { question, question, other }.Select(q => new
        {
            questionId = (Guid)q["id"]!,
            answerId = (string)q["questionAnswers"]!.Single(answer => (string)answer["label"]! == "A")["id"]!
        });

        var submitted = await SendDataAsync(HttpMethod.Post, "/api/user/knowledge-assessments", token, new { assessmentId, assessmentQuestions = answers });
        // The score is 10 of 10, not 20 or 30: the duplicate counts once and the other
        // assessment's question is ignored.
        Assert.Equal((10, 10), ((int)submitted["score"]!, (int)submitted["totalScore"]!));
        Assert.Single((await GetDataAsync($"/api/user/knowledge-assessments/{assessmentId}/result", token))["assessmentResults"]!);
    }

    [Fact]
    public async Task An_admin_of_another_organisation_can_neither_read_assign_nor_link_an_assessment()
    {
        var (token, assessmentId) = await AssignedAssessmentAsync("uma@clinic.test");
        // The failure creates the attempt that the other admin later tries to read.
        await FailAsync(token, assessmentId);
        var other = (string)(await _accounts.SignUpAsync("vic@clinic.test"))["accessToken"]!;
        var otherAssessmentId = await CreateAndAssignAsync(other, "Security awareness", 1);
        var trainingId = await WithDatabaseAsync(async context =>
        {
            // A training owned by the first admin and linked to its assessment, which the other
            // admin then tries to relink.
            var training = new Training { Title = "Privacy rule", Category = TrainingCategoryEnum.Policies, UserId = UserId(token), AssessmentId = assessmentId };
            context.Trainings.Add(training);
            await context.SaveChangesAsync();
            return training.Id;
        });
        // The one failed attempt is the only attempt row, so SingleAsync finds it.
        var attemptId = await WithDatabaseAsync(context => context.AssignedAssessmentAttempts.Select(attempt => attempt.Id).SingleAsync());
        var own = await _accounts.AsUserAsync(token, services => services.GetRequiredService<IAdminKnowledgeAssessmentService>().GetAssessmentResultByAttemptId(attemptId));
        Assert.True(own.IsSuccess, own.Message);

        var (result, assigned, linked) = await _accounts.AsUserAsync(other, async services =>
        {
            var assessments = services.GetRequiredService<IAdminKnowledgeAssessmentService>();
            await assessments.LinkWithTrainingAsync(new LinkWithTrainingRequest { AssessmentId = otherAssessmentId, Trainings = [new() { TrainingId = trainingId }] });
            return (await assessments.GetAssessmentResultByAttemptId(attemptId),
                await assessments.AssignAssessmentAsync(new AssignAssessmentRequest { AssessmentId = assessmentId, UserIds = [UserId(other)] }),
                await assessments.LinkWithTrainingAsync(new LinkWithTrainingRequest { AssessmentId = assessmentId, Trainings = [] }));
        });
        // Reading the attempt, assigning and linking a foreign assessment are each expected to
        // answer NotFound.
        Assert.Equal((ResultStatus.NotFound, ResultStatus.NotFound, ResultStatus.NotFound), (result.Status, assigned.Status, linked.Status));
        Assert.Equal(assessmentId, await WithDatabaseAsync(context => context.Trainings.Where(training => training.Id == trainingId).Select(training => training.AssessmentId).SingleAsync()));
    }

    /// <summary>
    /// Signs up an admin who assigns themself a one-question assessment (10 points, pass at 50%).
    /// </summary>
    private async Task<(string Token, Guid AssessmentId)> AssignedAssessmentAsync(string email, int maxAttempts = 1)
    {
        var token = (string)(await _accounts.SignUpAsync(email))["accessToken"]!;
        return (token, await CreateAndAssignAsync(token, "HIPAA basics", maxAttempts));
    }

    /// <summary>
    /// Runs as the token's user: creates a retake-enabled assessment with a one-day delay and one
    /// yes/no question worth the full 10 points, with "A" accepted and a 50% pass mark, then
    /// assigns it to the assignee or, when none is given, to the caller.
    /// </summary>
    private Task<Guid> CreateAndAssignAsync(string token, string title, int maxAttempts, Guid? assignee = null) => _accounts.AsUserAsync(token, async services =>
    {
        var assessments = services.GetRequiredService<IAdminKnowledgeAssessmentService>();
        Assert.True((await assessments.CreateAsync(new CreateKnowledgeAssessmentRequest
        {
            Title = title,
            IsRetakeEnabled = true,
            MaxAttemptCount = maxAttempts,
            RetakeDelay = "1 day",
            TotalScore = 10,
            PassingPercentage = 50,
            Questions =
            [
                new()
                {
                    Title = "May PHI be shared without consent?", AcceptedAnswerLabel = "A", Score = 10, QuestionType = QuestionTypeEnum.YesNo,
                    Answers = [new() { Title = "No", Label = "A" }, new() { Title = "Yes", Label = "B" }]
                }
            ]
        })).IsSuccess);
        // The new id is looked up by title, so Single requires titles that are unique among the
        // test's assessments.
        var id = services.GetRequiredService<DatabaseContext>().Assessments.Single(assessment => assessment.Title == title).Id;
        var assigned = await assessments.AssignAssessmentAsync(new AssignAssessmentRequest { AssessmentId = id, UserIds = [assignee ?? UserId(token)] });
        Assert.True(assigned.IsSuccess, assigned.Message);
        return id;
    });

    /// <summary>
    /// Opens the assessment and answers its question wrongly.
    /// </summary>
    private async Task FailAsync(string token, Guid assessmentId)
    {
        var question = (await GetDataAsync($"/api/user/knowledge-assessments/{assessmentId}", token))["assessmentQuestions"]![0]!;
        // Label "B" is never the accepted answer, so the attempt scores 0.
        var wrong = question["questionAnswers"]!.Single(answer => (string)answer["label"]! == "B");
        var submitted = await SendDataAsync(HttpMethod.Post, "/api/user/knowledge-assessments", token, new
        {
            assessmentId,
            assessmentQuestions = new[] { new { questionId = (Guid)question["id"]!, answerId = (string)wrong["id"]! } }
        });
        Assert.Equal(0, (int)submitted["score"]!);
    }

    /// <summary>
    /// Waits briefly for a mail to the address whose HTML holds the text (the retake notices share
    /// their subject).
    /// </summary>
    private async Task MailContainingAsync(string to, string text)
    {
        // Mail is written asynchronously, so the folder is polled up to 50 times every 100 ms,
        // about five seconds, before giving up.
        for (var attempt = 0; attempt < 50; attempt++)
        {
            // The folder does not exist until the first mail is written, so its absence counts as
            // no match yet.
            if (Directory.Exists(_factory.MailFolder) && Directory.GetFiles(_factory.MailFolder, "*.eml")
                    .Select(path => MimeMessage.Load(path))
                    .Any(message => message.To.Mailboxes.Any(box => box.Address == to) && message.HtmlBody.Contains(text)))
                return;
            await Task.Delay(100);
        }

        throw new Xunit.Sdk.XunitException($"No mail to {to} saying '{text}'.");
    }

    private Task AssignedAgoAsync(Guid assessmentId, TimeSpan ago) => WithDatabaseAsync(async context =>
    {
        // Every assignment of the assessment is moved back by the same span, measured from now.
        await context.AssignedAssessments.Where(assigned => assigned.AssessmentId == assessmentId)
            .ForEachAsync(assigned => assigned.AssignedAt = DateTime.UtcNow - ago);
        return await context.SaveChangesAsync();
    });

    /// <summary>
    /// Starts the program's reminder service over, which runs it at once as at the program's start.
    /// </summary>
    private async Task RunRemindersAsync()
    {
        // The reminder service is registered as a hosted service; Single asserts that there is
        // exactly one.
        var reminders = _factory.Services.GetServices<IHostedService>().OfType<ReminderBackgroundService>().Single();
        // Stopping first lets StartAsync begin a fresh run rather than act on a service that is
        // already running.
        await reminders.StopAsync(CancellationToken.None);
        await reminders.StartAsync(CancellationToken.None);
    }

    private async Task<T> WithDatabaseAsync<T>(Func<DatabaseContext, Task<T>> work)
    {
        // Each call gets its own scope and context, so work must save its own changes before the
        // scope ends.
        using var scope = _factory.Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<DatabaseContext>());
    }

    /// <summary>
    /// The user id is the NameIdentifier claim in the access token; First throws if the claim is
    /// missing.
    /// </summary>
    private static Guid UserId(string token) =>
        Guid.Parse(Accounts.Claims(token).First(claim => claim.Type == ClaimTypes.NameIdentifier).Value);

    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string token, object? body = null)
    {
        var request = new HttpRequestMessage(method, path);
        // Only requests with a body get JSON content; GETs are sent without one.
        if (body is not null)
            request.Content = System.Net.Http.Json.JsonContent.Create(body);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return _accounts.Client.SendAsync(request);
    }

    /// <summary>
    /// Accounts.DataAsync unwraps the response into its data object.
    /// </summary>
    private async Task<JObject> SendDataAsync(HttpMethod method, string path, string token, object body) =>
        await Accounts.DataAsync(await SendAsync(method, path, token, body));

    private async Task<JObject> GetDataAsync(string path, string token) =>
        await Accounts.DataAsync(await SendAsync(HttpMethod.Get, path, token));
}
