/*
 * Models the per-action result of a Leanplum response and supplies a System.Text.Json converter
 * that turns any JSON object into a Dictionary<string, object> of plain values. Read walks the
 * properties of one object and hands each value to ReadValue, which calls back into Read for
 * nested objects and loops for arrays, so both move the same reader forward. Write sends each
 * value back through JsonSerializer according to its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obvabex.Desktop.Services.Models
{
    /// <summary>
    /// One element of a Leanplum "response" list: the fields every action answers with.
    /// </summary>
    public class LeanplumActionResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Reads a JSON object into plain .NET values: string, long or double, bool, null, and
        /// nested dictionaries and lists, instead of JsonElement.
        /// </summary>
        public class DictionaryStringObjectJsonConverter : JsonConverter<Dictionary<string, object>>
        {
            public override Dictionary<string, object> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                {
                    throw new JsonException($"Expected an object, got {reader.TokenType}");
                }

                var dictionary = new Dictionary<string, object>();
                // Each pass starts on a property name. The loop stops on the object's closing
                // brace, so Read returns with the reader on EndObject, which is where
                // JsonConverter expects Read to leave it.
                while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                {
                    var key = reader.GetString();
                    reader.Read();
                    // The earlier Read moves from the name onto its value; a repeated key keeps
                    // the last value.
                    dictionary[key] = ReadValue(ref reader, options);
                }
                return dictionary;
            }

            public override void Write(Utf8JsonWriter writer, Dictionary<string, object> value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                foreach (var pair in value)
                {
                    writer.WritePropertyName(pair.Key);
                    // A null value is serialized as typeof(object), which writes JSON null.
                    JsonSerializer.Serialize(writer, pair.Value, pair.Value?.GetType() ?? typeof(object), options);
                }
                writer.WriteEndObject();
            }

            private object ReadValue(ref Utf8JsonReader reader, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.String:
                        return reader.GetString();
                    case JsonTokenType.Number:
                        // Integers that fit in a long stay exact (42 gives long 42), while 1.5 or
                        // 1e30 fails TryGetInt64 and comes back as a double.
                        return reader.TryGetInt64(out var number) ? (object)number : reader.GetDouble();
                    case JsonTokenType.True:
                        return true;
                    case JsonTokenType.False:
                        return false;
                    case JsonTokenType.StartObject:
                        return Read(ref reader, typeof(Dictionary<string, object>), options);
                    case JsonTokenType.StartArray:
                        var list = new List<object>();
                        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                        {
                            list.Add(ReadValue(ref reader, options));
                        }
                        return list;
                    default:
                        // JSON null, and any other token type, reads as null.
                        return null;
                }
            }
        }
    }
}
