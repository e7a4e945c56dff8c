namespace elralin.Shared.Extensions;

/// <summary>
/// Normalizes notification text.
/// </summary>
public static class NotificationDescriptionExtensions
{
    /// <summary>
    /// Matching ignores case, so the phrase is removed whatever capitalisation the stored text
    /// uses.
    /// </summary>
    private const string PleaseLogInPhrase = "Please log in to your account";

    /// <summary>
    /// Removes the "Please log in to your account..." sentence from a notification description (e.g. in-app only).
    /// </summary>
    public static string StripPleaseLogInSentenceForInApp(this string description)
    {
        // Null comes back as an empty string and whitespace-only text comes back unchanged, so
        // callers never get null.
        if (string.IsNullOrWhiteSpace(description))
            return description ?? string.Empty;

        // Only the first occurrence is removed; a second copy of the phrase stays in the text.
        var idx = description.IndexOf(PleaseLogInPhrase, StringComparison.OrdinalIgnoreCase);
        if (idx < 0)
            return description;

        var removeStart = idx;
        // Takes the single space before the phrase too, so "Done. Please log in to your account."
        // becomes "Done." with no trailing gap.
        if (idx >= 1 && description[idx - 1] == ' ')
            removeStart = idx - 1;

        // Without a following period the rest of the text is dropped from the phrase onward.
        var sentenceEnd = description.IndexOf('.', idx);
        var removeEnd = sentenceEnd < 0 ? description.Length : sentenceEnd + 1;

        // TrimEnd tidies what is left once the sentence at the end is removed.
        return description.Remove(removeStart, removeEnd - removeStart).TrimEnd();
    }
}
