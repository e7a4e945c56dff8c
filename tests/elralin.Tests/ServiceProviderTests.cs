using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Tests;

public class ServiceProviderTests : IDisposable
{
    private const string Providers = "/api/service-provider";
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public ServiceProviderTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string bearer, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return await _accounts.Client.SendAsync(request);
    }

    private static async Task<JToken?> DataOf(HttpResponseMessage response)
    {
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.True(response.IsSuccessStatusCode, body.ToString());
        return body["data"];
    }

    private static MultipartFormDataContent Form(params object[] namesAndValues)
    {
        var form = new MultipartFormDataContent();
        for (var i = 0; i < namesAndValues.Length; i += 2)
        {
            var value = namesAndValues[i + 1];
            form.Add(new StringContent(value is Enum e ? Convert.ToInt32(e).ToString() : value.ToString()!), (string)namesAndValues[i]);
        }
        return form;
    }

    private static MultipartFormDataContent Provider(string name, DataSensitivityEnum sensitivity, EstimatedRecordsEnum records) => Form(
        "Name", name, "Type", ServiceProviderTypeEnum.Partner, "DataSensitivity", sensitivity,
        "PotentialRecordsExposure", records, "Email", "contact@vendor.test", "FirstName", "Vera");

    private async Task<(string Bearer, JToken Provider)> AdminWithProviderAsync(string email)
    {
        var bearer = (string)(await _accounts.SignUpAsync(email))["accessToken"]!;
        (await SendAsync(HttpMethod.Post, Providers, bearer,
            Provider("Cloud Billing", DataSensitivityEnum.HighlySensitiveEPHI, EstimatedRecordsEnum.FiveHundredOrMore))).EnsureSuccessStatusCode();
        var page = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}?pageNumber=1&pageSize=10", bearer));
        return (bearer, page!["items"]!.Single());
    }

    [Fact]
    public async Task An_admin_creates_lists_reads_updates_and_removes_a_service_provider()
    {
        var (bearer, provider) = await AdminWithProviderAsync("sp@clinic.test");
        Assert.Equal("Cloud Billing", (string)provider["name"]!);
        var id = (string)provider["id"]!;
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, Providers, bearer, Form("Name", ""))).StatusCode);

        (await SendAsync(HttpMethod.Put, $"{Providers}/{id}", bearer,
            Provider("Cloud Billing Inc", DataSensitivityEnum.StandardEPHI, EstimatedRecordsEnum.FiveHundredOrMore))).EnsureSuccessStatusCode();
        var detail = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{id}", bearer));
        Assert.Equal("Cloud Billing Inc", (string)detail!["name"]!);

        (await SendAsync(HttpMethod.Delete, $"{Providers}/{id}", bearer)).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, $"{Providers}?pageNumber=1&pageSize=10", bearer)).StatusCode);
    }

    [Fact]
    public async Task The_providers_risk_level_follows_its_data_sensitivity_and_records()
    {
        var (bearer, provider) = await AdminWithProviderAsync("risk@clinic.test");
        Assert.Equal("High", (string)provider["riskLevel"]!);

        (await SendAsync(HttpMethod.Put, $"{Providers}/{provider["id"]}", bearer,
            Provider("Cloud Billing", DataSensitivityEnum.HighlySensitiveEPHI, EstimatedRecordsEnum.LessThan500))).EnsureSuccessStatusCode();
        var detail = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{provider["id"]}", bearer));
        Assert.Equal((int)ServiceProviderRiskLevelEnum.Medium, (int)detail!["riskLevel"]!);
    }

    [Fact]
    public async Task An_assigned_risk_assessment_mails_the_vendor_a_link_it_can_open_and_is_resent()
    {
        var (bearer, provider) = await AdminWithProviderAsync("assign@clinic.test");
        await DataOf(await SendAsync(HttpMethod.Post, $"{Providers}/assign-risk-assessment", bearer,
            JsonContent.Create(new { serviceProviderId = (Guid)provider["id"]!, recipientEmail = "it@vendor.test" })));

        var mail = await _accounts.MailAsync("it@vendor.test", "Risk Assessment Assigned");
        var token = WebUtility.HtmlDecode(Regex.Match(mail, "token=([^&\"]+)").Groups[1].Value);
        var opened = await DataOf(await _accounts.Client.GetAsync($"/api/public/vendor-assessment?token={token}"));
        Assert.Equal("Cloud Billing", (string)opened!["serviceProviderName"]!);

        var assessment = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{provider["id"]}/risk-assessment", bearer));
        Assert.NotNull(assessment);
        (await SendAsync(HttpMethod.Post, $"{Providers}/resend-risk-assessment/{opened["id"]}", bearer)).EnsureSuccessStatusCode();
    }
}
