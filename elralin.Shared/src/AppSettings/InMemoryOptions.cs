/*
 * Two flags from the InMemoryOptions section; each is false unless configuration sets it.
 */
using elralin.Shared.Abstractions;

namespace elralin.Shared.AppSettings;

public sealed class InMemoryOptions : IAppOptions
{
    public bool Database { get; private init; }
    public bool Cache { get; private init; }

    public static string ConfigSectionPath => nameof(InMemoryOptions);
}
