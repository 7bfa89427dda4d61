/*
 * Serves live-map data for CMS pages. It comes either from TalneTor or from random simulation,
 * which is used when simulation is switched on or the connection settings are incomplete. Real
 * data comes from two sources: the Real-Time Events API gives recent visitors and active counts,
 * and the Query API gives traffic, next and previous pages, and page-to-page funnels. Analytics
 * URLs are matched back to content IDs by comparing slash-trimmed URLs and paths produced by
 * NormalizeUrl and GetPathFromUrl. Real-time windows run on the site's clock from
 * GetSiteLocalTime. Failures are logged and turned into zero or empty results rather than
 * rethrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalneTor.Analytics;
using TalneTor.Analytics.Builders;
using TalneTor.Analytics.Models;
using TalneTor.Analytics.Models.RealTimeEvents;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Live Map data: Real-Time Events API for active users and visitors, Query API for traffic, paths and funnels.
/// </summary>
public class LiveMapService : ILiveMapService
{
    private readonly IAnalyticsService _analyticsService;
    private readonly Analytics.Services.ISessionsService _sessionsService;
    private readonly Analytics.Services.IRealTimeEventsService _realTimeEventsService;
    /// <summary>
    /// Holds the options value read once in the constructor; every method reads the simulation
    /// switch, credentials and timezone from this snapshot.
    /// </summary>
    private readonly TalneTorConnectorOptions _options;
    private readonly ILogger<LiveMapService> _logger;

    public LiveMapService(
        IAnalyticsService analyticsService,
        Analytics.Services.ISessionsService sessionsService,
        Analytics.Services.IRealTimeEventsService realTimeEventsService,
        IOptions<TalneTorConnectorOptions> options,
        ILogger<LiveMapService> logger)
    {
        _analyticsService = analyticsService;
        _sessionsService = sessionsService;
        _realTimeEventsService = realTimeEventsService;
        // IOptions<T>.Value is resolved here a single time, so later changes to configuration are
        // not picked up by this instance.
        _options = options.Value;
        _logger = logger;
    }

    /// <inheritdoc />
    public bool IsConfigured =>
        !string.IsNullOrEmpty(_options.BaseUrl) &&
        !string.IsNullOrEmpty(_options.WebSiteId) &&
        (_options.AccessToken != null ||
         (!string.IsNullOrEmpty(_options.ClientId) && !string.IsNullOrEmpty(_options.ClientSecret)));

    /// <inheritdoc />
    public async Task<Dictionary<string, int>> GetActiveUsersAsync(Dictionary<int, string> pageUrlMappings, CancellationToken ct = default)
    {
        // Simulation applies when the switch is on or IsConfigured fails, so a site without
        // credentials still gets a populated map instead of an error.
        if (_options.UseSimulatedLiveMapData || !IsConfigured)
        {
            return GenerateSimulatedActiveUsers(pageUrlMappings);
        }

        try
        {
            ct.ThrowIfCancellationRequested();

            // The window must be on the site's clock because the real-time API returns site-local
            // timestamps without a zone; see GetSiteLocalTime.
            var siteNow = GetSiteLocalTime();
            var request = _realTimeEventsService.CreateRequest();
            // The window runs from 30 minutes to 3 minutes before site-local now; at 12:00:00 that
            // is "11:30:00" to "11:57:00", formatted with the invariant culture so the separators
            // never depend on server locale.
            request.DateFrom = siteNow.AddMinutes(-30).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            request.DateTo = siteNow.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // At most 10000 events are requested, and each event is mapped to a page below; only
            // two columns are asked for since nothing else is read.
            request.Limit = 10000;
            request.Columns = new List<RealTimeEventColumn>
            {
                new() { ColumnId = "visitor_id" },
                new() { ColumnId = "event_url" }
            };

            var response = await _realTimeEventsService.FetchRealTimeEventsDataAsync(request);
            var result = new Dictionary<string, int>();

            if (response?.Events != null)
            {
                // Index page URLs for exact and normalized matching (equals / trailing-slash)
                var pageIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in pageUrlMappings)
                {
                    var path = GetPathFromUrl(kv.Value);
                    if (!string.IsNullOrEmpty(path)) pageIndex[path] = kv.Key;
                    var normalized = NormalizeUrl(kv.Value);
                    if (!string.IsNullOrEmpty(normalized)) pageIndex[normalized] = kv.Key;
                }

                // Unique visitors per page from real-time data, client-side only.
                var pageVisitors = new Dictionary<int, HashSet<string>>();

                foreach (var ev in response.Events)
                {
                    // The visitor ID prefers the typed VisitorId property and falls back to the
                    // visitor_id data column.
                    var eventUrl = ev.Data.GetValueOrDefault("event_url")?.ToString() ?? string.Empty;
                    var visitorId = ev.VisitorId ?? ev.Data.GetValueOrDefault("visitor_id")?.ToString() ?? string.Empty;

                    // Events missing either a URL or a visitor ID cannot be attributed to a page
                    // or counted as a unique visitor, so they are dropped.
                    if (string.IsNullOrEmpty(eventUrl) || string.IsNullOrEmpty(visitorId)) continue;

                    int? contentId = null;
                    var normalizedUrl = NormalizeUrl(eventUrl);
                    if (pageIndex.TryGetValue(normalizedUrl, out var urlContentId))
                        contentId = urlContentId;
                    else
                    {
                        var eventPath = GetPathFromUrl(eventUrl);
                        if (pageIndex.TryGetValue(eventPath, out var pathContentId)) contentId = pathContentId;
                    }

                    if (contentId.HasValue)
                    {
                        // One case-insensitive set per content ID means a visitor with many events
                        // on a page counts once there, while a visitor seen on two pages counts on
                        // both.
                        if (!pageVisitors.TryGetValue(contentId.Value, out var visitorIds))
                        {
                            visitorIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            pageVisitors[contentId.Value] = visitorIds;
                        }
                        visitorIds.Add(visitorId);
                    }
                }

                foreach (var kvp in pageVisitors)
                {
                    // Keys use the "page_{id}" form that every branch of this method and the
                    // simulation also produce.
                    result[$"page_{kvp.Key}"] = kvp.Value.Count;
                }
            }

            // Fill in 0 for pages without visitors
            foreach (var mapping in pageUrlMappings)
            {
                // Zero-filling guarantees every requested mapping has a key even when no event
                // matched it.
                var key = $"page_{mapping.Key}";
                if (!result.ContainsKey(key))
                {
                    result[key] = 0;
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching real-time active users from TalneTor, falling back to empty data");
            // Any exception, including the OperationCanceledException raised by the token check,
            // ends here and yields zero for every requested page.
            return pageUrlMappings.ToDictionary(m => $"page_{m.Key}", _ => 0);
        }
    }

    /// <inheritdoc />
    public async Task<LiveMapPageDetailsDto> GetPageDetailsAsync(string pageUrl, CancellationToken ct = default)
    {
        // Simulation is chosen by the same rule as in GetActiveUsersAsync.
        if (_options.UseSimulatedLiveMapData || !IsConfigured)
        {
            return GenerateSimulatedPageDetails(pageUrl);
        }

        var details = new LiveMapPageDetailsDto();

        try
        {
            // The three fetches run concurrently. The real-time and paths fetches catch their own
            // errors, but FetchPageTrafficAsync does not. A traffic failure therefore makes
            // WhenAll throw, and the whole result stays at default values even when the other two
            // succeeded.
            var realTimeTask = FetchRealTimePageDataAsync(pageUrl, ct);
            var trafficTask  = FetchPageTrafficAsync(pageUrl, ct);
            var pathsTask    = FetchTypicalPathsAsync(pageUrl, ct);
            await Task.WhenAll(realTimeTask, trafficTask, pathsTask);

            // Reading Result here does not block because WhenAll has already completed all three
            // tasks.
            var (activeUsers, latestVisitors) = realTimeTask.Result;
            details.ActiveUsers = activeUsers;
            details.TrafficLastHour = trafficTask.Result;
            details.LatestVisitors = latestVisitors;
            details.TypicalPaths = pathsTask.Result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching page details for URL: {Url}", pageUrl);
        }

        return details;
    }

    /// <inheritdoc />
    public async Task<List<LiveMapFunnel>> GetFunnelsAsync(Dictionary<int, string> pageUrlMappings, CancellationToken ct = default)
    {
        // Simulation is chosen by the same rule as in GetActiveUsersAsync.
        if (_options.UseSimulatedLiveMapData || !IsConfigured)
        {
            return GenerateSimulatedFunnels(pageUrlMappings);
        }

        var funnels = new List<LiveMapFunnel>();

        try
        {
            ct.ThrowIfCancellationRequested();

            // Unlike the active-users index, funnels are matched only by path, because
            // next_event_url values are compared through GetPathFromUrl.
            var pathToContentId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in pageUrlMappings)
            {
                var path = GetPathFromUrl(kv.Value);
                if (!string.IsNullOrEmpty(path))
                    pathToContentId[path] = kv.Key;
            }

            // Only the first ten mappings in dictionary enumeration order are examined, each with
            // its own awaited query, so this makes up to ten sequential round trips.
            foreach (var mapping in pageUrlMappings.Take(10))
            {
                ct.ThrowIfCancellationRequested();

                // A mapping with an empty URL is skipped but still uses one of the ten slots.
                if (string.IsNullOrEmpty(mapping.Value))
                {
                    continue;
                }

                // Asks for the five most-viewed next pages over seven days among events whose URL
                // contains this page's full mapped URL.
                var nextPageResponse = await _analyticsService.QueryAsync(builder =>
                {
                    builder
                        .AddDimension("next_event_url")
                        .AddMetric("page_views")
                        .SetLastDays(7)
                        .WhereContains("event_url", mapping.Value)
                        .OrderByDescending("page_views")
                        .Limit(5);
                });

                if (nextPageResponse?.Data != null)
                {
                    foreach (var row in nextPageResponse.Data)
                    {
                        var nextUrl = row.Dimensions.ReadFirstDimensionDisplay();
                        // "(not set)" rows carry no usable target page.
                        if (string.IsNullOrEmpty(nextUrl) || nextUrl == "(not set)")
                            continue;

                        var nextPath = GetPathFromUrl(nextUrl);
                        if (string.IsNullOrEmpty(nextPath)) continue;

                        // Targets that map to no known page are dropped, and so are self-loops
                        // back to the same content.
                        if (!pathToContentId.TryGetValue(nextPath, out var toContentId) ||
                            toContentId == mapping.Key)
                            continue;

                        var strength = ParseMetricValue(row.Metrics, "page_views");
                        // Each from-to pair is kept once. Strength is capped at 100 while the
                        // description keeps the raw count, so 240 views gives Strength 100 and
                        // "240 navigations in last 7 days".
                        if (strength > 0 && !funnels.Any(f => f.FromPageId == mapping.Key && f.ToPageId == toContentId))
                        {
                            funnels.Add(new LiveMapFunnel
                            {
                                FromPageId  = mapping.Key,
                                ToPageId    = toContentId,
                                Strength    = Math.Min(strength, 100),
                                Description = $"{strength} navigations in last 7 days"
                            });
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An error part-way through the loop still returns the funnels already collected.
            _logger.LogError(ex, "Error fetching funnel data from TalneTor");
        }

        return funnels;
    }

    /// <summary>
    /// Returns the page_views metric of the one total row, from a query over the period set by
    /// SetLastDays(1), filtered to URLs containing pageUrl. Exceptions are not caught here and
    /// propagate to GetPageDetailsAsync.
    /// </summary>
    private async Task<int> FetchPageTrafficAsync(string pageUrl, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var response = await _analyticsService.QueryAsync(builder =>
        {
            builder
                .AddMetric("page_views")
                .WhereContains("event_url", pageUrl)
                .SetLastDays(1);
        });

        if (response?.Data != null && response.Data.Any())
        {
            return ParseMetricValue(response.Data.First().Metrics, "page_views");
        }

        return 0;
    }

    /// <summary>
    /// Retrieves current visitors and active user count for a specific page URL.
    /// </summary>
    private async Task<(int activeUsers, List<LiveMapVisitorDto> visitors)> FetchRealTimePageDataAsync(string pageUrl, CancellationToken ct = default)
    {
        // Uses the same 30-to-3-minute site-local window as GetActiveUsersAsync but with a limit
        // of 100 events and a server-side filter. As a result, both the active count and the
        // visitor list come only from those events.
        ct.ThrowIfCancellationRequested();

        var visitors = new List<LiveMapVisitorDto>();
        int activeUsers = 0;

        try
        {
            var siteNow = GetSiteLocalTime();
            var request = _realTimeEventsService.CreateRequest();
            request.DateFrom = siteNow.AddMinutes(-30).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            request.DateTo = siteNow.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            request.Limit = 100;

            // Select the relevant columns
            request.Columns = new List<RealTimeEventColumn>
            {
                new() { ColumnId = "visitor_id" },
                new() { ColumnId = "event_url" },
                new() { ColumnId = "source" },
                new() { ColumnId = "medium" },
                new() { ColumnId = "location_country_name" },
                new() { ColumnId = "location_city_name" }
            };

            // Filter on events whose URL contains the page path
            var path = GetPathFromUrl(pageUrl);
            // The filter matches events whose URL contains the path, so "/en/about" also matches
            // "/en/about-us" and URLs carrying query strings.
            request.Filters = new RawDataFilter
            {
                Operator = "and",
                Conditions = new List<FilterCondition>
                {
                    new FilterCondition
                    {
                        ColumnId = "event_url",
                        Condition = new ConditionOperator
                        {
                            Operator = "contains",
                            Value = path 
                        }
                    }
                }
            };

            var response = await _realTimeEventsService.FetchRealTimeEventsDataAsync(request);

            if (response?.Events != null)
            {
                // Two sets are used: allVisitors counts every unique visitor in the response,
                // while seenVisitors keeps the displayed list to one entry per visitor.
                var allVisitors = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var seenVisitors = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var ev in response.Events)
                {
                    var visitorId = ev.VisitorId ?? ev.Data.GetValueOrDefault("visitor_id")?.ToString() ?? string.Empty;
                    if (!string.IsNullOrEmpty(visitorId))
                    {
                        allVisitors.Add(visitorId);
                    }

                    // Cap the list while still counting unique visitors across all events
                    if (visitors.Count >= 8 || string.IsNullOrEmpty(visitorId) || !seenVisitors.Add(visitorId)) continue;

                    var city = ev.Data.GetValueOrDefault("location_city_name")?.ToString() ?? "";
                    var country = ev.Data.GetValueOrDefault("location_country_name")?.ToString() ?? "";
                    
                    // "Direct" is only the fallback for a missing column. Empty, "(none)" and
                    // "N/A" values are mapped to "Direct" later by FormatChannel.
                    var source = ev.Data.GetValueOrDefault("source")?.ToString() ?? "Direct";
                    var medium = ev.Data.GetValueOrDefault("medium")?.ToString() ?? "";

                    // City and country are shown together only when both are present. Country
                    // alone is shown by itself, and a city without a country becomes "Unknown".
                    var location = !string.IsNullOrEmpty(city) && !string.IsNullOrEmpty(country) ? $"{city}, {country}" : 
                                   (!string.IsNullOrEmpty(country) ? country : "Unknown");
                                   
                    var channel = FormatChannel(source, medium);

                    // Age is measured on the site clock. An event at 11:50:30 seen at 12:00:00 is
                    // 9.5 minutes old and truncates to "9 mins ago". Anything under a minute is
                    // raised to "1 min ago", and a missing timestamp gives "0 mins ago".
                    var minutesAgo = ev.Timestamp.HasValue
                        ? (int)Math.Max(1, (siteNow - ev.Timestamp.Value).TotalMinutes)
                        : 0;

                    visitors.Add(new LiveMapVisitorDto
                    {
                        Location = location,
                        Channel = channel,
                        TimeAgo = minutesAgo == 1 ? "1 min ago" : $"{minutesAgo} mins ago"
                    });
                }

                // The active count is set only after the loop finishes, so an exception during the
                // loop leaves it at 0 while any visitors already added are still returned.
                activeUsers = allVisitors.Count;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged as warnings and swallowed, so GetPageDetailsAsync still receives a
            // tuple.
            _logger.LogWarning(ex, "Could not fetch real-time page data for URL: {Url}", pageUrl);
        }

        return (activeUsers, visitors);
    }

    /// <summary>
    /// Retrieves recent visitors using the Real-Time Events API.
    /// </summary>
    private async Task<List<LiveMapVisitorDto>> FetchRecentVisitorsAsync(string pageUrl, CancellationToken ct = default)
    {
        // Returns up to eight unique recent visitors from the last hour, ending 3 minutes before
        // now. No filter is set on the request, so visitors from any page are included; pageUrl
        // appears only in the warning log.
        ct.ThrowIfCancellationRequested();

        var visitors = new List<LiveMapVisitorDto>();

        try
        {
            var siteNow = GetSiteLocalTime();
            var request = _realTimeEventsService.CreateRequest();
            // The window starts one hour back, wider than the 30 minutes used for active users,
            // and at most 50 events are requested.
            request.DateFrom = siteNow.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            request.DateTo = siteNow.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            request.Limit = 50;

            // Select the columns
            request.Columns = new List<RealTimeEventColumn>
            {
                new() { ColumnId = "visitor_id" },
                new() { ColumnId = "event_url" },
                new() { ColumnId = "source" },
                new() { ColumnId = "medium" },
                new() { ColumnId = "location_country_name" },
                new() { ColumnId = "location_city_name" }
            };

            var response = await _realTimeEventsService.FetchRealTimeEventsDataAsync(request);

            if (response?.Events != null)
            {
                var seenVisitors = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var ev in response.Events)
                {
                    var visitorId = ev.VisitorId ?? ev.Data.GetValueOrDefault("visitor_id")?.ToString() ?? string.Empty;
                    // Events without an ID, or from a visitor already listed, are skipped so each
                    // visitor appears once.
                    if (string.IsNullOrEmpty(visitorId) || !seenVisitors.Add(visitorId)) continue;

                    var city = ev.Data.GetValueOrDefault("location_city_name")?.ToString() ?? "";
                    var country = ev.Data.GetValueOrDefault("location_country_name")?.ToString() ?? "";
                    
                    var source = ev.Data.GetValueOrDefault("source")?.ToString() ?? "Direct";
                    var medium = ev.Data.GetValueOrDefault("medium")?.ToString() ?? "";

                    var location = !string.IsNullOrEmpty(city) && !string.IsNullOrEmpty(country) ? $"{city}, {country}" : 
                                   (!string.IsNullOrEmpty(country) ? country : "Unknown");
                                   
                    var channel = FormatChannel(source, medium);

                    var minutesAgo = ev.Timestamp.HasValue
                        ? (int)Math.Max(1, (siteNow - ev.Timestamp.Value).TotalMinutes)
                        : 0;

                    visitors.Add(new LiveMapVisitorDto
                    {
                        Location = location,
                        Channel = channel,
                        TimeAgo = minutesAgo == 1 ? "1 min ago" : $"{minutesAgo} mins ago"
                    });

                    // Unlike FetchRealTimePageDataAsync, nothing else is counted here, so the loop
                    // can stop as soon as eight visitors are listed.
                    if (visitors.Count >= 8) break;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not fetch recent real-time visitors for URL: {Url}", pageUrl);
        }

        return visitors;
    }

    /// <summary>
    /// Builds up to six path entries by running two sequential queries: the top three next pages
    /// (From = pageUrl) and the top three previous pages (To = pageUrl). A failure in the second
    /// query keeps the entries from the first.
    /// </summary>
    private async Task<List<LiveMapPathDto>> FetchTypicalPathsAsync(string pageUrl, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var paths = new List<LiveMapPathDto>();

        try
        {
            // Get most common 'next' pages
            var nextPagesResponse = await _analyticsService.QueryAsync(builder =>
            {
                // Looks at seven days of next_event_url values for events whose URL contains
                // pageUrl, ordered by views.
                builder
                    .AddDimension("next_event_url")
                    .AddMetric("page_views")
                    .SetLastDays(7)
                    .WhereContains("event_url", pageUrl)
                    .OrderByDescending("page_views")
                    .Limit(3);
            });

            if (nextPagesResponse?.Data != null)
            {
                foreach (var row in nextPagesResponse.Data)
                {
                    var toUrl = row.Dimensions.ReadFirstDimensionDisplay();
                    // Empty and "(not set)" targets are dropped, so fewer than three next-page
                    // entries may come back.
                    if (!string.IsNullOrEmpty(toUrl) && toUrl != "(not set)")
                    {
                        paths.Add(new LiveMapPathDto
                        {
                            From = pageUrl,
                            To = toUrl,
                            Count = ParseMetricValue(row.Metrics, "page_views")
                        });
                    }
                }
            }

            // Get the most common 'previous' pages
            var prevPagesResponse = await _analyticsService.QueryAsync(builder =>
            {
                // Mirrors the next-page query, using previous_event_url to find where visitors
                // came from.
                builder
                    .AddDimension("previous_event_url")
                    .AddMetric("page_views")
                    .SetLastDays(7)
                    .WhereContains("event_url", pageUrl)
                    .OrderByDescending("page_views")
                    .Limit(3);
            });

            if (prevPagesResponse?.Data != null)
            {
                foreach (var row in prevPagesResponse.Data)
                {
                    var fromUrl = row.Dimensions.ReadFirstDimensionDisplay();
                    if (!string.IsNullOrEmpty(fromUrl) && fromUrl != "(not set)")
                    {
                        paths.Add(new LiveMapPathDto
                        {
                            From = fromUrl,
                            To = pageUrl,
                            Count = ParseMetricValue(row.Metrics, "page_views")
                        });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not fetch typical paths for URL: {Url}", pageUrl);
        }

        return paths;
    }

    /// <summary>
    /// Generates simulated active user data for pages when API is unavailable.
    /// </summary>
    private Dictionary<string, int> GenerateSimulatedActiveUsers(Dictionary<int, string> pageUrlMappings)
    {
        // Random.Shared.Next(0, 100) yields 0 to 99 per page.
        var data = new Dictionary<string, int>();

        // With no mappings, keys page_0 to page_9 are produced so the map still shows something.
        if (pageUrlMappings.Count == 0)
        {
            // Simulate data for page IDs 0-9 if no mappings provided
            for (int i = 0; i < 10; i++)
            {
                data[$"page_{i}"] = Random.Shared.Next(0, 100);
            }
        }
        else
        {
            foreach (var (contentId, _) in pageUrlMappings)
            {
                data[$"page_{contentId}"] = Random.Shared.Next(0, 100);
            }
        }

        return data;
    }

    /// <summary>
    /// Generates simulated page details.
    /// </summary>
    private LiveMapPageDetailsDto GenerateSimulatedPageDetails(string pageUrl)
    {
        var locations = new[]
        {
            "New York, US", "London, UK", "Berlin, DE", "Paris, FR",
            "Tokyo, JP", "Sydney, AU", "Toronto, CA", "Amsterdam, NL",
            "Stockholm, SE", "Oslo, NO"
        };

        var channels = new[]
        {
            "Organic Search", "Direct", "Social Media", "Email",
            "Referral", "Paid Search", "Display Ads"
        };

        // Creates between 3 and 7 visitors, each between 1 and 29 minutes old, with random
        // location and channel labels from the fixed lists.
        var visitorCount = Random.Shared.Next(3, 8);
        var visitors = new List<LiveMapVisitorDto>();
        for (int i = 0; i < visitorCount; i++)
        {
            var minutesAgo = Random.Shared.Next(1, 30);
            visitors.Add(new LiveMapVisitorDto
            {
                Location = locations[Random.Shared.Next(locations.Length)],
                Channel = channels[Random.Shared.Next(channels.Length)],
                TimeAgo = minutesAgo == 1 ? "1 min ago" : $"{minutesAgo} mins ago"
            });
        }

        // Four fixed path shapes are built around pageUrl, two leading to it and two leading away,
        // each with a random count.
        var paths = new List<LiveMapPathDto>
        {
            new LiveMapPathDto { From = "Home", To = pageUrl, Count = Random.Shared.Next(10, 100) },
            new LiveMapPathDto { From = pageUrl, To = "Checkout", Count = Random.Shared.Next(5, 50) },
            new LiveMapPathDto { From = pageUrl, To = "Search", Count = Random.Shared.Next(5, 40) },
            new LiveMapPathDto { From = "Products", To = pageUrl, Count = Random.Shared.Next(5, 60) }
        };

        // ActiveUsers (1 to 49) and TrafficLastHour (10 to 499) are drawn independently of the
        // visitor list, so they need not agree with it.
        return new LiveMapPageDetailsDto
        {
            ActiveUsers = Random.Shared.Next(1, 50),
            TrafficLastHour = Random.Shared.Next(10, 500),
            LatestVisitors = visitors,
            TypicalPaths = paths
        };
    }

    /// <summary>
    /// Generates simulated funnel data.
    /// </summary>
    private List<LiveMapFunnel> GenerateSimulatedFunnels(Dictionary<int, string> pageUrlMappings)
    {
        // With fewer than two pages a real pair cannot be formed, so three fixed funnels are
        // returned whose IDs are not taken from the mappings.
        var pageIds = pageUrlMappings.Keys.ToList();
        if (pageIds.Count < 2)
        {
            return new List<LiveMapFunnel>
            {
                new() { FromPageId = 1, ToPageId = 5, Strength = 85, Description = "Strong funnel from Home to Products" },
                new() { FromPageId = 5, ToPageId = 10, Strength = 60, Description = "Medium funnel from Products to Checkout" },
                new() { FromPageId = 3, ToPageId = 8, Strength = 45, Description = "Moderate funnel from About to Contact" }
            };
        }

        var funnels = new List<LiveMapFunnel>();

        // Add some random funnels
        int randomCount = Math.Min(3, pageIds.Count - 1);
        // Creates min(3, n - 1) funnels; two pages give one funnel. Pairs may repeat, since
        // nothing checks for duplicates.
        for (int i = 0; i < randomCount; i++)
        {
            var fromIndex = Random.Shared.Next(pageIds.Count);
            var toIndex = Random.Shared.Next(pageIds.Count);

            // Rerolls until the target differs from the source; this always ends because at least
            // two IDs exist.
            while (toIndex == fromIndex)
            {
                toIndex = Random.Shared.Next(pageIds.Count);
            }

            funnels.Add(new LiveMapFunnel
            {
                FromPageId = pageIds[fromIndex],
                ToPageId = pageIds[toIndex],
                Strength = Random.Shared.Next(30, 100),
                Description = "Simulated funnel"
            });
        }

        return funnels;
    }

    /// <summary>
    /// Removes trailing slashes so paths like /foo and /foo/ match the same CMS URL.
    /// </summary>
    private static string NormalizeUrl(string url)
    {
        // Null or empty input returns an empty string, which callers treat as "no key".
        if (string.IsNullOrEmpty(url))
        {
            return string.Empty;
        }

        // TrimEnd removes every trailing slash, so "/en/about//" becomes "/en/about" and "/"
        // becomes an empty string.
        return url.TrimEnd('/');
    }

    /// <summary>
    /// Extracts a stable path key from an absolute or relative URL for comparing analytics rows to content.
    /// </summary>
    private static string GetPathFromUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return string.Empty;
        }

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return uri.AbsolutePath.TrimEnd('/');
        }

        return url.TrimEnd('/');
    }

    /// <summary>
    /// Formats source and medium into a human-readable channel string.
    /// </summary>
    private static string FormatChannel(string source, string medium)
    {
        // Empty, "(none)" and "N/A" sources all become "Direct" whatever the medium is.
        if (string.IsNullOrEmpty(source) || source == "(none)" || source == "N/A")
            return "Direct";

        // A meaningful medium is appended, so ("google", "organic") gives "google / organic",
        // while ("google", "(none)") gives just "google".
        if (!string.IsNullOrEmpty(medium) && medium != "(none)" && medium != "N/A")
            return $"{source} / {medium}";

        return source;
    }

    /// <summary>
    /// Gets the current local time according to the site's configured timezone.
    /// If no timezone is configured or it is not found, falls back to server local time.
    /// </summary>
    /// <remarks>
    /// TalneTor's Real-Time Events API (<c>fetchRealTimeEventsData</c>) returns timestamps
    /// in the site's local time, without a timezone indicator. Client-side filters (DateTo)
    /// must use the same clock, otherwise events appear filtered even when they are recent
    /// (e.g. if the site is set to UTC but the server runs in UTC+2, a "now" event will be
    /// 2 hours ahead of what the API considers "now").
    /// </remarks>
    private DateTime GetSiteLocalTime()
    {
        // Without a configured SiteTimezone the server's local clock is used, so real-time windows
        // are correct only when the server and site zones agree.
        if (!string.IsNullOrEmpty(_options.SiteTimezone))
        {
            try
            {
                // The zone is looked up on every call and not cached, so an unknown ID logs its
                // warning each time.
                var tz = TimeZoneInfo.FindSystemTimeZoneById(_options.SiteTimezone);
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tz);
            }
            catch (TimeZoneNotFoundException)
            {
                _logger.LogWarning("Configured SiteTimezone '{Timezone}' not found, falling back to server local time", _options.SiteTimezone);
            }
        }

        // This is also reached after an unknown zone ID has been logged.
        return DateTime.Now;
    }

    /// <summary>
    /// Parses a metric value from the query response.
    /// </summary>
    private static int ParseMetricValue(IDictionary<string, object> metrics, string key)
    {
        // A missing key, or a value of any type other than int, long or an integer string, yields
        // 0.
        if (metrics.TryGetValue(key, out var value))
        {
            if (value is int intValue)
            {
                return intValue;
            }

            if (value is long longValue)
            {
                // Long values are clamped to the int range, so 5000000000 becomes int.MaxValue
                // rather than wrapping to a negative number.
                return longValue > int.MaxValue ? int.MaxValue : longValue < int.MinValue ? int.MinValue : (int)longValue;
            }

            if (value is string strValue && int.TryParse(strValue, out var parsed))
            {
                return parsed;
            }
        }

        return 0;
    }
}
