/*
 * Maps Gender to and from JSON strings: writing emits lowercase text ("m", "f"), while reading
 * ignores case, so "M" and "m" both give Gender.M.
 */
using System;
using System.Text.Json.Serialization;
using Jalvevel.Api.Client.Enums;

namespace Jalvevel.Api.Client.JsonConvertors {
    internal class GenderEnumConverter : JsonConverter<Gender> {
        public override Gender Read(
            ref System.Text.Json.Utf8JsonReader reader,
            Type typeToConvert,
            System.Text.Json.JsonSerializerOptions options) {
            string value = reader.GetString();
            // A JSON null yields default(Gender), which is M, and text naming no member makes
            // Enum.Parse throw.
            if (value is null)
                return default;
            return (Gender)Enum.Parse(typeof(Gender), value, true);
        }

        public override void Write(
            System.Text.Json.Utf8JsonWriter writer,
            Gender value,
            System.Text.Json.JsonSerializerOptions options) {
            writer.WriteStringValue(value.ToString().ToLower());
        }
    }
}
