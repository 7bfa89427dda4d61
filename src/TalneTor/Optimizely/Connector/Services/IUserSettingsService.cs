using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for managing user-specific Analytics settings
/// </summary>
public interface IUserSettingsService
{
    /// <summary>
    /// Gets analytics settings for a user (creates default if not exists)
    /// </summary>
    Task<UserAnalyticsSettings> GetUserSettingsAsync(string username);

    /// <summary>
    /// Updates the date span preference for a user
    /// </summary>
    Task<UserAnalyticsSettings> UpdateDateSpanAsync(string username, int dateSpanDays);

    /// <summary>
    /// Gets the date span for the current user (from HttpContext)
    /// </summary>
    Task<int> GetCurrentUserDateSpanAsync();

    /// <summary>
    /// Updates the date span for the current user
    /// </summary>
    Task<UserAnalyticsSettings> UpdateCurrentUserDateSpanAsync(int dateSpanDays);
}
