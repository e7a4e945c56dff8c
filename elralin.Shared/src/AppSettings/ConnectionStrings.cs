/*
 * Three connection strings bound from the ConnectionStrings section. They have no validation
 * attributes, so absent keys keep their null default.
 */
using elralin.Shared.Abstractions;

namespace elralin.Shared.AppSettings;

public sealed class ConnectionStrings : IAppOptions
{
    public string Database { get; private init; } = default!;
    public string Collation { get; private init; } = default!;
    public string Cache { get; private init; } = default!;

    public static string ConfigSectionPath => nameof(ConnectionStrings);
}
