using FluentValidation.Results;

namespace elralin.Shared.Result;

/// <summary>
/// The validation failures that a bad request carries back to the caller.
/// </summary>
public sealed class ErrorList(IEnumerable<ValidationFailure> errors)
{
    public List<ValidationFailure> Errors { get; } = [.. errors];
}
