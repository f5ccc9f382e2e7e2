/*
 * Reads loosely typed JSON into string, int, bool and string-list values, coercing numbers,
 * booleans and numeric strings across types instead of failing on a mismatch. Each scalar
 * converter skips any object or array, so the reader ends on its closing token, then maps the
 * token it sits on; anything unmatched falls to an empty, zero or false default. Writing emits the
 * plain JSON form of the CLR value, so a round trip normalizes the input's shape.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriTo.Core.Json;

public sealed class FlexibleStringConverter : JsonConverter<string>
{
    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // An object or array is skipped whole and reads as the default of the last branch; a
        // scalar is left as it is.
        reader.Skip();
        // Integers keep their digits, so 42 reads as "42"; a fraction or a number outside Int64
        // goes through double and prints invariantly, so 1.5 reads as "1.5" under any culture.
        // Booleans become "1" and "0".
        return reader.TokenType switch
        {
            JsonTokenType.String => reader.GetString() ?? "",
            JsonTokenType.Number => reader.TryGetInt64(out var l)
                ? l.ToString()
                : reader.GetDouble().ToString(CultureInfo.InvariantCulture),
            JsonTokenType.True => "1",
            JsonTokenType.False => "0",
            JsonTokenType.Null => "",
            _ => "",
        };
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }
}

public sealed class FlexibleIntConverter : JsonConverter<int>
{
    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // An object or array is skipped whole and reads as the default of the last branch; a
        // scalar is left as it is.
        reader.Skip();
        // The cast truncates fractions, so 3.9 reads as 3. Strings try an integer parse first,
        // then an invariant double parse that allows separators, so "12" gives 12, "4.7" gives 4,
        // "1,234" gives 1234 and "abc" gives 0.
        return reader.TokenType switch
        {
            JsonTokenType.Number => reader.TryGetInt32(out var i) ? i : (int)reader.GetDouble(),
            JsonTokenType.String => int.TryParse(reader.GetString(), out var i) ? i :
                (double.TryParse(reader.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d)
                    ? (int)d
                    : 0),
            JsonTokenType.True => 1,
            JsonTokenType.False => 0,
            _ => 0,
        };
    }

    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options)
    {
        writer.WriteNumberValue(value);
    }
}

public sealed class FlexibleBoolConverter : JsonConverter<bool>
{
    public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // An object or array is skipped whole and reads as the default of the last branch; a
        // scalar is left as it is.
        reader.Skip();
        // Any nonzero number is true, so 2 and 0.5 read as true while 0 and 0.0 read as false.
        return reader.TokenType switch
        {
            JsonTokenType.True => true,
            JsonTokenType.False => false,
            JsonTokenType.Number => reader.TryGetInt64(out var l) ? l != 0 : reader.GetDouble() != 0,
            JsonTokenType.String => IsTruthy(reader.GetString()),
            _ => false,
        };
    }

    public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
    {
        writer.WriteBooleanValue(value);
    }

    /// <summary>
    /// Matches only 1, true and yes, ignoring case, so "YES" is true while "no", "0", " true" with
    /// a leading space, or null are false.
    /// </summary>
    private static bool IsTruthy(string? value)
    {
        return value is not null && (
            value.Equals("1", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("true", StringComparison.OrdinalIgnoreCase) ||
            value.Equals("yes", StringComparison.OrdinalIgnoreCase));
    }
}

public sealed class FlexibleStringArrayConverter : JsonConverter<List<string>>
{
    public override List<string> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Accepts an array, a lone string promoted to a one-item list, or anything else as an
        // empty list; the loop below stops on EndArray, which leaves the reader where the
        // serializer expects.
        if (reader.TokenType == JsonTokenType.StartArray)
        {
            var items = new List<string>();
            // Reads up to the closing bracket; nested arrays or objects inside are skipped whole.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
            {
                if (reader.TokenType is JsonTokenType.StartArray or JsonTokenType.StartObject)
                {
                    reader.Skip();
                    continue;
                }

                // Numbers become invariant text via double, so 5 reads as "5"; booleans and nulls
                // map to empty text and are then dropped by the blank check, as are
                // whitespace-only strings.
                string? raw = reader.TokenType switch
                {
                    JsonTokenType.String => reader.GetString(),
                    JsonTokenType.Number => reader.TryGetDouble(out var d) ? d.ToString(CultureInfo.InvariantCulture) : "",
                    _ => "",
                };
                if (!string.IsNullOrWhiteSpace(raw))
                {
                    items.Add(raw);
                }
            }

            return items;
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            var single = reader.GetString();
            return string.IsNullOrWhiteSpace(single) ? [] : [single];
        }

        reader.Skip();
        return [];
    }

    /// <summary>
    /// Always writes an array, so a value read from a lone string goes back out as a one-element
    /// array.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, List<string> value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        foreach (var item in value)
        {
            writer.WriteStringValue(item);
        }

        writer.WriteEndArray();
    }
}

public static class JsonDefaults
{
    /// <summary>
    /// Case-insensitive names let "username" bind to Username, and plain int properties without
    /// their own converter also accept numbers quoted as strings.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };
}
