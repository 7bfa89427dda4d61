namespace TalneTor.Optimizely.Connector.Tracking;

/// <summary>
/// Internal paths to exclude from analytics tracking.
/// These are administrative or system endpoints that shouldn't be counted as "pages".
/// </summary>
internal static class InternalPaths
{
    /// <summary>
    /// Optimizely CMS utility endpoints
    /// </summary>
    public const string OptimizelyUtil = "/util";
}
