/*
 * Builds the analytics dashboard model and fetches recent session logs and near-real-time events
 * through the injected analytics services, mapping their rows into the connector's own model
 * types. Each public method first checks the options snapshot taken at construction, then builds a
 * request, awaits one service call after another, and maps the result. Cancellation is checked
 * only between steps, and an OperationCanceledException is rethrown. Any other exception is
 * logged, and the caller gets whatever was collected so far: an empty list, or a view model with
 * ErrorMessage set.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalneTor.Analytics;
using TalneTor.Analytics.Builders;
using TalneTor.Analytics.Services;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Implementation of IDashboardService that fetches analytics data from TalneTor API
/// </summary>
public class DashboardService : IDashboardService
{
    private readonly IAnalyticsService _analyticsService;
    private readonly ISessionsService _sessionsService;
    private readonly IRealTimeEventsService _realTimeEventsService;
    /// <summary>
    /// Taken from IOptions once in the constructor, so every call on this instance reads the same
    /// settings.
    /// </summary>
    private readonly TalneTorConnectorOptions _options;
    private readonly ILogger<DashboardService> _logger;
    private readonly IUserSettingsService _userSettingsService;

    public DashboardService(
        IAnalyticsService analyticsService,
        ISessionsService sessionsService,
        IRealTimeEventsService realTimeEventsService,
        IOptions<TalneTorConnectorOptions> options,
        ILogger<DashboardService> logger,
        IUserSettingsService userSettingsService)
    {
        _analyticsService = analyticsService;
        _sessionsService = sessionsService;
        _realTimeEventsService = realTimeEventsService;
        _options = options.Value;
        _logger = logger;
        _userSettingsService = userSettingsService;
    }

    /// <inheritdoc />
    public async Task<DashboardViewModel> GetDashboardDataAsync(CancellationToken ct = default)
    {
        // Connection details are copied before the validity check, so even an unconfigured result
        // still carries BaseUrl and WebSiteId.
        var viewModel = new DashboardViewModel
        {
            IsConfigured = _options.IsValid(),
            BaseUrl = _options.BaseUrl,
            WebSiteId = _options.WebSiteId
        };

        if (!viewModel.IsConfigured)
        {
            viewModel.ErrorMessage = "TalneTor is not configured. Please configure BaseUrl, ClientId, ClientSecret, and WebSiteId in appsettings.json.";
            // Returns early with no date span, traffic, pages or metrics filled in.
            return viewModel;
        }

        try
        {
            ct.ThrowIfCancellationRequested();

            // Get user's date span preference
            var dateSpanDays = await _userSettingsService.GetCurrentUserDateSpanAsync();
            // Stored on the model so the view can show the span that both queries below used.
            viewModel.DateSpanDays = dateSpanDays;

            ct.ThrowIfCancellationRequested();

            // Query 1: Daily traffic data (configurable date span) - sorted by timestamp
            var trafficResponse = await _analyticsService.QueryAsync(builder =>
            {
                // Sorting by timestamp ascending keeps DailyTraffic in chronological order,
                // because rows are appended in the order the response returns them.
                builder
                    .AddDimension("timestamp")
                    .AddMetrics("visitors", "sessions", "page_views")
                    .SetLastDays(dateSpanDays)
                    .OrderBy("timestamp", TalneTor.Analytics.Models.SortDirection.Ascending);
            });

            if (trafficResponse?.Data != null)
            {
                foreach (var row in trafficResponse.Data)
                {
                    // Rows with an empty or "(not set)" date are dropped, so they also add nothing
                    // to the totals computed from DailyTraffic below.
                    var dateStr = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                    if (string.IsNullOrEmpty(dateStr) || dateStr == "(not set)")
                    {
                        continue;
                    }

                    viewModel.DailyTraffic.Add(new DailyTrafficData
                    {
                        Date = dateStr,
                        Visitors = row.Metrics.ReadInt("visitors"),
                        PageViews = row.Metrics.ReadInt("page_views"),
                        Sessions = row.Metrics.ReadInt("sessions")
                    });
                }
            }

            ct.ThrowIfCancellationRequested();

            // Query 2: Top pages (configurable date span, top 10)
            var pagesResponse = await _analyticsService.QueryAsync(builder =>
            {
                // With Limit(10) and descending page views, the ten busiest pages come back; rows
                // with an empty or "(not set)" URL are then skipped, so fewer than ten may remain.
                builder
                    .AddDimension("event_url")
                    .AddMetrics("page_views", "unique_page_views", "bounce_rate")
                    .SetLastDays(dateSpanDays)
                    .OrderByDescending("page_views")
                    .Limit(10);
            });

            if (pagesResponse?.Data != null)
            {
                foreach (var row in pagesResponse.Data)
                {
                    var pageUrl = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                    if (string.IsNullOrEmpty(pageUrl) || pageUrl == "(not set)")
                    {
                        continue;
                    }

                    viewModel.TopPages.Add(new TopPageData
                    {
                        PageUrl = pageUrl,
                        PageViews = row.Metrics.ReadInt("page_views"),
                        UniquePageViews = row.Metrics.ReadInt("unique_page_views"),
                        BounceRate = row.Metrics.ReadDecimal("bounce_rate")
                    });
                }
            }

            // Calculate aggregated metrics
            viewModel.Metrics = new DashboardMetrics
            {
                TotalVisitors = viewModel.DailyTraffic.Sum(d => d.Visitors),
                TotalPageViews = viewModel.DailyTraffic.Sum(d => d.PageViews),
                TotalSessions = viewModel.DailyTraffic.Sum(d => d.Sessions),
                BounceRate = viewModel.TopPages.Any() 
                    ? viewModel.TopPages.Average(p => p.BounceRate) 
                    : 0m
            };
        }
        catch (OperationCanceledException)
        {
            // Propagate cancellation to the caller
            throw;
        }
        catch (Exception ex)
        {
            // If this catch runs after the traffic query succeeded, DailyTraffic keeps its rows
            // but Metrics is never assigned, because the aggregation comes after both queries.
            _logger.LogError(ex, "Error fetching dashboard data from TalneTor");
            viewModel.ErrorMessage = "Unable to load analytics data at this time.";
        }

        return viewModel;
    }

    /// <inheritdoc />
    public async Task<List<SessionData>> GetSessionLogsAsync(int limit = 100, CancellationToken ct = default)
    {
        // Stays empty when the service is unconfigured, the response has no sessions, or a
        // non-cancellation error is caught.
        var sessions = new List<SessionData>();

        if (!_options.IsValid())
        {
            _logger.LogWarning("TalneTor is not configured. Cannot fetch session logs.");
            return sessions;
        }

        try
        {
            ct.ThrowIfCancellationRequested();

            // Calculate date range (last 30 days)
            var endDate = DateTime.UtcNow;
            // The window is a fixed 30 days back from the current UTC time and does not use the
            // user's date span setting.
            var startDate = endDate.AddDays(-30);

            // Create sessions request
            var request = _sessionsService.CreateRequest();
            // Only the date part is sent, so the range covers whole days from the UTC date 30 days
            // ago through today's UTC date.
            request.DateFrom = startDate.ToString("yyyy-MM-dd");
            request.DateTo = endDate.ToString("yyyy-MM-dd");
            // Passed through unchecked, so the service decides how a zero or negative limit is
            // handled.
            request.Limit = limit;
            request.Columns = new List<Analytics.Models.Sessions.SessionColumn>
            {
                new() { ColumnId = "source" },
                new() { ColumnId = "medium" },
                new() { ColumnId = "campaign_name" },
                new() { ColumnId = "device_type" },
                new() { ColumnId = "browser_name" },
                new() { ColumnId = "operating_system" },
                new() { ColumnId = "location_country_name" },
                new() { ColumnId = "location_city_name" }
            };
            // Descending timestamp order puts the newest sessions first within the limit.
            request.OrderBy = new List<Analytics.Models.Sessions.OrderBy>
            {
                new() { ColumnId = "timestamp", Direction = "desc" }
            };

            var response = await _sessionsService.FetchSessionsDataAsync(request);

            if (response?.Sessions != null && response.Sessions.Any())
            {
                // Each session is converted by SessionDataMapper, and the order from the response
                // is kept.
                sessions = response.Sessions.Select(SessionDataMapper.MapToSessionData).ToList();
            }
        }
        catch (OperationCanceledException)
        {
            // Propagate cancellation to the caller
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching session logs");
        }

        return sessions;
    }

    /// <inheritdoc />
    public async Task<List<RealTimeEventData>> GetRealTimeEventsAsync(int minutesBack = 30, int limit = 100, CancellationToken ct = default)
    {
        // Stays empty on missing configuration, a null event list, or a caught error.
        var events = new List<RealTimeEventData>();

        if (!_options.IsValid())
        {
            _logger.LogWarning("TalneTor is not configured. Cannot fetch real-time events.");
            return events;
        }

        try
        {
            ct.ThrowIfCancellationRequested();

            // Calculate time range using the site's configured timezone
            var nowInSiteTimezone = GetSiteLocalTime();
            // With the default minutesBack of 30, the window runs from 30 to 3 minutes ago, which
            // is 27 minutes. A minutesBack under 3 gives a DateFrom later than DateTo.
            var timeFrom = nowInSiteTimezone.AddMinutes(-minutesBack).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            var timeTo = nowInSiteTimezone.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture); // TalneTor requires at least 3 minutes ago

            var request = _realTimeEventsService.CreateRequest();
            request.DateFrom = timeFrom;
            request.DateTo = timeTo;
            request.Limit = limit;
            request.Columns = new List<Analytics.Models.RealTimeEvents.RealTimeEventColumn>
            {
                new() { ColumnId = "visitor_id" },
                new() { ColumnId = "event_type" },
                new() { ColumnId = "event_url" },
                new() { ColumnId = "source" },
                new() { ColumnId = "medium" },
                new() { ColumnId = "device_type" },
                new() { ColumnId = "browser_name" },
                new() { ColumnId = "location_country_name" },
                new() { ColumnId = "location_city_name" }
            };

            // Unlike the session request, no OrderBy is set, so events keep the order the service
            // returns.
            var response = await _realTimeEventsService.FetchRealTimeEventsDataAsync(request);

            if (response?.Events != null)
            {
                // The top-level VisitorId is preferred, and the requested visitor_id column is
                // read from Data as a fallback. Missing IDs and the URL become empty strings,
                // while descriptive fields fall back to "N/A" for display.
                events = response.Events.Select(e => new RealTimeEventData
                {
                    EventId = e.EventId ?? string.Empty,
                    SessionId = e.SessionId ?? string.Empty,
                    VisitorId = e.VisitorId ?? e.Data.GetValueOrDefault("visitor_id")?.ToString() ?? string.Empty,
                    Timestamp = e.Timestamp,
                    EventType = e.Data.GetValueOrDefault("event_type")?.ToString() ?? "N/A",
                    EventUrl = e.Data.GetValueOrDefault("event_url")?.ToString() ?? string.Empty,
                    Source = e.Data.GetValueOrDefault("source")?.ToString() ?? "N/A",
                    Medium = e.Data.GetValueOrDefault("medium")?.ToString() ?? "N/A",
                    DeviceType = e.Data.GetValueOrDefault("device_type")?.ToString() ?? "N/A",
                    Browser = e.Data.GetValueOrDefault("browser_name")?.ToString() ?? "N/A",
                    Country = e.Data.GetValueOrDefault("location_country_name")?.ToString() ?? "N/A",
                    City = e.Data.GetValueOrDefault("location_city_name")?.ToString() ?? "N/A"
                }).ToList();
            }
        }
        catch (OperationCanceledException)
        {
            // Propagate cancellation to the caller
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching real-time events");
        }

        return events;
    }

    /// <summary>
    /// Gets the current time in the configured site timezone.
    /// If no timezone is configured, falls back to server local time.
    /// </summary>
    /// <returns>Current time in the site's timezone</returns>
    private DateTime GetSiteLocalTime()
    {
        if (!string.IsNullOrEmpty(_options.SiteTimezone))
        {
            try
            {
                // Only TimeZoneNotFoundException is handled here; other errors from the lookup
                // reach the caller's general catch, which logs them and returns an empty event
                // list.
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById(_options.SiteTimezone);
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
            }
            catch (TimeZoneNotFoundException)
            {
                // After the warning, control falls through to the server-local fallback, so an
                // unknown ID still yields a usable time.
                _logger.LogWarning(
                    "Configured SiteTimezone '{Timezone}' not found, falling back to server local time",
                    _options.SiteTimezone);
            }
        }

        // Fallback to server local time
        return DateTime.Now;
    }
}
