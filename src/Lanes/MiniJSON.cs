/*
 * Converts JSON text to plain .NET objects and back. Deserialize parses with System.Text.Json's
 * JsonDocument, and ToObject walks the element tree recursively, copying every value into new
 * dictionaries, lists, strings and boxed numbers. Serialize walks an object graph recursively
 * through Write, appending everything to one StringBuilder. The order of the type checks in Write
 * matters: strings are matched before IEnumerable so they are not split into characters, and
 * dictionaries are matched before IEnumerable so they are not written as arrays of entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Lanes.MiniJSON
{
    /// <summary>
    /// JSON as plain objects: objects are Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long,
    /// other numbers double, and string, bool or null. Deserialize returns null for text that is not JSON.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            // Parse would throw ArgumentNullException on null, and the catch below does not handle
            // that, so null is answered here.
            if (json == null)
            {
                return null;
            }
            try
            {
                // The using disposes the document's pooled memory. The returned tree is still
                // valid because ToObject has already copied every value out of it.
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return ToObject(document.RootElement);
                }
            }
            catch (JsonException)
            {
                // Malformed text such as "{a:1}" or "[1," ends here as null, so a caller cannot
                // tell it apart from the literal text "null".
                return null;
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // This uses the indexer rather than Add, so a repeated key keeps its last
                        // value instead of throwing: {"a":1,"a":2} gives a = 2.
                        dict[property.Name] = ToObject(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    // Numbers that fit in a long come back as long, and others come back as
                    // double: 42 gives 42L, while 9223372036854775808 gives a double. The (object)
                    // cast keeps the long boxed as a long; without it the conditional's type would
                    // be double.
                    return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    // JSON null lands here, so it comes back as null.
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            Write(builder, obj);
            return builder.ToString();
        }

        private static void Write(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char || value is System.Enum)
            {
                // Chars and enums are written as their ToString text. Serializing that string adds
                // the quotes and escaping, so a"b becomes "a\"b".
                builder.Append(JsonSerializer.Serialize(value.ToString()));
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                // Generic Dictionary also implements the non-generic IDictionary, so dictionaries
                // from Deserialize are written back as JSON objects.
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    // Every key goes through ToString and is written as a JSON string, so an int
                    // key 5 becomes "5".
                    Write(builder, entry.Key.ToString());
                    builder.Append(':');
                    Write(builder, entry.Value);
                }
                builder.Append('}');
            }
            else if (value is IEnumerable)
            {
                // Any other enumerable, such as List<object> or an array, becomes a JSON array.
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    Write(builder, item);
                }
                builder.Append(']');
            }
            else if (value is float || value is double || value is decimal)
            {
                // Float and decimal are widened to double. "R" with the invariant culture gives
                // digits that round-trip, always with '.' as the decimal separator.
                builder.Append(System.Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                // Integers, including the longs that Deserialize produces, are written as
                // invariant digits, so the current culture cannot change them.
                builder.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
