/*
 * Covers the account lifecycle: sign-in, refresh-token rotation, self-registration, account
 * verification, password reset and logout. Each public method validates its request first and
 * loads users and tokens through the EF Core DatabaseContext or the user repository. It then
 * changes those entities, saves them through the unit of work or SaveChangesAsync, writes a
 * security audit entry for several outcomes, and wraps the outcome in an ApiResult. Sign-in and
 * refresh build the same token shape: claims from the user and the effective settings, an access
 * token, a refresh token, and a Login-type Token row added to the user. Verification and reset
 * links are stored as typed token rows and looked up by their raw text, and registration seeds a
 * new account's roles, permissions, organization and roadmap inside one database transaction.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Shared.Extensions;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.AuthRequests.AccountVerification;
using elralin.Application.Requests.AuthRequests.LoginValidator;
using elralin.Application.Requests.AuthRequests.RefreshTokenValidator;
using elralin.Application.Requests.AuthRequests.RegisterValidator;
using elralin.Application.Responses;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.UserAggregate.Events.LoginEvents;
using elralin.Domain.Entities.UserAggregate.Events.RegisterAccountEvents;
using elralin.Domain.Entities.UserAggregate.Events.ResetPasswordEvents;
using elralin.Domain.Repositories;
using elralin.Domain.ValueObjects;

using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.AppSettings;
using elralin.Shared.Constants;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Enums.User;
using elralin.Shared.Result;
using System.IdentityModel.Tokens.Jwt;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace elralin.Application.Services
{
    /// <summary>
    /// Application service for authentication. Every public method catches its own exceptions and
    /// returns an ApiResult instead of throwing, so callers only branch on the result's status.
    /// </summary>
    public class AuthenticationService : IAuthenticationService, IAppService
    {
        /// <summary>
        /// Current-time source for lock, token-expiry and passkey-expiry checks. Some writes in
        /// this class use DateTime.UtcNow instead, so both clocks appear in stored timestamps.
        /// </summary>
        private readonly IDateTimeService dateTimeService;
        /// <summary>
        /// Hashes values and compares a plain value against a stored hash. It is used both for
        /// passwords and for the MFA reset passkey.
        /// </summary>
        private readonly IHashService hashService;
        /// <summary>
        /// Issues the access token, with its creation and expiry times, and the refresh token from
        /// a prepared claim set.
        /// </summary>
        private readonly ITokenClaimsService tokenClaimsService;
        /// <summary>
        /// Paired with uow.CommitAsync in the login, refresh and forgot-password paths. The other
        /// paths save straight through the DatabaseContext.
        /// </summary>
        private readonly IUserRepository repository;
        private readonly IUnitOfWork uow;
        /// <summary>
        /// EF Core context used for queries with Include, for the registration transaction and for
        /// direct saves.
        /// </summary>
        private readonly DatabaseContext _applicationDbContext;
        private readonly IFileStorageService _fileStorage;
        private readonly IPathService pathService;
        /// <summary>
        /// Uploads the organization logo during registration.
        /// </summary>
        private readonly IMediaAttachmentUploadService media;
        /// <summary>
        /// Options value unwrapped once in the constructor. Its MaximumAttempts and SecondsBlocked
        /// drive the failed-login lockout.
        /// </summary>
        private readonly AuthOptions _authOptions;
        /// <summary>
        /// Builds the claim set from a user and settings, and creates the account-verification and
        /// password-reset tokens.
        /// </summary>
        private readonly IJWTService tokenGenerator;
        private readonly IConfiguration _configuration;
        private readonly ILogger<AuthenticationService> _logger;
        /// <summary>
        /// Writes audit entries for login success and failure, passkey use, logout and both
        /// password-reset steps.
        /// </summary>
        private readonly ISecurityAuditLogService _securityAuditLogService;
        /// <summary>
        /// Called with the user id once logout has revoked and saved the user's tokens.
        /// </summary>
        private readonly IHubSessionNotifier _hubSessionNotifier;

        /// <summary>
        /// All dependencies come from injection. Only authOptions is unwrapped here, by reading its
        /// Value into _authOptions.
        /// </summary>
        public AuthenticationService(
            IOptions<AuthOptions> authOptions,
            IDateTimeService dateTimeService,
            IHashService hashService,
            ITokenClaimsService tokenClaimsService,
            IUserRepository repository,
            IUnitOfWork uow,
            DatabaseContext context,
            IFileStorageService fileStorage,
            IPathService pathService,
            IMediaAttachmentUploadService media,
            IJWTService tokenGenerator,
            IConfiguration configuration,
            ILogger<AuthenticationService> logger,
            ISecurityAuditLogService securityAuditLogService,
            IHubSessionNotifier hubSessionNotifier)
        {
            this.dateTimeService = dateTimeService;
            this.hashService = hashService;
            this.tokenClaimsService = tokenClaimsService;
            this.repository = repository;
            this.uow = uow;
            this._applicationDbContext = context;
            this.pathService = pathService;
            this.media = media;
            this.tokenGenerator = tokenGenerator;
            this._configuration = configuration;
            this._authOptions = authOptions.Value;
            this._fileStorage = fileStorage;
            _logger = logger;
            _securityAuditLogService = securityAuditLogService;
            _hubSessionNotifier = hubSessionNotifier;
        }

        /// <summary>
        /// Signs in with email and password, or with an admin-issued MFA reset passkey in place of
        /// the password, and returns a new access/refresh pair. Checks run in order: validation,
        /// user existence, lock, active status, then credential. A failed credential counts toward
        /// lockout; a success clears the lock state, stamps last access and stores a Login token.
        /// </summary>
        public async Task<ApiResult<TokenResponse>> AuthenticateAsync(LogInRequest request)
        {
            try
            {
                // Validation must run before IsValid is read. An invalid request returns a
                // bad-request result with the validator's errors and touches no data.
                await request.ValidateAsync();
                if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // Tokens and Setting are loaded with the user. A success adds a token to this
                // collection, and a user without a parent takes its claims from this included
                // Setting.
                var user = await _applicationDbContext.Users
                    .Include(u => u.Tokens.OrderByDescending(t => t.ExpiresAt))
                    .Include(u => u.Setting)
                    .FirstOrDefaultAsync(u => u.Email.Address == request.Email);

                // A missing email gets a not-found reply naming the address, which differs from
                // the reply given for a wrong password.
                if (user == null)
                    return ApiResult.ResponseNotFound($"We could not find an account associated with the email address '{request.Email}'");

                // Lock is checked before the credential. A locked account is refused even with the
                // right password, and a wrong password on a locked account does not reach
                // IncrementFailures.
                if (user.IsBlocked(dateTimeService))
                    return ApiResult.ResponseForbidden("Your account is currently locked. Please contact our support team for assistance.");

                // VerifyAccountAsync and ResetPasswordAsync are the methods in this class that set
                // a user's Status to Active.
                if (!user.IsActive())
                    return ApiResult.ResponseForbidden("Your account is currently inactive. Please check your email to verify your account.");

                // The passkey is tried before the password. On a match, TryConsumeMfaResetPasskey
                // has already cleared the passkey and reset the MFA fields on the tracked user,
                // and the success-path commit below saves those changes.
                var passkeyMatched = TryConsumeMfaResetPasskey(user, request.Password);

                // The password hash is compared only when the passkey did not match, so either
                // credential is enough to pass.
                if (!passkeyMatched && !hashService.Compare(request.Password, user.HashedPassword))
                {
                    // SecondsBlocked becomes the lock duration handed to IncrementFailures
                    // together with MaximumAttempts. For example, SecondsBlocked 300 gives a
                    // TimeSpan of five minutes.
                    var seconds = TimeSpan.FromSeconds(_authOptions.SecondsBlocked);
                    user.IncrementFailures(dateTimeService, _authOptions.MaximumAttempts, seconds);

                    // Users who were already blocked returned earlier. This check is therefore
                    // true when the failure just recorded locked the account, and AccountLocked is
                    // attached then.
                    if (user.IsBlocked(dateTimeService))
                        user.AddDomainEvent(new AccountLocked(user));

                    // The failure count is committed before replying so it carries over to the
                    // next attempt.
                    repository.Update(user);
                    await uow.CommitAsync();

                    // The failure is audited after the commit. The fourth argument is the parent
                    // account's id when one exists and the user's own id otherwise; the success
                    // entry below passes user.Id in the third position instead.
                    await _securityAuditLogService.LogAsync(
                        SecurityAuditEventType.LoginFailed,
                        "Login attempt failed due to invalid credentials",
                        null,
                        null,
                        user.ParentId ?? user.Id,
                        null);

                    // A wrong password for a known email gets this generic wording. Only the
                    // unknown-email case above has its own message.
                    return ApiResult.ResponseUnauthorized("The email or password you entered is incorrect. Please try again.");
                }

                // Passkey logins get this extra audit entry in addition to the LoginSuccess entry
                // written after the commit.
                if (passkeyMatched)
                {
                    await _securityAuditLogService.LogAsync(
                        SecurityAuditEventType.MfaResetPasskeyUsed,
                        "User signed in with admin-issued MFA reset passkey",
                        user.Id,
                        user.Id,
                        null,
                        null);
                }

                // A user with a ParentId takes claims from the parent account's Settings row, so
                // child accounts share the parent's settings. Top-level users use their own
                // included Setting. The parent lookup can return null, and that null is passed on
                // unchanged.
                Setting? settings;
                if (user.ParentId != null)
                    settings = await _applicationDbContext.Settings.Where(q => q.UserId == user.ParentId).FirstOrDefaultAsync();
                else
                    settings = user.Setting;

                // Claims are built from the user and the effective settings chosen above, and the
                // token pair is then issued from those claims.
                var claims = tokenGenerator.GenerateClaims(user, settings);
                var (accessToken, accessTokenCreatedAt, accessTokenExpiresAt) = tokenClaimsService.GenerateAccessToken(claims, 21600);
                var refreshToken = tokenClaimsService.GenerateRefreshToken();

                // Each login adds a new Login-type row holding both the access and refresh values.
                // This method revokes none of the earlier rows; LogoutAsync revokes all of them.
                user.AddToken(new Token(accessToken, refreshToken, accessTokenCreatedAt, accessTokenExpiresAt, TokenTypeEnum.Login));
                // The lock state is cleared only after the credential check passed, on both the
                // password and the passkey path.
                user.ResetLockStatus();
                user.SetLastAccess(dateTimeService.Now);

                repository.Update(user);
                // One commit saves the new token, the cleared lock state, the last-access time and
                // any passkey-consumption changes together.
                await uow.CommitAsync();

                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.LoginSuccess,
                    "Successful login",
                    user.Id,
                    null,
                    null,
                    null);

                // The refresh token returned here is the value RefreshTokenAsync later matches
                // against the Refresh column.
                return ApiResult<TokenResponse>.ResponseSuccess(new TokenResponse(
                    accessToken,
                    accessTokenCreatedAt,
                    accessTokenExpiresAt,
                    refreshToken));
            }
            catch (Exception ex)
            {
                // Logs the full exception, then returns the inner exception's message when there
                // is one and the outer message otherwise, as the server-error text.
                _logger.LogError(ex, "Error in AuthenticationService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex?.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Exchanges a refresh token for a new access/refresh pair and revokes the presented row.
        /// The user is found through any token whose Refresh value equals the request token, so no
        /// access token is needed.
        /// </summary>
        public async Task<ApiResult<TokenResponse>> RefreshTokenAsync(RefreshTokenRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // The filtered Include loads only the token matching the presented refresh value.
                // user.Tokens below therefore holds that row rather than the user's whole token
                // history.
                var user = await _applicationDbContext.Users
                    .Include(u => u.Tokens.Where(t => t.Refresh == request.Token))
                    .Include(u => u.Setting)
                    .FirstOrDefaultAsync(u => u.Tokens.Any(t => t.Refresh == request.Token));


                // An unknown refresh token and one that fails IsValid get the same unauthorized
                // message.
                if (user is null)
                    return ApiResult.ResponseUnauthorized("The provided refresh token is either invalid or expired.");

                // Validity is judged by the token's own IsValid check against the service clock.
                var token = user.Tokens.FirstOrDefault(t => t.Refresh == request.Token);
                if (token?.IsValid(dateTimeService) == false)
                    return ApiResult.ResponseUnauthorized("The provided refresh token is either invalid or expired.");


                // Settings are chosen with the same rule as in sign-in: the parent's Settings row
                // for child accounts, and the user's own Setting otherwise.
                Setting? settings = null;

                if (user.ParentId != null)
                    settings = await _applicationDbContext.Settings.Where(q => q.UserId == user.ParentId).FirstOrDefaultAsync();
                else
                    settings = user.Setting;

                // Claims are rebuilt from the current user and settings data, so changes made
                // since the last token show up in the new access token.
                var claims = tokenGenerator.GenerateClaims(user, settings);
                var (regeneratedAccessToken, accessTokenCreatedAt, accessTokenExpiresAt) = tokenClaimsService.GenerateAccessToken(claims, 21600);

                // The old row is revoked at the new token's creation time before the replacement
                // is added, so the revocation and the new row share one timestamp.
                token!.Revoke(accessTokenCreatedAt);
                var regeneratedRefreshToken = tokenClaimsService.GenerateRefreshToken();
                user.AddToken(new Token(regeneratedAccessToken, regeneratedRefreshToken, accessTokenCreatedAt, accessTokenExpiresAt, TokenTypeEnum.Login));

                // The revocation and the new token are committed together in one unit-of-work
                // commit.
                repository.Update(user);
                await uow.CommitAsync();

                // The reply has the same shape as the sign-in reply, carrying the new refresh
                // token for the next exchange.
                return ApiResult<TokenResponse>.ResponseSuccess(
                    new TokenResponse(
                        regeneratedAccessToken,
                        accessTokenCreatedAt,
                        accessTokenExpiresAt,
                        regeneratedRefreshToken));
            }
            catch (Exception ex)
            {
                 _logger.LogError(ex, "Error in AuthenticationService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex?.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Creates a user with a verification token and seeds everything the new account owns:
        /// three compliance officer roles, an admin role mapped to both admin and user permissions,
        /// one organization and the roadmap steps. The result carries a success message rather than
        /// a token pair; signing in is a separate step.
        /// </summary>
        public async Task<ApiResult<TokenResponse>> RegisterAsync(CustomRegisterRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // Duplicate emails are rejected with a conflict result before any entity is built.
                var userInfo = await repository.GetByEmailAsync(new Email(request.Email));
                if (userInfo is not null) return ApiResult.ResponseConflict($"The email '{request.Email}' has already been taken.");

                // Only the hash of the password is put on the user. Both 2FA flags start true for
                // self-registered users.
                var newUser = new User
                {
                    FirstName = request.FirstName,
                    LastName = request.LastName,
                    Email = new Email(request.Email),
                    JobTitle = request.JobTitle,
                    HashedPassword = hashService.Hash(request.Password),
                    CountryCode = request.CountryCode,
                    PhoneNumber = request.PhoneNumber,
                    Is2FaEnabled = true,
                    IsAdmin2FaConfigured = true
                };

                // The verification token is generated from the still-unsaved user and attached to
                // it through the UserVerificationEmailSent event.
                var verificationToken = tokenGenerator.GenerateVerificationToken(newUser, TokenTypeEnum.Account);
                newUser.AddDomainEvent(new UserVerificationEmailSent(newUser, verificationToken));

                // Default display settings for the new account: a fixed timezone name, "MMM dd,
                // yyyy" for an abbreviated month, two-digit day and four-digit year, and "hh:mm
                // tt" for a 12-hour clock with an AM/PM marker.
                var settings = new Setting
                {
                    Timezone = "Asia/Karachi",
                    DateFormat = "MMM dd, yyyy",
                    TimeFormat = "hh:mm tt"
                };
                newUser.Setting = settings;

                // The database writes from here to the commit share one transaction. If any step
                // throws, the await using disposes the transaction uncommitted, and the first
                // SaveChangesAsync is rolled back along with the rest.
                await using var transaction = await _applicationDbContext.Database.BeginTransactionAsync();

                _applicationDbContext.Users.Add(newUser);
                // Save first to generate the User GUID.
                await _applicationDbContext.SaveChangesAsync();

                // Auto-assign default HIPAA compliance officer roles to help new users
                // In HIPAA (§164.530(a), §164.308(a)(1)), these roles represent the formal administrative structure.
                var defaultRoles = new List<ComplianceRole>
                {
                    new ComplianceRole
                    {
                        // Each role stores newUser.Id, which is why the first save had to run
                        // before this list. CreatedAt uses DateTime.UtcNow rather than the date
                        // service.
                        Name = "Compliance Officer",
                        Description = "Oversees the entire HIPAA program, policies, training, internal audits, corrective actions.",
                        UserId = newUser.Id,
                        CreatedAt = DateTime.UtcNow
                    },
                    new ComplianceRole
                    {
                        Name = "Privacy Officer",
                        Description = "Enforces HIPAA Privacy Rule requirements, PHI access, disclosures, and patient rights.",
                        UserId = newUser.Id,
                        CreatedAt = DateTime.UtcNow
                    },
                    new ComplianceRole
                    {
                        Name = "Security Officer",
                        Description = "Oversees administrative, physical, and technical safeguards protecting ePHI.",
                        UserId = newUser.Id,
                        CreatedAt = DateTime.UtcNow
                    }
                };

                // The three roles are only tracked here and are written by the final
                // SaveChangesAsync.
                await _applicationDbContext.ComplianceRoles.AddRangeAsync(defaultRoles);

                // The admin role is never added to a DbSet directly. EF Core inserts it through
                // the RolePermission and UserRole entities that reference it, as one tracked
                // instance.
                var adminRole = new Role
                {
                    Name = "admin",
                    UserId = newUser.Id,
                };

                // Permissions are assigned to the Admin role and users get access through UserRole.
                string[] adminPermissionNames =
                {
                    "admin-dashboard.view",
                    "admin-dashboard.visibility.all",
                    "admin-dashboard.visibility.team",
                    "admin-dashboard.visibility.self",
                    "training-management.company.view",
                    "training-management.company.create",
                    "training-management.company.update",
                    "training-management.company.delete",
                    "training-management.company.visibility.all",
                    "training-management.company.visibility.team",
                    "training-management.company.visibility.self",
                    "training-management.policies.view",
                    "training-management.policies.create",
                    "training-management.policies.update",
                    "training-management.policies.delete",
                    "training-management.policies.visibility.all",
                    "training-management.policies.visibility.team",
                    "training-management.policies.visibility.self",
                    "training-management.procedures.view",
                    "training-management.procedures.create",
                    "training-management.procedures.update",
                    "training-management.procedures.delete",
                    "training-management.procedures.visibility.all",
                    "training-management.procedures.visibility.team",
                    "training-management.procedures.visibility.self",
                    "training-management.courses.general.view",
                    "training-management.courses.general.create",
                    "training-management.courses.general.update",
                    "training-management.courses.general.delete",
                    "training-management.courses.general.visibility.all",
                    "training-management.courses.general.visibility.team",
                    "training-management.courses.general.visibility.self",
                    "training-management.courses.compliance.view",
                    "training-management.courses.compliance.create",
                    "training-management.courses.compliance.update",
                    "training-management.courses.compliance.delete",
                    "training-management.courses.compliance.visibility.all",
                    "training-management.courses.compliance.visibility.team",
                    "training-management.courses.compliance.visibility.self",
                    "learning-paths.view",
                    "learning-paths.create",
                    "learning-paths.update",
                    "learning-paths.delete",
                    "learning-paths.visibility.all",
                    "learning-paths.visibility.team",
                    "learning-paths.visibility.self",
                    "knowledge-assessments.view",
                    "knowledge-assessments.create",
                    "knowledge-assessments.update",
                    "knowledge-assessments.delete",
                    "knowledge-assessments.visibility.all",
                    "knowledge-assessments.visibility.team",
                    "knowledge-assessments.visibility.self",
                    "certificates.view",
                    "certificates.create",
                    "certificates.update",
                    "certificates.delete",
                    "retake-requests.view",
                    "retake-requests.update",
                    "analytics-and-reports.view",
                    "configurations.category.view",
                    "configurations.category.create",
                    "configurations.category.update",
                    "configurations.category.delete",
                    "configurations.automation.view",
                    "organization.organizationprofile.view",
                    "organization.organizationprofile.update",
                    "organization.locations.view",
                    "organization.locations.create",
                    "organization.locations.update",
                    "organization.locations.delete",
                    "organization.departments.view",
                    "organization.departments.create",
                    "organization.departments.update",
                    "organization.departments.delete",
                    "organization.organization-chart.view",
                    "organization.organization-chart.update",
                    "people.role-and-permissions.view",
                    "people.role-and-permissions.create",
                    "people.role-and-permissions.update",
                    "people.role-and-permissions.delete",
                    "people.users.view",
                    "people.users.create",
                    "people.users.update",
                    "people.users.delete",
                    "people.teams.view",
                    "people.teams.create",
                    "people.teams.update",
                    "people.teams.delete",
                    "Settings.DateAndTime.View",
                    "Settings.DateAndTime.Update",
                    "Settings.Watermark.View",
                    "Settings.Watermark.Update",
                    "Settings.Security.View",
                    "Settings.Security.Update",
                    // Settings > Subscription And Billing pages
                    "SubscriptionAndBilling.ViewCurrentPlan.View",
                    "SubscriptionAndBilling.PaymentMethod.View",
                    "SubscriptionAndBilling.PaymentMethod.Update",
                    "SubscriptionAndBilling.UpgradeorDowngrade.View",
                    "SubscriptionAndBilling.UpgradeorDowngrade.Update",
                    "SubscriptionAndBilling.CancelorRenewSubscription.View",
                    "SubscriptionAndBilling.CancelorRenewSubscription.Update",
                    "security-audit-logs.view",
                    "HelpAndSupport.ResourceLibrary.view",
                    "HelpAndSupport.ContactSupport.view",
                    "HelpAndSupport.FeedbackAndFeature.view",
                    "ComplianceProgram.admin-dashboard.view",
                    "ComplianceProgram.admin-dashboard.visibility.all",
                    "ComplianceProgram.admin-dashboard.visibility.team",
                    "ComplianceProgram.admin-dashboard.visibility.self",
                    "ComplianceProgram.HIPACompliance.ComplianceRoadMap.View",
                    "ComplianceProgram.HIPACompliance.ComplianceRoadMap.Update",
                    "ComplianceProgram.HIPACompliance.ComplianceOfficers.View",
                    "ComplianceProgram.HIPACompliance.ComplianceOfficers.Update",
                    "ComplianceProgram.HIPACompliance.Assessments.View",
                    "ComplianceProgram.HIPACompliance.Assessments.Create",
                    "ComplianceProgram.HIPACompliance.Assessments.Update",
                    "ComplianceProgram.HIPACompliance.Assessments.Delete",
                    "ComplianceProgram.HIPACompliance.Remediation.View",
                    "ComplianceProgram.HIPACompliance.Remediation.Create",
                    "ComplianceProgram.HIPACompliance.Remediation.Update",
                    "ComplianceProgram.HIPACompliance.Remediation.Delete",
                    "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.View",
                    "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Create",
                    "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Update",
                    "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Delete",
                    "ComplianceProgram.HIPACompliance.AssetManagement.View",
                    "ComplianceProgram.HIPACompliance.AssetManagement.Create",
                    "ComplianceProgram.HIPACompliance.AssetManagement.Update",
                    "ComplianceProgram.HIPACompliance.AssetManagement.Delete",
                    "ComplianceProgram.HIPACompliance.ServiceProviderManagement.View",
                    "ComplianceProgram.HIPACompliance.ServiceProviderManagement.Create",
                    "ComplianceProgram.HIPACompliance.ServiceProviderManagement.Update",
                    "ComplianceProgram.HIPACompliance.ServiceProviderManagement.Delete",
                    "ComplianceProgram.HIPACompliance.IncidentManagement.View",
                    "ComplianceProgram.HIPACompliance.IncidentManagement.Create",
                    "ComplianceProgram.HIPACompliance.IncidentManagement.Update",
                    "ComplianceProgram.HIPACompliance.IncidentManagement.Delete",
                    "ComplianceProgram.AnalyticsAndReports.View",
                    "ComplianceProgram.AnalyticsAndReports.Create",
                    "ComplianceProgram.AnalyticsAndReports.Update",
                    "ComplianceProgram.AnalyticsAndReports.Delete",
                    "ComplianceProgram.AnalyticsAndReports.visibility.all",
                    "ComplianceProgram.AnalyticsAndReports.visibility.team",
                    "ComplianceProgram.AnalyticsAndReports.visibility.self",
                    "ComplianceProgram.BadgeOfCompliance.View"
                };

                // Permission names for the learner-facing pages. Both lists are owned by the new
                // user and both are mapped to the admin role below, so the registering user holds
                // every permission in either list.
                string[] userPermissionNames =
                {
                    "my-user-dashboard.view",
                    "my-training.company.view",
                    "my-training.company.download",
                    "my-training.policies.view",
                    "my-training.policies.download",
                    "my-training.procedures.view",
                    "my-training.procedures.download",
                    "my-training.generalcourses.view",
                    "my-training.generalcourses.download",
                    "my-training.compliancecourses.view",
                    "my-training.compliancecourses.download",
                    "my-user-learning-paths.view",
                    "my-user-knowledge-assessments.view",
                    "my-certificates.view",
                    "my-certificates.download",
                    "my-requested-retake.view",
                    "my-hipaa-policies-and-procedures.view",
                    "my-report-incident.view",
                    "my-reports-and-analytics.view"
                };

                // Each admin name becomes a Permission row whose Index is looked up under the same
                // name in AdminPermissionNames. Each string here is therefore paired with its
                // entry there.
                var adminPermissionEntities = adminPermissionNames
                    .Select(name => new Permission
                    {
                        Name = name,
                        Index = AdminPermissionNames.GetIndexByPermissionName(name),
                        UserId = newUser.Id,
                        Type = PermissionType.Admin
                    })
                    .ToList();

                // Same projection for the user names, using UserPermissionNames for the index and
                // PermissionType.User for the type.
                var userPermissionEntities = userPermissionNames
                    .Select(name => new Permission
                    {
                        Name = name,
                        Index = UserPermissionNames.GetIndexByPermissionName(name),
                        UserId = newUser.Id,
                        Type = PermissionType.User
                    })
                    .ToList();

                // Admin entities come first, followed by user entities. This combined list feeds
                // both the Permissions insert and the role mapping.
                var permissionList = adminPermissionEntities
                    .Concat(userPermissionEntities)
                    .ToList();

                // The permissions and their RolePermission links are added in the same change set.
                // The links reference the entities rather than ids, so EF Core fills in the keys
                // on save.
                _applicationDbContext.Permissions.AddRange(permissionList);

                // Assign role-permission mapping
                _applicationDbContext.RolePermissions.AddRange(
                    permissionList.Select(p => new RolePermission
                    {
                        Role = adminRole,
                        Permission = p,
                    })
                );

                // Assign user role mapping
                _applicationDbContext.UserRoles.Add(new UserRole
                {
                    UserId = newUser.Id,
                    Role = adminRole,
                });



                _ = _configuration["FilePaths:UserCertificates"];
                _ = Path.Combine(pathService.GetWwwRootPath(), "AdminCertificates");

                // A non-blank organization name creates an organization from the request's fields,
                // with the optional text fields passed through NullIfWhiteSpace and Industry
                // copied as is. Otherwise a default organization named "My Organization" is
                // created, so each registration adds exactly one organization.
                if (!string.IsNullOrWhiteSpace(request.OrganizationName))
                {
                    // NumberOfExpectedUsers takes OrganizationNumberOfUsers unless it is null, and
                    // falls back to OrganizationNumberOfExpectedUsers. For example, null and "50"
                    // passes "50" to NullIfWhiteSpace. An empty string and "50" passes the empty
                    // string, because ?? only skips null.
                    var organization = new Domain.Entities.OrganizationAggregate.Organization
                    {
                        Name = request.OrganizationName,
                        UserId = newUser.Id,
                        NumberOfEmployees = request.OrganizationNumberOfEmployees.NullIfWhiteSpace(),
                        NumberOfExpectedUsers = (request.OrganizationNumberOfUsers ?? request.OrganizationNumberOfExpectedUsers).NullIfWhiteSpace(),
                        PhoneNumber = request.OrganizationPhoneNumber.NullIfWhiteSpace(),
                        CountryCode = request.OrganizationCountryCode.NullIfWhiteSpace(),
                        Address = request.OrganizationAddress.NullIfWhiteSpace(),
                        City = request.OrganizationCity.NullIfWhiteSpace(),
                        State = request.OrganizationState.NullIfWhiteSpace(),
                        ZipCode = request.OrganizationZipCode.NullIfWhiteSpace(),
                        Country = request.OrganizationCountry.NullIfWhiteSpace(),
                        Industry = request.OrganizationIndustry,
                        IndustryOtherText = request.OrganizationIndustryOtherText.NullIfWhiteSpace(),
                        Website = request.OrganizationWebsite.NullIfWhiteSpace()
                    };
                    // The organization is only tracked here and is written by the final
                    // SaveChangesAsync.
                    _applicationDbContext.Organizations.Add(organization);

                    // The logo upload happens before the final save, inside the transaction. It is
                    // keyed by organization.Id under the "OrganizationImages" name.
                    if (request.OrganizationLogo != null)
                    {
                        await media.UploadOrReplaceAsync<Domain.Entities.OrganizationAggregate.Organization>(
                            organization.Id,
                            "OrganizationImages",
                            request.OrganizationLogo);
                    }
                }
                else
                {
                    // The fallback organization sets only a name and the owner id.
                    var defaultOrg = new Domain.Entities.OrganizationAggregate.Organization
                    {
                        Name = "My Organization",
                        UserId = newUser.Id
                    };
                    _applicationDbContext.Organizations.Add(defaultOrg);
                }

                // Nine ordered roadmap steps, numbered 1 to 9. Each becomes one ComplianceRoadmap
                // row for the new user.
                var defaultRoadmaps = new List<(int Step, string Title, string Description)>
                {
                    (1, "Assign Compliance Officers", "Organizations designate their HIPAA Officers (Privacy Officer, Security Officer, and/or Compliance Officer) based on their size or program structure. These roles oversee all HIPAA compliance obligations."),
                    (2, "Complete HIPAA Risk Assessment", "Organization completes its HIPAA Risk Assessment, identifying risks, vulnerabilities, and gaps across administrative, physical, and technical safeguards."),
                    (3, "Review and Approve Risk Findings", "The organization reviews the assessment results, validates the identified findings, and approves the required remediation actions. This step remains separate and precedes remediation."),
                    (4, "Implement Remediation Plan", "Organization implements mitigation actions based on the approved findings. This includes administrative safeguards, physical safeguards, technical safeguards, and any operational HIPAA-required corrections."),
                    (5, "Deliver Workforce HIPAA Training", "Organization delivers ongoing HIPAA Privacy and Security training to both new and existing workforce members. This includes assessments and certificate issuance when configured."),
                    (6, "Deploy Required HIPAA Policies & Procedures (with Attestations)", "Organization adopts HIPAA-required Policies & Procedures using the shared Policies & Procedures engine. Workforce attestation is handled through the Training module."),
                    (7, "Maintain HIPAA-Compliant Asset Management", "Organization maintains an inventory of hardware and software assets that store, process, or transmit PHI. This includes classification, safeguards assessment, and ongoing risk-based updates."),
                    (8, "Execute and Maintain Business Associate Agreements", "Organization establishes and maintains BAAs with all service providers handling PHI. Includes executed BAAs, renewals, inventory of providers, and review cycles."),
                    (9, "Deploy Incident Response & Breach Reporting Processes", "Organization configures and maintains internal HIPAA incident and breach reporting processes. Includes detection, documentation, response, and escalation workflow setup.")
                };

                // Every roadmap row starts as NotStarted, with CreatedAt taken from
                // DateTime.UtcNow.
                await _applicationDbContext.ComplianceRoadmaps.AddRangeAsync(defaultRoadmaps.Select(s => new ComplianceRoadmap
                {
                    UserId = newUser.Id,
                    StepNumber = s.Step,
                    Title = s.Title,
                    Description = s.Description,
                    Status = ComplianceStepStatusEnum.NotStarted,
                    CreatedAt = DateTime.UtcNow
                }));

                // The final save writes the roles, permissions, role links, user role,
                // organization and roadmap rows. The transaction is committed only after that save
                // succeeds, which also makes the user from the first save permanent.
                await _applicationDbContext.SaveChangesAsync();
                await transaction.CommitAsync();

                return ApiResult.ResponseSuccess("You have successfully registered. Please verify your account — a confirmation email has been sent to your registered email address.");
            }
            catch (Exception ex)
            {
                // Same logging and error-text rule as in sign-in. An exception before the commit
                // leaves the transaction uncommitted.
                _logger.LogError(ex, "Error in AuthenticationService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex?.InnerException?.Message ?? ex.Message);
            }
        }


        /// <summary>
        /// Issues a fresh account-verification token for a user who is not Active and attaches it
        /// through UserVerificationEmailSent. Only an Active status is turned away; every other
        /// status, including InActive, Suspended and Locked, gets a new token.
        /// </summary>
        public async Task<ApiResult> ResendAccountVerificationEmailAsync(ResendAccountVerificationEmailRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // The user is loaded on the tracked context, so the later SaveChangesAsync picks
                // up the changes without calling Update.
                var user = await _applicationDbContext.Users
                    .Where(u => u.Email.Address == request.Email)
                    .FirstOrDefaultAsync();

                if (user is null)
                    return ApiResult.ResponseNotFound($"No account found with the email '{request.Email}'. Please verify your email or sign up for a new account.");

                // An Active user gets a conflict result, and no token is generated.
                if (user.Status == UserStatus.Active)
                    return ApiResult.ResponseConflict("Your account has already been verified.");

                var verificationToken = tokenGenerator.GenerateVerificationToken(user, TokenTypeEnum.Account);
                user.AddDomainEvent(new UserVerificationEmailSent(user, verificationToken));
                // UpdatedAt is stamped with DateTime.UtcNow, so the user row is modified and saved
                // along with the event.
                user.UpdatedAt = DateTime.UtcNow;

                await _applicationDbContext.SaveChangesAsync();

                return ApiResult.ResponseSuccess($"A verification email has been sent to '{request.Email}'. Please check your inbox and follow the instructions to complete the verification process.");
            }
            catch (Exception ex)
            {
                // This catch does not log, unlike the sign-in, refresh, registration and logout
                // handlers; the exception text only reaches the caller.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Activates an account from its verification link. The raw token must equal the Access
        /// value of a valid Account-type row, and the user is then found by the email claim inside
        /// that token.
        /// </summary>
        public async Task<ApiResult> VerifyAccountAsync(AccountVerificationRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // Matching on both Access and TokenType stops a password-reset or login token from
                // being used as a verification link.
                var token = await _applicationDbContext.Tokens.FirstOrDefaultAsync(t => t.Access == request.Token && t.TokenType == TokenTypeEnum.Account);

                // A missing row and an invalid row get the same unauthorized reply.
                if (token is null)
                    return ApiResult.ResponseUnauthorized("The provided refresh token is either invalid or expired.");

                if (!token.IsValid(dateTimeService))
                    return ApiResult.ResponseUnauthorized("The provided refresh token is either invalid or expired.");

                // ReadJwtToken only parses the token; it checks neither signature nor lifetime.
                // Validity here rests on the stored row found and checked above. A token without
                // an email claim makes First throw, and the catch turns that into a server error.
                var tokenClaims = new JwtSecurityTokenHandler().ReadJwtToken(request.Token);
                var email = tokenClaims.Claims.First(c => c.Type == "email").Value;

                var userInfo = await repository.GetByEmailAsync(new Email(email));

                if (userInfo is null)
                    return ApiResult.ResponseNotFound("The email address you provided does not exist in our records. Please ensure you have entered a valid email address.");

                // Status rules, in order: Active gives a conflict, then InActive, Suspended or
                // Locked give forbidden. Any other status is activated below.
                if (userInfo.Status == UserStatus.Active)
                    return ApiResult.ResponseConflict("Your account has already been verified.");

                if (userInfo.Status is UserStatus.InActive or UserStatus.Suspended or UserStatus.Locked)
                    return ApiResult.ResponseForbidden("Your account has been deactivated. Please contact your administrator.");

                // Both events are attached after the status change, so the user already carries
                // Active when they are recorded.
                userInfo.Status = UserStatus.Active;
                userInfo.AddDomainEvent(new AccountVerified(userInfo));
                userInfo.AddDomainEvent(new UserRegistered(userInfo));

                // The token revocation and the user changes are stored by one SaveChangesAsync, so
                // they succeed or fail together.
                token.Revoke(DateTime.UtcNow);
                userInfo.UpdatedAt = DateTime.UtcNow;

                await _applicationDbContext.SaveChangesAsync();

                return ApiResult.ResponseSuccess("Congratulations! Your account has been verified successfully.");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Starts a password reset by creating a PasswordReset-type token for an existing user and
        /// attaching it in a PasswordResetRequested event. Unknown emails get a not-found result.
        /// </summary>
        public async Task<ApiResult> SendResetPasswordEmailAsync(Requests.AuthRequests.ForgotPasswordValidator.ForgotPasswordRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                var userInfo = await repository.GetByEmailAsync(new Email(request.Email));

                if (userInfo is null)
                    return ApiResult.ResponseNotFound("The email address you entered does not exist in our records. Please verify and enter a valid email address.");

                var passwordResetToken = tokenGenerator.GenerateVerificationToken(userInfo, TokenTypeEnum.PasswordReset);
                userInfo.AddDomainEvent(new PasswordResetRequested(userInfo, passwordResetToken));

                // Saved through the repository and unit of work, then audited only after the
                // commit succeeded.
                repository.Update(userInfo);
                await uow.CommitAsync();

                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.PasswordResetRequested,
                    "Your password reset request has been sent to your email address.",
                    userInfo.Id,
                    null,
                    null,
                    null);

                return ApiResult.ResponseSuccess($"We've sent an email to '{request.Email}' with instructions to reset your password. Please check your inbox and follow the steps provided.");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Completes a password reset from the emailed token. The token must be a valid
        /// PasswordReset row, the email claim inside it picks the user, and the new password must
        /// differ from the current one.
        /// </summary>
        public async Task<ApiResult> ResetPasswordAsync(Requests.AuthRequests.ResetPasswordValidator.ResetPasswordRequest request)
        {
            try
            {
                await request.ValidateAsync();
                if (!request.IsValid) return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

                // Only PasswordReset-type rows match, so verification or login tokens cannot
                // complete a reset.
                var token = await _applicationDbContext.Tokens.FirstOrDefaultAsync(t => t.Access == request.Token && t.TokenType == TokenTypeEnum.PasswordReset);

                if (token is null)
                    return ApiResult.ResponseUnauthorized("The provided refresh token is invalid or has expired.");

                if (!token.IsValid(dateTimeService))
                    return ApiResult.ResponseUnauthorized("The provided refresh token is invalid or has expired.");

                // As in VerifyAccountAsync, the JWT is parsed only to read its email claim. A
                // missing claim throws and ends as a server error.
                var tokenClaims = new JwtSecurityTokenHandler().ReadJwtToken(request.Token);
                var email = tokenClaims.Claims.First(c => c.Type == "email").Value;

                var userInfo = await repository.GetByEmailAsync(new Email(email));
                if (userInfo is null)
                    return ApiResult.ResponseConflict("We couldn’t find an account associated with that email address.");

                // Comparing the new password against the stored hash rejects reuse of the current
                // password with an unprocessable-entity result, before anything changes.
                var isSamePassword = hashService.Compare(request.NewPassword, userInfo.HashedPassword);
                if (isSamePassword)
                    return ApiResult.ResponseUnprocessableEntity("The new password cannot be the same as the current password. Please choose a different one.");

                userInfo.SetHashedPassword(hashService.Hash(request.NewPassword));
                // A successful reset also activates an account that was not deactivated. An
                // unverified user who resets their password can log in without using the
                // verification link.
                if (userInfo.Status is not (UserStatus.InActive or UserStatus.Suspended or UserStatus.Locked))
                    userInfo.Status = UserStatus.Active;
                // PasswordResetSucceeded is attached after the hash and status change.
                userInfo.AddDomainEvent(new PasswordResetSucceeded(userInfo));

                // The reset token's revocation and the new password are stored by the same
                // SaveChangesAsync, so both are kept or neither is.
                token.Revoke(DateTime.UtcNow);
                userInfo.UpdatedAt = DateTime.UtcNow;

                // The audit entry is written only after the save succeeded.
                await _applicationDbContext.SaveChangesAsync();

                // Log the successful password reset event
                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.PasswordResetCompleted,
                    "Your password has been updated successfully.",
                    userInfo.Id,
                    null,
                    null,
                    null
                );

                return ApiResult.ResponseSuccess("Your password has been updated successfully. You can now log in with your new credentials.");
            }
            catch (Exception ex)
            {
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Ends every session of a user by revoking all of the user's unrevoked tokens of any type,
        /// then audits the logout and notifies the hub. A user with no live tokens still gets a
        /// successful result, an audit entry and a notification.
        /// </summary>
        public async Task<ApiResult> LogoutAsync(Guid userId)
        {
            try
            {
                // The filter uses only UserId and RevokedAt, so account-verification and
                // password-reset tokens are revoked along with login tokens.
                var tokens = await _applicationDbContext.Tokens
                    .Where(t => t.UserId == userId && t.RevokedAt == null)
                    .ToListAsync();

                foreach (var token in tokens)
                {
                    // Every token is revoked with the same service-clock time.
                    token.Revoke(dateTimeService.Now);
                }

                // All revocations are saved in one call before the audit entry is written.
                await _applicationDbContext.SaveChangesAsync();

                // Log the logout event
                await _securityAuditLogService.LogAsync(
                    SecurityAuditEventType.Logout,
                    "You have logged out",
                    userId,
                    null,
                    null,
                    null
                );

                // The hub is notified only after the save and the audit entry. If notification
                // throws, the tokens stay revoked but the result is a server error.
                await _hubSessionNotifier.NotifySessionEndedAsync(userId);

                return ApiResult.ResponseSuccess("You have been logged out successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in LogoutAsync: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex?.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Admin-issued MFA reset passkey path: if the supplied value matches the
        /// user's hashed passkey AND it has not expired, accept it as a valid
        /// substitute for their regular password, wipe the passkey from the
        /// record (so it can never be reused), and reset the user's MFA posture
        /// so they go through the full onboarding flow.
        /// </summary>
        private bool TryConsumeMfaResetPasskey(User user, string supplied)
        {
            // A blank supplied value never matches, so an empty password cannot consume a passkey.
            if (string.IsNullOrWhiteSpace(supplied)) return false;
            // Users without a stored passkey hash go straight to the normal password check in the
            // caller.
            if (string.IsNullOrEmpty(user.MfaResetPasskeyHash)) return false;
            // An expiry equal to now already counts as expired. A null expiry skips the time check
            // altogether.
            if (user.MfaResetPasskeyExpiresAt.HasValue &&
                user.MfaResetPasskeyExpiresAt.Value <= dateTimeService.Now) return false;
            // Only a hash match consumes the passkey. A wrong value leaves it stored for a later
            // attempt.
            if (!hashService.Compare(supplied, user.MfaResetPasskeyHash)) return false;

            // One-shot — clear immediately so the passkey cannot be re-used.
            user.MfaResetPasskeyHash = null;
            user.MfaResetPasskeyExpiresAt = null;

            // Force full re-onboarding on this login.
            user.MustChangePassword = true;
            // These changes are made in memory only. AuthenticateAsync persists them in its
            // success-path commit, because a match skips its failure branch.
            user.IsMfaSetupComplete = false;
            user.AuthenticatorKey = null;
            user.IsTwoFactorEnabled = false;
            user.Is2FaEnabled = false;
            user.IsAdmin2FaConfigured = false;
            user.IsRecoveryKeySaved = false;
            user.RecoveryKeyHash = null;
            user.IsSecurityQuestionsSet = false;
            // Also reset lockout state so the user can actually proceed.
            user.AccessFailuresCount = 0;
            user.LockExpiresAt = null;

            return true;
        }
    }
}
