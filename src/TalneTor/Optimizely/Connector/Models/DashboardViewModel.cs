/*
 * Defines the dashboard and sessions page model, along with row and request types that other code
 * shares: the per-visit row that the content analytics model also lists, the real-time event row,
 * the body that changes a date span and the stored per-user span. DailyTraffic reuses the row
 * class from the content analytics models, so both pages show one daily shape. Non-nullable
 * strings and all lists start empty, while ErrorMessage, Metrics, EditUrl and the Timestamp fields
 * start null.
 */
namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>
    /// The dashboard and sessions pages: configuration state, metric cards, daily traffic, top pages and session logs.
    /// </summary>
    public class DashboardViewModel
    {
        public bool IsConfigured { get; set; }
        public string? ErrorMessage { get; set; }
        public string BaseUrl { get; set; } = string.Empty;
        public string WebSiteId { get; set; } = string.Empty;
        public int DateSpanDays { get; set; }
        /// <summary>
        /// Null until the figures are loaded, so a view must check it first.
        /// </summary>
        public DashboardMetrics? Metrics { get; set; }
        public List<DailyTrafficData> DailyTraffic { get; set; } = new();
        public List<TopPageData> TopPages { get; set; } = new();
        public List<SessionData> SessionLogs { get; set; } = new();
    }

    public class DashboardMetrics
    {
        public int TotalVisitors { get; set; }
        public int TotalPageViews { get; set; }
        public int TotalSessions { get; set; }
        public decimal BounceRate { get; set; }
    }

    public class TopPageData
    {
        public string PageUrl { get; set; } = string.Empty;
        public int PageViews { get; set; }
        public int UniquePageViews { get; set; }
        public decimal BounceRate { get; set; }
        /// <summary>
        /// Stays null unless set, so a view needs a way to show a page that has no edit link.
        /// </summary>
        public string? EditUrl { get; set; }
    }

    /// <summary>One visit as listed in the session logs.</summary>
    public class SessionData
    {
        public string SessionId { get; set; } = string.Empty;
        public string VisitorId { get; set; } = string.Empty;
        /// <summary>
        /// Null when the visit has no recorded time.
        /// </summary>
        public DateTime? Timestamp { get; set; }
        public string Source { get; set; } = string.Empty;
        public string Medium { get; set; } = string.Empty;
        public string DeviceType { get; set; } = string.Empty;
        public string Browser { get; set; } = string.Empty;
        public string OperatingSystem { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string CampaignName { get; set; } = string.Empty;
    }

    /// <summary>One event of the last minutes as listed on the dashboard.</summary>
    public class RealTimeEventData
    {
        public string EventId { get; set; } = string.Empty;
        public string SessionId { get; set; } = string.Empty;
        public string VisitorId { get; set; } = string.Empty;
        public DateTime? Timestamp { get; set; }
        public string EventType { get; set; } = string.Empty;
        public string EventUrl { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
        public string Medium { get; set; } = string.Empty;
        public string DeviceType { get; set; } = string.Empty;
        public string Browser { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
    }

    public class UpdateDateSpanRequest
    {
        /// <summary>
        /// No range is checked here, so 0 or a negative span passes through to whatever handles the
        /// request.
        /// </summary>
        public int DateSpanDays { get; set; }
    }

    /// <summary>The date span a user chose for every analytics page.</summary>
    public class UserAnalyticsSettings
    {
        /// <summary>
        /// The settings are keyed by user name. LastModified stays DateTime.MinValue until it is
        /// set.
        /// </summary>
        public string Username { get; set; } = string.Empty;
        public int DateSpanDays { get; set; }
        public DateTime LastModified { get; set; }
    }
}
