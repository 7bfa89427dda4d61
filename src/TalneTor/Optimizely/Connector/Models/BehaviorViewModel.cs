namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>
    /// ViewModel for the Behavior analytics page.
    /// Aggregates top-page, download, and outlink data for the selected date range.
    /// </summary>
    public class BehaviorViewModel : AnalyticsPageViewModel
    {
        /// <summary>
        /// Gets or sets the list of pages ranked by view count.
        /// </summary>
        public List<TopPageData> TopPages { get; set; } = new();

        /// <summary>
        /// Gets or sets the list of file downloads ranked by total download count.
        /// </summary>
        public List<DownloadRow> Downloads { get; set; } = new();

        /// <summary>
        /// Gets or sets the list of outlinks ranked by total click count.
        /// </summary>
        public List<OutlinkRow> Outlinks { get; set; } = new();
    }

    /// <summary>
    /// Represents aggregated download statistics for a specific file URL.
    /// </summary>
    public class DownloadRow
    {
        /// <summary>
        /// Gets or sets the download URL (file path).
        /// </summary>
        public string Url { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the total number of times the file was downloaded.
        /// </summary>
        public int Downloads { get; set; }
    }

    /// <summary>
    /// Represents aggregated click statistics for an outbound link.
    /// </summary>
    public class OutlinkRow
    {
        /// <summary>
        /// Gets or sets the outlink URL.
        /// </summary>
        public string Url { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the total number of clicks on the outlink.
        /// </summary>
        public int Clicks { get; set; }
    }
}
