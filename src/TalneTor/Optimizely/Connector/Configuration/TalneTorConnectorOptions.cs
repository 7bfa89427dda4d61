using EPiServer.Framework.Modules;
using TalneTor.Core;

namespace TalneTor.Optimizely.Connector.Configuration;

/// <summary>
/// Configuration options for TalneTor Optimizely Connector
/// Core tracking configuration (BaseUrl, ClientId, ClientSecret, WebSiteId) should be configured in TalneTorConfiguration section
/// </summary>
public class TalneTorConnectorOptions : TalneTorConfiguration
{
    /// <summary>
    /// Whether to enable the tracking
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Tag container ID to use when rendering the tracking script
    /// </summary>
    public string? ContainerId { get; set; }

    /// <summary>
    /// Whether to automatically inject tracking script into pages
    /// </summary>
    public bool InjectTrackingScript { get; set; }

    /// <summary>
    /// Whether to track audiences as events
    /// </summary>
    public bool TrackAudiencesAsEvents { get; set; }

    /// <summary>
    /// Audience custom dimension ID in TalneTor
    /// </summary>
    public int? AudienceDimensionId { get; set; }

    /// <summary>
    /// Content type custom dimension ID in TalneTor
    /// </summary>
    public int? ContentTypeDimensionId { get; set; }

    /// <summary>
    /// Content language custom dimension ID in TalneTor
    /// </summary>
    public int? ContentLanguageDimensionId { get; set; }

    /// <summary>
    /// Content publish date custom dimension ID in TalneTor
    /// </summary>
    public int? ContentPublishDateDimensionId { get; set; }

    /// <summary>
    /// Content author custom dimension ID in TalneTor
    /// </summary>
    public int? ContentAuthorDimensionId { get; set; }

    /// <summary>
    /// Content section custom dimension ID in TalneTor
    /// </summary>
    public int? ContentSectionDimensionId { get; set; }

    /// <summary>
    /// Content category custom dimension ID in TalneTor
    /// </summary>
    public int? ContentCategoryDimensionId { get; set; }

    /// <summary>
    /// Whether to track content blocks within pages
    /// </summary>
    public bool TrackContentBlocks { get; set; }

    /// <summary>
    /// Whether to track authenticated users using their username
    /// </summary>
    public bool TrackLoggedInUserAsUserId { get; set; }

    /// <summary>
    /// Maximum number of pages to include in aggregated live map sessions
    /// Prevents timeout on large sites with many pages
    /// </summary>
    public int MaxPagesForAggregatedSessions { get; set; } = 5;

    /// <summary>
    /// Maximum sessions to fetch per page for live map aggregation
    /// </summary>
    public int SessionsPerPageForAggregation { get; set; } = 20;

    /// <summary>
    /// Maximum total sessions across all pages for live map
    /// </summary>
    public int MaxAggregatedSessionsTotal { get; set; } = 100;

    /// <summary>
    /// Whether to use simulated data for the Live Map instead of real TalneTor data
    /// </summary>
    public bool UseSimulatedLiveMapData { get; set; }

    /// <summary>
    /// Dimension IDs to display on the Visitors Overview widget as breakdown tables
    /// </summary>
    public int[] WidgetBreakdownDimensions { get; set; } = [];

    /// <summary>
    /// Timezone to use when converting visitor timestamps on CMS pages (e.g., "Europe/Oslo")
    /// </summary>
    public string? SiteTimezone { get; set; }

    /// <summary>
    /// Gets or sets the admin UI feature flags
    /// </summary>
    public AdminUIOptions AdminUI { get; set; } = new();

    /// <summary>
    /// Global admin UI feature flags.
    /// Set <see cref="AdminUIOptions.Enabled"/> to false to disable all admin UI features together.
    /// Individual flags let you disable specific features independently.
    /// </summary>
    public class AdminUIOptions
    {
        /// <summary>
        /// Master switch — set to false to disable the entire admin UI
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Enable the analytics dashboard page
        /// </summary>
        public bool Dashboard { get; set; } = true;

        /// <summary>
        /// Enable the in-context analytics widget in the content editor activity panel
        /// </summary>
        public bool ContentWidget { get; set; } = true;

        /// <summary>
        /// Enable the Live Map admin page
        /// </summary>
        public bool LiveMap { get; set; } = true;

        /// <summary>
        /// Enable the detailed analytics pages (Acquisition, Behavior, Visitors, Goals)
        /// </summary>
        public bool Analytics { get; set; } = true;
    }
}
