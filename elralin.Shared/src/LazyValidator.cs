using System.Collections.Concurrent;
using FluentValidation;
using FluentValidation.Results;

namespace elralin.Shared;

/// <summary>
/// Validates an instance with a validator that is made on first use and then reused.
/// </summary>
public static class LazyValidator
{
    private static readonly ConcurrentDictionary<Type, IValidator> Validators = new();

    public static Task<ValidationResult> ValidateAsync<TValidator>(object instance) where TValidator : IValidator, new()
    {
        var validator = Validators.GetOrAdd(typeof(TValidator), _ => new TValidator());
        return validator.ValidateAsync(new ValidationContext<object>(instance));
    }
}
