/*
 * Gathers a user's profile for the client: identity, contact, organization and role data, a
 * permission list, training counters, and flags for MFA, password and logout timeout.
 * ProfilePermissionListResponse and CountersResponse are the nested shapes held by Permissions and
 * Counters.
 */
using elralin.Shared.Enums;
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.Profile;
public sealed class ProfileResponse
{
    public Guid Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string OrganizationName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string CountryCode { get; set; } = string.Empty;
    public string ProfileImage { get; set; } = string.Empty;
    public string JobTitle { get; set; }
    /// <summary>
    /// Defaults to the User access role unless the builder assigns another.
    /// </summary>
    public UserCurrentAccessRoleEnum CurrentAccess { get; set; } = UserCurrentAccessRoleEnum.User;
    public string RoleName { get; set; }
    public string ComplianceRole { get; set; }
    public CountersResponse Counters { get; set; }
    /// <summary>
    /// Defaults to true, so a builder that never assigns it reports the user as an admin.
    /// </summary>
    public bool IsAdmin { get; set; } = true;
    /// <summary>
    /// Not initialized here, so it stays null unless assigned; the same holds for Counters.
    /// </summary>
    public ICollection<ProfilePermissionListResponse> Permissions { get; set; }
    public bool IsOrganizationOwner { get; set; }

    public bool IsAdmin2FaConfigured { get; set; }
    /// <summary>
    /// Is2FaEnabled and IsTwoFactorEnabled are separate properties set independently, and nothing
    /// here keeps them equal.
    /// </summary>
    public bool Is2FaEnabled { get; set; }
    /// <summary>
    /// MFA and logout timeouts are carried as strings split into type, hour and minute parts, not
    /// as a TimeSpan.
    /// </summary>
    public string? MfaTimeoutType { get; set; }
    public string? MfaTimeoutHour { get; set; }
    public string? MfaTimeoutMinutes { get; set; }
    public bool MustChangePassword { get; set; }
    public bool IsMfaDue { get; set; }
    public bool IsMfaSetupComplete { get; set; }
    public bool IsRecoveryKeySaved  { get; set; }
    public bool IsSecurityQuestionsSet { get; set; }
    public bool IsTwoFactorEnabled { get; set; }
    public string LogoutTimeoutType {  get; set; }
    public string LogoutTimeoutHour { get; set; }
    public string LogoutTimeoutMinute { get; set; }
}
public class ProfilePermissionListResponse
{
    public Guid PermissionId { get; set; }
    public string? PermissionName { get; set; }
}
public class CountersResponse
{
    /// <summary>
    /// Each counter is a plain int per training category and is zero when not set.
    /// </summary>
    public int UserCompanyTrainingCount { get; set; }
    public int UserPolicyTrainingCount { get; set; }
    public int UserProcedureTrainingCount { get; set; }
    public int UserCoursesTrainingCount { get; set; }
    public int UserHippaCoursesTrainingCount { get; set; }
    public int UserHippaPolicyTrainingCount { get; set; }
    public int UserLearningPathCount { get; set; }
    public int UserKnowledgeAssessmentCount { get; set; }
}
