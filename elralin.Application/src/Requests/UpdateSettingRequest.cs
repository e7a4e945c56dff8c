/*
 * Carries optional timezone, format and watermark settings for an update, validated through
 * LazyValidator with a validator that declares no rules.
 */
using FluentValidation;
using FluentValidation.Results;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests;

public class UpdateSettingRequest : BaseRequestWithValidation
{
    public string? Timezone { get; set; }
    public string? DateFormat { get; set; }
    public string? TimeFormat { get; set; }
    public string? WaterMarkText { get; set; }
    public int FontSize { get; set; }
    public string Opacity { get; set; }
    /// <summary>
    /// The outcome goes to the inherited ValidationResult, so callers read it from there after
    /// awaiting.
    /// </summary>
    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateSettingRequestValidator>(this);
    }
}

/// <summary>
/// No rules of its own: every setting may be left unset.
/// </summary>
public class UpdateSettingRequestValidator : AbstractValidator<UpdateSettingRequest>
{
}
