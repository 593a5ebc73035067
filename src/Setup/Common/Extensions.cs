/*
 * Extension helpers that turn any value into indented JSON text and back, using System.Text.Json.
 */
using System.Text.Json;

namespace Setup.Common
{
    public static class Extensions
    {
        public static string ToJSON<T>(this T item)
        {
            JsonSerializerOptions _Option = new JsonSerializerOptions() { WriteIndented=true};
            return JsonSerializer.Serialize(item, _Option);
        }

        public static T? ToObject<T>(this string str)
        {
            // Uses default options, unlike ToJSON's indented ones.
            return JsonSerializer.Deserialize<T>(str);
        }
    }
}
