/*
 * Aggregate root for an account: profile and contact data, password hash, multi-factor and
 * recovery settings, timeout preferences and status, plus navigation collections to roles, teams,
 * organisation, trainings and assessments. Login lockout uses AccessFailuresCount and
 * LockExpiresAt: IncrementFailures counts failures up to a threshold and then sets a lock expiry,
 * IsBlocked compares that expiry with the injected clock, and ResetLockStatus clears both. Issued
 * tokens sit in a private list that callers extend only through AddToken.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Interfaces;
using elralin.Domain.ValueObjects;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.User;

namespace elralin.Domain.Entities.UserAggregate;

public class User : BaseEntity, IAggregateRoot, IMediaAttachmentable, IAuditableEntity
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Email Email { get; set; }
    public string HashedPassword { get; set; } = string.Empty;
    public string JobTitle { get; set; }
    public DateTime? EmailVerifiedAt { get; set; }
    public DateTime? LastAccessAt { get; set; }
    public DateTime? LockExpiresAt { get; set; }
    public int AccessFailuresCount { get; set; }


    [StringLength(50)]
    public string? PhoneNumber { get; set; }

    [StringLength(10)]
    public string? CountryCode { get; set; }

    public string? Designation { get; set; }

    public bool IsTwoFactorEnabled { get; set; }
    public AuthenticatorTypeEnum AuthenticatorType { get; set; }
    public string AuthenticatorKey { get; set; }
    public bool IsAdmin2FaConfigured { get; set; }
    public bool Is2FaEnabled { get; set; }
    public TimeoutTypeEnum MfaTimeoutType { get; set; }
    public string? MfaTimeoutHour { get; set; }
    public string? MfaTimeoutMinutes { get; set; }
    public DateTime? LastMfaVerifiedAt { get; set; }
    public bool IsMfaSetupComplete { get; set; }
    public DateTime? MfaSetupCompletedAt { get; set; }
    public bool MustChangePassword { get; set; }
    public string? RecoveryKeyHash { get; set; }
    public bool IsRecoveryKeySaved { get; set; }
    public bool IsSecurityQuestionsSet { get; set; }
    public string? MfaResetPasskeyHash { get; set; }
    public DateTime? MfaResetPasskeyExpiresAt { get; set; }

    public LogoutTimeoutTypeEnum LogoutTimeoutType { get; set; }
    public string? LogoutTimeoutHour { get; set; }
    public string? LogoutTimeoutMinute { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public UserStatus Status { get; set; }


    [ForeignKey("User")]
    public Guid? ParentId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }


    /// <summary>
    /// Backing list for Tokens; it is private so that additions go through AddToken.
    /// </summary>
    private readonly List<Token> _tokens = new List<Token>();
    
    /// <summary>
    /// AsReadOnly gives a wrapper that reflects later additions to _tokens but offers no way to add
    /// to it.
    /// </summary>
    public IReadOnlyList<Token> Tokens => _tokens.AsReadOnly();
    public void AddToken(Token token) => _tokens.Add(token);
    

    // Navigation properties
    public ICollection<UserRole> UserRoles { get; set; } = new List<UserRole>();
    public ICollection<TeamUser>? TeamUsers { get; set; }
    
    public User? Parent { get; set; }
    public Setting? Setting { get; set; }
    public ICollection<Permission>? Permissions { get; set; }
    
    public ICollection<Certificate>? Certificates { get; set; }
    public ICollection<Signature>? Signatures { get; set; }
    public ICollection<Department>? Departments { get; set; }
    public ICollection<UserDepartment>? UserDepartments { get; set; }
    public ICollection<UserLocation>? UserLocations { get; set; }
    public ICollection<Location> Locations { get; set; }
    public ICollection<Training>? Trainings { get; set; }
    public ICollection<Assessment>? Assessments { get; set; }
    public ICollection<Team>? Teams { get; set; }
    public ICollection<Role>? UserCreatedRoles { get; set; }
    /// <summary>
    /// InverseProperty pairs this collection with Department.CreatedBy, which keeps it separate
    /// from the Departments collection.
    /// </summary>
    [InverseProperty("CreatedBy")]
    public ICollection<Department> CreatedDepartments { get; set; }
    
    /// <summary>
    /// Paired with Organization.User as the single organisation this user owns.
    /// </summary>
    [InverseProperty("User")]
    public Organization OwnedOrganization { get; set; }
    
    [InverseProperty("CreatedBy")]
    public ICollection<Training> CreatedTrainings { get; set; }
    
    public ICollection<UserTraining>? UserTrainings { get; set; }
    public ICollection<UserLearning>? UserLearnings { get; set; }

    [InverseProperty("CreatedBy")]
    public ICollection<LearningPath> CreatedLearningPaths { get; set; }
    [InverseProperty("CreatedBy")]
    public ICollection<Assessment>? CreatedAssessments { get; set; }
    public ICollection<UserAssessment>? UserAssessments { get; set; }
    public ICollection<UserSecurityQuestion>? SecurityQuestions { get; set; }

    // Methods
    public void SetLastAccess(DateTime lastAccessDate) => LastAccessAt = lastAccessDate;

    public void SetEmailVerifiedAt(DateTime emailVerifiedAt) => EmailVerifiedAt = emailVerifiedAt;

    public void SetHashedPassword(string hashedPassword) => HashedPassword = hashedPassword;

    /// <summary>
    /// Wraps the raw string in the Email value object rather than assigning it directly.
    /// </summary>
    public void SetEmail(string email) => Email = new(email);

    public void SetFirstName(string firstName) => FirstName = firstName;

    public void SetLastName(string lastName) => LastName = lastName;

    /// <summary>
    /// Compares with the injected clock; when LockExpiresAt is null the lifted comparison is false,
    /// so a user who was never locked is not blocked.
    /// </summary>
    public bool IsBlocked(IDateTimeService dateTimeService) => LockExpiresAt > dateTimeService.Now;

    public bool IsActive() => Status == UserStatus.Active;

    /// <summary>
    /// Clears only the failure counter and leaves any active lock in place; ResetLockStatus clears
    /// both.
    /// </summary>
    public void ResetFailedAttempt() => AccessFailuresCount = 0;

    public void ResetLockStatus()
    {
        AccessFailuresCount = 0;
        LockExpiresAt = null;
    }

    /// <summary>
    /// Counts a failed login and locks the account once the count reaches numberAttempts. For
    /// example, with numberAttempts 3 and lockedTimeSpan 15 minutes, the first two failures leave
    /// the count at 1 and then 2; the third resets it to 0 and sets LockExpiresAt to now plus 15
    /// minutes.
    /// </summary>
    public void IncrementFailures(IDateTimeService dateTimeService, int numberAttempts, TimeSpan lockedTimeSpan)
    {
        // Failures during an active lock are ignored, so they neither raise the count nor extend
        // the lock.
        if (IsBlocked(dateTimeService))
        {
            return;
        }

        AccessFailuresCount++;

        // Equality check: the lock is set only on the exact call where the count equals
        // numberAttempts.
        if (AccessFailuresCount != numberAttempts)
        {
            return;
        }

        // The counter restarts at zero when the lock is set, so after the lock expires the user
        // again gets the full numberAttempts tries.
        AccessFailuresCount = 0;
        LockExpiresAt = dateTimeService.Now.Add(lockedTimeSpan);
    }
}
