/*
 * Builds the metadata record for one training category. Display name, type name and the
 * certificate and attestation flags come from extension methods on the category enum. The
 * associated item type and the notification title come from two private switch tables in this
 * class. GetMetadata is the only public entry point, and the helpers are stateless lookups that
 * can be called in any order.
 */
using elralin.Application.Interfaces.TrainingCategoryInfo;
using elralin.Application.Models.TrainingCategoryInfo;
using elralin.Shared.Enums.Training;
using elralin.Shared.Extensions;

namespace elralin.Application.Services.TrainingCategoryInfo
{
    public class TrainingCategoryMetadataFactory : ITrainingCategoryMetadataFactory
    {
        /// <summary>
        /// Each value is computed on its own and passed by position. The argument order must match
        /// the TrainingCategoryMetadata constructor, because four arguments are strings and two are
        /// bools, so a swapped pair would still compile.
        /// </summary>
        public TrainingCategoryMetadata GetMetadata(TrainingCategoryEnum category)
        {
            var displayName = category.ToDisplayName();
            var typeName = category.ToTypeName();
            var associatedItemType = GetAssociatedItemType(category);
            var notificationTitle = GetNotificationTitle(category);
            var supportsCertificate = category.SupportsCertificate();
            var supportsAttestation = category.SupportsAttestation();

            return new TrainingCategoryMetadata(
                displayName,
                typeName,
                associatedItemType,
                notificationTitle,
                supportsCertificate,
                supportsAttestation
            );
        }

        /// <summary>
        /// Returns the singular item-type name for the category, for example Policies gives
        /// "Policy". A value with no listed arm, such as an integer cast into the enum, falls back
        /// to "Company".
        /// </summary>
        private static string GetAssociatedItemType(TrainingCategoryEnum category)
        {
            return category switch
            {
                TrainingCategoryEnum.Company => "Company",
                TrainingCategoryEnum.Policies => "Policy",
                TrainingCategoryEnum.Procedures => "Procedure",
                TrainingCategoryEnum.Courses => "Course",
                TrainingCategoryEnum.HippaCourses => "HippaCourse",
                TrainingCategoryEnum.HippaPolicies => "HippaPolicy",
                TrainingCategoryEnum.HippaProcedures => "HippaProcedure",
                _ => "Company"
            };
        }

        /// <summary>
        /// Uses the same fallback as the item-type table. A category with no listed arm gets the
        /// generic title also used for Company.
        /// </summary>
        private static string GetNotificationTitle(TrainingCategoryEnum category)
        {
            return category switch
            {
                TrainingCategoryEnum.Company => "User completed training",
                TrainingCategoryEnum.Policies => "User completed policy",
                TrainingCategoryEnum.Procedures => "User completed procedure",
                TrainingCategoryEnum.Courses => "User completed general course",
                TrainingCategoryEnum.HippaCourses => "User completed compliance course",
                TrainingCategoryEnum.HippaPolicies => "User completed hippa policy",
                TrainingCategoryEnum.HippaProcedures => "User completed hippa procedure",
                _ => "User completed training"
            };
        }
    }
}
