using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OBRIVIA.Backend.Implementations
{
    public class CustomJsonConverter : JsonConverter<object>
    {
        // Deserialización: determina el tipo real
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.True)
                return true;

            if (reader.TokenType == JsonTokenType.False)
                return false;

            if (reader.TokenType == JsonTokenType.Number)
            {
                if (reader.TryGetInt64(out long l))
                    return l;

                return reader.GetDouble();
            }

            if (reader.TokenType == JsonTokenType.String)
            {
                if (reader.TryGetDateTime(out DateTime datetime))
                    return datetime;

                return reader.GetString() ?? "";
            }

            // Convertir el JsonElement en un JsonDocument estable y clonado
            using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
            {
                return doc.RootElement.Clone(); // <-- CLONAR para que el JsonDocument antiguo no se invalide
            }
        }

        // Serialización: nulos y objetos sin tipo concreto
        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            if (value == null || value is DBNull)
            {
                writer.WriteNullValue();
                return;
            }

            var type = value.GetType();

            // Si el objeto real es un object sin tipo concreto, escribir {}
            if (type == typeof(object))
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
                return;
            }

            JsonSerializer.Serialize(writer, value, type, options);
        }
    }
}
