/*
 * Defines the dotted string keys for admin permissions, grouped by area. Most areas have view,
 * create, update and delete keys, and several also have visibility.all, visibility.team and
 * visibility.self scope keys. The list All pairs each key with an integer index, and
 * GetIndexByPermissionName turns a key back into that index by an exact, case-sensitive linear
 * search over All. Indexes are not list positions: in the first seven scoped areas the three scope
 * keys share one index, while the compliance program scope keys each get their own. A key that is
 * not in All maps to 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace elralin.Shared.Constants;

/// <summary>
/// Holds only the key constants, the All table and one lookup over it; nothing here decides whether
/// anyone holds a key.
/// </summary>
public static class AdminPermissionNames
{
    // Dashboard
    public const string DashboardView                       = "admin-dashboard.view";
    /// <summary>
    /// The three dashboard visibility keys share index 1 in All, so looking up any of them returns
    /// 1, and the result alone does not tell which scope was passed.
    /// </summary>
    public const string DashboardAll                        = "admin-dashboard.visibility.all";
    public const string DashboardTeam                       = "admin-dashboard.visibility.team";
    public const string DashboardSelf                       = "admin-dashboard.visibility.self";

    // Training Management > Company
    public const string TrainingManagementCompanyView       = "training-management.company.view";
    /// <summary>
    /// Keys are case-sensitive literals and the lookup compares with string ==, which is ordinal,
    /// so "Training-Management.company.create" would not match and would fall back to 0.
    /// </summary>
    public const string TrainingManagementCompanyCreate     = "training-management.company.create";
    public const string TrainingManagementCompanyUpdate     = "training-management.company.update";
    public const string TrainingManagementCompanyDelete     = "training-management.company.delete";
    /// <summary>
    /// The company scope keys share index 6 in All, following the same one-index-for-three-scopes
    /// pattern as the dashboard.
    /// </summary>
    public const string TrainingManagementCompanyAll        = "training-management.company.visibility.all";
    public const string TrainingManagementCompanyTeam       = "training-management.company.visibility.team";
    public const string TrainingManagementCompanySelf       = "training-management.company.visibility.self";

    // Training Management > Policies
    public const string TrainingManagementPoliciesView      = "training-management.policies.view";
    /// <summary>
    /// Policies take indexes 7 to 10 for view, create, update and delete, one each, and 11 for all
    /// three scope keys together.
    /// </summary>
    public const string TrainingManagementPoliciesCreate    = "training-management.policies.create";
    public const string TrainingManagementPoliciesUpdate    = "training-management.policies.update";
    public const string TrainingManagementPoliciesDelete    = "training-management.policies.delete";
    public const string TrainingManagementPoliciesAll       = "training-management.policies.visibility.all";
    public const string TrainingManagementPoliciesTeam      = "training-management.policies.visibility.team";
    public const string TrainingManagementPoliciesSelf      = "training-management.policies.visibility.self";

    // Training Management > Procedures
    public const string TrainingManagementProceduresView    = "training-management.procedures.view";
    /// <summary>
    /// Procedures follow the same layout with indexes 12 to 15 for the actions and 16 shared by the
    /// scopes.
    /// </summary>
    public const string TrainingManagementProceduresCreate  = "training-management.procedures.create";
    public const string TrainingManagementProceduresUpdate  = "training-management.procedures.update";
    public const string TrainingManagementProceduresDelete  = "training-management.procedures.delete";
    public const string TrainingManagementProceduresAll     = "training-management.procedures.visibility.all";
    public const string TrainingManagementProceduresTeam    = "training-management.procedures.visibility.team";
    public const string TrainingManagementProceduresSelf    = "training-management.procedures.visibility.self";

    // Training Management > Courses
    public const string TrainingManagementCoursesView       = "training-management.courses.view";
    /// <summary>
    /// Courses use indexes 17 to 20 for the actions and 21 shared by the scopes, the last section
    /// under the "training-management" prefix.
    /// </summary>
    public const string TrainingManagementCoursesCreate     = "training-management.courses.create";
    public const string TrainingManagementCoursesUpdate     = "training-management.courses.update";
    public const string TrainingManagementCoursesDelete     = "training-management.courses.delete";
    public const string TrainingManagementCoursesAll        = "training-management.courses.visibility.all";
    public const string TrainingManagementCoursesTeam       = "training-management.courses.visibility.team";
    public const string TrainingManagementCoursesSelf       = "training-management.courses.visibility.self";

    // Learning Path
    public const string LearningPathView                    = "learning-paths.view";
    /// <summary>
    /// Learning path keys use the top-level prefix "learning-paths" rather than
    /// "training-management", and take indexes 22 to 25 plus 26 shared by the scopes.
    /// </summary>
    public const string LearningPathCreate                  = "learning-paths.create";
    public const string LearningPathUpdate                  = "learning-paths.update";
    public const string LearningPathDelete                  = "learning-paths.delete";
    public const string LearningPathAll                     = "learning-paths.visibility.all";
    public const string LearningPathTeam                    = "learning-paths.visibility.team";
    public const string LearningPathSelf                    = "learning-paths.visibility.self";

    // Knowledge Assessments
    public const string KnowledgeAssessmentsView            = "knowledge-assessments.view";
    /// <summary>
    /// Knowledge assessments take 27 to 30 plus 31, the last section whose three scope keys share a
    /// single index.
    /// </summary>
    public const string KnowledgeAssessmentsCreate          = "knowledge-assessments.create";
    public const string KnowledgeAssessmentsUpdate          = "knowledge-assessments.update";
    public const string KnowledgeAssessmentsDelete          = "knowledge-assessments.delete";
    public const string KnowledgeAssessmentsAll             = "knowledge-assessments.visibility.all";
    public const string KnowledgeAssessmentsTeam            = "knowledge-assessments.visibility.team";
    public const string KnowledgeAssessmentsSelf            = "knowledge-assessments.visibility.self";

    // Certificates
    public const string CertificatesView                    = "certificates.view";
    /// <summary>
    /// Certificates have action keys only, with no visibility keys, and take indexes 32 to 35, one
    /// each.
    /// </summary>
    public const string CertificatesCreate                  = "certificates.create";
    public const string CertificatesUpdate                  = "certificates.update";
    public const string CertificatesDelete                  = "certificates.delete";

    // Retake Request
    public const string RetakeRequestView                   = "retake-requests.view";
    /// <summary>
    /// Retake requests have only view and update keys (indexes 36 and 37), so there is no create or
    /// delete key to look up for this area.
    /// </summary>
    public const string RetakeRequestUpdate                 = "retake-requests.update";

    // Analytics & Reports
    public const string AnalyticsAndReportsView             = "analytics-and-reports.view";

    // Configurations
    public const string ConfigurationsNotificationsView     = "configurations.notifications.view";
    /// <summary>
    /// Configuration areas have view keys only, at indexes 39 and 40; the analytics and reports
    /// view key just above takes 38.
    /// </summary>
    public const string ConfigurationsAutomationView        = "configurations.automation.view";

    // Organization
    public const string OrganizationInformationView         = "organization.information.view";
    /// <summary>
    /// Organization keys run from 41 to 52 in declaration order with one index each; information
    /// and organization chart have only view and update keys.
    /// </summary>
    public const string OrganizationInformationUpdate       = "organization.information.update";
    public const string OrganizationLocationsView           = "organization.locations.view";
    public const string OrganizationLocationsCreate         = "organization.locations.create";
    public const string OrganizationLocationsUpdate         = "organization.locations.update";
    public const string OrganizationLocationsDelete         = "organization.locations.delete";
    public const string OrganizationDepartmentsView         = "organization.departments.view";
    public const string OrganizationDepartmentsCreate       = "organization.departments.create";
    public const string OrganizationDepartmentsUpdate       = "organization.departments.update";
    public const string OrganizationDepartmentsDelete       = "organization.departments.delete";
    /// <summary>
    /// The chart key nests "organization-chart" under "organization", so the full value repeats the
    /// word: "organization.organization-chart.view", which maps to 51.
    /// </summary>
    public const string OrganizationChartView               = "organization.organization-chart.view";
    public const string OrganizationChartUpdate             = "organization.organization-chart.update";

    // People
    public const string PeopleRoleAndPermissionsView        = "people.role-and-permissions.view";
    /// <summary>
    /// People keys run from 53 to 64, four actions each for roles and permissions, users, and
    /// teams, one index per key.
    /// </summary>
    public const string PeopleRoleAndPermissionsCreate      = "people.role-and-permissions.create";
    public const string PeopleRoleAndPermissionsUpdate      = "people.role-and-permissions.update";
    public const string PeopleRoleAndPermissionsDelete      = "people.role-and-permissions.delete";
    public const string PeopleUsersView                     = "people.users.view";
    public const string PeopleUsersCreate                   = "people.users.create";
    public const string PeopleUsersUpdate                   = "people.users.update";
    public const string PeopleUsersDelete                   = "people.users.delete";
    public const string PeopleTeamsView                     = "people.teams.view";
    public const string PeopleTeamsCreate                   = "people.teams.create";
    public const string PeopleTeamsUpdate                   = "people.teams.update";
    public const string PeopleTeamsDelete                   = "people.teams.delete";

    // Settings
    public const string SettingsView                        = "settings.view";
    /// <summary>
    /// Settings keys take 65 and 66 and are the last plain lowercase kebab-case keys; from index 67
    /// on the values use PascalCase segments.
    /// </summary>
    public const string SettingsUpdate                      = "settings.update";

    // Compliance Program
    public const string ComplianceProgramHIPAComplianceComplianceOfficersView       = "ComplianceProgram.HIPACompliance.ComplianceOfficers.View";
    /// <summary>
    /// Compliance program keys have three or four PascalCase segments, e.g.
    /// "ComplianceProgram.HIPACompliance.ComplianceOfficers.Update" maps to 68; since matching is
    /// exact, a lowercase variant of the same text maps to 0.
    /// </summary>
    public const string ComplianceProgramHIPAComplianceComplianceOfficersUpdate     = "ComplianceProgram.HIPACompliance.ComplianceOfficers.Update";
    public const string ComplianceProgramHIPAComplianceAssessmentsView              = "ComplianceProgram.HIPACompliance.Assessments.View";
    public const string ComplianceProgramHIPAComplianceAssessmentsUpdate            = "ComplianceProgram.HIPACompliance.Assessments.Update";
    public const string ComplianceProgramHIPAComplianceRemediationView              = "ComplianceProgram.HIPACompliance.Remediation.View";
    public const string ComplianceProgramHIPAComplianceRemediationCreate            = "ComplianceProgram.HIPACompliance.Remediation.Create";
    public const string ComplianceProgramHIPAComplianceRemediationUpdate            = "ComplianceProgram.HIPACompliance.Remediation.Update";
    public const string ComplianceProgramHIPAComplianceRemediationDelete            = "ComplianceProgram.HIPACompliance.Remediation.Delete";
    public const string ComplianceProgramHIPACompliancePoliciesAndProceduresView    = "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.View";
    public const string ComplianceProgramHIPACompliancePoliciesAndProceduresCreate  = "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Create";
    public const string ComplianceProgramHIPACompliancePoliciesAndProceduresUpdate  = "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Update";
    public const string ComplianceProgramHIPACompliancePoliciesAndProceduresDelete  = "ComplianceProgram.HIPACompliance.PoliciesAndProcedures.Delete";
    /// <summary>
    /// Attestation tracking under HIPA compliance has only a view key (79), while the one under
    /// service provider has all four actions (93 to 96).
    /// </summary>
    public const string ComplianceProgramHIPAComplianceAttestationTrackingView      = "ComplianceProgram.HIPACompliance.AttestationTracking.View";
    public const string ComplianceProgramHIPAComplianceAssetsView                   = "ComplianceProgram.HIPACompliance.Assets.View";
    public const string ComplianceProgramHIPAComplianceAssetsCreate                 = "ComplianceProgram.HIPACompliance.Assets.Create";
    public const string ComplianceProgramHIPAComplianceAssetsUpdate                 = "ComplianceProgram.HIPACompliance.Assets.Update";
    public const string ComplianceProgramHIPAComplianceAssetsDelete                 = "ComplianceProgram.HIPACompliance.Assets.Delete";
    /// <summary>
    /// Service provider keys start at index 84 with profiles; the constant name repeats
    /// ServiceProvider because both the group segment and the item segment carry it.
    /// </summary>
    public const string ComplianceProgramServiceProviderServiceProviderProfilesView = "ComplianceProgram.ServiceProvider.ServiceProviderProfiles.View";
    public const string ComplianceProgramServiceProviderServiceProviderProfilesCreate = "ComplianceProgram.ServiceProvider.ServiceProviderProfiles.Create";
    public const string ComplianceProgramServiceProviderServiceProviderProfilesUpdate = "ComplianceProgram.ServiceProvider.ServiceProviderProfiles.Update";
    public const string ComplianceProgramServiceProviderServiceProviderProfilesDelete = "ComplianceProgram.ServiceProvider.ServiceProviderProfiles.Delete";
    /// <summary>
    /// Values are matched character for character, so this key must be passed spelled exactly as
    /// written here to map to 88.
    /// </summary>
    public const string ComplianceProgramServiceProviderRiskQuestionairesView       = "ComplianceProgram.ServiceProvider.RiskQuestionaires.View";
    public const string ComplianceProgramServiceProviderBAAgreementsView            = "ComplianceProgram.ServiceProvider.BAAgreements.View";
    public const string ComplianceProgramServiceProviderBAAgreementsCreate          = "ComplianceProgram.ServiceProvider.BAAgreements.Create";
    public const string ComplianceProgramServiceProviderBAAgreementsUpdate          = "ComplianceProgram.ServiceProvider.BAAgreements.Update";
    public const string ComplianceProgramServiceProviderBAAgreementsDelete          = "ComplianceProgram.ServiceProvider.BAAgreements.Delete";
    public const string ComplianceProgramServiceProviderAttestationTrackingView     = "ComplianceProgram.ServiceProvider.AttestationTracking.View";
    public const string ComplianceProgramServiceProviderAttestationTrackingCreate   = "ComplianceProgram.ServiceProvider.AttestationTracking.Create";
    public const string ComplianceProgramServiceProviderAttestationTrackingUpdate   = "ComplianceProgram.ServiceProvider.AttestationTracking.Update";
    public const string ComplianceProgramServiceProviderAttestationTrackingDelete   = "ComplianceProgram.ServiceProvider.AttestationTracking.Delete";
    /// <summary>
    /// Incident management has no sub-area segment, so its keys have three segments:
    /// "ComplianceProgram.IncidentManagement.View" maps to 97.
    /// </summary>
    public const string ComplianceProgramIncidentManagementView                     = "ComplianceProgram.IncidentManagement.View";
    public const string ComplianceProgramIncidentManagementCreate                   = "ComplianceProgram.IncidentManagement.Create";
    public const string ComplianceProgramIncidentManagementUpdate                   = "ComplianceProgram.IncidentManagement.Update";
    public const string ComplianceProgramIncidentManagementDelete                   = "ComplianceProgram.IncidentManagement.Delete";
    /// <summary>
    /// Badge of compliance has a view key only, at index 101.
    /// </summary>
    public const string ComplianceProgramBadgeOfComplianceView                      = "ComplianceProgram.BadgeOfCompliance.View";
    public const string ComplianceProgramAnalyticsAndReportsView                    = "ComplianceProgram.AnalyticsAndReports.View";
    public const string ComplianceProgramAnalyticsAndReportsCreate                  = "ComplianceProgram.AnalyticsAndReports.Create";
    public const string ComplianceProgramAnalyticsAndReportsUpdate                  = "ComplianceProgram.AnalyticsAndReports.Update";
    public const string ComplianceProgramAnalyticsAndReportsDelete                  = "ComplianceProgram.AnalyticsAndReports.Delete";
    /// <summary>
    /// These scope keys put lowercase "visibility.all", "visibility.team" and "visibility.self"
    /// after PascalCase segments, and in All they take separate indexes 106, 107 and 108 rather
    /// than one shared index.
    /// </summary>
    public const string ComplianceProgramAnalyticsAndReportsAll                     = "ComplianceProgram.AnalyticsAndReports.visibility.all";
    public const string ComplianceProgramAnalyticsAndReportsTeam                    = "ComplianceProgram.AnalyticsAndReports.visibility.team";
    public const string ComplianceProgramAnalyticsAndReportsSelf                    = "ComplianceProgram.AnalyticsAndReports.visibility.self";

    // Compliance Program > Dashboard
    public const string ComplianceProgramDashboardView      = "ComplianceProgram.admin-dashboard.view";
    /// <summary>
    /// The compliance program dashboard reuses the "admin-dashboard" segment under a
    /// "ComplianceProgram." prefix, so "ComplianceProgram.admin-dashboard.view" (109) and
    /// "admin-dashboard.view" (0) are different keys; its scope keys take 110 to 112, one each.
    /// </summary>
    public const string ComplianceProgramDashboardAll       = "ComplianceProgram.admin-dashboard.visibility.all";
    public const string ComplianceProgramDashboardTeam      = "ComplianceProgram.admin-dashboard.visibility.team";
    public const string ComplianceProgramDashboardSelf      = "ComplianceProgram.admin-dashboard.visibility.self";

    /// <summary>
    /// Maps each key to its index: 127 entries, covering every constant above once, with indexes 0
    /// to 112 and no gaps. Entries are ordered by index, but the index is stored data, not the
    /// position: DashboardSelf sits at position 3 with index 1, and TrainingManagementCompanyView
    /// at position 4 has index 2. The field is readonly but the List itself can be changed; Add
    /// appends, so a later duplicate name is never reached by the lookup.
    /// </summary>
    public static readonly List<(int Index, string Name)> All = new()
    {
        (0, DashboardView),
        (1, DashboardAll),
        (1, DashboardTeam),
        (1, DashboardSelf),
        (2, TrainingManagementCompanyView),
        (3, TrainingManagementCompanyCreate),
        (4, TrainingManagementCompanyUpdate),
        (5, TrainingManagementCompanyDelete),
        (6, TrainingManagementCompanyAll),
        (6, TrainingManagementCompanyTeam),
        (6, TrainingManagementCompanySelf),
        (7, TrainingManagementPoliciesView),
        (8, TrainingManagementPoliciesCreate),
        (9, TrainingManagementPoliciesUpdate),
        (10, TrainingManagementPoliciesDelete),
        (11, TrainingManagementPoliciesAll),
        (11, TrainingManagementPoliciesTeam),
        (11, TrainingManagementPoliciesSelf),
        (12, TrainingManagementProceduresView),
        (13, TrainingManagementProceduresCreate),
        (14, TrainingManagementProceduresUpdate),
        (15, TrainingManagementProceduresDelete),
        (16, TrainingManagementProceduresAll),
        (16, TrainingManagementProceduresTeam),
        (16, TrainingManagementProceduresSelf),
        (17, TrainingManagementCoursesView),
        (18, TrainingManagementCoursesCreate),
        (19, TrainingManagementCoursesUpdate),
        (20, TrainingManagementCoursesDelete),
        (21, TrainingManagementCoursesAll),
        (21, TrainingManagementCoursesTeam),
        (21, TrainingManagementCoursesSelf),
        (22, LearningPathView),
        (23, LearningPathCreate),
        (24, LearningPathUpdate),
        (25, LearningPathDelete),
        (26, LearningPathAll),
        (26, LearningPathTeam),
        (26, LearningPathSelf),
        (27, KnowledgeAssessmentsView),
        (28, KnowledgeAssessmentsCreate),
        (29, KnowledgeAssessmentsUpdate),
        (30, KnowledgeAssessmentsDelete),
        (31, KnowledgeAssessmentsAll),
        (31, KnowledgeAssessmentsTeam),
        (31, KnowledgeAssessmentsSelf),
        (32, CertificatesView),
        (33, CertificatesCreate),
        (34, CertificatesUpdate),
        (35, CertificatesDelete),
        (36, RetakeRequestView),
        (37, RetakeRequestUpdate),
        (38, AnalyticsAndReportsView),
        (39, ConfigurationsNotificationsView),
        (40, ConfigurationsAutomationView),
        (41, OrganizationInformationView),
        (42, OrganizationInformationUpdate),
        (43, OrganizationLocationsView),
        (44, OrganizationLocationsCreate),
        (45, OrganizationLocationsUpdate),
        (46, OrganizationLocationsDelete),
        (47, OrganizationDepartmentsView),
        (48, OrganizationDepartmentsCreate),
        (49, OrganizationDepartmentsUpdate),
        (50, OrganizationDepartmentsDelete),
        (51, OrganizationChartView),
        (52, OrganizationChartUpdate),
        (53, PeopleRoleAndPermissionsView),
        (54, PeopleRoleAndPermissionsCreate),
        (55, PeopleRoleAndPermissionsUpdate),
        (56, PeopleRoleAndPermissionsDelete),
        (57, PeopleUsersView),
        (58, PeopleUsersCreate),
        (59, PeopleUsersUpdate),
        (60, PeopleUsersDelete),
        (61, PeopleTeamsView),
        (62, PeopleTeamsCreate),
        (63, PeopleTeamsUpdate),
        (64, PeopleTeamsDelete),
        (65, SettingsView),
        (66, SettingsUpdate),
        (67, ComplianceProgramHIPAComplianceComplianceOfficersView),
        (68, ComplianceProgramHIPAComplianceComplianceOfficersUpdate),
        (69, ComplianceProgramHIPAComplianceAssessmentsView),
        (70, ComplianceProgramHIPAComplianceAssessmentsUpdate),
        (71, ComplianceProgramHIPAComplianceRemediationView),
        (72, ComplianceProgramHIPAComplianceRemediationCreate),
        (73, ComplianceProgramHIPAComplianceRemediationUpdate),
        (74, ComplianceProgramHIPAComplianceRemediationDelete),
        (75, ComplianceProgramHIPACompliancePoliciesAndProceduresView),
        (76, ComplianceProgramHIPACompliancePoliciesAndProceduresCreate),
        (77, ComplianceProgramHIPACompliancePoliciesAndProceduresUpdate),
        (78, ComplianceProgramHIPACompliancePoliciesAndProceduresDelete),
        (79, ComplianceProgramHIPAComplianceAttestationTrackingView),
        (80, ComplianceProgramHIPAComplianceAssetsView),
        (81, ComplianceProgramHIPAComplianceAssetsCreate),
        (82, ComplianceProgramHIPAComplianceAssetsUpdate),
        (83, ComplianceProgramHIPAComplianceAssetsDelete),
        (84, ComplianceProgramServiceProviderServiceProviderProfilesView),
        (85, ComplianceProgramServiceProviderServiceProviderProfilesCreate),
        (86, ComplianceProgramServiceProviderServiceProviderProfilesUpdate),
        (87, ComplianceProgramServiceProviderServiceProviderProfilesDelete),
        (88, ComplianceProgramServiceProviderRiskQuestionairesView),
        (89, ComplianceProgramServiceProviderBAAgreementsView),
        (90, ComplianceProgramServiceProviderBAAgreementsCreate),
        (91, ComplianceProgramServiceProviderBAAgreementsUpdate),
        (92, ComplianceProgramServiceProviderBAAgreementsDelete),
        (93, ComplianceProgramServiceProviderAttestationTrackingView),
        (94, ComplianceProgramServiceProviderAttestationTrackingCreate),
        (95, ComplianceProgramServiceProviderAttestationTrackingUpdate),
        (96, ComplianceProgramServiceProviderAttestationTrackingDelete),
        (97, ComplianceProgramIncidentManagementView),
        (98, ComplianceProgramIncidentManagementCreate),
        (99, ComplianceProgramIncidentManagementUpdate),
        (100, ComplianceProgramIncidentManagementDelete),
        (101, ComplianceProgramBadgeOfComplianceView),
        (102, ComplianceProgramAnalyticsAndReportsView),
        (103, ComplianceProgramAnalyticsAndReportsCreate),
        (104, ComplianceProgramAnalyticsAndReportsUpdate),
        (105, ComplianceProgramAnalyticsAndReportsDelete),
        (106, ComplianceProgramAnalyticsAndReportsAll),
        (107, ComplianceProgramAnalyticsAndReportsTeam),
        (108, ComplianceProgramAnalyticsAndReportsSelf),
        (109, ComplianceProgramDashboardView),
        (110, ComplianceProgramDashboardAll),
        (111, ComplianceProgramDashboardTeam),
        (112, ComplianceProgramDashboardSelf),
    };

    /// <summary>
    /// Returns the index stored in All for the exact key given, scanning All in order; for example
    /// "learning-paths.visibility.team" yields 26, and
    /// "ComplianceProgram.admin-dashboard.visibility.self" yields 112.
    /// </summary>
    public static int GetIndexByPermissionName(string permissionName)
    {
        // FirstOrDefault stops at the first entry whose Name equals the argument under ordinal,
        // case-sensitive comparison, and yields the default tuple (0, null) when nothing matches;
        // a null argument matches no entry, since every Name is non-null.
        var result = All.FirstOrDefault(p => p.Name == permissionName);

        // Tuple != compares both fields, so a found DashboardView entry (0,
        // "admin-dashboard.view") still differs from (0, null) and takes this branch, returning 0.
        if (result != default)
            return result.Index;

        // Reached for an unknown, empty, null or differently cased key, and returns 0, the same
        // value DashboardView maps to, so the result alone does not tell those cases apart.
        return default;
    }
}
