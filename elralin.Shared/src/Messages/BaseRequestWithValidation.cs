using FluentValidation.Results;

namespace elralin.Shared.Messages;

/// <summary>
/// A request that validates itself: ValidateAsync fills ValidationResult, IsValid reads it.
/// </summary>
public abstract class BaseRequestWithValidation
{
    [System.Text.Json.Serialization.JsonIgnore]
    public ValidationResult ValidationResult { get; protected set; } = new();

    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsValid => ValidationResult.IsValid;

    public abstract Task ValidateAsync();
}
