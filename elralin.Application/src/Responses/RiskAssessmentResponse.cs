/*
 * Groups a service provider's vendor risk assessments into assigned ones and uploaded ones, both
 * in the same VendorAssessmentInfo shape. Both lists start null despite their non-nullable type,
 * so whoever builds this must assign them before they are read.
 */
namespace elralin.Application.Responses;

public class RiskAssessmentResponse
{
    public Guid ServiceProviderId { get; set; }
    public List<VendorAssessmentInfo> AssignedAssessments { get; set; } = null!;
    public List<VendorAssessmentInfo> UploadedAssessments { get; set; } = null!;
}

/// <summary>
/// Serves both kinds of assessment: question counts and sent or completed times belong to assigned
/// ones, file and manual risk fields to uploaded ones, and IsUploadedAssessment tells which set to
/// read.
/// </summary>
public class VendorAssessmentInfo
{
    public Guid Id { get; set; }
    public string? AssessmentId { get; set; }
    public Shared.Enums.ComplianceManagement.VendorRiskAssessmentStatus? Status { get; set; }
    public string? StatusDisplay { get; set; }
    public int? TotalQuestions { get; set; }
    public int? AnsweredQuestions { get; set; }
    public string? SentAt { get; set; }
    public string? SentAtDate { get; set; }
    public string? SentAtTime { get; set; }
    public string? CompletedAt { get; set; }
    public string? CompletedAtDate { get; set; }
    public string? CompletedAtTime { get; set; }
    /// <summary>
    /// Each enum value has a Display string beside it, both nullable, so a reader should not assume
    /// that one being set implies the other is.
    /// </summary>
    public Shared.Enums.ServiceProviderRiskLevelEnum? RiskLevel { get; set; }
    public string? RiskLevelDisplay { get; set; }

    // Uploaded assessment fields
    public bool IsUploadedAssessment { get; set; }
    public string? ViewLink { get; set; }
    public string? FilePath { get; set; }
    public string? FileName { get; set; }
    public string? ExtensionType { get; set; }
    public Shared.Enums.ServiceProviderRiskLevelEnum? ManualRiskLevel { get; set; }
    public string? ManualRiskLevelDisplay { get; set; }
    public string? UploadedAt { get; set; }
    public string? UploadedAtDate { get; set; }
    public string? UploadedAtTime { get; set; }
    public string? UploadedByName { get; set; }
}
