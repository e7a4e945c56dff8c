using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using elralin.Infrastructure.Data.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace elralin.Tests;

public class IncidentTests : IDisposable
{
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public IncidentTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    private string _token = "";
    private Guid _adminId;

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

    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return _accounts.Client.SendAsync(request);
    }

    private Task<HttpResponseMessage> GetAsync(string path) => SendAsync(HttpMethod.Get, path);
    private Task<HttpResponseMessage> JsonAsync(HttpMethod method, string path, object body) => SendAsync(method, path, JsonContent.Create(body));

    private static MultipartFormDataContent Form(params (string Name, string Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value), name);
        return form;
    }

    private static MultipartFormDataContent WithFile(MultipartFormDataContent form, string name, string fileName)
    {
        var file = new ByteArrayContent("evidence"u8.ToArray());
        file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
        form.Add(file, name, fileName);
        return form;
    }

    private async Task<Guid> ReportAsync(string title = "Fax sent to wrong number")
    {
        var form = WithFile(Form(("IncidentType", "Privacy"), ("DateOfIncident", "2026-12-01T09:30:00Z"), ("Title", title),
            ("Category", "ErroneousReleaseOfInformationByFaxPhoneOrEmail"), ("IncidentDetail", "Lab results faxed to a pharmacy.")),
            "SupportiveDocuments", "fax-log.txt");
        var reported = await SendAsync(HttpMethod.Post, "/api/Incidents/report-incident", form);
        Assert.True(reported.StatusCode == HttpStatusCode.Created, await reported.Content.ReadAsStringAsync());
        var list = await Accounts.DataAsync(await GetAsync("/api/Incidents/get-incidents-by-filter?PageNumber=1&PageSize=10"));
        return (Guid)list["items"]!.First(i => (string)i["title"]! == title)["id"]!;
    }

    [Fact]
    public async Task A_reported_incident_with_files_is_listed_filtered_and_read_in_detail()
    {
        await SignUpAsync("ada@clinic.test");
        var id = await ReportAsync();

        var open = await Accounts.DataAsync(await GetAsync("/api/Incidents/get-incidents-by-filter?Status=Open&QueryType=Title&SearchQuery=fax"));
        Assert.Equal(1, (int)open["totalCount"]!);
        Assert.Equal(HttpStatusCode.NotFound, (await GetAsync("/api/Incidents/get-incidents-by-filter?Status=Closed")).StatusCode);

        var detail = await Accounts.DataAsync(await GetAsync($"/api/Incidents/get-incident-detail/{id}"));
        Assert.Equal("Fax sent to wrong number", (string)detail["title"]!);
        Assert.Equal("fax-log.txt", (string)detail["supportiveDocumentUrls"]![0]!["fileName"]!);
    }
}
