using FluentValidation;
using elralin.Shared.Constants;

namespace elralin.Shared.Extensions;

/// <summary>
/// Rules shared by the request validators.
/// </summary>
public static class ValidatorExtensions
{
    /// <summary>
    /// The text must match RegexPatterns.EmailRegexPattern.
    /// </summary>
    public static IRuleBuilderOptions<T, string> IsValidEmailAddress<T>(this IRuleBuilder<T, string> ruleBuilder) =>
        ruleBuilder.Matches(RegexPatterns.EmailRegexPattern);
}
