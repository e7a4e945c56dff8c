/*
 * Runs the TOTP multi-factor flow end to end over HTTP against the in-process program. Tests sign
 * up accounts through Accounts, which is built on this class's factory, and then cover
 * authenticator setup, the check at the next login, an admin passkey reset and the refusal of bad
 * codes. Each one-time code is computed locally from the Base32 secret the server returns, so a
 * test only passes if the server uses the same TOTP settings as OtpNet's defaults.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;
using elralin.Infrastructure.Data.Context;

namespace elralin.Tests;

public class MfaTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own host and a database
    /// named with a fresh Guid.
    /// </summary>
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public MfaTests() => _accounts = new Accounts(_factory);

    /// <summary>
    /// Disposing the factory stops the host, and ProgramFactory then deletes its temporary storage
    /// and mail folder.
    /// </summary>
    public void Dispose() => _factory.Dispose();

    /// <summary>
    /// OtpNet's defaults are 30-second steps and 6 digits. A time five minutes back is therefore
    /// ten steps in the past.
    /// </summary>
    private static string Code(string secret, DateTime? at = null) =>
        new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp(at ?? DateTime.UtcNow);

    /// <summary>
    /// Reads the token without validating it and takes its unique_name claim, which the tests parse
    /// as the user's Guid. First throws if the claim is missing.
    /// </summary>
    private static string UserId(string accessToken) =>
        new JwtSecurityTokenHandler().ReadJwtToken(accessToken).Claims.First(c => c.Type == JwtRegisteredClaimNames.UniqueName).Value;

    /// <summary>Starts TOTP setup for the signed-in user and links it with a code from the secret.</summary>
    private async Task<string> SetUpAuthenticatorAsync(string access)
    {
        // The empty body starts setup. The response must carry the secret, an otpauth URI and a
        // PNG data URL for the QR code.
        var setup = await Accounts.DataAsync(await _accounts.PostAsync("/api/mfa/setup/start-totp", new { }, access));
        var secret = (string)setup["secret"]!;
        Assert.StartsWith("otpauth://totp/", (string)setup["provisioningUri"]!);
        Assert.StartsWith("data:image/png;base64,", (string)setup["qrCodeDataUrl"]!);

        // The client sends the secret back together with a code made from it. Only an OK response
        // counts as linked.
        var verified = await _accounts.PostAsync("/api/mfa/setup/verify-totp", new { secret, code = Code(secret) }, access);
        Assert.Equal(HttpStatusCode.OK, verified.StatusCode);
        return secret;
    }

    [Fact]
    public async Task A_user_sets_up_an_authenticator_from_the_qr_secret_and_a_code()
    {
        var access = (string)(await _accounts.SignUpAsync("ada@clinic.test"))["accessToken"]!;

        var secret = await SetUpAuthenticatorAsync(access);

        // The request is built by hand because this endpoint is read with GET, and the linked key
        // must come back as authenticatorKey.
        var request = new HttpRequestMessage(HttpMethod.Get, "/api/google/auth-token");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", access);
        Assert.Equal(secret, (string)(await Accounts.DataAsync(await _accounts.Client.SendAsync(request)))["authenticatorKey"]!);
    }

    [Fact]
    public async Task At_the_next_login_the_user_is_asked_for_mfa_and_passes_with_a_code()
    {
        var first = (string)(await _accounts.SignUpAsync("grace@clinic.test"))["accessToken"]!;
        var secret = await SetUpAuthenticatorAsync(first);

        var access = (string)(await Accounts.DataAsync(await _accounts.LogInAsync("grace@clinic.test")))["accessToken"]!;
        // Asks with the id from the new login token. isTwoFactorEnabled being true shows the
        // authenticator linked before the login still applies.
        var key = await Accounts.DataAsync(await _accounts.PostAsync("/api/authenticator/auth-token", new { userId = UserId(access) }, access));
        Assert.True((bool)key["isTwoFactorEnabled"]!);

        // A current code from the same secret must be accepted at the login check, using the token
        // from the login.
        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/mfa/verify/totp", new { code = Code(secret) }, access)).StatusCode);
    }

    [Fact]
    public async Task An_admin_resets_a_members_mfa_with_a_passkey_the_member_signs_in_with()
    {
        var admin = (string)(await _accounts.SignUpAsync("owner@clinic.test"))["accessToken"]!;
        var member = (string)(await _accounts.SignUpAsync("nurse@clinic.test"))["accessToken"]!;
        var memberId = UserId(member);
        // Members are added by the team job; here the second account is joined to the owner's organisation.
        using (var scope = _factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            // Single throws unless exactly one user has the member's id. ParentId is set to the
            // admin's id.
            context.Users.Single(u => u.Id == Guid.Parse(memberId)).ParentId = Guid.Parse(UserId(admin));
            await context.SaveChangesAsync();
        }
        // The member links an authenticator first, so the reset has something to clear.
        await SetUpAuthenticatorAsync(member);

        var passkey = await IssuePasskeyAsync(admin, memberId);

        // The passkey is used as the login password. isTwoFactorEnabled being false afterwards
        // shows the reset removed the authenticator.
        var access = (string)(await Accounts.DataAsync(await _accounts.LogInAsync("nurse@clinic.test", passkey)))["accessToken"]!;
        var key = await Accounts.DataAsync(await _accounts.PostAsync("/api/authenticator/auth-token", new { userId = memberId }, access));
        Assert.False((bool)key["isTwoFactorEnabled"]!);

        // Every passkey meets the login form's password rule, not only most of them.
        for (var i = 0; i < 20; i++)
            Assert.Equal(HttpStatusCode.OK, (await _accounts.LogInAsync("nurse@clinic.test", await IssuePasskeyAsync(admin, memberId))).StatusCode);
    }

    /// <summary>
    /// Each call asks the admin endpoint for a new passkey for the member, with a fixed reason, and
    /// returns the passkey field.
    /// </summary>
    private async Task<string> IssuePasskeyAsync(string admin, string memberId) =>
        (string)(await Accounts.DataAsync(await _accounts.PostAsync($"/api/admin/mfa-reset/users/{memberId}/passkey", new { reason = "Lost phone" }, admin)))["passkey"]!;

    [Fact]
    public async Task Expired_codes_and_codes_before_setup_are_refused()
    {
        var access = (string)(await _accounts.SignUpAsync("joan@clinic.test"))["accessToken"]!;
        var secret = (string)(await Accounts.DataAsync(await _accounts.PostAsync("/api/mfa/setup/start-totp", new { }, access)))["secret"]!;
        // This code is ten 30-second steps old.
        var expired = Code(secret, DateTime.UtcNow.AddMinutes(-5));

        // An outdated code is refused while linking the authenticator.
        Assert.Equal(HttpStatusCode.BadRequest, (await _accounts.PostAsync("/api/mfa/setup/verify-totp", new { secret, code = expired }, access)).StatusCode);
        // A current code is still refused at the login check, because no authenticator has been
        // linked yet.
        Assert.Equal(HttpStatusCode.BadRequest, (await _accounts.PostAsync("/api/mfa/verify/totp", new { code = Code(secret) }, access)).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/mfa/setup/verify-totp", new { secret, code = Code(secret) }, access)).StatusCode);
        // Once the authenticator is linked, the five-minute-old code is still refused at the login
        // check.
        Assert.Equal(HttpStatusCode.BadRequest, (await _accounts.PostAsync("/api/mfa/verify/totp", new { code = expired }, access)).StatusCode);
    }
}
