/*
 * Positional record bundling display strings and two capability flags; equality compares all six
 * values.
 */
namespace elralin.Application.Models.TrainingCategoryInfo;

public record TrainingCategoryMetadata(string DisplayName,
    string TypeName,
    string AssociatedItemType,
    string NotificationTitle,
    bool SupportsCertificate,
    bool SupportsAttestation);
