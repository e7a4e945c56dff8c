/*
 * Integration tests drive the certificate and signature endpoints through the in-process host over
 * HTTP. They cover the admin design screens, a user's list of completed-training certificates with
 * its PDF link, and the anonymous verify and download routes. Each test signs up an account
 * through Accounts to get a bearer token. It seeds a completed training straight into the
 * DatabaseContext from a DI scope, then calls the API through GetAsync, which checks the status
 * and parses the JSON body. xUnit builds a new instance per test, so every test gets its own
 * factory and database, and Dispose tears them down.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums.Training;

namespace elralin.Tests;

public class CertificateTests : IDisposable
{
    /// <summary>
    /// The factory is given a loopback port that was free at construction; ComplianceTests builds
    /// its factory without one.
    /// </summary>
    private readonly ProgramFactory _factory = new(FreePort());
    private readonly Accounts _accounts;

    public CertificateTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port, which is read back before the listener is
    /// disposed and releases it. Nothing holds the port afterwards, so another process could take
    /// it before the factory uses it.
    /// </summary>
    private static int FreePort()
    {
        using var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private async Task<string> SignInAsync(string email) => (string)(await _accounts.SignUpAsync(email))["accessToken"]!;

    /// <summary>
    /// The status check uses the response body as the failure message, so a wrong status shows the
    /// server's reply. The body is parsed even when an error status is expected, so those replies
    /// must be JSON or JToken.Parse throws.
    /// </summary>
    private async Task<JToken> GetAsync(string path, string bearer, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        var response = await _accounts.Client.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(expected == response.StatusCode, body);
        return JToken.Parse(body);
    }

    /// <summary>
    /// A training with a certificate that the user completed, as the training jobs leave it.
    /// </summary>
    private async Task<(Guid TrainingId, Guid CertificateId)> CompletedTrainingAsync(string email, bool expired = false, Guid? signatureId = null)
    {
        // Seeds the rows the training jobs would leave behind, bypassing the API. The caller must
        // have signed the account up first, because the user is looked up by email with
        // SingleAsync, which throws when no row matches.
        using var scope = _factory.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var user = await context.Users.SingleAsync(u => u.Email.Address == email);
        var training = new Training
        {
            Title = "Hand hygiene", Category = TrainingCategoryEnum.HippaCourses, HasCertificate = true,
            UserId = user.Id, CreatedById = user.Id, Version = "1"
        };
        // The foreign keys copy training.Id, assigned.Id and trainingCertificate.Id before
        // SaveChangesAsync. The rows link up only when the entities carry their ids from
        // construction.
        var trainingCertificate = new TrainingCertificate { Title = "Certificate of completion", TrainingId = training.Id, UserId = user.Id };
        // The expired flag is set on the assignment, not on the certificate, whose ExpirationDate
        // stays a year ahead; the tab test depends on IsExpired alone.
        var assigned = new AssignedTraining
        {
            TrainingId = training.Id, AssignedToId = user.Id, AssignedById = user.Id, Version = "1", TimeTaken = "00:10",
            ProgressStatus = TrainingProgressStatus.Completed, CompletedAt = DateTime.UtcNow, IsExpired = expired
        };
        var certificate = new AssignedTrainingCertificate
        {
            Title = "Certificate of completion", AssignedTrainingId = assigned.Id, TrainingCertificateId = trainingCertificate.Id,
            UserId = user.Id, IssueDate = DateTime.UtcNow, ExpirationDate = DateTime.UtcNow.AddDays(365), SignatureId = signatureId
        };
        context.AddRange(training, trainingCertificate, assigned, certificate);
        await context.SaveChangesAsync();
        return (training.Id, certificate.Id);
    }

    [Fact]
    public async Task An_admin_designs_lists_and_updates_certificates_and_a_trainings_certificate()
    {
        var token = await SignInAsync("admin@clinic.test");
        var (trainingId, _) = await CompletedTrainingAsync("admin@clinic.test");

        // The design is sent as multipart form fields named like the request properties, with
        // Guid.Empty in the route.
        var design = await _accounts.Client.SendAsync(new HttpRequestMessage(HttpMethod.Put, $"/api/NewCertificate/{Guid.Empty}")
        {
            Content = new MultipartFormDataContent { { new StringContent("#0A3D62"), "PrimaryColor" }, { new StringContent("#F6B93B"), "SecondaryColor" }, { new StringContent("false"), "HasWatermark" } },
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) }
        });
        Assert.True(design.IsSuccessStatusCode, await design.Content.ReadAsStringAsync());
        Assert.Equal("#0A3D62", (string)(await GetAsync("/api/NewCertificate", token))["data"]![0]!["primaryColor"]!);
        // The training certificate id is looked up by the seeded training rather than taken from
        // the seeding helper, which returns only the assigned certificate's id.
        var trainingCertificateId = (string)(await GetAsync($"/api/NewCertificate/GetTrainingCertificate?TrainingId={trainingId}", token))["data"]!["id"]!;
        var update = await _accounts.Client.SendAsync(new HttpRequestMessage(HttpMethod.Put, $"/api/NewCertificate/UpdateTrainingCertificate/{trainingCertificateId}")
        {
            Content = System.Net.Http.Json.JsonContent.Create(new { trainingId, title = "Hygiene certificate", subTitle = "2026", description = "Completed", expirationInDays = 365, primaryColor = "#112233", secondaryColor = "#445566" }),
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) }
        });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());

        // Reading back by training shows the update's title under certificateTitle.
        var certificate = await GetAsync($"/api/NewCertificate/GetTrainingCertificate?TrainingId={trainingId}", token);
        Assert.Equal("Hygiene certificate", (string)certificate["data"]!["certificateTitle"]!);
    }

    /// <summary>
    /// Uploads a named signature with a four-byte file declared as image/png, then returns the
    /// account's only signature. Single throws if the account already has one, so call it at most
    /// once per account.
    /// </summary>
    private async Task<JToken> UploadSignatureAsync(string token)
    {
        var upload = new HttpRequestMessage(HttpMethod.Post, "/api/Signatures")
        {
            Content = new MultipartFormDataContent
            {
                { new StringContent("Dr. Jane Smith"), "Name" },
                { new ByteArrayContent([0x89, 0x50, 0x4E, 0x47]) { Headers = { ContentType = new MediaTypeHeaderValue("image/png") } }, "Signature", "signature.png" }
            },
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) }
        };
        var uploaded = await _accounts.Client.SendAsync(upload);
        Assert.True(uploaded.IsSuccessStatusCode, await uploaded.Content.ReadAsStringAsync());
        return (await GetAsync("/api/Signatures", token))["data"]!.Single();
    }

    [Fact]
    public async Task An_admin_uploads_lists_and_deletes_a_signature()
    {
        var token = await SignInAsync("admin@clinic.test");
        var id = (string)(await UploadSignatureAsync(token))["id"]!;
        var delete = new HttpRequestMessage(HttpMethod.Delete, $"/api/Signatures/{id}") { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) } };
        Assert.True((await _accounts.Client.SendAsync(delete)).IsSuccessStatusCode);
        // Once the only signature is deleted, the list answers NotFound rather than an empty
        // array.
        await GetAsync("/api/Signatures", token, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task A_user_lists_a_completed_trainings_certificate_and_gets_a_pdf_link()
    {
        var token = await SignInAsync("nurse@clinic.test");
        var signature = await UploadSignatureAsync(token);
        // The certificate is seeded with the uploaded signature's id, so the generated PDF is
        // expected to carry that signature.
        var (_, certificateId) = await CompletedTrainingAsync("nurse@clinic.test", signatureId: (Guid)signature["id"]!);

        var list = await GetAsync("/api/NewUserCertificates/GetUserCertificates?PageNumber=1&PageSize=10", token);
        Assert.Equal(1, (int)list["data"]!["totalCount"]!);
        var item = list["data"]!["items"]!.Single();
        // The listed title is the training title plus " Certificate", so "Hand hygiene" becomes
        // "Hand hygiene Certificate".
        Assert.Equal((certificateId, "Hand hygiene Certificate", "ACTIVE"), ((Guid)item["certificateId"]!, (string)item["certificateTitle"]!, (string)item["status"]!));
        Assert.NotNull((string?)item["issuedAt"]);

        // The query parameter is spelled assignedTrainingCertificatId, the name the endpoint
        // binds.
        var link = await GetAsync($"/api/NewUserCertificates/GetUserCertificateLink?assignedTrainingCertificatId={certificateId}", token);
        // The link comes back absolute; only its path and query are kept so the request goes
        // through the test client.
        var pdf = await _accounts.Client.GetByteArrayAsync(new Uri((string)link["data"]!["certificateLink"]!).PathAndQuery);
        Assert.Equal("%PDF"u8.ToArray(), pdf[..4]);
        // Generating the PDF must leave the signature's stored path unchanged.
        Assert.Equal((string)signature["path"]!, (string)(await GetAsync("/api/Signatures", token))["data"]!.Single()["path"]!);

        // The anonymous download runs with a different Host header. The link is then fetched again
        // to compare the stored PDF against the first one.
        var publicDownload = new HttpRequestMessage(HttpMethod.Get, $"/api/public/certificates/download/{certificateId}") { Headers = { Host = "certificates.clinic.test" } };
        Assert.True((await _accounts.Client.SendAsync(publicDownload)).IsSuccessStatusCode);
        link = await GetAsync($"/api/NewUserCertificates/GetUserCertificateLink?assignedTrainingCertificatId={certificateId}", token);
        var stored = await _accounts.Client.GetByteArrayAsync(new Uri((string)link["data"]!["certificateLink"]!).PathAndQuery);
        // NotEmpty keeps the next comparison from passing when neither PDF holds an image.
        Assert.NotEmpty(Images(pdf));
        Assert.Equal(Images(pdf), Images(stored));

        // Removing only the "my-certificates.download" permission from the user's role shows the
        // list and the link are guarded separately. The list still succeeds while the link is
        // Forbidden.
        using (var scope = _factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var nurse = await context.Users.SingleAsync(u => u.Email.Address == "nurse@clinic.test");
            context.RolePermissions.RemoveRange(context.RolePermissions.Where(rp => rp.Role.UserId == nurse.Id && rp.Permission.Name == "my-certificates.download"));
            await context.SaveChangesAsync();
        }
        await GetAsync("/api/NewUserCertificates/GetUserCertificates?PageNumber=1&PageSize=10", token);
        await GetAsync($"/api/NewUserCertificates/GetUserCertificateLink?assignedTrainingCertificatId={certificateId}", token, HttpStatusCode.Forbidden);
    }

    /// <summary>
    /// Latin-1 maps each byte to one char, so binary stream bytes survive the string round trip.
    /// The regex uses Singleline with lazy matches, so each capture is the raw data between the
    /// "stream" line and the first "endstream" after an object whose dictionary names /Subtype
    /// /Image.
    /// </summary>
    private static string[] Images(byte[] pdf) =>
        Regex.Matches(Encoding.Latin1.GetString(pdf), @"/Subtype\s*/Image.*?stream\r?\n(.*?)endstream", RegexOptions.Singleline).Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public async Task Anyone_verifies_and_downloads_a_certificate_by_id_and_an_unknown_id_is_refused()
    {
        // The public routes need no bearer; signing up only creates the user row the seeding
        // helper looks up.
        await SignInAsync("nurse@clinic.test");
        var (_, certificateId) = await CompletedTrainingAsync("nurse@clinic.test");

        var verified = JToken.Parse(await _accounts.Client.GetStringAsync($"/api/public/certificates/verify/{certificateId}"));
        Assert.True((bool)verified["data"]!["isValid"]!);
        var download = await _accounts.Client.GetAsync($"/api/public/certificates/download/{certificateId}");
        Assert.True(download.IsSuccessStatusCode, await download.Content.ReadAsStringAsync());

        // Random ids that match no certificate are refused with NotFound by both public routes.
        Assert.Equal(HttpStatusCode.NotFound, (await _accounts.Client.GetAsync($"/api/public/certificates/verify/{Guid.NewGuid()}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _accounts.Client.GetAsync($"/api/public/certificates/download/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Expired_certificates_leave_the_active_tab_for_the_expired_tab()
    {
        var token = await SignInAsync("nurse@clinic.test");
        await CompletedTrainingAsync("nurse@clinic.test", expired: true);

        // With no active certificate, the Active tab answers NotFound, like the empty signature
        // list.
        await GetAsync("/api/NewUserCertificates/GetUserCertificates?TabStatusFilterBy=Active", token, HttpStatusCode.NotFound);
        var expired = (await GetAsync("/api/NewUserCertificates/GetUserCertificates?TabStatusFilterBy=Expired", token))["data"]!;
        Assert.Equal((1, "EXPIRED"), ((int)expired["totalCount"]!, (string)expired["items"]!.Single()["status"]!));
    }
}
