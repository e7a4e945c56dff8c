using System.Text.Json;
using System.Text.Json.Serialization;

namespace elralin.Shared.Extensions;

/// <summary>
/// Reads JSON text into objects; property names match without regard to case and enums may be
/// written by name.
/// </summary>
public static class JsonExtensions
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    public static T? FromJson<T>(this string json) => JsonSerializer.Deserialize<T>(json, Options);
}
