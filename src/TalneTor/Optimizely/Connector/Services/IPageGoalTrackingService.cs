using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for managing page-goal mappings stored in DDS
/// </summary>
public interface IPageGoalTrackingService
{
    /// <summary>
    /// Gets the mapping for a specific content ID
    /// </summary>
    /// <param name="contentId">Optimizely content ID</param>
    /// <returns>The mapping or null if not found</returns>
    Task<PageGoalMapping?> GetMappingByContentIdAsync(int contentId);

    /// <summary>
    /// Saves a page-goal mapping (creates or updates)
    /// </summary>
    /// <param name="contentId">Optimizely content ID</param>
    /// <param name="goalId">TalneTor goal ID (UUID as string)</param>
    /// <param name="goalName">Display name of the goal</param>
    Task SaveMappingAsync(int contentId, string goalId, string goalName);

    /// <summary>
    /// Deletes a mapping by content ID
    /// </summary>
    /// <param name="contentId">Optimizely content ID</param>
    Task DeleteMappingAsync(int contentId);
}
