/*
 * Builds the four analytics dashboard view models (acquisition, behavior, visitors and goals) from
 * TalneTor report queries over the day span the current user picked. Each public method follows
 * the same path: check the bound options, read the user's day span, run one query per section with
 * a cancellation check before each, then map the returned rows into view-model rows. A failure
 * other than cancellation is logged and becomes a single message on the view model, so lists
 * filled before the failing query are still returned. Top-page URLs are routed through the CMS to
 * attach an edit link, and goal rows get names from a lookup of goal definitions.
 */
using TalneTor.Analytics;
using TalneTor.Analytics.Models;
using TalneTor.Analytics.Models.Goals;
using TalneTor.Analytics.Services;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Models;
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service for fetching and processing TalneTor analytics data for page content pages.
/// </summary>
public class AnalyticsPageService : IAnalyticsPageService
{
    private readonly IAnalyticsService _analyticsService;
    private readonly IGoalsService _goalsService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IUrlResolver _urlResolver;
    private readonly IContentLoader _contentLoader;
    /// <summary>
    /// Options snapshot read once in the constructor; IsValid and WebSiteId are checked against
    /// this same instance by every method.
    /// </summary>
    private readonly TalneTorConnectorOptions _options;
    private readonly ILogger<AnalyticsPageService> _logger;

    /// <summary>
    /// Displayed when the dashboard cannot load because analytics settings are missing.
    /// </summary>
    private const string NotConfiguredMessage =
        "TalneTor is not configured. Please configure BaseUrl, ClientId, ClientSecret, and WebSiteId in appsettings.json.";

    public AnalyticsPageService(
        IAnalyticsService analyticsService,
        IGoalsService goalsService,
        IUserSettingsService userSettingsService,
        IUrlResolver urlResolver,
        IContentLoader contentLoader,
        IOptions<TalneTorConnectorOptions> options,
        ILogger<AnalyticsPageService> logger)
    {
        _analyticsService = analyticsService;
        _goalsService = goalsService;
        _userSettingsService = userSettingsService;
        _urlResolver = urlResolver;
        _contentLoader = contentLoader;
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>
    /// Fetches and returns Acquisitions data (traffic sources and channels) for the page content analytics dashboard.
    /// </summary>
    public async Task<AcquisitionViewModel> GetAcquisitionDataAsync(CancellationToken ct = default)
    {
        // IsConfigured is set before any remote call, so the view can tell a configuration problem
        // apart from a load failure.
        var viewModel = new AcquisitionViewModel
        {
            IsConfigured = _options.IsValid()
        };

        // The early return skips both the user-settings call and every analytics query, leaving
        // all lists as empty as the view model built them.
        if (!viewModel.IsConfigured)
        {
            viewModel.ErrorMessage = NotConfiguredMessage;
            return viewModel;
        }

        try
        {
            ct.ThrowIfCancellationRequested();
            // The same day span goes onto the view model and into every query below, so the range
            // shown matches the data.
            var days = await _userSettingsService.GetCurrentUserDateSpanAsync();
            viewModel.DateSpanDays = days;

            // Fetch traffic sources
            ct.ThrowIfCancellationRequested();
            // Up to 20 sources, ordered by sessions with the largest first, each with sessions,
            // page views and bounce rate.
            QueryResponse sourcesResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("source")
                    .AddMetrics("sessions", "page_views", "bounce_rate")
                    .SetLastDays(days)
                    .OrderByDescending("sessions")
                    .Limit(20);
            });

            // A null response or null Data leaves the list empty instead of throwing.
            if (sourcesResponse?.Data != null)
            {
                foreach (QueryRow row in sourcesResponse.Data)
                {
                    // Unlike the behavior and goals sections, rows with no readable dimension are
                    // kept and labelled "(not set)" rather than dropped.
                    var source = row.Dimensions.ReadFirstDimensionDisplay("(not set)");

                    viewModel.TrafficSources.Add(new TrafficSourceRow
                    {
                        Source = source,
                        Sessions = row.Metrics.ReadInt("sessions"),
                        PageViews = row.Metrics.ReadInt("page_views"),
                        BounceRate = row.Metrics.ReadDecimal("bounce_rate")
                    });
                }
            }

            // Fetch channels (referrer types)
            ct.ThrowIfCancellationRequested();
            // Runs only after the sources are mapped, so if this query throws, TrafficSources
            // stays filled while ErrorMessage is also set.
            QueryResponse channelsResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("referrer_type")
                    .AddMetrics("sessions", "visitors")
                    .SetLastDays(days)
                    .OrderByDescending("sessions")
                    .Limit(20);
            });

            if (channelsResponse?.Data != null)
            {
                foreach (QueryRow row in channelsResponse.Data)
                {
                    var channel = row.Dimensions.ReadFirstDimensionDisplay("(not set)");

                    viewModel.Channels.Add(new ChannelRow
                    {
                        Channel = channel,
                        Sessions = row.Metrics.ReadInt("sessions"),
                        Visitors = row.Metrics.ReadInt("visitors")
                    });
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so an aborted request propagates to the caller instead of
            // being shown as a load failure.
            throw;
        }
        catch (Exception ex)
        {
            // The exception detail goes only to the log; the user sees a generic message.
            _logger.LogError(ex, "Error fetching acquisition data");
            viewModel.ErrorMessage = "Unable to load acquisition data at this time.";
        }

        return viewModel;
    }

    /// <summary>
    /// Fetches and returns Behavior data (top pages, downloads, outlinks) for the page content analytics dashboard.
    /// </summary>
    public async Task<BehaviorViewModel> GetBehaviorDataAsync(CancellationToken ct = default)
    {
        var viewModel = new BehaviorViewModel { IsConfigured = _options.IsValid() };

        if (!viewModel.IsConfigured)
        {
            viewModel.ErrorMessage = NotConfiguredMessage;
            return viewModel;
        }

        try
        {
            ct.ThrowIfCancellationRequested();
            var days = await _userSettingsService.GetCurrentUserDateSpanAsync();
            viewModel.DateSpanDays = days;

            // Fetch top pages
            ct.ThrowIfCancellationRequested();
            // Top 20 page URLs, ordered by page views with the largest first.
            QueryResponse pagesResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("event_url")
                    .AddMetrics("page_views", "unique_page_views", "bounce_rate")
                    .SetLastDays(days)
                    .OrderByDescending("page_views")
                    .Limit(20);
            });

            if (pagesResponse?.Data != null)
            {
                foreach (QueryRow row in pagesResponse.Data)
                {
                    // An empty default lets the next check skip rows that have no URL.
                    var pageUrl = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);

                    // Both empty and "(not set)" rows are dropped, so fewer than 20 pages may be
                    // listed even when 20 rows come back.
                    if (!string.IsNullOrEmpty(pageUrl) && pageUrl != "(not set)")
                    {
                        // EditUrl is resolved for each kept row, which means up to 20 route
                        // lookups per call; it is null when the URL maps to no page.
                        viewModel.TopPages.Add(new TopPageData
                        {
                            PageUrl = pageUrl,
                            PageViews = row.Metrics.ReadInt("page_views"),
                            UniquePageViews = row.Metrics.ReadInt("unique_page_views"),
                            BounceRate = row.Metrics.ReadDecimal("bounce_rate"),
                            EditUrl = TryGetEditUrlForPageUrl(pageUrl)
                        });
                    }
                }
            }

            // Fetch downloads
            ct.ThrowIfCancellationRequested();
            // Downloads are counted with the "outlinks" metric keyed by the download_url
            // dimension, and that count is stored in the Downloads property.
            QueryResponse downloadsResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("download_url")
                    .AddMetric("outlinks")
                    .SetLastDays(days)
                    .OrderByDescending("outlinks")
                    .Limit(20);
            });

            if (downloadsResponse?.Data != null)
            {
                foreach (QueryRow row in downloadsResponse.Data)
                {
                    // The same empty and "(not set)" filtering as top pages applies to download
                    // and outlink URLs.
                    var url = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);

                    if (!string.IsNullOrEmpty(url) && url != "(not set)")
                    {
                        viewModel.Downloads.Add(new DownloadRow
                        {
                            Url = url,
                            Downloads = row.Metrics.ReadInt("outlinks")
                        });
                    }
                }
            }

            // Fetch outlinks
            ct.ThrowIfCancellationRequested();
            // Same metric as the downloads query, but keyed by outlink_url, so each row is an
            // external link and its click count.
            QueryResponse outlinksResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("outlink_url")
                    .AddMetric("outlinks")
                    .SetLastDays(days)
                    .OrderByDescending("outlinks")
                    .Limit(20);
            });

            if (outlinksResponse?.Data != null)
            {
                foreach (QueryRow row in outlinksResponse.Data)
                {
                    var url = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);

                    if (!string.IsNullOrEmpty(url) && url != "(not set)")
                    {
                        viewModel.Outlinks.Add(new OutlinkRow
                        {
                            Url = url,
                            Clicks = row.Metrics.ReadInt("outlinks")
                        });
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching behavior data");
            viewModel.ErrorMessage = "Unable to load behavior data at this time.";
        }

        return viewModel;
    }

    /// <summary>
    /// Fetches and returns Visitors data (browsers, countries, session durations) for the page content analytics dashboard.
    /// </summary>
    public async Task<VisitorsViewModel> GetVisitorsDataAsync(CancellationToken ct = default)
    {
        var viewModel = new VisitorsViewModel { IsConfigured = _options.IsValid() };

        if (!viewModel.IsConfigured)
        {
            viewModel.ErrorMessage = NotConfiguredMessage;
            return viewModel;
        }

        try
        {
            ct.ThrowIfCancellationRequested();
            var days = await _userSettingsService.GetCurrentUserDateSpanAsync();
            viewModel.DateSpanDays = days;

            // Fetch browsers
            ct.ThrowIfCancellationRequested();
            // Browsers are capped at 10 rows rather than 20.
            QueryResponse browsersResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("browser_name")
                    .AddMetrics("sessions", "visitors")
                    .SetLastDays(days)
                    .OrderByDescending("sessions")
                    .Limit(10);
            });

            if (browsersResponse?.Data != null)
            {
                foreach (QueryRow row in browsersResponse.Data)
                {
                    var browser = row.Dimensions.ReadFirstDimensionDisplay("(not set)");

                    viewModel.Browsers.Add(new BrowserRow
                    {
                        Browser = browser,
                        Sessions = row.Metrics.ReadInt("sessions"),
                        Visitors = row.Metrics.ReadInt("visitors")
                    });
                }
            }

            // Fetch countries
            ct.ThrowIfCancellationRequested();
            // Countries are ordered by visitors, not sessions, so the top 10 can differ from a
            // session ranking.
            QueryResponse countriesResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("location_country_name")
                    .AddMetrics("sessions", "visitors")
                    .SetLastDays(days)
                    .OrderByDescending("visitors")
                    .Limit(10);
            });

            if (countriesResponse?.Data != null)
            {
                foreach (QueryRow row in countriesResponse.Data)
                {
                    var country = row.Dimensions.ReadFirstDimensionDisplay("(not set)");

                    viewModel.Countries.Add(new CountryRow
                    {
                        Country = country,
                        Sessions = row.Metrics.ReadInt("sessions"),
                        Visitors = row.Metrics.ReadInt("visitors")
                    });
                }
            }

            // Fetch session duration distribution
            ct.ThrowIfCancellationRequested();
            // Ordered by the duration dimension itself in ascending order, so buckets appear in
            // duration order and the limit of 20 cuts off the longest ones.
            QueryResponse durationResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("session_total_time")
                    .AddMetric("sessions")
                    .SetLastDays(days)
                    .OrderBy("session_total_time", SortDirection.Asc)
                    .Limit(20);
            });

            if (durationResponse?.Data != null)
            {
                foreach (QueryRow row in durationResponse.Data)
                {
                    // Bucket keeps the dimension's display text as returned; it is not parsed into
                    // a number.
                    var bucket = row.Dimensions.ReadFirstDimensionDisplay("(not set)");

                    viewModel.SessionDurations.Add(new SessionDurationRow
                    {
                        Bucket = bucket,
                        Count = row.Metrics.ReadInt("sessions")
                    });
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching visitors data");
            viewModel.ErrorMessage = "Unable to load visitors data at this time.";
        }

        return viewModel;
    }

    /// <summary>
    /// Fetches and returns Goals data (daily conversions trend and goal breakdown) for the page content analytics dashboard.
    /// </summary>
    public async Task<GoalsPageViewModel> GetGoalsDataAsync(CancellationToken ct = default)
    {
        var viewModel = new GoalsPageViewModel { IsConfigured = _options.IsValid() };

        if (!viewModel.IsConfigured)
        {
            viewModel.ErrorMessage = NotConfiguredMessage;
            return viewModel;
        }

        try
        {
            ct.ThrowIfCancellationRequested();
            var days = await _userSettingsService.GetCurrentUserDateSpanAsync();
            viewModel.DateSpanDays = days;

            // Fetch daily conversions trend
            ct.ThrowIfCancellationRequested();
            // No Limit call is made here, so every daily row the service returns for the span is
            // kept, oldest first.
            QueryResponse conversionsResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("timestamp")
                    .AddMetric("goal_conversions")
                    .SetLastDays(days)
                    .OrderBy("timestamp", SortDirection.Asc);
            });

            if (conversionsResponse?.Data != null)
            {
                foreach (QueryRow row in conversionsResponse.Data)
                {
                    // The date stays as the display string, and rows without one are skipped
                    // below.
                    var date = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);

                    if (!string.IsNullOrEmpty(date) && date != "(not set)")
                    {
                        viewModel.ConversionTrend.Add(new DailyConversionData
                        {
                            Date = date,
                            Conversions = row.Metrics.ReadInt("goal_conversions")
                        });
                    }
                }
            }

            // Fetch goal breakdown using goal_uuid dimension
            ct.ThrowIfCancellationRequested();
            // Up to 50 goals, ordered by conversions with the largest first; the ids in these rows
            // are matched to names only after the definitions are fetched.
            QueryResponse goalsResponse = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("goal_uuid")
                    .AddMetric("goal_conversions")
                    .SetLastDays(days)
                    .OrderByDescending("goal_conversions")
                    .Limit(50);
            });

            // Starts empty, so any goal that has no definition keeps its id as its name.
            Dictionary<string, string> goalLookup = new Dictionary<string, string>();
            // Goal definitions are fetched only when WebSiteId is set; otherwise every GoalName
            // equals its GoalId.
            if (!string.IsNullOrEmpty(_options.WebSiteId))
            {
                // The inner try keeps a failed definition fetch from failing the whole goals
                // section; the breakdown is still built, just with raw ids as names.
                try
                {
                    var goals = await _goalsService.GetGoalsAsync();
                    if (goals != null)
                    {
                        // Definitions with a null Id are skipped and a null Name falls back to the
                        // Id; a duplicate Id makes ToDictionary throw, which the catch below turns
                        // into a warning and leaves the lookup empty.
                        goalLookup = goals
                            .Where(g => g.Id != null)
                            .ToDictionary(g => g.Id!, g => g.Name ?? g.Id!);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Could not fetch goal definitions");
                }
            }

            if (goalsResponse?.Data != null)
            {
                foreach (QueryRow row in goalsResponse.Data)
                {
                    // Reads the dimension key rather than its display text, because the lookup is
                    // keyed by goal id.
                    var goalId = row.Dimensions.ReadFirstDimensionKey("");

                    if (!string.IsNullOrEmpty(goalId) && goalId != "(not set)")
                    {
                        // For example, a row with id "g1" whose definition is named "Signup" gets
                        // GoalName "Signup"; an id with no definition gets GoalName "g1".
                        var goalName = goalLookup.TryGetValue(goalId, out var name) ? name : goalId;
                        viewModel.GoalBreakdown.Add(new GoalBreakdownRow
                        {
                            GoalId = goalId,
                            GoalName = goalName,
                            Conversions = row.Metrics.ReadInt("goal_conversions")
                        });
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching goals data");
            viewModel.ErrorMessage = "Unable to load goals data at this time.";
        }

        return viewModel;
    }

    /// <summary>
    /// Resolves the CMS edit URL for the page that the analytics URL routes to, or null when none is found.
    /// </summary>
    private string? TryGetEditUrlForPageUrl(string pageUrl)
    {
        // Blank input returns null without building a UrlBuilder or calling the router.
        if (string.IsNullOrWhiteSpace(pageUrl))
        {
            return null;
        }

        try
        {
            var urlBuilder = new UrlBuilder(pageUrl);
            // Routes the URL in the default context to the content it maps to; an unroutable URL
            // yields null content.
            var content = _urlResolver.Route(urlBuilder, ContextMode.Default);
            // A missing link and an empty content reference are both treated as "no page".
            if (content?.ContentLink == null || ContentReference.IsNullOrEmpty(content.ContentLink))
            {
                return null;
            }

            // TryGet<PageData> fails for routed content that is not a page, such as media, so only
            // pages get an edit URL.
            return !_contentLoader.TryGet<PageData>(content.ContentLink, out _)
                ? null
                : PageEditing.GetEditUrl(content.ContentLink);
        }
        catch (Exception ex)
        {
            // Logged at Debug and swallowed, so one URL that cannot be resolved gives a null
            // EditUrl instead of failing the behavior section.
            _logger.LogDebug(ex, "Could not resolve edit URL for analytics page URL '{PageUrl}'", pageUrl);
            return null;
        }
    }
}
