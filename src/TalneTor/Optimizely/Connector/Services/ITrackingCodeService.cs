namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for building and injecting TalneTor tracking scripts
/// </summary>
public interface ITrackingCodeService
{
    /// <summary>
    /// Gets the TalneTor tracking code for the current site based on SiteDefinition
    /// </summary>
    string GetTrackingCode();

    /// <summary>
    /// Gets asynchronously the TalneTor tracking code for the current site based on SiteDefinition
    /// and site mapping configuration
    /// </summary>
    Task<string> GetTrackingCodeForCurrentSiteAsync();
}
