// Stand-in for the Utf8Json package, which is not served: only the member that ResponseHandler
// calls, handed on to System.Text.Json. Like Utf8Json it reads public fields and properties by
// their exact names and enums by member name, and throws on malformed JSON.
using System.Text.Json.Serialization;

namespace Utf8Json
{
    public static class JsonSerializer
    {
        private static readonly System.Text.Json.JsonSerializerOptions Options = new()
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public static T Deserialize<T>(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
