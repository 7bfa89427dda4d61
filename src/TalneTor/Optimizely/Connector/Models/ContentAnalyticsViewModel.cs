/*
 * Defines the model the content analytics widget renders, along with one small row class for each
 * of its sections. Every non-nullable string and every list starts empty, so a section that was
 * never filled renders as an empty list, while ErrorMessage, KPIs and Conversions stay null until
 * set. DailyTrafficData is reused by the dashboard model, and SessionLogs holds SessionData rows
 * declared with that model, so a change to either row type changes both pages.
 */
namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>
    /// Analytics of one content item, or of several pages aggregated, shown by the content analytics widget.
    /// </summary>
    public class ContentAnalyticsViewModel
    {
        public bool IsConfigured { get; set; }
        public string? ErrorMessage { get; set; }
        public string PageUrl { get; set; } = string.Empty;
        public List<string> PageUrls { get; set; } = new();
        public bool IsMultiPage { get; set; }
        public bool IsAudienceTrackingEnabled { get; set; }
        /// <summary>
        /// Nothing here bounds this value: it stays 0 until set.
        /// </summary>
        public int DateSpanDays { get; set; }
        /// <summary>
        /// Stays null until filled, so a view has to check it before reading any figure.
        /// </summary>
        public PageKPIs? KPIs { get; set; }
        public List<DailyTrafficData> DailyTraffic { get; set; } = new();
        public List<NextPageData> NextPages { get; set; } = new();
        public List<PreviousPageData> PreviousPages { get; set; } = new();
        public List<OutlinkData> Outlinks { get; set; } = new();
        public List<TrafficSourceData> TrafficSources { get; set; } = new();
        public List<AudienceData> Audiences { get; set; } = new();
        public List<TopEventData> TopEvents { get; set; } = new();
        public List<RecentEventData> RecentEvents { get; set; } = new();
        public List<DimensionBreakdown> DimensionBreakdowns { get; set; } = new();
        public ConversionData? Conversions { get; set; }
        /// <summary>
        /// Uses the SessionData row declared in DashboardViewModel.cs.
        /// </summary>
        public List<SessionData> SessionLogs { get; set; } = new();
    }

    public class PageKPIs
    {
        public int TotalVisitors { get; set; }
        public int TotalPageViews { get; set; }
        public int UniquePageViews { get; set; }
        /// <summary>
        /// These three rates are decimals whose scale and unit are set by the code that fills them,
        /// not by this type.
        /// </summary>
        public decimal BounceRate { get; set; }
        public decimal AverageTimeOnPage { get; set; }
        public decimal ExitRate { get; set; }
    }

    public class DailyTrafficData
    {
        /// <summary>
        /// The date is kept as text, so sorting by it follows the calendar only when the producer
        /// writes a zero-padded year-month-day form.
        /// </summary>
        public string Date { get; set; } = string.Empty;
        public int Visitors { get; set; }
        public int PageViews { get; set; }
        public int Sessions { get; set; }
    }

    /// <summary>
    /// NextPageData and PreviousPageData have the same shape but are separate types, so the two
    /// directions cannot be mixed in one list.
    /// </summary>
    public class NextPageData
    {
        public string PageUrl { get; set; } = string.Empty;
        public int Count { get; set; }
    }

    public class PreviousPageData
    {
        public string PageUrl { get; set; } = string.Empty;
        public int Count { get; set; }
    }

    public class OutlinkData
    {
        public string Url { get; set; } = string.Empty;
        public int Clicks { get; set; }
    }

    public class TrafficSourceData
    {
        public string Source { get; set; } = string.Empty;
        public string Medium { get; set; } = string.Empty;
        public int Visitors { get; set; }
        public int Sessions { get; set; }
    }

    public class AudienceData
    {
        public string AudienceName { get; set; } = string.Empty;
        public int Visitors { get; set; }
        public int PageViews { get; set; }
        public decimal VisitorPercentage { get; set; }
    }

    public class TopEventData
    {
        public string Category { get; set; } = string.Empty;
        public string Action { get; set; } = string.Empty;
        public int Count { get; set; }
        public int UniqueVisitors { get; set; }
    }

    public class RecentEventData
    {
        /// <summary>
        /// Null when the event has no recorded time.
        /// </summary>
        public DateTime? Timestamp { get; set; }
        public string EventType { get; set; } = string.Empty;
        public string EventUrl { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public string Action { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }

    public class DimensionBreakdown
    {
        /// <summary>
        /// One breakdown per dimension, with one row in Rows for each value of that dimension.
        /// </summary>
        public int DimensionId { get; set; }
        public string DimensionLabel { get; set; } = string.Empty;
        public List<DimensionBreakdownRow> Rows { get; set; } = new();
    }

    public class DimensionBreakdownRow
    {
        public string Value { get; set; } = string.Empty;
        public int Visitors { get; set; }
        public int PageViews { get; set; }
    }

    /// <summary>
    /// Holds the overall figures, plus one GoalConversionData row per goal in GoalConversions.
    /// </summary>
    public class ConversionData
    {
        public int TotalConversions { get; set; }
        public decimal ConversionRate { get; set; }
        public List<GoalConversionData> GoalConversions { get; set; } = new();
    }

    public class GoalConversionData
    {
        public string GoalName { get; set; } = string.Empty;
        public int Conversions { get; set; }
        public decimal ConversionRate { get; set; }
    }
}
