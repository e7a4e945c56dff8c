/*
 * Defines the Entity Framework Core context for the application. It exposes one set per mapped
 * domain entity and builds the model from configuration classes in this assembly. On top of those
 * it adds explicit relationship, delete, index, computed-column and conversion rules, and it
 * attaches two interceptors to each context. The full constructor stores the collation and
 * interceptors in fields; EF then calls OnConfiguring on first use to register the interceptors,
 * and OnModelCreating when the model is first built, which reads the stored collation. Every read
 * of ChangeTracker forces lazy loading off and defers cascade deletes to save time.
 */
using System.Reflection;

using MediatR;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;

using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.Common;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.NewsletterAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.PermissionAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TrainingHistoryAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.VisitAggregate;
using elralin.Domain.Interfaces;
using elralin.Infrastructure.Extensions;
using elralin.Infrastructure.Persistence.Interceptors;
using Microsoft.Extensions.Options;
using elralin.Shared.AppSettings;
using elralin.Domain.Entities.SystemNotifications;
using elralin.Domain.Entities.SecurityAuditAggregate;
using elralin.Shared.Enums;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace elralin.Infrastructure.Data.Context;

public sealed class DatabaseContext : DbContext
{
    /// <summary>
    /// Collation taken from the ConnectionStrings settings. It is read only in OnModelCreating,
    /// where a null or blank value means no model-wide collation is applied.
    /// </summary>
    private readonly string _collation;
    /// <summary>
    /// Interceptor handed in by the full constructor and registered in OnConfiguring. The
    /// options-only constructor leaves this and the next field unset.
    /// </summary>
    private readonly PublishDomainEventsInterceptor _publishDomainEventsInterceptor;
    private readonly CreateOrUpdateAuditableEntitiesInterceptor _createOrUpdateAuditableEntitiesInterceptor;

    /// <summary>
    /// Options-only constructor: it sets none of the three fields, so a context built this way gets
    /// no collation from settings.
    /// </summary>
    public DatabaseContext(DbContextOptions<DatabaseContext> dbOptions) : base(dbOptions)
    {
    }

    /// <summary>
    /// Main constructor: it chains to the options-only constructor and then fills the fields. EF
    /// runs OnConfiguring lazily when the context is first used, after this body, so the
    /// interceptors are already stored by then.
    /// </summary>
    public DatabaseContext(
        IOptions<ConnectionStrings> options,
        DbContextOptions<DatabaseContext> dbOptions,
        CreateOrUpdateAuditableEntitiesInterceptor createOrUpdateAuditableEntitiesInterceptor,
        PublishDomainEventsInterceptor publishDomainEventsInterceptor)
        : this(dbOptions)
    {
        _publishDomainEventsInterceptor = publishDomainEventsInterceptor;
        _createOrUpdateAuditableEntitiesInterceptor = createOrUpdateAuditableEntitiesInterceptor;
        // Only the Collation value is kept from the options; the rest of ConnectionStrings is not
        // used here.
        _collation = options.Value.Collation;
    }


    /// <summary>
    /// Overrides the base tracker so that callers reaching it through this property always see the
    /// settings below. They are reapplied on every read, so a caller that changes them sees its
    /// change undone at the next access.
    /// </summary>
    public override ChangeTracker ChangeTracker
    {
        get
        {
            // With lazy loading off, navigations are filled only by explicit Include or Load calls
            // or by entities already tracked, not by touching the property.
            base.ChangeTracker.LazyLoadingEnabled = false;
            // With OnSaveChanges timing, deleting a principal does not mark its cascade dependents
            // as deleted until SaveChanges runs, so they can still be inspected or detached in
            // between.
            base.ChangeTracker.CascadeDeleteTiming = CascadeTiming.OnSaveChanges;
            base.ChangeTracker.CascadeDeleteTiming = CascadeTiming.OnSaveChanges;

            return base.ChangeTracker;
        }
    }

    /// <summary>
    /// Each set calls Set&lt;T&gt;() on every access instead of caching an instance, and each
    /// listed type is part of the model whether or not a configuration class exists for it.
    /// </summary>
    public DbSet<User> Users => Set<User>();
    public DbSet<Token> Tokens => Set<Token>();
    public DbSet<SecurityQuestion> SecurityQuestions => Set<SecurityQuestion>();
    public DbSet<UserSecurityQuestion> UserSecurityQuestions => Set<UserSecurityQuestion>();
    public DbSet<Setting> Settings => Set<Setting>();
    public DbSet<Visit> Visits => Set<Visit>();
    public DbSet<VisitTime> VisitTimes => Set<VisitTime>();
    public DbSet<Organization> Organizations => Set<Organization>();
    public DbSet<Location> Locations => Set<Location>();
    public DbSet<Department> Departments => Set<Department>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<OrganizationChart> OrganizationCharts => Set<OrganizationChart>();
    public DbSet<OrganizationalHierarchy> OrganizationalHierarchies => Set<OrganizationalHierarchy>();
    public DbSet<MediaAttachment> MediaAttachments => Set<MediaAttachment>();
    public DbSet<Newsletter> Newsletters => Set<Newsletter>();
    public DbSet<OtpCode> OtpCodes => Set<OtpCode>();


    //permissions
    public DbSet<Permission> Permissions => Set<Permission>();
    /// <summary>
    /// Role and permission entities, along with the join entities that link roles to permissions
    /// and users to roles.
    /// </summary>
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<RolePermission> RolePermissions => Set<RolePermission>();
    public DbSet<UserRole> UserRoles => Set<UserRole>();

    //relationshipEntities

    public DbSet<DepartmentLocation> DepartmentLocations => Set<DepartmentLocation>();
    /// <summary>
    /// Join entities that link departments, teams, users and locations to one another.
    /// </summary>
    public DbSet<DepartmentTeam> DepartmentTeams => Set<DepartmentTeam>();
    public DbSet<TeamUser> TeamUsers => Set<TeamUser>();
    public DbSet<UserDepartment> UserDepartments => Set<UserDepartment>();
    public DbSet<UserLocation> UserLocations => Set<UserLocation>();


    // Training

    public DbSet<Training> Trainings => Set<Training>();
    /// <summary>
    /// Certificate-related entities: certificates, their link to trainings, signatures and
    /// placement coordinates.
    /// </summary>
    public DbSet<Certificate> Certificates => Set<Certificate>();
    public DbSet<TrainingCertificate> TrainingCertificates => Set<TrainingCertificate>();
    public DbSet<Signature> Signatures => Set<Signature>();
    public DbSet<CertificateCoordinate> CertificateCoordinates => Set<CertificateCoordinate>();

    public DbSet<TrainingModule> TrainingModules => Set<TrainingModule>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<EmbedLink> EmbedLinks => Set<EmbedLink>();
    public DbSet<Assessment> Assessments => Set<Assessment>();
    public DbSet<AssessmentQuestion> AssessmentQuestions => Set<AssessmentQuestion>();
    public DbSet<QuestionAnswer> QuestionAnswers => Set<QuestionAnswer>();
    public DbSet<AssessmentSetting> AssessmentSettings => Set<AssessmentSetting>();
    public DbSet<ContentAttachment> ContentAttachments => Set<ContentAttachment>();
    public DbSet<Reminder> Reminders => Set<Reminder>();
    public DbSet<ReminderSetting> ReminderSettings => Set<ReminderSetting>();
    public DbSet<LearningPath> LearningPaths => Set<LearningPath>();
    public DbSet<LearningSequence> LearningSequences => Set<LearningSequence>();

    //Relationship Entities

    public DbSet<UserTraining> UserTrainings => Set<UserTraining>();
    public DbSet<TeamTraining> TeamTrainings => Set<TeamTraining>();
    public DbSet<LocationTraining> LocationTraining => Set<LocationTraining>();
    public DbSet<DepartmentTraining> DepartmentTrainings => Set<DepartmentTraining>();
    public DbSet<TrainingCategory> TrainingCategories => Set<TrainingCategory>();
    public DbSet<KnowledgeAssessmentCategory> KnowledgeAssessmentCategories => Set<KnowledgeAssessmentCategory>();
    public DbSet<UserLearning> UserLearnings => Set<UserLearning>();
    public DbSet<TeamLearning> TeamLearnings => Set<TeamLearning>();
    public DbSet<DepartmentLearning> DepartmentLearnings => Set<DepartmentLearning>();
    public DbSet<LocationLearning> LocationLearnings => Set<LocationLearning>();
    public DbSet<LearningPathCategory> LearningPathCategories => Set<LearningPathCategory>();
    public DbSet<UserAssessment> UserAssessments => Set<UserAssessment>();
    public DbSet<TeamAssessment> TeamAssessments => Set<TeamAssessment>();
    public DbSet<DepartmentAssessment> DepartmentAssessments => Set<DepartmentAssessment>();
    public DbSet<LocationAssessment> LocationAssessments => Set<LocationAssessment>();
    public DbSet<AssignedTraining> AssignedTrainings => Set<AssignedTraining>();
    public DbSet<AssignedTrainingCertificate> AssignedTrainingCertificates => Set<AssignedTrainingCertificate>();
    public DbSet<AssignedTrainingModule> AssignedTrainingModules => Set<AssignedTrainingModule>();
    public DbSet<AssignedAssessment> AssignedAssessments => Set<AssignedAssessment>();
    public DbSet<AssignedAssessmentAttempts> AssignedAssessmentAttempts => Set<AssignedAssessmentAttempts>();
    public DbSet<AssessmentResult> AssessmentResults => Set<AssessmentResult>();
    public DbSet<RetakeTrainingAssessment> RetakeTrainingAssesments => Set<RetakeTrainingAssessment>();


    //ComplianceManagement

    //Incident
    public DbSet<Domain.Entities.ComplianceManagement.Incident.Incident> Incidents => Set<Domain.Entities.ComplianceManagement.Incident.Incident>();
    /// <summary>
    /// Incident-tracking entities: categories, audit log, deadlines, configuration, investigation
    /// notes, breach assessment and notification settings.
    /// </summary>
    public DbSet<IncidentCategory> IncidentCategories => Set<IncidentCategory>();
    public DbSet<IncidentAuditLog> IncidentAuditLogs => Set<IncidentAuditLog>();
    public DbSet<IncidentDeadline> IncidentDeadlines => Set<IncidentDeadline>();
    public DbSet<IncidentConfiguration> IncidentConfigurations => Set<IncidentConfiguration>();
    public DbSet<InvestigationNote> InvestigationNotes => Set<InvestigationNote>();
    public DbSet<BreachAssessment> BreachAssessments => Set<BreachAssessment>();
    public DbSet<BreachNotificationSetting> BreachNotificationSettings => Set<BreachNotificationSetting>();
    public DbSet<IncidentNotification> IncidentNotifications => Set<IncidentNotification>();

    /// <summary>
    /// Per-user system notifications and their per-channel delivery rows. Their keys and indexes
    /// are set in OnModelCreating.
    /// </summary>
    public DbSet<SystemNotification> SystemNotifications => Set<SystemNotification>();
    public DbSet<SystemNotificationDelivery> SystemNotificationDeliveries => Set<SystemNotificationDelivery>();

    public DbSet<SecurityAuditLog> SecurityAuditLogs => Set<SecurityAuditLog>();

    public DbSet<ComplianceDocument> ComplianceDocuments => Set<ComplianceDocument>();
    // HIPPA


    public DbSet<Policy> Policies => Set<Policy>();
    public DbSet<PolicyCategory> PolicyCategories => Set<PolicyCategory>();
    public DbSet<PolicyType> PolicyTypes => Set<PolicyType>();

    public DbSet<Inventory> Inventories => Set<Inventory>();
    public DbSet<InventoryType> InventoryTypes => Set<InventoryType>();
    public DbSet<InventoryLocations> InventoryLocations => Set<InventoryLocations>();

    public DbSet<Asset> Assets => Set<Asset>();
    public DbSet<AssetLocations> AssetLocations => Set<AssetLocations>();

    public DbSet<ComplianceSignature> ComplianceSignatures => Set<ComplianceSignature>();

    public DbSet<ServiceProvider> ServiceProviders => Set<ServiceProvider>();

    public DbSet<AttestationTracking> AttestationTrackings => Set<AttestationTracking>();



    public DbSet<PolicyUser> PolicyUsers => Set<PolicyUser>();
    public DbSet<PolicyTeam> PolicyTeams => Set<PolicyTeam>();
    public DbSet<PolicyDepartment> PolicyDepartments => Set<PolicyDepartment>();


    public DbSet<ServiceProviderCategory> ServiceProviderCategories => Set<ServiceProviderCategory>();
    public DbSet<ServiceProviderTemplate> ServiceProviderTemplates => Set<ServiceProviderTemplate>();
    public DbSet<Agreement> Agreements => Set<Agreement>();

    //compliance-Assement
    public DbSet<ComplianceAssessmentTemplate> ComplianceAssessmentTemplates => Set<ComplianceAssessmentTemplate>();
    public DbSet<ComplianceAssessmentQuestion> ComplianceAssessmentQuestions => Set<ComplianceAssessmentQuestion>();
    public DbSet<ComplianceAssessmentInstance> ComplianceAssessmentInstances => Set<ComplianceAssessmentInstance>();
    public DbSet<ComplianceAssessmentAnswer> ComplianceAssessmentAnswers => Set<ComplianceAssessmentAnswer>();
    public DbSet<ComplianceRemediation> ComplianceRemediations => Set<ComplianceRemediation>();

    public DbSet<ServiceProviderDocument> ServiceProviderDocuments => Set<ServiceProviderDocument>();
    public DbSet<ServiceProviderHipaaDocumentation> ServiceProviderHipaaDocumentations => Set<ServiceProviderHipaaDocumentation>();
    public DbSet<ComplianceOfficer> ComplianceOfficers => Set<ComplianceOfficer>();
    public DbSet<ComplianceRole> ComplianceRoles => Set<ComplianceRole>();
    public DbSet<ComplianceRoadmap> ComplianceRoadmaps => Set<ComplianceRoadmap>();
    public DbSet<ComplianceSettings> ComplianceSettings => Set<ComplianceSettings>();

    /// <summary>
    /// Join entities that assign remediation items to users, teams, departments and locations.
    /// </summary>
    public DbSet<UserRemediation> UserRemediations => Set<UserRemediation>();
    public DbSet<TeamRemediation> TeamRemediations => Set<TeamRemediation>();
    public DbSet<DepartmentRemediation> DepartmentRemediations => Set<DepartmentRemediation>();
    public DbSet<LocationRemediation> LocationRemediations => Set<LocationRemediation>();

    //Training Histories
    public DbSet<TrainingHistory> TrainingHistories => Set<TrainingHistory>();
    public DbSet<TrainingAuditLog> TrainingAuditLogs => Set<TrainingAuditLog>();
    public DbSet<TrainingModuleHistory> TrainingModuleHistories => Set<TrainingModuleHistory>();
    public DbSet<AssessmentHistory> AssessmentHistories => Set<AssessmentHistory>();
    public DbSet<CertificateHistory> CertificateHistories => Set<CertificateHistory>();
    public DbSet<TrainingReminderHistory> TrainingReminderHistories => Set<TrainingReminderHistory>();
    public DbSet<UserTrainingHistory> UserTrainingHistories => Set<UserTrainingHistory>();
    public DbSet<DepartmentTrainingHistory> DepartmentTrainingHistories => Set<DepartmentTrainingHistory>();
    public DbSet<TeamTrainingHistory> TeamTrainingHistories => Set<TeamTrainingHistory>();
    public DbSet<AssignedTrainingHistory> AssignedTrainingHistories => Set<AssignedTrainingHistory>();
    public DbSet<AssignedTrainingModuleHistory> AssignedTrainingModuleHistories => Set<AssignedTrainingModuleHistory>();
    public DbSet<AssignedAssessmentHistory> AssignedAssessmentHistories => Set<AssignedAssessmentHistory>();
    public DbSet<AssignedAssessmentAttemptHistory> AssignedAssessmentAttemptHistories => Set<AssignedAssessmentAttemptHistory>();
    public DbSet<UserAssessmentHistory> UserAssessmentHistories => Set<UserAssessmentHistory>();
    public DbSet<RetakeTrainingAssessmentHistory> RetakeTrainingAssessmentHistories => Set<RetakeTrainingAssessmentHistory>();
    public DbSet<AgreementAssignedHistory> AgreementAssignedHistories => Set<AgreementAssignedHistory>();
    public DbSet<EmbedLinkHistory> EmbedLinkHistories => Set<EmbedLinkHistory>();
    public DbSet<ContentAttachmentHistory> ContentAttachmentHistories => Set<ContentAttachmentHistory>();
    public DbSet<AssessmentSettingHistory> AssessmentSettingHistories => Set<AssessmentSettingHistory>();
    public DbSet<AssessmentQuestionHistory> AssessmentQuestionHistories => Set<AssessmentQuestionHistory>();
    public DbSet<AssessmentQuestionAnswerHistory> AssessmentQuestionAnswerHistories => Set<AssessmentQuestionAnswerHistory>();
    public DbSet<TeamAssessmentHistory> TeamAssessmentHistories => Set<TeamAssessmentHistory>();
    public DbSet<DepartmentAssessmentHistory> DepartmentAssessmentHistories => Set<DepartmentAssessmentHistory>();
    public DbSet<LearningPathHistory> LearningPathHistories => Set<LearningPathHistory>();

    /// <summary>
    /// Builds the model once. EF caches the result and reuses it for later context instances of
    /// this type, so the collation read from the first instance's settings applies to all of them.
    /// Explicit fluent calls come after the assembly configurations, so where both configure the
    /// same relationship, the later call here wins.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // A null or whitespace collation leaves the database default in place; the options-only
        // constructor always takes this path.
        if (!string.IsNullOrWhiteSpace(_collation))
        {
            modelBuilder.UseCollation(_collation);
        }
        // Keeps the domain-event list type out of the model so it is not mapped as an entity. It
        // then applies every IEntityTypeConfiguration in this assembly and runs the project's
        // cascade-convention extension before the explicit relationships below.
        modelBuilder.Ignore<List<IDomainEvent>>()
            .ApplyConfigurationsFromAssembly(Assembly.GetExecutingAssembly())
            .RemoveCascadeDeleteConvention();

        // Restrict means a User row that still has Teams pointing at it through UserId cannot be
        // deleted until those rows are removed or repointed.
        modelBuilder
                 .Entity<Team>()
                 .HasOne(t => t.User)
                 .WithMany(u => u.Teams)
                 .HasForeignKey(t => t.UserId)
                 .OnDelete(DeleteBehavior.Restrict);

        // A retake request may exist without an assigned training. WithMany() with no argument
        // means AssignedTraining has no back-collection of retakes.
        modelBuilder
            .Entity<RetakeTrainingAssessment>()
            .HasOne(r => r.AssignedTraining)
            .WithMany()
            .HasForeignKey(r => r.AssignedTrainingId)
            .IsRequired(false);


        // One-to-one where Training holds the foreign key. A training with a null
        // TrainingCertificateId simply has no certificate.
        modelBuilder
                 .Entity<Training>()
                 .HasOne(t => t.TrainingCertificate)
                 .WithOne(c => c.Training)
                 .HasForeignKey<Training>(t => t.TrainingCertificateId)
                 .IsRequired(false);

        // The foreign-key property for the assigned assessment is named AssessmentId, not
        // AssignedAssessmentId. The link is optional, like the assigned-training link above.
        modelBuilder
            .Entity<RetakeTrainingAssessment>()
            .HasOne(r => r.AssignedAssessment)
            .WithMany()
            .HasForeignKey(r => r.AssessmentId)
            .IsRequired(false);

        // StatusString is filled by the database from the Status column. EF treats computed
        // columns as database-generated, so any value set on the property in code is not written.
        modelBuilder.Entity<Training>()
                .Property(t => t.StatusString)
                .HasComputedColumnSql("CAST(Status AS NVARCHAR(100))");

        // No delete behavior is given here, so the outcome on deleting the updater comes from
        // conventions and the assembly configurations.
        modelBuilder
        .Entity<Training>()
        .HasOne(t => t.UpdatedBy)
        .WithMany()
        .HasForeignKey(t => t.UpdatedById);

        // Same computed-column pattern as Training.StatusString, applied to ProgressStatus.
        modelBuilder.Entity<AssignedTraining>()
            .Property(at => at.ProgressStatusString)
            .HasComputedColumnSql("CAST(ProgressStatus AS NVARCHAR(100))");

        // AssignedBy and AssignedTo are mapped as two separate relationships, each with its own
        // key column. Neither declares an inverse collection.
        modelBuilder
            .Entity<AssignedTraining>()
            .HasOne(r => r.AssignedBy)
            .WithMany()
            .HasForeignKey(r => r.AssignedById);

        modelBuilder
            .Entity<AssignedTraining>()
            .HasOne(r => r.AssignedTo)
            .WithMany()
            .HasForeignKey(r => r.AssignedToId);


        // This and the next four relationships cascade. Deleting an Assessment removes its setting
        // and its questions, and each deleted question removes its answers. Deleting a
        // TrainingModule removes its attachments and embed links.
        modelBuilder.Entity<ContentAttachment>()
                    .HasOne(a => a.TrainingModule)
                    .WithMany(c => c.ContentAttachments)
                    .HasForeignKey(a => a.TrainingModuleId)
                    .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<AssessmentQuestion>()
            .HasOne(q => q.Assessment)
            .WithMany(a => a.AssessmentQuestions)
            .HasForeignKey(q => q.AssessmentId)
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<QuestionAnswer>()
            .HasOne(qa => qa.AssessmentQuestion)
            .WithMany(q => q.QuestionAnswers)
            .HasForeignKey(qa => qa.AssessmentQuestionId)
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<AssessmentSetting>()
            .HasOne(s => s.Assessment)
            .WithOne(a => a.AssessmentSetting)
            .HasForeignKey<AssessmentSetting>(s => s.AssessmentId)
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Entity<EmbedLink>()
            .HasOne(c => c.TrainingModule)
            .WithMany(m => m.EmbedLinks)
            .HasForeignKey(c => c.TrainingModuleId)
            .OnDelete(DeleteBehavior.Cascade);

        // Both PolicyUser links restrict deletes. A user who is assigned a policy, or who created
        // an assignment, cannot be deleted while those rows exist.
        modelBuilder.Entity<PolicyUser>()
                        .HasOne(pu => pu.User)
                        .WithMany()
                        .HasForeignKey(pu => pu.UserId)
                        .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<PolicyUser>()
            .HasOne(pu => pu.CreatedBy)
            .WithMany()
            .HasForeignKey(pu => pu.CreatedById)
            .OnDelete(DeleteBehavior.Restrict);

        // Optional one-to-one where the document holds PolicyId, so each policy has at most one
        // compliance document.
        modelBuilder.Entity<ComplianceDocument>()
                    .HasOne(cd => cd.Policy)
                    .WithOne(p => p.ComplianceDocument)
                    .HasForeignKey<ComplianceDocument>(cd => cd.PolicyId)
                    .IsRequired(false);

        // Optional many-to-one: an incident can own many documents, and a document may belong to
        // no incident.
        modelBuilder.Entity<ComplianceDocument>()
                    .HasOne(cd => cd.Incident)
                    .WithMany(i => i.ComplianceDocuments)
                    .HasForeignKey(cd => cd.IncidentId)
                    .IsRequired(false);


        // Policy holds ComplianceSignatureId, and deleting a signature that a policy still
        // references is restricted.
        modelBuilder.Entity<Domain.Entities.ComplianceManagement.HIPPA_Compliance.Policy>()
            .HasOne(p => p.ComplianceSignature)
            .WithOne()
            .HasForeignKey<Domain.Entities.ComplianceManagement.HIPPA_Compliance.Policy>(p => p.ComplianceSignatureId)
            .OnDelete(DeleteBehavior.Restrict);


        // Maps ComplianceSignature.EntityId as a foreign key to Policy.Id with a fixed constraint
        // name. The link is optional and deletes are restricted.
        modelBuilder.Entity<ComplianceSignature>()
            .HasOne(cd => cd.Policy)
            .WithOne(p => p.ComplianceSignature)
            .HasForeignKey<ComplianceSignature>(cd => cd.EntityId)
            .HasConstraintName("FK_ComplianceSignature_Policy")
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict)
            .HasPrincipalKey<Domain.Entities.ComplianceManagement.HIPPA_Compliance.Policy>(p => p.Id);

        // Plain, non-unique lookup indexes, so many history rows may share one source training id.
        modelBuilder.Entity<TrainingHistory>().HasIndex(th => new { th.SourceTrainingId });
        modelBuilder.Entity<TrainingAuditLog>().HasIndex(tal => new { tal.TrainingId });
        // History rows keep their training history parent. Restrict blocks deleting a
        // TrainingHistory that assigned-training history rows still reference.
        modelBuilder.Entity<AssignedTrainingHistory>()
            .HasOne(ath => ath.Training)
            .WithMany()
            .HasForeignKey(ath => ath.TrainingHistoryId)
            .OnDelete(DeleteBehavior.Restrict);

        // Deleting an assigned-training history cascades to its assessment history rows. The link
        // is optional, so such rows can also exist with no parent.
        modelBuilder.Entity<AssignedAssessmentHistory>()
            .HasOne(aah => aah.AssignedTrainingHistory)
            .WithMany()
            .HasForeignKey(aah => aah.AssignedTrainingHistoryId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Cascade);
        // The assessment-history link is optional and restricted, so an assessment history cannot
        // be removed while assignment history points at it.
        modelBuilder.Entity<AssignedAssessmentHistory>()
            .HasOne(aah => aah.Assessment)
            .WithMany()
            .HasForeignKey(aah => aah.AssessmentHistoryId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<UserAssessmentHistory>()
            .HasIndex(uah => new { uah.SourceUserAssessmentId });
        // Both retake-history links are optional and restrict deletes of the referenced history
        // rows.
        modelBuilder.Entity<RetakeTrainingAssessmentHistory>()
            .HasOne(rh => rh.AssignedTrainingHistory)
            .WithMany()
            .HasForeignKey(rh => rh.AssignedTrainingHistoryId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<RetakeTrainingAssessmentHistory>()
            .HasOne(rh => rh.AssignedAssessmentHistory)
            .WithMany()
            .HasForeignKey(rh => rh.AssignedAssessmentHistoryId)
            .IsRequired(false)
            .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<RetakeTrainingAssessmentHistory>()
            .HasIndex(rh => new { rh.SourceRetakeRequestId });
        modelBuilder.Entity<AgreementAssignedHistory>()
            .HasIndex(ag => new { ag.SourceAgreementAssignedId });
        // Embed-link and attachment history rows block deletion of the training history they
        // belong to, and are indexed by their source id.
        modelBuilder.Entity<EmbedLinkHistory>()
            .HasOne(el => el.TrainingHistory)
            .WithMany()
            .HasForeignKey(el => el.TrainingHistoryId)
            .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<EmbedLinkHistory>()
            .HasIndex(el => new { el.SourceEmbedLinkId });
        modelBuilder.Entity<ContentAttachmentHistory>()
            .HasOne(ca => ca.TrainingHistory)
            .WithMany()
            .HasForeignKey(ca => ca.TrainingHistoryId)
            .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<ContentAttachmentHistory>()
            .HasIndex(ca => new { ca.SourceContentAttachmentId });

        // A notification's user cannot be deleted while notifications still reference it.
        modelBuilder.Entity<SystemNotification>()
            .HasOne(sn => sn.User)
            .WithMany()
            .HasForeignKey(sn => sn.UserId)
            .OnDelete(DeleteBehavior.Restrict);

        // Deleting a notification removes its delivery rows.
        modelBuilder.Entity<SystemNotification>()
            .HasMany(sn => sn.Deliveries)
            .WithOne(snd => snd.SystemNotification)
            .HasForeignKey(snd => snd.SystemNotificationId)
            .OnDelete(DeleteBehavior.Cascade);

        // Composite index with UserId first. It serves lookups of one user's notifications
        // filtered or ordered by GeneratedAt, and lookups by UserId alone.
        modelBuilder.Entity<SystemNotification>()
            .HasIndex(sn => new { sn.UserId, sn.GeneratedAt });

        // Supports finding notifications tied to a given item, by type and then id.
        modelBuilder.Entity<SystemNotification>()
            .HasIndex(sn => new { sn.AssociatedItemType, sn.AssociatedItemId });

        // Leads with the notification id, so it serves both "all deliveries of a notification" and
        // "its delivery on one channel".
        modelBuilder.Entity<SystemNotificationDelivery>()
            .HasIndex(snd => new { snd.SystemNotificationId, snd.DeliveryChannel });

        // Same layout as the notification index: per-user audit entries ordered or ranged by
        // OccurredAt.
        modelBuilder.Entity<SecurityAuditLog>()
            .HasIndex(sal => new { sal.UserId, sal.OccurredAt });





        //Assessments

        modelBuilder.Entity<AssessmentSettingHistory>()
            .HasIndex(s => new { s.SourceAssessmentSettingId });

        // Non-unique lookup index by the id of the live question the history row was copied from.
        modelBuilder.Entity<AssessmentQuestionHistory>()
            .HasIndex(qh => new { qh.SourceAssessmentQuestionId });

        // Optional one-to-ones where the assessment history holds the key, to either a training
        // history or a training module history. Either key may be null.
        modelBuilder.Entity<AssessmentHistory>()
            .HasOne(ah => ah.TrainingHistory)
            .WithOne(th => th.Assessment)
            .HasForeignKey<AssessmentHistory>(ah => ah.TrainingHistoryId)
            .IsRequired(false);



        modelBuilder.Entity<AssessmentHistory>()
            .HasOne(ah => ah.TrainingModule)
            .WithOne(th => th.ModuleAssessment)
            .HasForeignKey<AssessmentHistory>(ah => ah.TrainingModuleHistoryId)
            .IsRequired(false);


        // Optional one-to-one where the certificate history holds TrainingHistoryId.
        modelBuilder.Entity<CertificateHistory>()
            .HasOne(ah => ah.TrainingHistory)
            .WithOne(th => th.Certificate)
            .HasForeignKey<CertificateHistory>(ah => ah.TrainingHistoryId)
            .IsRequired(false);


        // An audit log entry may point at a training history and at an assessment history. Each
        // side has at most one audit log, enforced by the unique indexes below.
        modelBuilder.Entity<TrainingAuditLog>()
            .HasOne(tal => tal.TrainingHistory)
            .WithOne(th => th.TrainingAuditLog)
            .HasForeignKey<TrainingAuditLog>(tal => tal.TrainingHistoryId)
            .IsRequired(false);

        modelBuilder.Entity<TrainingAuditLog>()
            .HasOne(tal => tal.AssessmentHistory)
            .WithOne(ah => ah.TrainingAuditLog)
            .HasForeignKey<TrainingAuditLog>(tal => tal.AssessmentHistoryId)
            .IsRequired(false);


        // Filtered unique index: uniqueness applies only to non-null values. For example, rows
        // with TrainingHistoryId 5, null and null are accepted, but a second row with 5 is
        // rejected. The filter text is passed to the database as written.
        modelBuilder.Entity<TrainingAuditLog>()
            .HasIndex(t => t.TrainingHistoryId)
            .HasFilter("[TrainingHistoryId] IS NOT NULL")
            .IsUnique(true);

        // Same filtered uniqueness for AssessmentHistoryId: many rows may leave it null, but a
        // non-null id appears at most once.
        modelBuilder.Entity<TrainingAuditLog>()
            .HasIndex(t => t.AssessmentHistoryId)
            .HasFilter("[AssessmentHistoryId] IS NOT NULL")
            .IsUnique(true);

        modelBuilder.Entity<TeamAssessmentHistory>()
            .HasIndex(tah => new { tah.SourceTeamAssessmentId });

        modelBuilder.Entity<DepartmentAssessmentHistory>()
            .HasIndex(dah => new { dah.SourceDepartmentAssessmentId });

        modelBuilder.Entity<LearningPathHistory>()
            .HasIndex(lh => new { lh.SourceLearningPathId });

        // Both user links on an org chart entry restrict deletes, so a referenced CEO or user
        // cannot be removed first.
        modelBuilder.Entity<OrganizationChart>()
            .HasOne(oc => oc.CeoUser)
            .WithMany()
            .HasForeignKey(oc => oc.CeoUserId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<OrganizationChart>()
            .HasOne(oc => oc.User)
            .WithMany()
            .HasForeignKey(oc => oc.UserId)
            .OnDelete(DeleteBehavior.Restrict);

        // The three user links on a hierarchy row are separate relationships, and each blocks
        // deleting the referenced user.
        modelBuilder.Entity<OrganizationalHierarchy>()
            .HasOne(oh => oh.Manager)
            .WithMany()
            .HasForeignKey(oh => oh.ManagerId)
            .OnDelete(DeleteBehavior.Restrict);

        modelBuilder.Entity<OrganizationalHierarchy>()
            .HasOne(oh => oh.ReportingUser)
            .WithMany()
            .HasForeignKey(oh => oh.ReportingUserId)
            .OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<OrganizationalHierarchy>()
            .HasOne(oh => oh.User)
            .WithMany()
            .HasForeignKey(oh => oh.UserId)
            .OnDelete(DeleteBehavior.Restrict);

        // Unique index: a given ReportingUserId can appear on only one hierarchy row, and
        // inserting a second row with the same value fails.
        modelBuilder.Entity<OrganizationalHierarchy>().HasIndex(oh => new { oh.ReportingUserId }).IsUnique(true);

        // Robust enum parsing: handles null / empty / unknown values safely
        var orgIndustryConverter = new ValueConverter<OrganizationIndustryEnum?, string?>(
            v => v.HasValue ? v.Value.ToString() : null,
            v => ParseOrganizationIndustryOrNull(v));

        // Stores Industry as its enum member name. On read, names match regardless of letter case,
        // and blank or unmatched text becomes null instead of throwing. The converter holds no
        // context instance, which matters because the model is cached and shared.
        modelBuilder.Entity<Organization>()
            .Property(o => o.Industry)
            .HasConversion(orgIndustryConverter);
    }

    /// <summary>
    /// Adds the two interceptors to the options supplied by the caller, in this order, and then
    /// defers to the base implementation.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.AddInterceptors(_publishDomainEventsInterceptor);
        optionsBuilder.AddInterceptors(_createOrUpdateAuditableEntitiesInterceptor);
        base.OnConfiguring(optionsBuilder);
    }

    /// <summary>
    /// Returns null for null, empty or whitespace input. Otherwise it uses Enum.TryParse with case
    /// ignored, so a lower-case member name still matches. Enum.TryParse also accepts numeric text,
    /// so a stored value such as "7" parses to that number cast to the enum even if no member has
    /// that value.
    /// </summary>
    private static OrganizationIndustryEnum? ParseOrganizationIndustryOrNull(string? v)
    {
        if (string.IsNullOrWhiteSpace(v)) return null;
        return Enum.TryParse<OrganizationIndustryEnum>(v, ignoreCase: true, out var parsed)
            ? parsed
            : null;
    }
}
