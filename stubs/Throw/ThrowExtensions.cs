// Stand-in for the Throw NuGet package (not served here): only the member this project calls.
namespace Throw;

public static class ThrowExtensions
{
    /// <summary>
    /// Throws ArgumentNullException, naming the checked expression, when the value is null.
    /// </summary>
    public static T ThrowIfNull<T>(this T? value,
        [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(value))] string? paramName = null) where T : class =>
        value ?? throw new ArgumentNullException(paramName);
}
