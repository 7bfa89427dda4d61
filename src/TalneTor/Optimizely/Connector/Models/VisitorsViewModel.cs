namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>
    /// ViewModel for the Visitors analytics page.
    /// Aggregates browser, country, and session-duration data for the selected date range.
    /// </summary>
    public class VisitorsViewModel : AnalyticsPageViewModel
    {
        /// <summary>
        /// Gets or sets the browser distribution list, ordered by session count descending.
        /// </summary>
        public List<BrowserRow> Browsers { get; set; } = new();

        /// <summary>
        /// Gets or sets the country distribution list, ordered by session count descending.
        /// </summary>
        public List<CountryRow> Countries { get; set; } = new();

        /// <summary>
        /// Gets or sets the session-duration bucket distribution, ordered by a predefined duration order.
        /// </summary>
        public List<SessionDurationRow> SessionDurations { get; set; } = new();
    }

    /// <summary>
    /// Represents a single browser's session and visitor aggregation.
    /// </summary>
    public class BrowserRow
    {
        /// <summary>
        /// Gets or sets the browser name (e.g. "Chrome", "Firefox").
        /// </summary>
        public string Browser { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the number of sessions from this browser.
        /// </summary>
        public int Sessions { get; set; }

        /// <summary>
        /// Gets or sets the number of unique visitors using this browser.
        /// </summary>
        public int Visitors { get; set; }
    }

    /// <summary>
    /// Represents a single country's session and visitor aggregation.
    /// </summary>
    public class CountryRow
    {
        /// <summary>
        /// Gets or sets the country name.
        /// </summary>
        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the number of sessions from this country.
        /// </summary>
        public int Sessions { get; set; }

        /// <summary>
        /// Gets or sets the number of unique visitors from this country.
        /// </summary>
        public int Visitors { get; set; }
    }

    /// <summary>
    /// Represents a session-duration bucket and the count of sessions that fall within it.
    /// </summary>
    public class SessionDurationRow
    {
        /// <summary>
        /// Gets or sets the duration bucket label (e.g. "0-30s", "1-3m", "4-10m").
        /// </summary>
        public string Bucket { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the number of sessions in this duration bucket.
        /// </summary>
        public int Count { get; set; }
    }
}
