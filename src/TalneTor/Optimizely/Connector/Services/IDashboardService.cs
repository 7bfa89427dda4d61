using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for retrieving dashboard data from TalneTor
/// </summary>
public interface IDashboardService
{
    /// <summary>
    /// Gets the complete dashboard data including visitors, realtime, pages, referrers, and devices
    /// </summary>
    Task<DashboardViewModel> GetDashboardDataAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets recent session logs
    /// </summary>
    Task<List<SessionData>> GetSessionLogsAsync(int limit = 100, CancellationToken ct = default);

    /// <summary>
    /// Gets real-time events from the last 30 minutes
    /// </summary>
    Task<List<RealTimeEventData>> GetRealTimeEventsAsync(int minutesBack = 30, int limit = 100, CancellationToken ct = default);
}
