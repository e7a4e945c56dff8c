using Microsoft.Extensions.DependencyInjection;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.ValueObjects;
using elralin.Infrastructure.Data.Context;

namespace elralin.Tests;

public class TrainingTests : IDisposable
{
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public TrainingTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string bearer, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return await _accounts.Client.SendAsync(request);
    }

    private static MultipartFormDataContent TrainingForm(string title, params (string Name, string Value)[] more)
    {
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
        foreach (var (name, value) in more) form.Add(new StringContent(value), name);
        return form;
    }

    private async Task<(string Token, Guid AdminId)> AdminAsync(string email)
    {
        var token = (string)(await _accounts.SignUpAsync(email))["accessToken"]!;
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        return (token, context.Users.Single(u => u.Email.Address == email).Id);
    }

    private async Task<JObject> CreateAsync(string area, string token, string title)
    {
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/trainings/{area}", token, TrainingForm(title)))
            .ContinueWith(_ => { });
        var list = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}?PageNumber=1&PageSize=50", token));
        return (JObject)list["items"]!.Single(item => (string)item["title"]! == title);
    }

    /// <summary>
    /// Members of the admin's organisation: users, a team, a department and a location holding them.
    /// </summary>
    private T Seed<T>(Func<DatabaseContext, T> seed)
    {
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

    private async Task<int> MailCountAsync(string to, string subject)
    {
        await Task.Delay(300);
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
        var created = await CreateAsync(area, token, "Privacy rule");
        var id = (string)created["id"]!;

        var upload = new MultipartFormDataContent
        {
            { new StringContent("Uploaded handbook"), "Title" },
            { new StringContent("Simple"), "TrainingType" },
            { new StringContent("0"), "Modules[0].Index" },
            { new StringContent("Handbook"), "Modules[0].Title" },
        };
        await Accounts.DataAsync(await SendAsync(HttpMethod.Post, $"/api/trainings/{area}/upload", token, upload)).ContinueWith(_ => { });
        var list = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}?PageNumber=1&PageSize=10", token));
        Assert.Equal(2, (int)list["totalCount"]!);

        var detail = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/{id}", token));
        var module = detail["modules"]!.Single();
        Assert.Equal("Privacy basics", (string)module["title"]!);
        Assert.Single(module["attachments"]!);
        Assert.Equal("Is PHI protected?", (string)module["assessment"]!["questions"]![0]!["title"]!);

        var edit = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/{id}/edit-details", token));
        Assert.Equal("v1.0", (string)edit["version"]!);
        await Accounts.DataAsync(await SendAsync(HttpMethod.Put, $"/api/trainings/{area}/{id}", token,
            TrainingForm("Privacy rule, revised", ("Version", "v2.0"), ("RevisionType", "NonMaterial"), ("RevisionSummary", "Wording")))).ContinueWith(_ => { });
        edit = await Accounts.DataAsync(await SendAsync(HttpMethod.Get, $"/api/trainings/{area}/{id}/edit-details", token));
        Assert.Equal(("Privacy rule, revised", "v2.0"), ((string)edit["title"]!, (string)edit["version"]!));
    }
}
