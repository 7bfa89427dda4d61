/*
 * Serves the edit-mode analytics widget and its goal and date-span endpoints to admin users. Index
 * turns an "id" query value into a content reference, loads the content, and either asks the
 * analytics service about a page's public URL or, for any other content, walks soft links upward
 * to collect the pages that reference it, then requests aggregated analytics plus a deduplicated,
 * capped set of session logs. The goal endpoints list goals and read, save or delete a
 * content-to-goal mapping, and UpdateDateSpan stores a per-user preference. Every action first
 * checks the widget switch and returns 404 when it is off, and failures are logged and turned into
 * error views or JSON error bodies.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using EPiServer;
using EPiServer.DataAbstraction;
using EPiServer.Core;
using EPiServer.Web.Routing;
using EPiServer.Web.Mvc;
using EPiServer.Cms.Shell;
using Microsoft.Extensions.Logging;
using TalneTor.Optimizely.Connector.Services;
using TalneTor.Optimizely.Connector.Models;
using TalneTor.Optimizely.Connector.Configuration;
using Microsoft.Extensions.Options;
using TalneTor.Analytics.Services;

namespace TalneTor.Optimizely.Connector.Controllers
{
    /// <summary>
    /// Controller for content analytics widget in edit mode
    /// </summary>
    [Authorize(Policy = TalneTorPolicies.Admin)]
    public class ContentAnalyticsWidgetController : Controller
    {
        private readonly IContentAnalyticsService _contentAnalyticsService;
        private readonly IContentLoader _contentLoader;
        private readonly IContentSoftLinkRepository _softLinkRepository;
        private readonly IUrlResolver _urlResolver;
        private readonly ILogger<ContentAnalyticsWidgetController> _logger;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IPageGoalTrackingService _pageGoalTrackingService;
        private readonly IGoalsService _goalsService;
        /// <summary>
        /// Read once from options.Value in the constructor and used by every action for the feature
        /// switch, the website id and the session aggregation limits.
        /// </summary>
        private readonly TalneTorConnectorOptions _options;

        /// <summary>
        /// Depth starts at 0 for the item being analysed, so soft links are loaded for references
        /// at depths 0 through 9, and a reference reached at depth 10 is logged and not expanded.
        /// </summary>
        private const int MaxSoftLinkRecursionDepth = 10;

        public ContentAnalyticsWidgetController(
            IContentAnalyticsService contentAnalyticsService,
            IContentLoader contentLoader,
            IContentSoftLinkRepository softLinkRepository,
            IUrlResolver urlResolver,
            ILogger<ContentAnalyticsWidgetController> logger,
            IUserSettingsService userSettingsService,
            IPageGoalTrackingService pageGoalTrackingService,
            IGoalsService goalsService,
            IOptions<TalneTorConnectorOptions> options)
        {
            _contentAnalyticsService = contentAnalyticsService;
            _contentLoader = contentLoader;
            _softLinkRepository = softLinkRepository;
            _urlResolver = urlResolver;
            _logger = logger;
            _userSettingsService = userSettingsService;
            _pageGoalTrackingService = pageGoalTrackingService;
            _goalsService = goalsService;
            _options = options.Value;
        }

        /// <summary>
        /// Both flags must be true; if either is false, every action returns NotFound before doing
        /// any work.
        /// </summary>
        private bool ContentWidgetUiEnabled =>
            _options.AdminUI.Enabled && _options.AdminUI.ContentWidget;

        /// <summary>
        /// Returns analytics data for a content item (page or media)
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Index()
        {
            if (!ContentWidgetUiEnabled)
                return NotFound();

            // A missing "id" parameter gives an empty string here, which produces the 400 response
            // below.
            var contentLink = Request.Query["id"].ToString();
            if (string.IsNullOrEmpty(contentLink))
            {
                return BadRequest("Content link is required");
            }

            try
            {
                // A value Parse cannot read throws and lands in the outer catch, so the caller
                // gets the generic error view rather than a 400.
                var contentRef = ContentReference.Parse(contentLink);
                
                // Load content
                if (!_contentLoader.TryGet<IContent>(contentRef, out var content))
                {
                    return NotFound("Content not found");
                }

                // Check content type
                // 1. If it's a page (regular) - show analytics for this page
                if (content is PageData page)
                {
                    // An empty URL skips this block and falls through to the "no analytics data"
                    // view at the end of the try.
                    var pageUrl = GetPublicUrl(page);
                    if (!string.IsNullOrEmpty(pageUrl))
                    {
                        var viewModel = await _contentAnalyticsService.GetContentAnalyticsAsync(pageUrl);
                        // Add session logs for this specific page
                        try
                        {
                            // Session logs are optional: a failure here is only logged and the
                            // analytics view is still returned with whatever SessionLogs the
                            // service result already held.
                            viewModel.SessionLogs = await _contentAnalyticsService.GetSessionLogsAsync(pageUrl, 100);
                        }
                        catch (Exception sessionEx)
                        {
                            _logger.LogWarning(sessionEx, "Failed to fetch session logs for page: {PageUrl}", pageUrl);
                        }
                        return View("ContentAnalytics", viewModel);
                    }
                }
                // 2. If it's a media or external-url - find pages using it via soft links
                else
                {
                    // Non-page content has no URL of its own, so analytics come from the pages
                    // that link to it; an empty list falls through to the "no analytics data"
                    // view.
                    var pageUrls = GetPagesUsingContent(contentRef);
                    
                    if (pageUrls.Any())
                    {
                        // Aggregated analytics cover every collected URL, while the session logs
                        // below are drawn only from the first maxPages of them.
                        var viewModel = await _contentAnalyticsService.GetAggregatedAnalyticsForPagesAsync(pageUrls.ToArray());
                        
                        // Fetch session logs for the first pages (limit pages and sessions to avoid slow load)
                        try
                        {
                            // Sessions are merged across pages, keyed by SessionId so one session
                            // seen on several pages appears once; sessions with an empty id are
                            // dropped, and the merged list is sorted newest first. Example with
                            // maxPages 5, sessionsPerPage 20, maxTotal 50 and no repeats: pages
                            // one and two add 20 each, page three stops after 10 more, and pages
                            // four and five are never queried.
                            var allSessions = new List<SessionData>();
                            var seenSessionIds = new HashSet<string>();
                            var maxPages = _options.MaxPagesForAggregatedSessions;
                            var sessionsPerPage = _options.SessionsPerPageForAggregation;
                            var maxTotal = _options.MaxAggregatedSessionsTotal;

                            foreach (var pageUrl in pageUrls.Take(maxPages))
                            {
                                var sessions = await _contentAnalyticsService.GetSessionLogsAsync(pageUrl, sessionsPerPage);
                                foreach (var session in sessions)
                                {
                                    if (!string.IsNullOrEmpty(session.SessionId) && seenSessionIds.Add(session.SessionId))
                                    {
                                        allSessions.Add(session);
                                        // This break only leaves the inner loop over one page's
                                        // sessions.
                                        if (allSessions.Count >= maxTotal)
                                            break;
                                    }
                                }
                                // Repeating the check stops the outer loop, so no further page is
                                // queried once the total cap is reached.
                                if (allSessions.Count >= maxTotal)
                                    break;
                            }
                            
                            // Sort by timestamp descending
                            viewModel.SessionLogs = allSessions.OrderByDescending(s => s.Timestamp).ToList();
                        }
                        catch (Exception sessionEx)
                        {
                            // If any page's fetch throws, SessionLogs is never assigned, so
                            // sessions already gathered from earlier pages are discarded.
                            _logger.LogWarning(sessionEx, "Failed to fetch session logs for aggregated pages");
                        }
                        
                        return View("ContentAnalytics", viewModel);
                    }
                }

                // Reached when a page has no resolvable URL or when no referencing page with a URL
                // was found.
                return View("ContentAnalytics", new ContentAnalyticsViewModel
                {
                    IsConfigured = true,
                    ErrorMessage = "No analytics data available for this content. It may not be published or linked to any pages."
                });
            }
            catch (Exception ex)
            {
                // Parse, load and analytics-service failures all end here and are shown as a
                // generic message in the same view.
                _logger.LogError(ex, "Error loading analytics for content link: {ContentLink}", contentLink);
                return View("ContentAnalytics", new ContentAnalyticsViewModel
                {
                    IsConfigured = true,
                    ErrorMessage = "An error occurred while loading analytics data."
                });
            }
        }

        /// <summary>
        /// Resolves the page's URL in its own language branch; a null or empty URL or any exception
        /// yields an empty string, which every caller treats as "no URL". A relative result such as
        /// "/news/" is combined with the current site URL to form an absolute one.
        /// </summary>
        private string GetPublicUrl(PageData page)
        {
            try
            {
                var url = _urlResolver.GetUrl(page.ContentLink, page.LanguageBranch());
                
                if (!string.IsNullOrEmpty(url))
                {
                    // If URL is relative, make it absolute using site base URL
                    if (url.StartsWith("/"))
                    {
                        var siteDefinition = EPiServer.Web.SiteDefinition.Current;
                        // With no current site definition or no SiteUrl, the relative URL is
                        // returned unchanged.
                        if (siteDefinition?.SiteUrl != null)
                        {
                            url = new Uri(siteDefinition.SiteUrl, url).ToString();
                        }
                    }
                    
                    return url;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error getting URL for content link: {ContentLink}", page.ContentLink);
            }

            return string.Empty;
        }

        /// <summary>
        /// Recursively finds all pages that use the given content through soft links
        /// </summary>
        private List<string> GetPagesUsingContent(ContentReference contentReference)
        {
            // Case-insensitive so URLs that differ only in letter case count as one page.
            var pageUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Shared across the whole recursion so a reference reached by two paths, or through a
            // cycle of soft links, is expanded only once.
            var visited = new HashSet<ContentReference>();
            CollectPagesUsingContent(contentReference, pageUrls, visited, 0);
            return pageUrls.ToList();
        }

        private void CollectPagesUsingContent(
            ContentReference contentReference,
            HashSet<string> pageUrls,
            HashSet<ContentReference> visited,
            int depth)
        {
            if (ContentReference.IsNullOrEmpty(contentReference))
                return;

            // The version is stripped so different versions of the same item count as one visited
            // reference.
            var reference = contentReference.ToReferenceWithoutVersion();
            // The visited check runs before the depth check, so a reference refused at the depth
            // limit is still marked visited.
            if (!visited.Add(reference))
            {
                return;
            }

            if (depth >= MaxSoftLinkRecursionDepth)
            {
                _logger.LogWarning("Soft-link recursion depth limit hit for {ContentRef}", contentReference);
                return;
            }

            try
            {
                // Loads the soft links that point at this reference; each link's OwnerContentLink
                // is the content holding the link, and owners that cannot be loaded are skipped.
                foreach (var link in _softLinkRepository.Load(contentReference, exactMatch: true))
                {
                    if (!_contentLoader.TryGet<IContent>(link.OwnerContentLink, out var ownerContent))
                    {
                        continue;
                    }

                    // Pages end the walk on that path and contribute their URL; any other owner is
                    // followed upward one level to find the pages that use it.
                    if (ownerContent is PageData page)
                    {
                        var pageUrl = GetPublicUrl(page);
                        if (!string.IsNullOrEmpty(pageUrl))
                        {
                            pageUrls.Add(pageUrl);
                        }
                    }
                    else
                    {
                        CollectPagesUsingContent(link.OwnerContentLink, pageUrls, visited, depth + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch is local to this call, so an error stops the remaining links at this
                // level only and the caller's loop carries on with its next link.
                _logger.LogWarning(ex, "Error getting pages using content: {ContentReference}", contentReference);
            }
        }

        /// <summary>
        /// Returns list of all TalneTor goals for the configured website
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetGoals()
        {
            if (!ContentWidgetUiEnabled)
                return NotFound();

            try
            {
                // With no website id configured, an empty list is returned without calling the
                // goals service.
                if (string.IsNullOrEmpty(_options.WebSiteId))
                {
                    return Json(Array.Empty<object>());
                }

                var result = await _goalsService.GetGoalsAsync();
                // Only id and name are sent to the client; a null service result becomes an empty
                // list.
                var goals = result?.Select(g => new { id = g.Id, name = g.Name });
                return Json(goals ?? Enumerable.Empty<object>());
            }
            catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.LogInformation("TalneTor manage-goals returned 404 for website {WebSiteId}; treating as no goals configured", _options.WebSiteId);
                return Json(Array.Empty<object>());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving goals");
                return StatusCode(500, new { error = "An error occurred while retrieving goals" });
            }
        }

        /// <summary>
        /// Returns the currently mapped goal for a content item
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetPageGoal(int contentId)
        {
            if (!ContentWidgetUiEnabled)
                return NotFound();

            try
            {
                // A missing mapping is not an error: the client receives configured = false.
                var mapping = await _pageGoalTrackingService.GetMappingByContentIdAsync(contentId);
                if (mapping == null)
                {
                    return Json(new { configured = false });
                }

                return Json(new
                {
                    configured = true,
                    goalId = mapping.GoalId,
                    goalName = mapping.GoalName
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving page goal for content {ContentId}", contentId);
                return StatusCode(500, new { error = "An error occurred" });
            }
        }

        /// <summary>
        /// Saves or updates a page goal mapping
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SavePageGoal([FromBody] SavePageGoalRequest request)
        {
            if (!ContentWidgetUiEnabled)
                return NotFound();

            try
            {
                // ContentId must be positive and GoalId non-blank; GoalName is optional and stored
                // as an empty string when absent.
                if (request.ContentId <= 0 || string.IsNullOrWhiteSpace(request.GoalId))
                {
                    return BadRequest(new { error = "ContentId and GoalId are required" });
                }

                await _pageGoalTrackingService.SaveMappingAsync(
                    request.ContentId,
                    request.GoalId,
                    request.GoalName ?? string.Empty);

                return Ok(new { success = true });
            }
            catch (Exception ex)
            {
                // The null-conditional keeps the logging call itself from throwing when the
                // request body is null.
                _logger.LogError(ex, "Error saving page goal for content {ContentId}", request?.ContentId);
                return StatusCode(500, new { error = "An error occurred" });
            }
        }

        /// <summary>
        /// Deletes a page goal mapping
        /// </summary>
        [HttpDelete]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeletePageGoal(int contentId)
        {
            if (!ContentWidgetUiEnabled)
                return NotFound();

            try
            {
                // Non-positive ids are rejected before the service is called.
                if (contentId <= 0)
                {
                    return BadRequest(new { error = "Invalid content ID" });
                }

                await _pageGoalTrackingService.DeleteMappingAsync(contentId);
                return Ok(new { success = true });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting page goal for content {ContentId}", contentId);
                return StatusCode(500, new { error = "An error occurred" });
            }
        }

        /// <summary>
        /// Updates the date span preference for the current user
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateDateSpan([FromBody] UpdateDateSpanRequest request)
        {
            if (!ContentWidgetUiEnabled)
                return NotFound();

            try
            {
                // A missing or unreadable JSON body binds as null and is answered with 400.
                if (request == null)
                {
                    return BadRequest(new { error = "Request body is required" });
                }

                // Only the values in Constants.SupportedDateSpanDays are accepted, and the error
                // message lists them for the client.
                if (!Constants.SupportedDateSpanDays.Contains(request.DateSpanDays))
                {
                    return BadRequest(new { error = $"Date span must be one of: {string.Join(", ", Constants.SupportedDateSpanDays)} days" });
                }

                await _userSettingsService.UpdateCurrentUserDateSpanAsync(request.DateSpanDays);
                
                // The stored value is echoed back so the client can confirm which span is now
                // active.
                return Ok(new { success = true, dateSpanDays = request.DateSpanDays });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating date span preference");
                return StatusCode(500, new { error = "An error occurred while updating the date span preference" });
            }
        }
    }
}
