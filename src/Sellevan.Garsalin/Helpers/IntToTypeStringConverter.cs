/*
 * Newtonsoft JSON converter, marked obsolete, that produces string values when reading and refuses
 * every write with NotSupportedException.
 */
using System;
using Newtonsoft.Json;

namespace Sellevan.Garsalin.Helpers
{
    [Obsolete]
    internal class IntToTypeStringConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
            throw new NotSupportedException();
        
        /// <summary>
        /// A JSON string token comes back as its text, and any token type other than null, string
        /// or integer yields null.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type? objectType, object? existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                // JSON null is accepted only when the target is Nullable<T>. A plain string target
                // throws InvalidOperationException, and a null objectType makes IsNullableType
                // throw ArgumentNullException.
                case JsonToken.Null:
                    if (!IsNullableType(objectType))
                    {
                        throw new InvalidOperationException(string.Format("Cannot convert null value to {0}.", objectType));
                    }
                    return null;
                case JsonToken.String:
                    string? s = reader.Value?.ToString();
                    return s;
                case JsonToken.Integer:
                    return "TOP";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Accepts every type, so the converter applies to any type it is attached to or registered
        /// for.
        /// </summary>
        public override bool CanConvert(Type? objectType)
        {
            return true;
        }
        
        public static bool IsNullableType(Type? t)
        {
            if (t == null)
            {
                throw new ArgumentNullException(nameof(t));
            }

            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
