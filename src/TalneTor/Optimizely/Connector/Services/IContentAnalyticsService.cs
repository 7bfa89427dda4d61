using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for retrieving analytics data for specific Optimizely content
/// </summary>
public interface IContentAnalyticsService
{
    /// <summary>
    /// Gets analytics data for a specific content URL
    /// </summary>
    Task<ContentAnalyticsViewModel> GetContentAnalyticsAsync(string contentUrl, CancellationToken ct = default);

    /// <summary>
    /// Gets aggregated analytics data for multiple pages (e.g., container page with all blocks)
    /// </summary>
    Task<ContentAnalyticsViewModel> GetAggregatedAnalyticsForPagesAsync(string[] pageUrls, CancellationToken ct = default);

    /// <summary>
    /// Gets session logs for a specific content URL or all content
    /// </summary>
    Task<List<SessionData>> GetSessionLogsAsync(string? contentUrl = null, int limit = 100, CancellationToken ct = default);
}
