using System.Security.Claims;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Infrastructure.Services;

public interface IJWTService : IAppService
{
    /// <summary>
    /// Builds the claim set for a user's token from the user and their Setting.
    /// </summary>
    Claim[] GenerateClaims(User user, Setting setting);

    /// <summary>
    /// Generates a token for email verification or password reset.
    /// These tokens are single-use.
    /// </summary>
    /// <param name="user">The user for whom the token is generated.</param>
    /// <param name="tokenType">The type of token (EmailVerification or PasswordReset).</param>
    /// <returns>A Token entity with Value and ExpirationDate populated.</returns>
    Token GenerateVerificationToken(User user, TokenTypeEnum tokenType);

    /// <summary>
    /// Generates a temporary token for vendor assessment forms.
    /// Token does not include userId or email, only companyId, vendorId, and assessmentId.
    /// Token expires within 1 minute and cannot be reused.
    /// </summary>
    /// <param name="instance">The compliance assessment instance.</param>
    /// <param name="recipientEmail">The recipient's email address.</param>
    /// <returns>A JWT token string.</returns>
    string GenerateVendorAssessmentToken(ComplianceAssessmentInstance instance, string recipientEmail);

    /// <summary>
    /// These read the caller's timezone, date format and time format as strings. ExtractTimezone is
    /// separate from ITimezoneHelper, which looks up timezones from the database.
    /// </summary>
    string ExtractTimezone();
    string ExtractDateFormat();
    string ExtractTimeFormat();
}
