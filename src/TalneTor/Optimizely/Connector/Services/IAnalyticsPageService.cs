using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for aggregating complete analytics data for all analytics pages
/// </summary>
public interface IAnalyticsPageService
{
    /// <summary>
    /// Gets complete acquisition page data (channels, campaigns, setup check)
    /// </summary>
    Task<AcquisitionViewModel> GetAcquisitionDataAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets complete behavior page data (page types, funnels, setup check)
    /// </summary>
    Task<BehaviorViewModel> GetBehaviorDataAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets complete visitors page data (sessions, devices, locations, setup check)
    /// </summary>
    Task<VisitorsViewModel> GetVisitorsDataAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets complete goals page data (goals list, conversions, setup check)
    /// </summary>
    Task<GoalsPageViewModel> GetGoalsDataAsync(CancellationToken ct = default);
}
