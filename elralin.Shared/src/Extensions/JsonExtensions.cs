using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace elralin.Shared.Extensions;

/// <summary>
/// Reads JSON text into objects with Newtonsoft.Json, so the [JsonProperty] names on the types are
/// honoured; property names match without regard to case and enums may be written by name.
/// </summary>
public static class JsonExtensions
{
    private static readonly JsonSerializerSettings Settings = new()
    {
        Converters = { new StringEnumConverter() }
    };

    public static T? FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json, Settings);
}
