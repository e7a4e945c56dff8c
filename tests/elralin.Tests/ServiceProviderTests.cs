/*
 * Runs the service-provider, agreement, HIPAA-documentation and vendor-assessment HTTP API end to
 * end against a fresh in-process host, acting as signed-up accounts with bearer tokens. Each test
 * starts with AdminWithProviderAsync, which signs up a new admin and creates one provider. The
 * test then drives the endpoints through SendAsync and unwraps each JSON envelope with DataOf.
 * Requests are built as multipart forms by Form, Provider and WithFile, or as JSON. Mailed links
 * are checked through Accounts.MailAsync, and one test edits the database directly to demote a
 * second user.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Tests;

/// <summary>
/// xUnit builds a new instance for every test method, so each test gets its own ProgramFactory and
/// so its own database, storage and mail folders.
/// </summary>
public class ServiceProviderTests : IDisposable
{
    /// <summary>
    /// Base route for every provider endpoint; the agreement endpoints live under /api/Agreement
    /// instead.
    /// </summary>
    private const string Providers = "/api/service-provider";
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public ServiceProviderTests() => _accounts = new Accounts(_factory);

    /// <summary>
    /// Disposing the factory also deletes its temporary folder, including the stored uploads and
    /// the picked-up mail.
    /// </summary>
    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// Every call through here carries the given bearer token; the anonymous vendor link is fetched
    /// with the client directly instead.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string bearer, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return await _accounts.Client.SendAsync(request);
    }

    /// <summary>
    /// The body is parsed before the status is asserted, so a failing request reports its full JSON
    /// body. The method returns only the "data" member of the response envelope, which can be null.
    /// </summary>
    private static async Task<JToken?> DataOf(HttpResponseMessage response)
    {
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.True(response.IsSuccessStatusCode, body.ToString());
        return body["data"];
    }

    /// <summary>
    /// Arguments must come as name/value pairs; an odd count throws on the missing value. Enums are
    /// sent as their integer value, not their name, and every other value goes through ToString.
    /// For example, a JToken id becomes its plain string and the int 0 becomes "0".
    /// </summary>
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
        "PotentialRecordsExposure", records, "Email", "contact@vendor.test", "FirstName", "Vera", "LastName", "Lane",
        "AgreementType", AgreementTypeEnum.BusinessAssociateAgreement);

    /// <summary>
    /// The first page is expected to hold exactly this one provider, and Single throws otherwise.
    /// That holds because each test has its own database and signs up a distinct email.
    /// </summary>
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
        // An empty Name with no other fields must be rejected with 400 rather than creating a
        // second provider.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, Providers, bearer, Form("Name", ""))).StatusCode);

        (await SendAsync(HttpMethod.Put, $"{Providers}/{id}", bearer,
            Provider("Cloud Billing Inc", DataSensitivityEnum.StandardEPHI, EstimatedRecordsEnum.FiveHundredOrMore))).EnsureSuccessStatusCode();
        var detail = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{id}", bearer));
        Assert.Equal("Cloud Billing Inc", (string)detail!["name"]!);
        // The detail response carries display names for the enum fields alongside their values,
        // and these reflect the values from the update.
        Assert.Equal(["Standard ePHI", "More than 500 records", "Business Associate Agreement (BAA)"],
            new[] { "dataSensitivityName", "potentialRecordsExposureName", "agreementTypeName" }.Select(name => (string?)detail[name]));

        (await SendAsync(HttpMethod.Delete, $"{Providers}/{id}", bearer)).EnsureSuccessStatusCode();
        // With no providers left, the list endpoint answers 404 instead of an empty page.
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, $"{Providers}?pageNumber=1&pageSize=10", bearer)).StatusCode);
    }

    [Fact]
    public async Task The_providers_risk_level_follows_its_data_sensitivity_and_records()
    {
        var (bearer, provider) = await AdminWithProviderAsync("risk@clinic.test");
        // The list item's riskLevel is compared as the name "High", while the detail endpoint
        // below is compared as the enum's integer.
        Assert.Equal("High", (string)provider["riskLevel"]!);

        (await SendAsync(HttpMethod.Put, $"{Providers}/{provider["id"]}", bearer,
            Provider("Cloud Billing", DataSensitivityEnum.HighlySensitiveEPHI, EstimatedRecordsEnum.LessThan500))).EnsureSuccessStatusCode();
        var detail = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{provider["id"]}", bearer));
        Assert.Equal((int)ServiceProviderRiskLevelEnum.Medium, (int)detail!["riskLevel"]!);

        // Together with the two checks above, this covers all four combinations. Highly sensitive
        // data with 500 or more records gives High, and with fewer gives Medium. Standard data
        // with fewer than 500 gives Low, and with 500 or more gives High.
        foreach (var (records, level) in new[] { (EstimatedRecordsEnum.LessThan500, ServiceProviderRiskLevelEnum.Low), (EstimatedRecordsEnum.FiveHundredOrMore, ServiceProviderRiskLevelEnum.High) })
        {
            (await SendAsync(HttpMethod.Put, $"{Providers}/{provider["id"]}", bearer,
                Provider("Cloud Billing", DataSensitivityEnum.StandardEPHI, records))).EnsureSuccessStatusCode();
            Assert.Equal((int)level, (int)(await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{provider["id"]}", bearer)))!["riskLevel"]!);
        }
    }

    [Fact]
    public async Task An_assigned_risk_assessment_mails_the_vendor_a_link_it_can_open_and_is_resent()
    {
        var (bearer, provider) = await AdminWithProviderAsync("assign@clinic.test");
        await DataOf(await SendAsync(HttpMethod.Post, $"{Providers}/assign-risk-assessment", bearer,
            JsonContent.Create(new { serviceProviderId = (Guid)provider["id"]!, recipientEmail = "it@vendor.test" })));

        var mail = await _accounts.MailAsync("it@vendor.test", "Risk Assessment Assigned");
        // The regex takes the token value up to the next "&" or quote. The mail is HTML, so the
        // token is entity-decoded before it goes back into a query.
        var token = WebUtility.HtmlDecode(Regex.Match(mail, "token=([^&\"]+)").Groups[1].Value);
        // Sent without an Authorization header: the token alone must open the assessment.
        var opened = await DataOf(await _accounts.Client.GetAsync($"/api/public/vendor-assessment?token={token}"));
        Assert.Equal("Cloud Billing", (string)opened!["serviceProviderName"]!);

        var assessment = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{provider["id"]}/risk-assessment", bearer));
        Assert.NotNull(assessment);
        (await SendAsync(HttpMethod.Post, $"{Providers}/resend-risk-assessment/{opened["id"]}", bearer)).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task An_admin_manages_agreement_categories_templates_and_agreements_and_resends_one()
    {
        var (bearer, provider) = await AdminWithProviderAsync("baa@clinic.test");
        (await SendAsync(HttpMethod.Post, "/api/Agreement/categories", bearer, JsonContent.Create(new { title = "BAA" }))).EnsureSuccessStatusCode();
        // Single requires the new category to be the only one, and its id links the template
        // below.
        var category = (await DataOf(await SendAsync(HttpMethod.Get, "/api/Agreement/categories", bearer)))!.Single();

        (await SendAsync(HttpMethod.Post, "/api/Agreement/templates", bearer, WithFile(Form("Title", "Standard BAA", "Body", "<p>Terms</p>",
            "Type", ServiceProviderUploadTypeEnum.Create, "ServiceProviderCategoryId", category["id"]!, "SenderSignedAt", "2026-01-05T10:00:00Z"), "SenderSignature", "signature.png"))).EnsureSuccessStatusCode();
        var template = (await DataOf(await SendAsync(HttpMethod.Get, "/api/Agreement/templates", bearer)))!.Single();
        Assert.Equal("Standard BAA", (string)template["title"]!);
        (await SendAsync(HttpMethod.Put, $"/api/Agreement/templates/{template["id"]}", bearer, Form("Title", "Standard BAA v2", "Body", "<p>Terms</p>",
            "Type", ServiceProviderUploadTypeEnum.Create, "ServiceProviderCategoryId", category["id"]!))).EnsureSuccessStatusCode();
        // The update form carries no SenderSignature file, yet the stored signature URL must
        // survive it.
        Assert.NotEqual(JTokenType.Null, (await DataOf(await SendAsync(HttpMethod.Get, $"/api/Agreement/templates/{template["id"]}", bearer)))!["signatureUrl"]!.Type);

        (await SendAsync(HttpMethod.Post, "/api/Agreement", bearer, WithFile(Form("Title", "BAA 2026", "Type", AgreementTypeEnum.BusinessAssociateAgreement,
            "ServiceProviderId", provider["id"]!, "Body", "<p>Terms</p>", "UploadType", ServiceProviderUploadTypeEnum.Create,
            "RecipientEmail", "legal+baa@vendor.test", "IsDraft", "false", "SenderSignedAt", "2026-01-05T10:00:00Z"), "SenderSignature", "signature.png"))).EnsureSuccessStatusCode();
        // The mail's first href is taken as the agreement link.
        var link = WebUtility.HtmlDecode(Regex.Match(await _accounts.MailAsync("legal+baa@vendor.test", "HIPAA Agreement"), "href=\"([^\"]+)\"").Groups[1].Value);
        // ParseQueryString turns a raw "+" into a space, so this passes only if the link encodes
        // the "+" in the recipient address, for example as %2B.
        Assert.Equal("legal+baa@vendor.test", HttpUtility.ParseQueryString(link.Split('?')[1])["email"]);

        var agreements = await DataOf(await SendAsync(HttpMethod.Get, "/api/Agreement?pageNumber=1&pageSize=10", bearer));
        var agreement = agreements!["items"]!.Single();
        // The list joins provider data into each agreement. The contact name is built from the
        // provider's first and last name, and categoryName is the display name of the agreement
        // type.
        Assert.Equal([provider["id"]!.ToString(), "Cloud Billing", "Vera Lane", "Business Associate Agreement (BAA)"],
            new[] { "providerId", "providerName", "providerContactName", "categoryName" }.Select(name => (string?)agreement[name]));
        (await SendAsync(HttpMethod.Put, $"/api/Agreement/{agreement["id"]}", bearer, Form("Title", "BAA 2026 v2", "Type", AgreementTypeEnum.BusinessAssociateAgreement,
            "ServiceProviderId", provider["id"]!, "Body", "<p>New terms</p>", "UploadType", ServiceProviderUploadTypeEnum.Create, "IsDraft", "true"))).EnsureSuccessStatusCode();
        // The update above sent neither a signature nor a signed-at time, so both must be kept
        // from the create.
        var read = await DataOf(await SendAsync(HttpMethod.Get, $"/api/Agreement/{agreement["id"]}/service-provider/{provider["id"]}", bearer));
        Assert.Equal("BAA 2026 v2", (string)read!["title"]!);
        Assert.NotEqual(JTokenType.Null, read["senderSignature"]!.Type);
        Assert.NotEqual(JTokenType.Null, read["senderSignedAt"]!.Type);
        // A second account is made a child of the admin, and its Admin permissions are removed
        // directly in the database. Its changes are saved before any request uses its token.
        var member = (string)(await _accounts.SignUpAsync("clerk@clinic.test"))["accessToken"]!;
        using (var scope = _factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var clerk = context.Users.Single(u => u.Email.Address == "clerk@clinic.test");
            clerk.ParentId = context.Users.Single(u => u.Email.Address == "baa@clinic.test").Id;
            context.RolePermissions.RemoveRange(context.RolePermissions.Where(rp => rp.Role.UserId == clerk.Id && rp.Permission.Type == PermissionType.Admin));
            await context.SaveChangesAsync();
        }
        // The child account sees the parent's agreements in its own list and can read one.
        Assert.Equal((string)agreement["id"]!, (string)(await DataOf(await SendAsync(HttpMethod.Get, "/api/Agreement?pageNumber=1&pageSize=10", member)))!["items"]!.Single()["id"]!);
        Assert.Equal(HttpStatusCode.OK, (await SendAsync(HttpMethod.Get, $"/api/Agreement/{agreement["id"]}/service-provider/{provider["id"]}", member)).StatusCode);
        // Without Admin permission, creating a category and deleting an agreement, template or
        // category must all be refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Post, "/api/Agreement/categories", member, JsonContent.Create(new { title = "NDA" }))).StatusCode);
        foreach (var path in new[] { $"/api/Agreement/{agreement["id"]}", $"/api/Agreement/templates/{template["id"]}", $"/api/Agreement/categories/{category["id"]}" })
            Assert.Equal(HttpStatusCode.Forbidden, (await SendAsync(HttpMethod.Delete, path, member)).StatusCode);
        (await SendAsync(HttpMethod.Post, $"/api/Agreement/{agreement["id"]}/resend", bearer)).EnsureSuccessStatusCode();
        // The resend goes to the provider's contact email rather than to the recipient used when
        // the agreement was created.
        await _accounts.MailAsync("contact@vendor.test", "HIPAA Agreement");

        (await SendAsync(HttpMethod.Post, "/api/Agreement", bearer, WithFile(Form("Title", "Signed BAA", "Type", AgreementTypeEnum.BusinessAssociateAgreement,
            "ServiceProviderId", provider["id"]!, "UploadType", ServiceProviderUploadTypeEnum.Upload, "IsDraft", "true"), "PdfFile", "baa.pdf"))).EnsureSuccessStatusCode();
        // The list now holds two agreements, so the uploaded one is picked by title.
        var pdf = (await DataOf(await SendAsync(HttpMethod.Get, "/api/Agreement?pageNumber=1&pageSize=10", bearer)))!["items"]!.Single(a => (string)a["title"]! == "Signed BAA");
        // An uploaded PDF saved with IsDraft true lists with Draft status.
        Assert.Equal((int)AgreementStatusEnum.Draft, (int)pdf["status"]!);

        (await SendAsync(HttpMethod.Delete, $"/api/Agreement/{agreement["id"]}", bearer)).EnsureSuccessStatusCode();
        (await SendAsync(HttpMethod.Delete, $"/api/Agreement/templates/{template["id"]}", bearer)).EnsureSuccessStatusCode();
        (await SendAsync(HttpMethod.Delete, $"/api/Agreement/categories/{category["id"]}", bearer)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Adds a small PDF-like byte payload under the given field and file name and returns the same
    /// form for chaining. The same bytes are used even when the file name ends in .png.
    /// </summary>
    private static MultipartFormDataContent WithFile(MultipartFormDataContent form, string field, string name)
    {
        form.Add(new ByteArrayContent("%PDF-1.4 test"u8.ToArray()) { Headers = { ContentType = new MediaTypeHeaderValue("application/pdf") } }, field, name);
        return form;
    }

    [Fact]
    public async Task An_admin_keeps_documents_hipaa_documentation_and_an_uploaded_assessment_that_sets_the_risk_level()
    {
        var (bearer, provider) = await AdminWithProviderAsync("docs@clinic.test");
        var id = (string)provider["id"]!;

        (await SendAsync(HttpMethod.Post, $"{Providers}/upload-doc", bearer, WithFile(Form("ServiceProviderId", id), "DocFiles", "soc2.pdf"))).EnsureSuccessStatusCode();
        var withDocument = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{id}", bearer));
        // A provider with documents but no assessments reports vendorAssessments as null rather
        // than an empty list.
        Assert.Equal(JTokenType.Null, withDocument!["vendorAssessments"]!.Type);
        var document = withDocument["serviceProviderDocuments"]!.Single();
        (await SendAsync(HttpMethod.Delete, $"{Providers}/remove-uploaded-doc/{document["id"]}", bearer)).EnsureSuccessStatusCode();

        (await SendAsync(HttpMethod.Post, $"{Providers}/hipaa-documentation", bearer, Form("ServiceProviderId", id, "DocumentType", 0,
            "SourceType", HipaaSourceTypeEnum.UrlLink, "UrlLink", "https://vendor.test/baa", "EffectiveDate", "2026-01-01"))).EnsureSuccessStatusCode();
        var hipaa = (await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{id}/hipaa-documentation", bearer)))!.Single();
        // The expected creator name must match the name that sign-up gives the admin account.
        Assert.Equal("Ada Lovelace", (string)hipaa["createdByName"]!);
        (await SendAsync(HttpMethod.Put, $"{Providers}/hipaa-documentation/{hipaa["id"]}", bearer, Form("ServiceProviderId", id, "DocumentType", 0,
            "SourceType", HipaaSourceTypeEnum.TextNoteOnly, "TextNote", "Signed on paper", "EffectiveDate", "2026-01-01"))).EnsureSuccessStatusCode();
        // Switching the source type to a text note replaces the stored note, and it is read back
        // by the documentation id alone.
        Assert.Equal("Signed on paper", (string)(await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/hipaa-documentation/{hipaa["id"]}", bearer)))!["textNote"]!);
        (await SendAsync(HttpMethod.Delete, $"{Providers}/hipaa-documentation/{hipaa["id"]}", bearer)).EnsureSuccessStatusCode();

        (await SendAsync(HttpMethod.Post, $"{Providers}/upload-vendor-assessment", bearer,
            WithFile(Form("ServiceProviderId", id, "ManualRiskLevel", ServiceProviderRiskLevelEnum.Low), "File", "assessment.pdf"))).EnsureSuccessStatusCode();
        // The provider was created with highly sensitive data and 500 or more records, which by
        // the risk test gives High. Uploading an assessment with a manual level therefore
        // overrides that computed level with Low.
        Assert.Equal((int)ServiceProviderRiskLevelEnum.Low, (int)(await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{id}", bearer)))!["riskLevel"]!);

        var assessments = await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{id}/risk-assessment", bearer));
        // Only an uploaded assessment exists, so assignedAssessments is null while
        // uploadedAssessments has one entry.
        Assert.Equal(JTokenType.Null, assessments!["assignedAssessments"]!.Type);
        var uploaded = assessments["uploadedAssessments"]!.Single();
        (await SendAsync(HttpMethod.Put, $"{Providers}/update-vendor-assessment/{uploaded["id"]}", bearer,
            Form("ServiceProviderId", id, "ManualRiskLevel", ServiceProviderRiskLevelEnum.High))).EnsureSuccessStatusCode();
        // Updating the uploaded assessment's manual level moves the provider's risk level with it.
        Assert.Equal((int)ServiceProviderRiskLevelEnum.High, (int)(await DataOf(await SendAsync(HttpMethod.Get, $"{Providers}/{id}", bearer)))!["riskLevel"]!);
    }

    [Fact]
    public async Task A_providers_own_agreements_are_added_listed_and_deleted()
    {
        var (bearer, provider) = await AdminWithProviderAsync("own@clinic.test");
        var path = $"{Providers}/{provider["id"]}/agreements";
        // A link agreement sent without Type and EmbedLink is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync(HttpMethod.Post, path, bearer, Form("Title", "Online BAA", "UploadType", ServiceProviderUploadTypeEnum.LinkAgreement))).StatusCode);
        (await SendAsync(HttpMethod.Post, path, bearer, Form("Title", "Online BAA", "Type", AgreementTypeEnum.BusinessAssociateAgreement,
            "UploadType", ServiceProviderUploadTypeEnum.LinkAgreement, "EmbedLink", "https://vendor.test/baa"))).EnsureSuccessStatusCode();

        var agreement = (await DataOf(await SendAsync(HttpMethod.Get, path, bearer)))!.Single();
        Assert.Equal("Online BAA", (string)agreement["title"]!);
        (await SendAsync(HttpMethod.Delete, $"{path}/{agreement["id"]}", bearer)).EnsureSuccessStatusCode();
        // As with the provider list, an empty agreement list for the provider answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync(HttpMethod.Get, path, bearer)).StatusCode);
    }
}
