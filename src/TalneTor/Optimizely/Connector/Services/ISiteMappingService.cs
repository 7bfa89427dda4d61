using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for managing site URL to TalneTor website ID mappings
/// </summary>
public interface ISiteMappingService
{
    /// <summary>
    /// Gets all site mappings
    /// </summary>
    Task<IEnumerable<SitePiwikMapping>> GetAllMappingsAsync();

    /// <summary>
    /// Gets mapping for a specific site ID
    /// </summary>
    Task<SitePiwikMapping?> GetMappingBySiteIdAsync(Guid siteId);

    /// <summary>
    /// Gets TalneTor website ID for a specific site ID
    /// </summary>
    Task<string?> GetPiwikWebsiteIdForSiteAsync(Guid siteId);

    /// <summary>
    /// Gets sites with their mapping status
    /// </summary>
    Task<IEnumerable<SiteWithMapping>> GetSitesWithMappingsAsync();

    /// <summary>
    /// Saves or updates a site mapping
    /// </summary>
    Task SaveMappingAsync(SitePiwikMapping mapping);

    /// <summary>
    /// Deletes a site mapping
    /// </summary>
    Task DeleteMappingAsync(Guid siteId);
}
