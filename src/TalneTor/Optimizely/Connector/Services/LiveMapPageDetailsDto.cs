/*
 * Plain data holders for a live map's page details: an active-user count, last-hour traffic and
 * lists of recent visitors and typical paths. Strings and lists start initialised, so they are
 * never null after construction.
 */
namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// DTO for lazy-loaded live map page details
/// </summary>
public class LiveMapPageDetailsDto
{
    public int ActiveUsers { get; set; }
    public int TrafficLastHour { get; set; }
    public List<LiveMapVisitorDto> LatestVisitors { get; set; } = new();
    public List<LiveMapPathDto> TypicalPaths { get; set; } = new();
}

public class LiveMapVisitorDto
{
    public string Location { get; set; } = string.Empty;
    public string Channel { get; set; } = string.Empty;
    public string TimeAgo { get; set; } = string.Empty;
}

public class LiveMapPathDto
{
    /// <summary>
    /// How many times this From-to-To path was seen.
    /// </summary>
    public int Count { get; set; }
    public string From { get; set; } = string.Empty;
    public string To { get; set; } = string.Empty;
}
