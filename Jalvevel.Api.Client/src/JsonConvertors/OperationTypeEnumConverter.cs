/*
 * Maps OperationType to and from JSON strings: writing emits uppercase text ("CREDIT", "DEBIT"),
 * while reading ignores case, so "debit" and "Debit" both give Debit.
 */
using System;
using System.Text.Json.Serialization;
using Jalvevel.Api.Client.Enums;

namespace Jalvevel.Api.Client.JsonConvertors {
    internal class OperationTypeEnumConverter : JsonConverter<OperationType> {
        public override OperationType Read(
            ref System.Text.Json.Utf8JsonReader reader,
            Type typeToConvert,
            System.Text.Json.JsonSerializerOptions options) {
            string value = reader.GetString();
            // A JSON null falls back to default(OperationType), which is Credit, and text naming
            // no member makes Enum.Parse throw.
            if (value is null)
                return default;
            return (OperationType)Enum.Parse(typeof(OperationType), value, true);
        }

        public override void Write(
            System.Text.Json.Utf8JsonWriter writer,
            OperationType value,
            System.Text.Json.JsonSerializerOptions options) {
            writer.WriteStringValue(value.ToString().ToUpper());
        }
    }
}
