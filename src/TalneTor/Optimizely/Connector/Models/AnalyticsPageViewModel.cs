namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>
    /// Base view model shared by all TalneTor analytics pages.
    /// Carries the selected date range.
    /// </summary>
    public class AnalyticsPageViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Piwik connection has been validated successfully.
        /// </summary>
        public bool IsConfigured { get; set; }

        /// <summary>
        /// Gets or sets an error message to display when <see cref="IsConfigured"/> is <see langword="false"/>.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Number of days the analytics data should cover (e.g. 7, 14, 30, 90).
        /// Defaults to 30 days.
        /// </summary>
        public int DateSpanDays { get; set; } = 30;
    }
}
