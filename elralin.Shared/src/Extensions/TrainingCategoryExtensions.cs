using elralin.Shared.Enums.Training;

namespace elralin.Shared.Extensions;

/// <summary>
/// Labels and feature rules for training categories.
/// </summary>
public static class TrainingCategoryExtensions
{
    /// <summary>
    /// Unlisted values fall back to their Display name, so new enum members never throw here.
    /// </summary>
    public static string ToDisplayName(this TrainingCategoryEnum category)
    {
        // "Compliance Course" is shown for HippaCourses, not a HIPAA-prefixed label like the other
        // two HIPAA categories.
        return category switch
        {
            TrainingCategoryEnum.Company  => "Company",
            TrainingCategoryEnum.Policies => "Policy",
            TrainingCategoryEnum.Procedures => "Procedure",
            TrainingCategoryEnum.Courses => "General Course",
            TrainingCategoryEnum.HippaCourses => "Compliance Course",
            TrainingCategoryEnum.HippaPolicies => "HIPAA Policy",
            TrainingCategoryEnum.HippaProcedures => "HIPAA Procedure",
            _                             => category.GetDisplayName()
        };
    }

    /// <summary>
    /// Unlike ToDisplayName, an unmapped category throws here, so every new member needs an entry
    /// added.
    /// </summary>
    public static string ToTypeName(this TrainingCategoryEnum category)
    {
        // Courses maps to "Course" here but to "General Course" in ToDisplayName; the two lists
        // are kept apart on purpose in the code.
        return category switch
        {
            TrainingCategoryEnum.Procedures => "Procedure",
            TrainingCategoryEnum.Courses => "Course",
            TrainingCategoryEnum.HippaCourses => "Hippa Course",
            TrainingCategoryEnum.Company => "Company",
            TrainingCategoryEnum.Policies => "Policy",
            TrainingCategoryEnum.HippaPolicies => "HIPAA Policy",
            TrainingCategoryEnum.HippaProcedures => "HIPAA Procedure",
            _                             => throw new NotImplementedException($"{nameof(TrainingCategoryEnum)}.{category} has no type name mapping.")
        };
    }

    /// <summary>
    /// Returns true for HIPAA and non-HIPAA Policy and Procedure categories.
    /// </summary>
    public static bool IsPolicyOrProcedure(this TrainingCategoryEnum category) =>
        category is TrainingCategoryEnum.Policies
                 or TrainingCategoryEnum.Procedures
                 or TrainingCategoryEnum.HippaPolicies
                 or TrainingCategoryEnum.HippaProcedures;

    /// <summary>
    /// Feature-level whitelist: which training categories are allowed to
    /// opt-in for a training completion certificate.
    ///
    /// <para>Allowed:
    /// <list type="bullet">
    /// <item><c>Company</c></item>
    /// <item><c>Courses</c></item>
    /// <item><c>HippaCourses</c></item>
    /// </list></para>
    /// </summary>
    public static bool SupportsCertificate(this TrainingCategoryEnum category) =>
        category == TrainingCategoryEnum.Company
     || category == TrainingCategoryEnum.Courses
     || category == TrainingCategoryEnum.HippaCourses;

    /// <summary>
    /// Feature-level whitelist: which training categories are allowed to
    /// opt-in for an employee attestation on completion.
    ///
    /// <para>Allowed: all the categories classified as policy or
    /// procedure under <see cref="IsPolicyOrProcedure"/>.</para>
    /// </summary>
    public static bool SupportsAttestation(this TrainingCategoryEnum category) =>
        category.IsPolicyOrProcedure();
}
