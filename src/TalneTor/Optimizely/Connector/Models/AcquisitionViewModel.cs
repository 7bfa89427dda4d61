namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>
    /// ViewModel for the Acquisition analytics page.
    /// Aggregates traffic source and marketing channel data.
    /// </summary>
    public class AcquisitionViewModel : AnalyticsPageViewModel
    {
        /// <summary>
        /// Gets or sets the per-source traffic breakdown.
        /// </summary>
        public List<TrafficSourceRow> TrafficSources { get; set; } = new();

        /// <summary>
        /// Gets or sets the marketing channel breakdown.
        /// </summary>
        public List<ChannelRow> Channels { get; set; } = new();
    }

    /// <summary>
    /// A single row in the traffic source breakdown table (one per visit source value, e.g. Google, direct).
    /// </summary>
    public class TrafficSourceRow
    {
        /// <summary>
        /// Gets or sets the traffic source value as recorded by the tracker (e.g. "google", "(direct)").
        /// </summary>
        public string Source { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the number of sessions attributed to this source.
        /// </summary>
        public int Sessions { get; set; }

        /// <summary>
        /// Gets or sets the number of page views recorded in sessions from this source.
        /// </summary>
        public int PageViews { get; set; }

        /// <summary>
        /// Gets or sets the bounce rate in percent (0–100).
        /// </summary>
        public decimal BounceRate { get; set; }
    }

    /// <summary>
    /// A single row in the marketing channel breakdown table (e.g. organic, paid, referral).
    /// </summary>
    public class ChannelRow
    {
        /// <summary>
        /// Gets or sets the marketing channel value as recorded by the tracker (e.g. "organic", "paid").
        /// </summary>
        public string Channel { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the number of sessions attributed to this channel.
        /// </summary>
        public int Sessions { get; set; }

        /// <summary>
        /// Gets or sets the number of unique visitors that arrived via this channel.
        /// </summary>
        public int Visitors { get; set; }
    }
}
