/*
 * Checks an uploaded HIPAA agreement request: the asset id must be a non-empty GUID, the agreement
 * type a defined enum member, and the file present, non-zero in length, ending in .pdf, .docx or
 * .doc (any letter case), and no larger than 52428800 bytes (50 × 1024 × 1024). Each file
 * predicate tests for null itself, so it never dereferences a missing file; the size rule also
 * runs only when a file is attached.
 */
using FluentValidation;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

/// <summary>
/// Validator for AddHipaaAgreementRequest.
/// </summary>
public class AddHipaaAgreementRequestValidator : AbstractValidator<AddHipaaAgreementRequest>
{
    public AddHipaaAgreementRequestValidator()
    {
        RuleFor(x => x.AssetId)
            .NotEmpty()
            .WithMessage("Asset Id is required.");

        // IsInEnum rejects integers cast to the enum that match no declared member.
        RuleFor(x => x.HipaaAgreementType)
            .IsInEnum()
            .WithMessage("HIPAA Agreement Type is required and must be a valid value.");

        // Validate that file is required
        RuleFor(x => x.AgreementFile)
            .NotNull()
            .WithMessage("HIPAA Agreement file is required.")
            .Must(file => file != null && file.Length > 0)
            .WithMessage("HIPAA Agreement file cannot be empty.")
            .Must(file => file != null && IsValidFileType(file.FileName))
            .WithMessage("Invalid file type. Only PDF, DOCX, and DOC files are allowed.");

        // File size validation when file is provided
        RuleFor(x => x.AgreementFile)
            .Must(file => file == null || file.Length <= 52428800) // 50MB
            .When(x => x.AgreementFile != null)
            .WithMessage("File size cannot exceed 50MB.");
    }

    /// <summary>
    /// Validates if the file type is allowed (PDF, DOCX, DOC)
    /// </summary>
    private static bool IsValidFileType(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            return false;

        var allowedExtensions = new[] { ".pdf", ".docx", ".doc" };
        // GetExtension keeps the leading dot and ToLower folds case, so "Plan.PDF" gives ".pdf"
        // and passes, "plan.pdf.exe" gives ".exe" and fails, and a name with no extension gives an
        // empty string that matches nothing.
        var fileExtension = Path.GetExtension(fileName).ToLower();
        return allowedExtensions.Contains(fileExtension);
    }
}
