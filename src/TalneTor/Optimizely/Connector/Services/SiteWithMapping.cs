namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Represents a site with its analytics mapping status
/// </summary>
public class SiteWithMapping
{
    /// <summary>
    /// Optimizely site ID
    /// </summary>
    public Guid SiteId { get; set; }
    
    /// <summary>
    /// Site name
    /// </summary>
    public string SiteName { get; set; } = string.Empty;
    
    /// <summary>
    /// Site URL (primary host)
    /// </summary>
    public string? SiteUrl { get; set; }
    
    /// <summary>
    /// Mapped PIWIK Analytics website ID (null if not mapped)
    /// </summary>
    public string? PiwikWebsiteId { get; set; }
    
    /// <summary>
    /// Whether this site has a mapping
    /// </summary>
    public bool IsMapped { get; set; }
}
