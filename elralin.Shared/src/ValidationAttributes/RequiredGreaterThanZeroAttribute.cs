using System.ComponentModel.DataAnnotations;

namespace elralin.Shared.ValidationAttributes;

/// <summary>
/// A number that must be present and greater than zero.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class RequiredGreaterThanZeroAttribute : ValidationAttribute
{
    public RequiredGreaterThanZeroAttribute() : base("The {0} field must be greater than zero.")
    {
    }

    public override bool IsValid(object? value) =>
        value is not null && Convert.ToDecimal(value) > 0;
}
