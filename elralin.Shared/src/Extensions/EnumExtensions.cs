using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace elralin.Shared.Extensions;

/// <summary>
/// Labels for enum values.
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// The Name of the value's [Display] attribute, or the value's own name when it has none.
    /// </summary>
    public static string GetDisplayName(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? value.ToString();
}
