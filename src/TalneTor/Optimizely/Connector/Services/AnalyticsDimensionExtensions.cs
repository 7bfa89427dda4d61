/*
 * Reads dimension values from an analytics report row held as a string-keyed dictionary. Its
 * values may be plain objects or JsonElements. Display readers take the last element of a JSON
 * array and key readers take the first. Missing keys, nulls, JSON nulls and empty arrays give a
 * fallback: "(not set)" for display and an empty string for keys. The "first" variants read
 * whichever key the dictionary enumerates first.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;

namespace TalneTor.Optimizely.Connector.Services;

internal static class AnalyticsDimensionExtensions
{
    // Fallback returned when a dimension value is missing.
    public const string NotSet = "(not set)";

    public static string ReadDimensionDisplay(
        this IDictionary<string, object> dimensions,
        string key,
        string fallback = NotSet)
    {
        // Example: {"page": ["/home","Home"]} gives "Home" here and "/home" from ReadDimensionKey.
        return dimensions.TryGetValue(key, out var raw)
            ? ExtractDisplay(raw, fallback)
            : fallback;
    }

    public static string ReadFirstDimensionDisplay(
        this IDictionary<string, object> dimensions,
        string fallback = NotSet)
    {
        // An empty dictionary yields null here, so the fallback is returned; otherwise the key
        // chosen depends on the dictionary's enumeration order.
        var firstKey = dimensions.Keys.FirstOrDefault();
        return firstKey != null
            ? dimensions.ReadDimensionDisplay(firstKey, fallback)
            : fallback;
    }

    public static string ReadDimensionKey(
        this IDictionary<string, object> dimensions,
        string key,
        string fallback = "")
    {
        return dimensions.TryGetValue(key, out var raw)
            ? ExtractKey(raw, fallback)
            : fallback;
    }

    public static string ReadFirstDimensionKey(
        this IDictionary<string, object> dimensions,
        string fallback = "")
    {
        var firstKey = dimensions.Keys.FirstOrDefault();
        return firstKey != null
            ? dimensions.ReadDimensionKey(firstKey, fallback)
            : fallback;
    }

    // Display extraction: for JSON array values the last element is used.
    private static string ExtractDisplay(object? value, string fallback)
    {
        if (value == null)
        {
            return fallback;
        }

        if (value is JsonElement element)
        {
            // An empty array skips this branch and gives the fallback.
            if (element.ValueKind == JsonValueKind.Array && element.GetArrayLength() > 0)
            {
                return ElementToString(element[element.GetArrayLength() - 1]) ?? fallback;
            }
            return ElementToString(element) ?? fallback;
        }

        // Non-JSON values that are not strings are turned into text with ToString.
        return value as string ?? value.ToString() ?? fallback;
    }

    // Key extraction: for JSON array values the first element is used.
    private static string ExtractKey(object? value, string fallback)
    {
        if (value == null)
        {
            return fallback;
        }

        if (value is JsonElement element)
        {
            if (element.ValueKind == JsonValueKind.Array && element.GetArrayLength() > 0)
            {
                // Mirrors ExtractDisplay but takes index 0, so both can read the same array value.
                return ElementToString(element[0]) ?? fallback;
            }
            return ElementToString(element) ?? fallback;
        }

        return value as string ?? value.ToString() ?? fallback;
    }

    /// <summary>
    /// Strings are unquoted and null, undefined or an empty array become null so callers can use
    /// the fallback; numbers and other kinds give their JSON text, e.g. 42 gives "42".
    /// </summary>
    private static string? ElementToString(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.String    => element.GetString(),
        JsonValueKind.Undefined => null,
        JsonValueKind.Null      => null,
        JsonValueKind.Array when element.GetArrayLength() == 0 => null,
        _                       => element.ToString()
    };
}
