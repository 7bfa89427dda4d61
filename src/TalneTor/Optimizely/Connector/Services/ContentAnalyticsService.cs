/*
 * Builds the analytics view model for one editor page, or for several pages at once, by running a
 * fixed series of queries against the analytics, sessions, events and goals services.
 * GetContentAnalyticsAsync runs the fetch helpers one after another, and each helper fills its own
 * part of one shared view model. The page KPIs are fetched first because the audience and
 * conversion helpers later read the visitor total from them. GetAggregatedAnalyticsForPagesAsync
 * runs the single-page path once per URL, then merges the results by summing, averaging and
 * grouping them. GetSessionLogsAsync stands apart and returns up to a given number of recent
 * sessions from the last 30 days.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalneTor.Analytics;
using TalneTor.Analytics.Builders;
using TalneTor.Analytics.Models;
using TalneTor.Analytics.Models.Events;
using TalneTor.Analytics.Models.Goals;
using TalneTor.Analytics.Models.Sessions;
using TalneTor.Analytics.Services;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Models;
using System.Text.RegularExpressions;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Every public method returns a result object instead of throwing on configuration or data errors.
/// The only exception that reaches the caller is OperationCanceledException, which each catch block
/// rethrows so that cancellation is not turned into an error message.
/// </summary>
public class ContentAnalyticsService : IContentAnalyticsService
{
    private readonly IAnalyticsService _analyticsService;
    private readonly ISessionsService _sessionsService;
    private readonly IEventsService _eventsService;
    private readonly IGoalsService _goalsService;
    /// <summary>
    /// Holds the options value read once in the constructor, so later changes to the bound options
    /// are not seen by this instance.
    /// </summary>
    private readonly TalneTorConnectorOptions _options;
    private readonly ILogger<ContentAnalyticsService> _logger;
    private readonly IUserSettingsService _userSettingsService;

    public ContentAnalyticsService(
        IAnalyticsService analyticsService,
        ISessionsService sessionsService,
        IEventsService eventsService,
        IGoalsService goalsService,
        IOptions<TalneTorConnectorOptions> options,
        ILogger<ContentAnalyticsService> logger,
        IUserSettingsService userSettingsService)
    {
        _analyticsService = analyticsService;
        _sessionsService = sessionsService;
        _eventsService = eventsService;
        _goalsService = goalsService;
        // Reads options.Value here once instead of on every request.
        _options = options.Value;
        _logger = logger;
        _userSettingsService = userSettingsService;
    }

    /// <summary>
    /// Returns a view model that always carries IsConfigured and PageUrl. A configuration or input
    /// problem fills ErrorMessage and returns before any query runs. A failure in a fetch helper
    /// that does not catch its own errors sets a generic ErrorMessage, and the helpers after it are
    /// skipped.
    /// </summary>
    public async Task<ContentAnalyticsViewModel> GetContentAnalyticsAsync(string contentUrl, CancellationToken ct = default)
    {
        // Audience tracking counts as enabled when either audience source is configured, and the
        // same flag decides below whether audience data is fetched at all.
        var viewModel = new ContentAnalyticsViewModel
        {
            IsConfigured = _options.IsValid(),
            PageUrl = contentUrl,
            IsMultiPage = false,
            IsAudienceTrackingEnabled = _options.TrackAudiencesAsEvents || _options.AudienceDimensionId.HasValue
        };

        // Checked before the URL so that a missing configuration is reported even when the URL is
        // also empty.
        if (!viewModel.IsConfigured)
        {
            viewModel.ErrorMessage = "TalneTor is not configured. Please configure BaseUrl, ClientId, ClientSecret, and WebSiteId in appsettings.json.";
            return viewModel;
        }

        // An empty or null URL would make every "contains" filter match nothing useful, so the
        // method stops here.
        if (string.IsNullOrEmpty(contentUrl))
        {
            viewModel.ErrorMessage = "Content URL is required.";
            return viewModel;
        }

        try
        {
            ct.ThrowIfCancellationRequested();

            // Get the user's date range preference
            var dateSpanDays = await _userSettingsService.GetCurrentUserDateSpanAsync();
            viewModel.DateSpanDays = dateSpanDays;

            // Order matters here. FetchPageKPIsAsync sets viewModel.KPIs, and the audience and
            // conversion helpers below compute percentages from KPIs.TotalVisitors. If they ran
            // first, their rates would fall back to 0. The KPI, daily traffic, next page and
            // previous page helpers have no try/catch, so an exception in any of them lands in the
            // catch below and stops the rest of the sequence.
            await FetchPageKPIsAsync(viewModel, contentUrl, dateSpanDays, ct);
            await FetchDailyTrafficAsync(viewModel, contentUrl, dateSpanDays, ct);
            await FetchNextPagesAsync(viewModel, contentUrl, dateSpanDays, ct);
            await FetchPreviousPagesAsync(viewModel, contentUrl, dateSpanDays, ct);
            await FetchOutlinksAsync(viewModel, contentUrl, dateSpanDays, ct);
            await FetchTrafficSourcesAsync(viewModel, contentUrl, dateSpanDays, ct);
            // Skips the audience query when neither an audience dimension nor event-based audience
            // tracking is configured, which leaves Audiences untouched.
            if (viewModel.IsAudienceTrackingEnabled)
                await FetchAudienceDataAsync(viewModel, contentUrl, dateSpanDays, ct);
            await FetchConversionDataAsync(viewModel, contentUrl, dateSpanDays, ct);
            await FetchTopEventsAsync(viewModel, contentUrl, dateSpanDays, ct);
            // Recent events ignore the user's date span and use a fixed 30-day window and a limit
            // of 20 inside the helper.
            await FetchRecentEventsAsync(viewModel, contentUrl, limit: 20, ct);
            // Matches only a non-null array with at least one element. The helper repeats the same
            // check, so it also stays safe when called from elsewhere.
            if (_options.WidgetBreakdownDimensions is { Length: > 0 })
                await FetchDimensionBreakdownsAsync(viewModel, contentUrl, dateSpanDays, ct);
        }
        catch (OperationCanceledException)
        {
            // Rethrown so that the caller, and the parallel aggregation below, see the
            // cancellation instead of a view model with an error message.
            throw;
        }
        catch (Exception ex)
        {
            // Any data written before the failure stays in the view model, so the caller may get
            // partial lists together with the error message.
            _logger.LogError(ex, "Error fetching content analytics data for URL: {Url}", contentUrl);
            viewModel.ErrorMessage = "Unable to load analytics data at this time.";
        }

        return viewModel;
    }

    /// <summary>
    /// Merges the single-page results into one multi-page view model. A null pageUrls array is
    /// stored as an empty list before validation, so PageUrls is never null.
    /// </summary>
    public async Task<ContentAnalyticsViewModel> GetAggregatedAnalyticsForPagesAsync(string[] pageUrls, CancellationToken ct = default)
    {
        var viewModel = new ContentAnalyticsViewModel
        {
            IsConfigured = _options.IsValid(),
            PageUrls = pageUrls?.ToList() ?? new List<string>(),
            IsMultiPage = true,
            IsAudienceTrackingEnabled = _options.TrackAudiencesAsEvents || _options.AudienceDimensionId.HasValue
        };

        if (!viewModel.IsConfigured)
        {
            viewModel.ErrorMessage = "TalneTor is not configured.";
            return viewModel;
        }

        // Both null and empty arrays return early with an error, after IsConfigured and PageUrls
        // have already been set.
        if (pageUrls == null || pageUrls.Length == 0)
        {
            viewModel.ErrorMessage = "No page URLs provided.";
            return viewModel;
        }

        try
        {
            ct.ThrowIfCancellationRequested();

            // Fetch data for all pages in parallel
            var tasks = pageUrls.Select(url => GetContentAnalyticsAsync(url, ct)).ToList();
            // Each inner call catches its own non-cancellation errors and returns a view model,
            // possibly with an ErrorMessage and empty or partial data. Those results are merged
            // like any other. The per-page ErrorMessage values are not carried into this view
            // model.
            var results = await Task.WhenAll(tasks);

            // Aggregate KPIs
            var aggregatedKPIs = new PageKPIs();
            // Keyed by the date string from the daily rows, so the same day coming from different
            // pages merges into one entry.
            var aggregatedDailyTraffic = new Dictionary<string, DailyTrafficData>();
            var aggregatedNextPages = new List<NextPageData>();
            var aggregatedPrevPages = new List<PreviousPageData>();
            var aggregatedOutlinks = new List<OutlinkData>();
            var aggregatedTrafficSources = new List<TrafficSourceData>();
            var aggregatedAudiences = new List<AudienceData>();
            var aggregatedEvents = new List<TopEventData>();
            var aggregatedRecentEvents = new List<RecentEventData>();
            var aggregatedDimensionBreakdowns = new List<DimensionBreakdown>();

            foreach (var result in results)
            {
                // KPIs is null only for pages that returned before FetchPageKPIsAsync ran, such as
                // an empty URL or an exception in an earlier step. Those pages add nothing to the
                // totals.
                if (result.KPIs != null)
                {
                    aggregatedKPIs.TotalVisitors += result.KPIs.TotalVisitors;
                    aggregatedKPIs.TotalPageViews += result.KPIs.TotalPageViews;
                    aggregatedKPIs.UniquePageViews += result.KPIs.UniquePageViews;
                }

                // Aggregate daily traffic
                foreach (var day in result.DailyTraffic)
                {
                    // The first occurrence of a date stores a new copy of the row instead of the
                    // page's own object, so the additions that follow do not change the per-page
                    // results.
                    if (aggregatedDailyTraffic.ContainsKey(day.Date))
                    {
                        aggregatedDailyTraffic[day.Date].Visitors += day.Visitors;
                        aggregatedDailyTraffic[day.Date].PageViews += day.PageViews;
                        aggregatedDailyTraffic[day.Date].Sessions += day.Sessions;
                    }
                    else
                    {
                        aggregatedDailyTraffic[day.Date] = new DailyTrafficData
                        {
                            Date = day.Date,
                            Visitors = day.Visitors,
                            PageViews = day.PageViews,
                            Sessions = day.Sessions
                        };
                    }
                }

                // Aggregate lists
                aggregatedNextPages.AddRange(result.NextPages);
                aggregatedPrevPages.AddRange(result.PreviousPages);
                aggregatedOutlinks.AddRange(result.Outlinks);
                aggregatedTrafficSources.AddRange(result.TrafficSources);
                aggregatedAudiences.AddRange(result.Audiences);
                aggregatedEvents.AddRange(result.TopEvents);
                aggregatedRecentEvents.AddRange(result.RecentEvents);
                aggregatedDimensionBreakdowns.AddRange(result.DimensionBreakdowns);
            }

            // Check if we have valid PageKPIs before calculating averages
            var validResults = results.Where(p => p.KPIs != null).ToList();
            // Rates are averaged across pages without weighting by traffic. For example, bounce
            // rates of 40 and 60 give 50, even if one page had 10 visitors and the other 1,000.
            // When no page has KPIs, the rates keep the PageKPIs defaults.
            if (validResults.Any())
            {
                aggregatedKPIs.BounceRate = validResults.Average(p => p.KPIs!.BounceRate);
                aggregatedKPIs.AverageTimeOnPage = validResults.Average(p => p.KPIs!.AverageTimeOnPage);
                aggregatedKPIs.ExitRate = validResults.Average(p => p.KPIs!.ExitRate);
            }

            viewModel.KPIs = aggregatedKPIs;
            // Days are sorted by their date string, so the order is chronological only as far as
            // the string format sorts that way.
            viewModel.DailyTraffic = aggregatedDailyTraffic.Values.OrderBy(d => d.Date).ToList();

            // Group next/previous pages and limit to top 5
            viewModel.NextPages = aggregatedNextPages
                .GroupBy(e => e.PageUrl)
                .Select(g => new NextPageData { PageUrl = g.Key, Count = g.Sum(e => e.Count) })
                .OrderByDescending(e => e.Count)
                .Take(5)
                .ToList();

            // Rows with the same URL are summed across pages before ranking. For example, "/a"
            // with 10 views on one page and 7 on another becomes 17. Only the top 5 are kept, the
            // same cap each page query used.
            viewModel.PreviousPages = aggregatedPrevPages
                .GroupBy(p => p.PageUrl)
                .Select(g => new PreviousPageData { PageUrl = g.Key, Count = g.Sum(p => p.Count) })
                .OrderByDescending(p => p.Count)
                .Take(5)
                .ToList();

            // Group and limit the remaining aggregated lists
            viewModel.Outlinks = aggregatedOutlinks
                .GroupBy(o => o.Url)
                .Select(g => new OutlinkData { Url = g.Key, Clicks = g.Sum(o => o.Clicks) })
                .OrderByDescending(o => o.Clicks)
                .Take(5)
                .ToList();

            // Grouping uses the source and medium pair, so the same source with different mediums
            // stays as separate rows. Visitors and sessions are summed, and the top 10 by visitors
            // are kept.
            viewModel.TrafficSources = aggregatedTrafficSources
                .GroupBy(t => new { t.Source, t.Medium })
                .Select(g => new TrafficSourceData { Source = g.Key.Source, Medium = g.Key.Medium, Visitors = g.Sum(t => t.Visitors), Sessions = g.Sum(t => t.Sessions) })
                .OrderByDescending(t => t.Visitors)
                .Take(10)
                .ToList();

            // Re-calculate visitor percentages after aggregation so they reflect the combined total
            var aggregatedTotalVisitors = aggregatedKPIs.TotalVisitors;
            // Worked example: pages with 100 and 300 visitors give a total of 400. An audience
            // with 50 and 30 visitors on those pages becomes 80, or 80 / 400 × 100 = 20%. If the
            // total is 0, the percentage is 0 and no division happens. The audience list is not
            // capped.
            viewModel.Audiences = aggregatedAudiences
                .GroupBy(a => a.AudienceName)
                .Select(g =>
                {
                    var groupVisitors = g.Sum(a => a.Visitors);
                    return new AudienceData
                    {
                        AudienceName = g.Key,
                        Visitors = groupVisitors,
                        PageViews = g.Sum(a => a.PageViews),
                        VisitorPercentage = aggregatedTotalVisitors > 0
                            ? (decimal)groupVisitors / aggregatedTotalVisitors * 100
                            : 0
                    };
                })
                .OrderByDescending(a => a.Visitors)
                .ToList();

            // Category and action together form the key. Count and UniqueVisitors are both summed
            // per page, so the same visitor seen on two pages counts twice in UniqueVisitors.
            viewModel.TopEvents = aggregatedEvents
                .GroupBy(e => new { e.Category, e.Action })
                .Select(g => new TopEventData { Category = g.Key.Category, Action = g.Key.Action, Count = g.Sum(e => e.Count), UniqueVisitors = g.Sum(e => e.UniqueVisitors) })
                .OrderByDescending(e => e.Count)
                .Take(20)
                .ToList();

            // Events from all pages are merged and sorted newest first. An event with no timestamp
            // is treated as DateTime.MinValue, which puts it last, and only 20 events are kept
            // overall.
            viewModel.RecentEvents = aggregatedRecentEvents
                .OrderByDescending(e => e.Timestamp ?? DateTime.MinValue)
                .Take(20)
                .ToList();

            // Breakdowns are grouped by dimension ID, and rows with the same value are summed
            // across pages. The top 10 rows by visitors are kept per dimension. The label comes
            // from the first breakdown in the group, with a generic "Dimension n" label if it is
            // null.
            viewModel.DimensionBreakdowns = aggregatedDimensionBreakdowns
                .GroupBy(b => b.DimensionId)
                .Select(dg => new DimensionBreakdown
                {
                    DimensionId = dg.Key,
                    DimensionLabel = dg.Select(b => b.DimensionLabel).FirstOrDefault() ?? $"Dimension {dg.Key}",
                    Rows = dg.SelectMany(b => b.Rows)
                        .GroupBy(r => r.Value)
                        .Select(rg => new DimensionBreakdownRow
                        {
                            Value = rg.Key,
                            Visitors = rg.Sum(r => r.Visitors),
                            PageViews = rg.Sum(r => r.PageViews)
                        })
                        .OrderByDescending(r => r.Visitors)
                        .Take(10)
                        .ToList()
                })
                .ToList();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // The view model keeps whatever fields were assigned before the exception, together
            // with the generic error message.
            _logger.LogError(ex, "Error fetching aggregated analytics data");
            viewModel.ErrorMessage = "Unable to load analytics data at this time.";
        }

        return viewModel;
    }

    /// <summary>
    /// Reads the one row of an ungrouped query as the page's KPIs. With no rows, it stores an
    /// all-default PageKPIs, so after this call KPIs is never null. Errors are not caught here and
    /// reach GetContentAnalyticsAsync.
    /// </summary>
    private async Task FetchPageKPIsAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // WhereContains is a substring match on event_url, so a URL such as "/news" also matches
        // "/news/article". Every query in this class uses the same rule, which means child pages
        // are included in the figures.
        var response = await _analyticsService.QueryAsync(builder =>
        {
            builder
                .AddMetrics("visitors", "page_views", "unique_page_views", "bounce_rate", "exit_rate")
                .Average("time_on_page", "avg_time_on_page")
                .WhereContains("event_url", pageUrl)
                .SetLastDays(dateSpanDays);
        });

        if (response?.Data != null && response.Data.Any())
        {
            // The query has no dimension, so its one row totals every matching URL.
            var data = response.Data.First();
            viewModel.KPIs = new PageKPIs
            {
                TotalVisitors = data.Metrics.ReadInt("visitors"),
                TotalPageViews = data.Metrics.ReadInt("page_views"),
                UniquePageViews = data.Metrics.ReadInt("unique_page_views"),
                BounceRate = data.Metrics.ReadDecimal("bounce_rate"),
                AverageTimeOnPage = data.Metrics.ReadDecimal("avg_time_on_page"),
                ExitRate = data.Metrics.ReadDecimal("exit_rate")
            };
        }
        else
        {
            viewModel.KPIs = new PageKPIs();
        }
    }

    /// <summary>
    /// Adds one row per timestamp value in ascending order. Errors are not caught here and reach
    /// GetContentAnalyticsAsync.
    /// </summary>
    private async Task FetchDailyTrafficAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var response = await _analyticsService.QueryAsync(builder =>
        {
            builder
                .AddDimension("timestamp")
                .AddMetrics("visitors", "sessions", "page_views")
                .WhereContains("event_url", pageUrl)
                .SetLastDays(dateSpanDays)
                .OrderBy("timestamp", SortDirection.Asc);
        });

        if (response?.Data != null)
        {
            foreach (var row in response.Data)
            {
                var date = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                // Rows without a usable date, whether empty or the "(not set)" placeholder, are
                // dropped instead of being charted under a blank label.
                if (string.IsNullOrEmpty(date) || date == "(not set)")
                    continue;

                viewModel.DailyTraffic.Add(new DailyTrafficData
                {
                    Date = date,
                    Visitors = row.Metrics.ReadInt("visitors"),
                    PageViews = row.Metrics.ReadInt("page_views"),
                    Sessions = row.Metrics.ReadInt("sessions")
                });
            }
        }
    }

    /// <summary>
    /// Asks for the 5 most viewed following pages. Because "(not set)" rows are skipped afterwards,
    /// fewer than 5 may be added. Errors propagate to the caller.
    /// </summary>
    private async Task FetchNextPagesAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var response = await _analyticsService.QueryAsync(builder =>
        {
            builder
                .AddDimension("next_event_url")
                .AddMetric("page_views")
                .SetLastDays(dateSpanDays)
                .WhereContains("event_url", pageUrl)
                .OrderByDescending("page_views")
                .Limit(5);
        });

        if (response?.Data != null)
        {
            foreach (var row in response.Data)
            {
                var nextPage = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                if (string.IsNullOrEmpty(nextPage) || nextPage == "(not set)")
                    continue;

                viewModel.NextPages.Add(new NextPageData
                {
                    PageUrl = nextPage,
                    Count = row.Metrics.ReadInt("page_views")
                });
            }
        }
    }

    /// <summary>
    /// Works the same way as FetchNextPagesAsync but uses the previous_event_url dimension, so
    /// fewer than 5 rows may remain after "(not set)" entries are dropped.
    /// </summary>
    private async Task FetchPreviousPagesAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var response = await _analyticsService.QueryAsync(builder =>
        {
            builder
                .AddDimension("previous_event_url")
                .AddMetric("page_views")
                .SetLastDays(dateSpanDays)
                .WhereContains("event_url", pageUrl)
                .OrderByDescending("page_views")
                .Limit(5);
        });

        if (response?.Data != null)
        {
            foreach (var row in response.Data)
            {
                var prevPage = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                if (string.IsNullOrEmpty(prevPage) || prevPage == "(not set)")
                    continue;

                viewModel.PreviousPages.Add(new PreviousPageData
                {
                    PageUrl = prevPage,
                    Count = row.Metrics.ReadInt("page_views")
                });
            }
        }
    }

    /// <summary>
    /// Unlike the helpers above, failures here are logged as warnings and swallowed. Outlinks then
    /// stays as it was, and the remaining fetches still run.
    /// </summary>
    private async Task FetchOutlinksAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var response = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("outlink_url")
                    .AddMetric("outlinks")
                    .SetLastDays(dateSpanDays)
                    .WhereContains("event_url", pageUrl)
                    .OrderByDescending("outlinks")
                    .Limit(5);
            });

            if (response?.Data != null)
            {
                foreach (var row in response.Data)
                {
                    var url = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                    if (string.IsNullOrEmpty(url) || url == "(not set)")
                        continue;

                    viewModel.Outlinks.Add(new OutlinkData
                    {
                        Url = url,
                        Clicks = row.Metrics.ReadInt("outlinks")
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
            _logger.LogWarning(ex, "Could not fetch outlinks for URL: {Url}", pageUrl);
        }
    }

    /// <summary>
    /// Builds traffic sources from raw session rows instead of an aggregated query. The figures
    /// come from the first 100 sessions in the relative date range that visited the page.
    /// </summary>
    private async Task FetchTrafficSourcesAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            // Use Sessions Reporting API for traffic sources
            var request = _sessionsService.CreateRequest();
            request.RelativeDate = Constants.GetRelativeDateFormat(dateSpanDays);
            // At most 100 sessions are read, so the session and visitor counts below come from
            // that sample and not from all traffic.
            request.Limit = 100;
            request.Offset = 0;
            request.Columns = new List<SessionColumn>
            {
                new SessionColumn { ColumnId = "source" },
                new SessionColumn { ColumnId = "medium" }
            };
            request.Filters = PageFilter(pageUrl);

            var sessionsResponse = await _sessionsService.FetchSessionsDataAsync(request);

            if (sessionsResponse?.Sessions != null)
            {
                // Group sessions by source/medium from session data dictionary
                var grouped = sessionsResponse.Sessions
                    .Where(s => s.Data != null)
                    .GroupBy(s =>
                    {
                        // A missing key, or a value that is not a string, falls back to "Direct"
                        // for source and "None" for medium. Sessions with neither therefore group
                        // together as Direct / None.
                        var source = s.Data!.GetValueOrDefault("source", "Direct") as string ?? "Direct";
                        var medium = s.Data!.GetValueOrDefault("medium", "None") as string ?? "None";
                        return new { Source = source, Medium = medium };
                    })
                    .Select(g => new TrafficSourceData
                    {
                        Source = g.Key.Source,
                        Medium = g.Key.Medium,
                        Sessions = g.Count(),
                        Visitors = g.Select(s => s.VisitorId).Distinct().Count()
                    })
                    .OrderByDescending(t => t.Visitors)
                    .Take(10)
                    .ToList();

                // Sessions counts rows in each group, while Visitors counts distinct VisitorId
                // values in it. For example, 3 sessions from 2 visitors give Sessions 3 and
                // Visitors 2.
                viewModel.TrafficSources.AddRange(grouped);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not fetch traffic sources for URL: {Url}. Sessions API may not be available.", pageUrl);
        }
    }

    /// <summary>
    /// Chooses one audience source. A configured dimension ID takes precedence over event tracking,
    /// so when both are set only the dimension query runs.
    /// </summary>
    private async Task FetchAudienceDataAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            // Try to fetch by custom dimension first if configured
            if (_options.AudienceDimensionId.HasValue)
            {
                await FetchAudienceDataByDimensionAsync(viewModel, pageUrl, dateSpanDays, ct);
            }
            else if (_options.TrackAudiencesAsEvents)
            {
                await FetchAudienceDataByEventsAsync(viewModel, pageUrl, dateSpanDays, ct);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not fetch audience data for URL: {Url}", pageUrl);
        }
    }

    /// <summary>
    /// Reads audience names from the configured custom dimension, taking up to 50 rows ordered by
    /// visitors. The guard repeats the caller's check so that the dimension ID is known to have a
    /// value inside the query lambda.
    /// </summary>
    private async Task FetchAudienceDataByDimensionAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        if (!_options.AudienceDimensionId.HasValue)
            return;

        try
        {
            ct.ThrowIfCancellationRequested();

            var response = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension($"custom_dimension_{_options.AudienceDimensionId.Value}")
                    .AddMetrics("visitors", "page_views")
                    .WhereContains("event_url", pageUrl)
                    .SetLastDays(dateSpanDays)
                    .OrderByDescending("visitors")
                    .Limit(50);
            });

            if (response?.Data != null)
            {
                // Percentages use the KPI total set earlier by FetchPageKPIsAsync. For example, 25
                // visitors out of 200 gives 12.5. When KPIs is missing or the total is 0, every
                // percentage is 0.
                var totalVisitors = viewModel.KPIs?.TotalVisitors ?? 0;

                foreach (var row in response.Data)
                {
                    var audienceName = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                    if (string.IsNullOrEmpty(audienceName) || audienceName == "(not set)")
                        continue;

                    var visitors = row.Metrics.ReadInt("visitors");
                    var pageViews = row.Metrics.ReadInt("page_views");

                    viewModel.Audiences.Add(new AudienceData
                    {
                        AudienceName = audienceName,
                        Visitors = visitors,
                        PageViews = pageViews,
                        VisitorPercentage = totalVisitors > 0 ? (decimal)visitors / totalVisitors * 100 : 0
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
            _logger.LogWarning(ex, "Error fetching audience data by dimension for URL: {Url}", pageUrl);
        }
    }

    /// <summary>
    /// Treats custom events in the "Visitor Groups" category as audience markers, using the event
    /// action as the audience name. Up to 50 actions are read, ordered by visitors.
    /// </summary>
    private async Task FetchAudienceDataByEventsAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var response = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("custom_event_action")
                    .AddMetrics("visitors", "unique_custom_events")
                    .WhereEquals("custom_event_category", "Visitor Groups")
                    .WhereContains("event_url", pageUrl)
                    .SetLastDays(dateSpanDays)
                    .OrderByDescending("visitors")
                    .Limit(50);
            });

            if (response?.Data != null)
            {
                var totalVisitors = viewModel.KPIs?.TotalVisitors ?? 0;

                foreach (var row in response.Data)
                {
                    var audienceName = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                    if (string.IsNullOrEmpty(audienceName) || audienceName == "(not set)")
                        continue;

                    var visitors = row.Metrics.ReadInt("visitors");
                    var totalEvents = row.Metrics.ReadInt("unique_custom_events");

                    viewModel.Audiences.Add(new AudienceData
                    {
                        AudienceName = audienceName,
                        Visitors = visitors,
                        PageViews = totalEvents,
                        VisitorPercentage = totalVisitors > 0 ? (decimal)visitors / totalVisitors * 100 : 0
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
            _logger.LogWarning(ex, "Error fetching audience data by events for URL: {Url}", pageUrl);
        }
    }

    /// <summary>
    /// Conversions is assigned before the try block, so it is non-null even when the query or the
    /// goal lookup fails, and it then stays at zero.
    /// </summary>
    private async Task FetchConversionDataAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        // Initialize with empty data so the widget always renders
        viewModel.Conversions = new ConversionData
        {
            TotalConversions = 0,
            ConversionRate = 0,
            GoalConversions = new List<GoalConversionData>()
        };

        try
        {
            ct.ThrowIfCancellationRequested();

            // Groups goal conversions by goal UUID for this page. The IDs are turned into readable
            // names below.
            var response = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("goal_uuid")
                    .AddMetric("goal_conversions")
                    .WhereContains("event_url", pageUrl)
                    .SetLastDays(dateSpanDays)
                    .OrderByDescending("goal_conversions")
                    .Limit(50);
            });

            if (response?.Data != null && response.Data.Any())
            {
                // Fetch goal definitions for name resolution
                var goals = new List<Goal>();
                // Goal definitions are requested only when a website ID is configured. Otherwise
                // the goal list stays empty and every goal keeps its raw ID as its name.
                if (!string.IsNullOrEmpty(_options.WebSiteId))
                {
                    try
                    {
                        // Has its own catch so that a failed goal lookup still lets conversions
                        // show, labelled with IDs instead of names.
                        var fetchedGoals = await _goalsService.GetGoalsAsync();
                        if (fetchedGoals != null)
                            goals = fetchedGoals.ToList();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Could not fetch goal definitions; goal names will show as IDs");
                    }
                }
                // Goals without an ID are left out. A goal with no name maps to its own ID. If two
                // goals share an ID, ToDictionary throws, and the outer catch logs it with
                // conversions left at zero.
                var goalNamesById = goals
                    .Where(g => g.Id != null)
                    .ToDictionary(g => g.Id!, g => g.Name ?? g.Id!);

                var totalConversions = 0;
                foreach (var row in response.Data)
                {
                    // Reads the dimension key instead of the display text, because the key is the
                    // UUID used to match against goalNamesById.
                    var goalId = row.Dimensions.ReadFirstDimensionKey();
                    if (string.IsNullOrEmpty(goalId) || goalId == "(not set)")
                        continue;

                    var conversions = row.Metrics.ReadInt("goal_conversions");

                    totalConversions += conversions;

                    // Resolve goal ID to name; fall back to raw ID if not found
                    var goalName = goalNamesById.TryGetValue(goalId, out var resolvedName) ? resolvedName : goalId;

                    // Each goal's rate is its conversions divided by the page's visitor total,
                    // times 100. For example, 3 conversions over 60 visitors gives 5. A total of 0
                    // gives 0.
                    var totalVisitorsForCalc = viewModel.KPIs?.TotalVisitors ?? 0;
                    viewModel.Conversions.GoalConversions.Add(new GoalConversionData
                    {
                        GoalName = goalName,
                        Conversions = conversions,
                        ConversionRate = totalVisitorsForCalc > 0 ? (decimal)conversions / totalVisitorsForCalc * 100 : 0
                    });
                }

                viewModel.Conversions.TotalConversions = totalConversions;
                var totalVisitors = viewModel.KPIs?.TotalVisitors ?? 0;
                // The overall rate uses the sum of all goals' conversions, so one visitor
                // converting on two goals adds to both. For example, 12 conversions over 60
                // visitors gives 20.
                viewModel.Conversions.ConversionRate = totalVisitors > 0 ? (decimal)totalConversions / totalVisitors * 100 : 0;
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not fetch conversion data for URL: {Url}", pageUrl);
        }
    }

    /// <summary>
    /// Fetches the 20 most frequent category and action pairs. Failures are logged at debug level
    /// only, which leaves TopEvents unchanged.
    /// </summary>
    private async Task FetchTopEventsAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int dateSpanDays, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var response = await _analyticsService.QueryAsync(builder =>
            {
                builder
                    .AddDimension("custom_event_category")
                    .AddDimension("custom_event_action")
                    .AddMetric("custom_events")
                    .AddMetric("visitors")
                    .WhereContains("event_url", pageUrl)
                    .SetLastDays(dateSpanDays)
                    .OrderByDescending("custom_events")
                    .Limit(20);
            });

            if (response?.Data != null)
            {
                foreach (var row in response.Data)
                {
                    // Both dimensions are read by name, because the row holds two dimensions and
                    // the first one alone would not give the action.
                    var category = row.Dimensions.ReadDimensionDisplay("custom_event_category", string.Empty);
                    var action = row.Dimensions.ReadDimensionDisplay("custom_event_action", string.Empty);

                    // A row is dropped only when both fields are empty or "(not set)". If only one
                    // field is blank, the row is kept.
                    if ((string.IsNullOrEmpty(category) || category == "(not set)") &&
                        (string.IsNullOrEmpty(action) || action == "(not set)"))
                        continue;

                    // The "(not set)" placeholder becomes an empty string, so the widget shows a
                    // blank field instead of the placeholder.
                    viewModel.TopEvents.Add(new TopEventData
                    {
                        Category = category == "(not set)" ? string.Empty : category,
                        Action = action == "(not set)" ? string.Empty : action,
                        Count = row.Metrics.ReadInt("custom_events"),
                        UniqueVisitors = row.Metrics.ReadInt("visitors")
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
            _logger.LogDebug(ex, "Could not fetch top events for URL: {Url}", pageUrl);
        }
    }

    /// <summary>
    /// Lists raw events for the page, newest first. The limit is clamped to the range 1 to 50: 0
    /// becomes 1, 20 stays 20, and 80 becomes 50.
    /// </summary>
    private async Task FetchRecentEventsAsync(ContentAnalyticsViewModel viewModel, string pageUrl, int limit, CancellationToken ct)
    {
        try
        {
            ct.ThrowIfCancellationRequested();

            var request = _eventsService.CreateRequest();
            // Uses a fixed 30-day window, independent of the user's date span used by the other
            // helpers.
            request.RelativeDate = Constants.GetRelativeDateFormat(30);
            request.Limit = Math.Min(Math.Max(limit, 1), 50);
            request.Offset = 0;
            request.Columns = new List<EventColumn>
            {
                new EventColumn { ColumnId = "event_type" },
                new EventColumn { ColumnId = "event_url" },
                new EventColumn { ColumnId = "custom_event_category" },
                new EventColumn { ColumnId = "custom_event_action" },
                new EventColumn { ColumnId = "custom_event_name" }
            };
            // Uses the raw-data filter form, a single "contains" condition on event_url, which
            // gives the same substring match as WhereContains in the aggregated queries.
            request.Filters = PageFilter(pageUrl);
            request.OrderBy = new List<EventOrderBy>
            {
                new EventOrderBy { ColumnId = "timestamp", Direction = "desc" }
            };

            // This is the one call in the class that passes the cancellation token on to a
            // service. Elsewhere, cancellation is only checked before each request.
            var eventsResponse = await _eventsService.FetchEventsDataAsync(request, ct);

            if (eventsResponse?.Events != null)
            {
                foreach (var evt in eventsResponse.Events)
                {
                    // Missing keys become empty strings, and non-string values are converted with
                    // ToString. The timestamp is copied as-is and may be null, which the
                    // aggregation sorts last.
                    viewModel.RecentEvents.Add(new RecentEventData
                    {
                        Timestamp = evt.Timestamp,
                        EventType = evt.Data!.GetValueOrDefault("event_type")?.ToString() ?? string.Empty,
                        EventUrl = evt.Data!.GetValueOrDefault("event_url")?.ToString() ?? string.Empty,
                        Category = evt.Data!.GetValueOrDefault("custom_event_category")?.ToString() ?? string.Empty,
                        Action = evt.Data!.GetValueOrDefault("custom_event_action")?.ToString() ?? string.Empty,
                        Name = evt.Data!.GetValueOrDefault("custom_event_name")?.ToString() ?? string.Empty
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
            _logger.LogDebug(ex, "Could not fetch recent events for URL: {Url}", pageUrl);
        }
    }

    /// <summary>
    /// Runs one query per configured dimension ID, one after another. Each ID has its own
    /// try/catch, so one failing dimension is logged and the others still load.
    /// </summary>
    private async Task FetchDimensionBreakdownsAsync(
        ContentAnalyticsViewModel viewModel,
        string pageUrl,
        int dateSpanDays,
        CancellationToken ct)
    {
        if (_options.WidgetBreakdownDimensions == null || _options.WidgetBreakdownDimensions.Length == 0)
            return;

        foreach (var dimensionId in _options.WidgetBreakdownDimensions)
        {
            // Zero and negative IDs are skipped silently because they cannot name a custom
            // dimension.
            if (dimensionId <= 0)
                continue;

            try
            {
                ct.ThrowIfCancellationRequested();

                // The same dimension ID appears in the query and in the breakdown below.
                var response = await _analyticsService.QueryAsync(builder =>
                {
                    builder
                        .AddDimension($"custom_dimension_{dimensionId}")
                        .AddMetric("visitors")
                        .AddMetric("page_views")
                        .WhereContains("event_url", pageUrl)
                        .SetLastDays(dateSpanDays)
                        .OrderByDescending("visitors")
                        .Limit(10);
                });

                // The label is always the generic "Dimension n" form here. The aggregation path
                // reuses this label when it merges breakdowns.
                var breakdown = new DimensionBreakdown
                {
                    DimensionId = dimensionId,
                    DimensionLabel = $"Dimension {dimensionId}"
                };

                if (response?.Data != null)
                {
                    foreach (var row in response.Data)
                    {
                        var value = row.Dimensions.ReadFirstDimensionDisplay(string.Empty);
                        if (string.IsNullOrEmpty(value) || value == "(not set)")
                            continue;

                        breakdown.Rows.Add(new DimensionBreakdownRow
                        {
                            Value = value,
                            Visitors = row.Metrics.ReadInt("visitors"),
                            PageViews = row.Metrics.ReadInt("page_views")
                        });
                    }
                }

                // Dimensions with no usable rows are left out, so the widget shows only dimensions
                // that have data.
                if (breakdown.Rows.Count > 0)
                    viewModel.DimensionBreakdowns.Add(breakdown);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not fetch dimension breakdown {DimensionId} for URL: {Url}", dimensionId, pageUrl);
            }
        }
    }

    /// <summary>
    /// Raw sessions or events with an event URL that contains pageUrl, the same substring match as
    /// WhereContains.
    /// </summary>
    private static RawDataFilter PageFilter(string pageUrl) => new()
    {
        Operator = "and",
        Conditions = new List<FilterCondition>
        {
            new FilterCondition { ColumnId = "event_url", Condition = new ConditionOperator { Operator = "contains", Value = pageUrl } }
        }
    };

    /// <summary>
    /// Returns sessions from the last 30 days, newest first, that visited contentUrl when it is
    /// given, mapped through SessionDataMapper. The result is an empty list when configuration is
    /// invalid, when the response has no sessions, or when the request fails. Cancellation still
    /// throws.
    /// </summary>
    public async Task<List<SessionData>> GetSessionLogsAsync(string? contentUrl = null, int limit = 100, CancellationToken ct = default)
    {
        var sessionDataList = new List<SessionData>();

        if (!_options.IsValid())
        {
            _logger.LogWarning("TalneTor is not configured. Cannot fetch session logs.");
            return sessionDataList;
        }

        try
        {
            ct.ThrowIfCancellationRequested();

            // The window is computed in UTC, so for users far from UTC the day boundaries can
            // differ from their local calendar.
            var endDate = DateTime.UtcNow;
            var startDate = endDate.AddDays(-30);

            var request = _sessionsService.CreateRequest();
            request.DateFrom = startDate.ToString("yyyy-MM-dd");
            request.DateTo = endDate.ToString("yyyy-MM-dd");
            // The limit is passed as given, with no clamping, unlike the recent events request.
            request.Limit = limit;

            request.Columns = new List<SessionColumn>
            {
                new SessionColumn { ColumnId = "source" },
                new SessionColumn { ColumnId = "medium" },
                new SessionColumn { ColumnId = "campaign_name" },
                new SessionColumn { ColumnId = "device_type" },
                new SessionColumn { ColumnId = "browser_name" },
                new SessionColumn { ColumnId = "operating_system" },
                new SessionColumn { ColumnId = "location_country_name" },
                new SessionColumn { ColumnId = "location_city_name" }
            };

            // Sorted by timestamp descending, so the sessions returned first are the most recent
            // within the limit.
            request.OrderBy = new List<OrderBy>
            {
                new OrderBy { ColumnId = "timestamp", Direction = "desc" }
            };
            if (contentUrl != null)
                request.Filters = PageFilter(contentUrl);

            var response = await _sessionsService.FetchSessionsDataAsync(request);

            if (response?.Sessions != null && response.Sessions.Any())
            {
                sessionDataList = response.Sessions
                    .Select(SessionDataMapper.MapToSessionData)
                    .ToList();
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Failures are logged at error level, with "All" standing in for a null content URL,
            // and an empty list is returned.
            _logger.LogError(ex, "Error fetching session logs. ContentUrl: {ContentUrl}", contentUrl ?? "All");
        }

        return sessionDataList;
    }
}
