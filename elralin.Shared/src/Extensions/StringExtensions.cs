/*
 * Turns null, empty or whitespace-only strings into null and returns all other strings unchanged.
 */
namespace elralin.Shared.Extensions;

public static class StringExtensions
{
    public static string? NullIfWhiteSpace(this string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? null
            : value;
    }
}
