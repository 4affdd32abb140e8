/*
 * Turns objects into JSON text and back with the same settings in both directions: camel-case
 * property names plus the gender and operation-type converters, built anew on every call.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Jalvevel.Api.Client.JsonConvertors;

namespace Jalvevel.Api.Client.Extensions
{
    internal static class SerializeExtension
    {
        public static string SerializeToJson(this object value)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            // With both converters registered, enum values are written as strings rather than
            // numbers, while JsonPropertyName attributes still override the camel-case policy.
            options.Converters.Add(new OperationTypeEnumConverter());
            options.Converters.Add(new GenderEnumConverter());
            return JsonSerializer.Serialize(value, options);
        }

        public static T DeserializeFromJson<T>(this string value)
            where T : class
        {
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };
            // Matches the converters in SerializeToJson, so enum text written there parses back
            // here.
            options.Converters.Add(new OperationTypeEnumConverter());
            options.Converters.Add(new GenderEnumConverter());
            return JsonSerializer.Deserialize<T>(value, options);
        }
    }
}
