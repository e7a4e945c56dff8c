/*
 * Carries the texts and element positions for updating a certificate, together with the
 * FluentValidation rules that check them. ValidateAsync runs UpdateCertificateRequestValidator
 * through LazyValidator and stores the outcome in ValidationResult, so the request validates
 * itself before use. The validator requires the sub text, presentation phrase and description to
 * be present and at least two characters long. It limits each of the twelve X and Y coordinates to
 * 0 through 990 inclusive.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.CertificateRequests;

/// <summary>
/// Holds only a path string and has no validation of its own.
/// </summary>
public class SignatureRequest
{
    public string Path { get; set; }
}
/// <summary>
/// The twelve coordinates are doubles, so fractional positions are allowed: 989.5 and 990 pass the
/// range rules, while 990.1 and -0.5 fail.
/// </summary>
public class UpdateCertificateRequest : BaseRequestWithValidation
{
    public string SubText { get; set; }
    public string PresentationPhrase { get; set; }
    public string Description { get; set; }
    
    public double LogoPositionX {get; set;}
    public double LogoPositionY {get; set;}
    public double PlaceholderPositionX {get; set;}
    public double PlaceholderPositionY {get; set;}
    public double SignaturePositionX {get; set;}
    public double SignaturePositionY {get; set;}
    public double SubTextPositionX {get; set;}
    public double SubTextPositionY {get; set;}
    public double PresentationPhrasePositionX {get; set;}
    public double PresentationPhrasePositionY {get; set;}
    public double DescriptionPositionX {get; set;}
    public double DescriptionPositionY {get; set;}

    /// <summary>
    /// Overwrites ValidationResult with a fresh result on each call; callers must await this before
    /// reading ValidationResult.
    /// </summary>
    public async override Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateCertificateRequestValidator>(this);
    }
}

/// <summary>
/// WithName sets the text substituted for {PropertyName}, so an empty SubText reports "certificate
/// sub text is required."; NotEmpty also rejects whitespace-only text, while a one-character value
/// such as "A" fails only the minimum-length rule.
/// </summary>
public class UpdateCertificateRequestValidator : AbstractValidator<UpdateCertificateRequest>
{
    /// <summary>
    /// Rules run without stopping at the first failure, so "" fails both NotEmpty and
    /// MinimumLength, whereas null fails only NotEmpty because length rules pass null values; all
    /// position rules share the 0 to 990 range.
    /// </summary>
    public UpdateCertificateRequestValidator()
    {
        // Validate SubText
        RuleFor(x => x.SubText)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .MinimumLength(2).WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("certificate sub text");

        // Validate PresentationPhrase
        RuleFor(x => x.PresentationPhrase)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .MinimumLength(2).WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("certificate presentation phrase");

        // Validate Description
        RuleFor(x => x.Description)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .MinimumLength(2).WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("certificate description");

        // Validate Logo X position
        RuleFor(x => x.LogoPositionX)
        .InclusiveBetween(0, 990).WithMessage("Logo X position must be between 0 and 990.");

        // Validate Logo Y position
        RuleFor(x => x.LogoPositionY)
        .InclusiveBetween(0, 990).WithMessage("Logo Y position must be between 0 and 990.");

        // Validate Placeholder X position
        RuleFor(x => x.PlaceholderPositionX)
        .InclusiveBetween(0, 990).WithMessage("Placeholder X position must be between 0 and 990.");

        // Validate Placeholder Y position
        RuleFor(x => x.PlaceholderPositionY)
        .InclusiveBetween(0, 990).WithMessage("Placeholder Y position must be between 0 and 990.");

        // Validate Signature X position
        RuleFor(x => x.SignaturePositionX)
        .InclusiveBetween(0, 990).WithMessage("Signature X position must be between 0 and 990.");

        // Validate Signature Y position
        RuleFor(x => x.SignaturePositionY)
        .InclusiveBetween(0, 990).WithMessage("Signature Y position must be between 0 and 990.");

        // Validate SubText X position
        RuleFor(x => x.SubTextPositionX)
        .InclusiveBetween(0, 990).WithMessage("SubText X position must be between 0 and 990.");

        // Validate SubText Y position
        RuleFor(x => x.SubTextPositionY)
        .InclusiveBetween(0, 990).WithMessage("SubText Y position must be between 0 and 990.");

        // Validate Presentation Phrase X position
        RuleFor(x => x.PresentationPhrasePositionX)
        .InclusiveBetween(0, 990).WithMessage("PresentationPhrase X position must be between 0 and 990.");

        // Validate Presentation Phrase Y position
        RuleFor(x => x.PresentationPhrasePositionY)
        .InclusiveBetween(0, 990).WithMessage("PresentationPhrase Y position must be between 0 and 990.");

        // Validate Description X position
        RuleFor(x => x.DescriptionPositionX)
        .InclusiveBetween(0, 990).WithMessage("Description X position must be between 0 and 990.");

        // Validate Description Y position
        RuleFor(x => x.DescriptionPositionY)
        .InclusiveBetween(0, 990).WithMessage("Description Y position must be between 0 and 990.");
    
    }
}
