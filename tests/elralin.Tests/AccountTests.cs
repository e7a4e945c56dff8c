/*
 * Integration tests for the account endpoints, driven over HTTP against the in-process app through
 * the Accounts helper. They check status codes and the codes that arrive in mailed HTML. xUnit
 * builds a new instance of the class for each test, so every test gets a fresh ProgramFactory, and
 * Dispose releases it. Steps that are hard to reach over HTTP, such as deactivating a user, go
 * straight to DatabaseContext in a scope of their own.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Enums;
using elralin.Shared.Enums.User;

namespace elralin.Tests;

public class AccountTests : IDisposable
{
    private readonly ProgramFactory _factory = new();
    private readonly Accounts _accounts;

    public AccountTests() => _accounts = new Accounts(_factory);

    public void Dispose() => _factory.Dispose();

    [Fact]
    public async Task Register_mails_a_code_that_verifies_the_account_once()
    {
        // Registering answers 200. The code is then read from the "Account Verification" mail,
        // from the text after "Verification code: ".
        Assert.Equal(HttpStatusCode.OK, (await _accounts.RegisterAsync("ada@clinic.test")).StatusCode);
        var code = Accounts.Code(await _accounts.MailAsync("ada@clinic.test", "Account Verification"), "Verification code");

        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/verify-account", new { token = code })).StatusCode);
        // The same code sent a second time gets 401, which shows a verification code can be used
        // only once.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _accounts.PostAsync("/api/auth/verify-account", new { token = code })).StatusCode);
        // MailAsync throws when no mail arrives within about five seconds, so this line asserts
        // that the welcome mail was sent.
        await _accounts.MailAsync("ada@clinic.test", "Welcome On Board");
    }

    [Fact]
    public async Task A_verified_user_logs_in_and_refreshes_the_token_once()
    {
        // SignUpAsync returns the login's "data" object, which holds both tokens.
        var login = await _accounts.SignUpAsync("grace@clinic.test");
        var access = (string)login["accessToken"]!;
        var refresh = (string)login["refreshToken"]!;

        // A refresh sends the refresh token in the body and the access token as the bearer. The
        // answer must carry a new refresh token, and sending the old one again is refused, so
        // refresh tokens rotate.
        var refreshed = await Accounts.DataAsync(await _accounts.PostAsync("/api/auth/refresh-token", new { token = refresh }, access));
        Assert.NotEqual(refresh, (string)refreshed["refreshToken"]!);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _accounts.PostAsync("/api/auth/refresh-token", new { token = refresh }, access)).StatusCode);
    }

    [Fact]
    public async Task Log_out_revokes_the_session_so_its_refresh_token_is_refused()
    {
        var login = await _accounts.SignUpAsync("ida@clinic.test");
        var access = (string)login["accessToken"]!;

        // Logout needs only the bearer header, so an empty JSON body is enough.
        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/logout", new { }, access)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _accounts.PostAsync("/api/auth/refresh-token", new { token = (string)login["refreshToken"]! }, access)).StatusCode);
    }

    [Fact]
    public async Task Swagger_lists_the_controllers_that_are_in()
    {
        // The document name "v1" follows the versioned explorer's 'v'VVV group format. Contains is
        // case-sensitive, so the path casing checked here matters.
        var document = await _accounts.Client.GetStringAsync("/swagger/v1/swagger.json");

        Assert.Contains("/api/Auth/authenticate", document);
        Assert.Contains("/api/public/certificates/verify/{certificateId}", document);
    }

    [Fact]
    public async Task A_forgotten_password_is_reset_with_the_mailed_code()
    {
        await _accounts.SignUpAsync("joan@clinic.test");

        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/forgot-password", new { email = "joan@clinic.test" })).StatusCode);
        var code = Accounts.Code(await _accounts.MailAsync("joan@clinic.test", "Password Reset Request"), "Reset code");
        // A weak password gets 400. The same code still works on the next line, so a rejected
        // reset does not use up the code.
        Assert.Equal(HttpStatusCode.BadRequest, (await _accounts.PostAsync("/api/auth/reset-password", new { token = code, newPassword = "abcde", confirmPassword = "abcde" })).StatusCode);
        var reset = await _accounts.PostAsync("/api/auth/reset-password", new { token = code, newPassword = "N3w!Secret", confirmPassword = "N3w!Secret" });

        Assert.Equal(HttpStatusCode.OK, reset.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _accounts.LogInAsync("joan@clinic.test", "N3w!Secret")).StatusCode);
        // After the reset the default password no longer logs in.
        Assert.NotEqual(HttpStatusCode.OK, (await _accounts.LogInAsync("joan@clinic.test")).StatusCode);
    }

    [Fact]
    public async Task A_deactivated_account_stays_inactive_after_a_new_verification_link_or_a_password_reset()
    {
        await _accounts.SignUpAsync("rose@clinic.test");
        Guid userId;
        // The user is deactivated directly in the database, and its id is kept to look up its
        // token later.
        using (var scope = _factory.Services.CreateScope())
        {
            // Deactivated, as the organisation's admin does with the user's status switch.
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var user = await context.Users.SingleAsync(u => u.Email.Address == "rose@clinic.test");
            (user.Status, userId) = (UserStatus.InActive, user.Id);
            await context.SaveChangesAsync();
        }

        // Asking for a new verification mail still answers 200 for an inactive user.
        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/resend-account-verification-email", new { email = "rose@clinic.test" })).StatusCode);
        string link;
        // SingleAsync requires exactly one unrevoked account token for the user, so a new link
        // must leave no other unrevoked account token behind.
        using (var scope = _factory.Services.CreateScope())
            link = await scope.ServiceProvider.GetRequiredService<DatabaseContext>().Tokens
                .Where(t => t.UserId == userId && t.TokenType == TokenTypeEnum.Account && t.RevokedAt == null).Select(t => t.Access).SingleAsync();
        // Verifying a deactivated account answers 403 rather than reactivating it.
        Assert.Equal(HttpStatusCode.Forbidden, (await _accounts.PostAsync("/api/auth/verify-account", new { token = link })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/forgot-password", new { email = "rose@clinic.test" })).StatusCode);
        var code = Accounts.Code(await _accounts.MailAsync("rose@clinic.test", "Password Reset Request"), "Reset code");
        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/reset-password", new { token = code, newPassword = "N3w!Secret", confirmPassword = "N3w!Secret" })).StatusCode);
        // A successful reset still leaves the account deactivated, so login answers 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await _accounts.LogInAsync("rose@clinic.test", "N3w!Secret")).StatusCode);

        // An account never verified is still activated by a password reset.
        (await _accounts.RegisterAsync("lily@clinic.test")).EnsureSuccessStatusCode();
        // In contrast, a user who registered but never verified logs in after a reset.
        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/forgot-password", new { email = "lily@clinic.test" })).StatusCode);
        code = Accounts.Code(await _accounts.MailAsync("lily@clinic.test", "Password Reset Request"), "Reset code");
        Assert.Equal(HttpStatusCode.OK, (await _accounts.PostAsync("/api/auth/reset-password", new { token = code, newPassword = "N3w!Secret", confirmPassword = "N3w!Secret" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _accounts.LogInAsync("lily@clinic.test", "N3w!Secret")).StatusCode);
    }

    [Fact]
    public async Task Logins_are_refused_and_the_account_locked_after_the_maximum_failed_attempts()
    {
        await _accounts.SignUpAsync("mary@clinic.test");

        // Five wrong passwords in a row, each refused.
        for (var attempt = 0; attempt < 5; attempt++)
            Assert.NotEqual(HttpStatusCode.OK, (await _accounts.LogInAsync("mary@clinic.test", "Wr0ng!Pass")).StatusCode);

        // Once locked, even the correct password is refused, and an "Account Locked" mail must
        // follow.
        Assert.NotEqual(HttpStatusCode.OK, (await _accounts.LogInAsync("mary@clinic.test")).StatusCode);
        await _accounts.MailAsync("mary@clinic.test", "Account Locked");
    }
}
