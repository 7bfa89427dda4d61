/*
 * Reads metric values from report row dictionaries with lenient type handling, returning zero when
 * the dictionary is null, the key is missing or the value cannot be converted. Also checks that
 * connector options hold enough to connect.
 */
using System.Globalization;
using System.Collections.Generic;
using TalneTor.Optimizely.Connector.Configuration;

namespace TalneTor.Optimizely.Connector.Services;

internal static class AnalyticsMetricExtensions
{
    public static int ReadInt(this IDictionary<string, object> metrics, string key)
    {
        if (metrics == null || !metrics.TryGetValue(key, out var raw))
        {
            return 0;
        }

        switch (raw)
        {
            case int i:
                return i;
            case long l:
                // Out-of-range longs are clamped, e.g. 3000000000 gives int.MaxValue.
                return l > int.MaxValue ? int.MaxValue : l < int.MinValue ? int.MinValue : (int)l;
            // Invariant integer parsing, so "12.5" or a JsonElement value falls to the default and
            // gives 0.
            case string s when int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed):
                return parsed;
            default:
                return 0;
        }
    }

    public static decimal ReadDecimal(this IDictionary<string, object> metrics, string key)
    {
        if (metrics != null && metrics.TryGetValue(key, out var raw))
        {
            switch (raw)
            {
                case decimal d:
                    return d;
                case double d:
                    // Casting a double that is NaN, infinite or beyond decimal's range throws
                    // OverflowException.
                    return (decimal)d;
                case float f:
                    return (decimal)f;
                case int i:
                    return i;
                case long l:
                    return l;
                // NumberStyles.Any accepts thousands separators and exponents, e.g. "1,234.5"
                // gives 1234.5.
                case string s when decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed):
                    return parsed;
            }
        }

        return 0m;
    }

    /// <summary>
    /// Needs BaseUrl and WebSiteId, plus either a non-null AccessToken, which may be empty, or both
    /// ClientId and ClientSecret.
    /// </summary>
    public static bool IsValid(this TalneTorConnectorOptions? options) =>
        options is not null
        && !string.IsNullOrEmpty(options.BaseUrl)
        && !string.IsNullOrEmpty(options.WebSiteId)
        && (options.AccessToken != null
            || (!string.IsNullOrEmpty(options.ClientId) && !string.IsNullOrEmpty(options.ClientSecret)));
}
