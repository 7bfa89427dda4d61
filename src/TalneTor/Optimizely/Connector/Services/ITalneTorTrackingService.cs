using EPiServer.Core;
using Microsoft.AspNetCore.Http;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for tracking events and custom dimensions to TalneTor
/// </summary>
public interface ITalneTorTrackingService
{
    /// <summary>
    /// Tracks an event to TalneTor
    /// </summary>
    /// <param name="category">Event category</param>
    /// <param name="action">Event action</param>
    /// <param name="name">Optional event name</param>
    /// <param name="value">Optional numeric value</param>
    void TrackEvent(string category, string action, string? name = null, int? value = null);

    /// <summary>
    /// Tracks a goal conversion
    /// </summary>
    /// <param name="goalId">Goal ID</param>
    /// <param name="revenue">Optional revenue amount</param>
    void TrackGoal(int goalId, int? revenue = null);

    /// <summary>
    /// Tracks a goal conversion using goal UUID
    /// </summary>
    /// <param name="goalUuid">Goal UUID</param>
    /// <param name="revenue">Optional revenue amount</param>
    void TrackGoal(string goalUuid, int? revenue = null);

    /// <summary>
    /// Sets a custom dimension value
    /// </summary>
    /// <param name="id">Dimension ID</param>
    /// <param name="value">Dimension value</param>
    void SetCustomDimension(int id, string value);

    /// <summary>
    /// Sets a custom dimension with a value factory
    /// </summary>
    /// <param name="id">Dimension ID</param>
    /// <param name="valueFactory">Function to generate the value</param>
    void SetCustomDimension(int id, Func<string?> valueFactory);

    /// <summary>
    /// Sets a custom dimension with HTTP context and content access
    /// </summary>
    /// <param name="id">Dimension ID</param>
    /// <param name="valueFactory">Function with HttpContext and IContent</param>
    void SetCustomDimension(int id, Func<HttpContext, IContent?, string?> valueFactory);

    /// <summary>
    /// Sets a custom variable (visit or page scoped)
    /// </summary>
    /// <param name="slot">Custom variable slot (1-5)</param>
    /// <param name="name">Variable name</param>
    /// <param name="value">Variable value</param>
    /// <param name="scope">Scope: "visit" or "page" (default)</param>
    void SetCustomVariable(int slot, string name, string value, string scope = "page");

    /// <summary>
    /// Adds an audience to the current request
    /// </summary>
    /// <param name="audienceName">Audience name</param>
    void AddAudience(string audienceName);

    /// <summary>
    /// Sets the current content for the request
    /// </summary>
    /// <param name="content">Current content item</param>
    void SetCurrentContent(IContent content);

    /// <summary>
    /// Builds the client-side tracking script
    /// </summary>
    /// <returns>Client script HTML</returns>
    Task<string> BuildClientSideScriptAsync();
}
