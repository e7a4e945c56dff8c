/*
 * Test helper that sends account requests through one HttpClient from ProgramFactory. It finds the
 * mails by loading the .eml files in the factory's MailFolder and pulling labelled codes out of
 * their HTML. SignUpAsync chains register, mail lookup, verify and login, so each step must
 * succeed before the next runs. AsUserAsync and Claims let a test call scoped services directly as
 * the user an access token names.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Newtonsoft.Json.Linq;

namespace elralin.Tests;

/// <summary>
/// Drives the account job over HTTP and reads the mails the program writes to its folder.
/// </summary>
public sealed class Accounts(ProgramFactory factory)
{
    /// <summary>
    /// The default password for RegisterAsync and LogInAsync; it passes the password rules that
    /// reject "abcde".
    /// </summary>
    public const string Password = "Str0ng!Pass";
    public HttpClient Client { get; } = factory.CreateClient();

    /// <summary>
    /// The register endpoint takes a multipart form. Only the email and the password vary; every
    /// other field is fixed, and IsOrganization is false.
    /// </summary>
    public Task<HttpResponseMessage> RegisterAsync(string email, string password = Password) =>
        Client.PostAsync("/api/auth/register", new MultipartFormDataContent
        {
            { new StringContent("Ada"), "FirstName" },
            { new StringContent("Lovelace"), "LastName" },
            { new StringContent(email), "Email" },
            { new StringContent("5551234567"), "PhoneNumber" },
            { new StringContent("+1"), "CountryCode" },
            { new StringContent("Administrator"), "JobTitle" },
            { new StringContent(password), "Password" },
            { new StringContent(password), "ConfirmPassword" },
            { new StringContent("true"), "IsAgreeTermsAndConditions" },
            { new StringContent("true"), "IsAgreeAutorizedToRegister" },
            { new StringContent("false"), "IsOrganization" }
        });

    /// <summary>
    /// The body is sent as JSON, and the bearer header is added only when a token is given.
    /// </summary>
    public Task<HttpResponseMessage> PostAsync(string path, object body, string? bearer = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body) };
        if (bearer is not null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        return Client.SendAsync(request);
    }

    public Task<HttpResponseMessage> LogInAsync(string email, string password = Password) =>
        PostAsync("/api/auth/authenticate", new { email, password });

    /// <summary>
    /// Registers, verifies with the mailed code and logs in; answers the login's data.
    /// </summary>
    public async Task<JObject> SignUpAsync(string email)
    {
        (await RegisterAsync(email)).EnsureSuccessStatusCode();
        var code = Code(await MailAsync(email, "Account Verification"), "Verification code");
        (await PostAsync("/api/auth/verify-account", new { token = code })).EnsureSuccessStatusCode();
        return await DataAsync(await LogInAsync(email));
    }

    public static async Task<JObject> DataAsync(HttpResponseMessage response)
    {
        // The body is parsed before the assertion so that a failing status reports the response
        // text.
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.True(response.IsSuccessStatusCode, body.ToString());
        return (JObject)body["data"]!;
    }

    /// <summary>
    /// The HTML of the newest mail to the address with the subject, waiting briefly for it.
    /// </summary>
    public async Task<string> MailAsync(string to, string subject)
    {
        // Up to 50 tries 100 ms apart, roughly five seconds, since mails may be written after the
        // request has answered.
        for (var attempt = 0; attempt < 50; attempt++)
        {
            // The folder may not exist before the first mail. MaxBy on the Date header picks the
            // latest of several matching mails, such as a second reset mail, and gives null when
            // none match.
            var mail = Directory.Exists(factory.MailFolder)
                ? Directory.GetFiles(factory.MailFolder, "*.eml")
                    .Select(path => MimeMessage.Load(path))
                    .Where(message => message.Subject == subject && message.To.Mailboxes.Any(box => box.Address == to))
                    .MaxBy(message => message.Date)
                : null;
            if (mail is not null)
                return mail.HtmlBody;
            await Task.Delay(100);
        }

        throw new Xunit.Sdk.XunitException($"No mail '{subject}' to {to}.");
    }

    /// <summary>
    /// The regex takes the label, a colon and a space, then characters up to whitespace or '&lt;'.
    /// For example, "Reset code: 4F2A9&lt;br&gt;" gives "4F2A9"; with no match the result is an
    /// empty string.
    /// </summary>
    public static string Code(string html, string label) =>
        Regex.Match(html, $@"{label}: ([^\s<]+)").Groups[1].Value;

    /// <summary>
    /// Runs service work in a scope whose current user is the one the access token names.
    /// </summary>
    public async Task<T> AsUserAsync<T>(string token, Func<IServiceProvider, Task<T>> work)
    {
        using var scope = factory.Services.CreateScope();
        // Setting HttpContext on the scope's accessor lets services that read the current user
        // through IHttpContextAccessor see the token's claims without a real request.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity(Claims(token), "Bearer")),
            RequestServices = scope.ServiceProvider
        };
        return await work(scope.ServiceProvider);
    }

    /// <summary>
    /// The token's claims as the program's bearer authentication reads them.
    /// </summary>
    public static IEnumerable<Claim> Claims(string token) =>
        new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.Select(claim => new Claim(
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.TryGetValue(claim.Type, out var type) ? type : claim.Type, claim.Value));
}
