// Stand-in for Topten.JsonKit, not the real package: hands on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Topten.JsonKit;

public static class Json
{
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    // Throws JsonException on bad JSON. Values of a top-level Dictionary<string, object> become
    // string, long, double, bool or null; anything else stays a JsonElement.
    public static T Parse<T>(string json)
    {
        var result = JsonSerializer.Deserialize<T>(json, options);
        if (result is Dictionary<string, object> dict)
            foreach (var key in dict.Keys.ToList())
                dict[key] = plain(dict[key]);
        return result;
    }

    public static string Format(object value) =>
        JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), options);

    static object plain(object value)
    {
        if (!(value is JsonElement e))
            return value;
        switch (e.ValueKind)
        {
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            case JsonValueKind.Null: return null;
            default: return e;
        }
    }
}
