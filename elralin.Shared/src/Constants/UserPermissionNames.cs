/*
 * Defines user permission names as string constants and pairs each one with a fixed index in All,
 * so a permission name can be turned into a number. GetIndexByPermissionName searches All in order
 * by exact, case-sensitive text and returns the paired index. It falls back to 0 for unknown
 * names, and 0 is also DashboardView's index.
 */
using System.Collections.Generic;
using System.Linq;

namespace elralin.Shared.Constants
{
    public static class UserPermissionNames
    {
        /// <summary>
        /// Each index equals the entry's position. Changing an index changes what
        /// GetIndexByPermissionName returns for that name.
        /// </summary>
        public readonly static List<(int, string)> All =
        [
            (0, DashboardView),
            (1, TrainingsCompanyView),
            (2, TrainingsCompanyDownload),
            (3, TrainingsPoliciesView),
            (4, TrainingsPoliciesDownload),
            (5, TrainingsProceduresView),
            (6, TrainingsProceduresDownload),
            (7, TrainingsCoursesView),
            (8, TrainingsCoursesDownload),
            (9, LearningPathsView),
            (10, KnowledgeAssessmentsView),
            (11, CertificatesView),
            (12, CertificatesDownload),
            (13, HipaaPoliciesAndProceduresView),
            (14, ReportIncidentView),
            (15, ReportsAndAnalyticsView),
            (16, HippaPoliciesAndProceduresView)
        ];

        public const string DashboardView = "user-dashboard.view";

        public const string TrainingsCompanyView = "my-training.company.view";
        public const string TrainingsCompanyDownload = "my-training.company.download";
        public const string TrainingsPoliciesView = "my-training.policies.view";
        public const string TrainingsPoliciesDownload = "my-training.policies.download";
        public const string TrainingsProceduresView = "my-training.procedures.view";
        public const string TrainingsProceduresDownload = "my-training.procedures.download";
        public const string TrainingsCoursesView = "my-training.courses.view";
        public const string TrainingsCoursesDownload = "my-training.courses.download";

        public const string LearningPathsView = "user-learning-paths.view";
        public const string KnowledgeAssessmentsView = "user-knowledge-assessments.view";
        public const string CertificatesView = "my-certificates.view";
        public const string CertificatesDownload = "my-certificates.download";
        public const string HipaaPoliciesAndProceduresView = "hipaa-policies-and-procedures.view";
        public const string ReportIncidentView = "report-incident.view";
        public const string ReportsAndAnalyticsView = "reports-and-analytics.view";

        /// <summary>
        /// This is distinct from HipaaPoliciesAndProceduresView because its spelling and casing
        /// differ, so the two names map to indexes 13 and 16.
        /// </summary>
        public const string HippaPoliciesAndProceduresView = "HippaPolicies-And-Procedures.view";

        public static int GetIndexByPermissionName(string permissionName)
        {
            // Linear scan with ordinal string equality, so a null name matches nothing. With no
            // match, FirstOrDefault yields the default tuple (0, null).
            var tupleValue = All.FirstOrDefault(p => p.Item2 == permissionName);

            // A real match always has a non-null name and so differs from (0, null). Example:
            // "my-certificates.view" gives 11, while "unknown" gives 0, the same value as
            // DashboardView.
            return tupleValue != default ? tupleValue.Item1 : 0;
        }
    }
}
