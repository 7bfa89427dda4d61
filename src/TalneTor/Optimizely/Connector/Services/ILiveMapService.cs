using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for retrieving live map data from TalneTor Real-Time API
/// </summary>
public interface ILiveMapService
{
    /// <summary>
    /// Gets current active users across all pages for a site
    /// </summary>
    /// <param name="pageUrlMappings">Mapping of Optimizely content IDs to page URLs</param>
    /// <param name="ct">Cancellation token</param>
    Task<Dictionary<string, int>> GetActiveUsersAsync(Dictionary<int, string>? pageUrlMappings, CancellationToken ct = default);

    /// <summary>
    /// Gets details about a specific page
    /// </summary>
    Task<LiveMapPageDetailsDto> GetPageDetailsAsync(string pageUrl, CancellationToken ct = default);

    /// <summary>
    /// Gets visitor funnels for a site
    /// </summary>
    /// <param name="pageUrlMappings">Mapping of Optimizely content IDs to page URLs</param>
    /// <param name="ct">Cancellation token</param>
    Task<List<LiveMapFunnel>> GetFunnelsAsync(Dictionary<int, string>? pageUrlMappings, CancellationToken ct = default);

    /// <summary>
    /// Indicates if the service is configured and ready to use
    /// </summary>
    bool IsConfigured { get; }
}
