/*
 * Serves the Live Map admin page and its JSON endpoints. Index renders the view. GetPages and
 * GetPageChildren build a page tree one level per request, using only published pages from the
 * content loader. GetActiveUsers, GetPageDetails and GetFunnels pass page URLs to the live map
 * service and reshape what it returns into JSON. Every action first checks the admin UI flags and
 * returns 404 when the Live Map is switched off. Data endpoints log any exception and answer with
 * a 500 and a generic message.
 */
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Shell;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Navigation;
using EPiServer.Shell.Services.Rest;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Models;
using TalneTor.Optimizely.Connector.Services;

namespace TalneTor.Optimizely.Connector.Controllers;

[Authorize(Policy = TalneTorPolicies.Admin)]
public class LiveMapController : Controller
{
    private readonly IContentLoader _contentLoader;
    private readonly IUrlResolver _urlResolver;
    private readonly ILogger<LiveMapController> _logger;
    private readonly ILiveMapService _liveMapService;
    private readonly TalneTorConnectorOptions _options;

    public LiveMapController(
        IContentLoader contentLoader,
        IUrlResolver urlResolver,
        ILogger<LiveMapController> logger,
        ILiveMapService liveMapService,
        IOptions<TalneTorConnectorOptions> options)
    {
        _contentLoader = contentLoader;
        _urlResolver = urlResolver;
        _logger = logger;
        _liveMapService = liveMapService;
        // The options are read once through IOptions, so every action uses the values bound when
        // the options instance was first created.
        _options = options.Value;
    }

    /// <summary>
    /// The master AdminUI switch and the LiveMap flag must both be true, and both default to true;
    /// if either is false, the page and all of its endpoints respond 404.
    /// </summary>
    private bool LiveMapUiEnabled =>
        _options.AdminUI.Enabled && _options.AdminUI.LiveMap;

    /// <summary>
    /// Live Map page in CMS editor
    /// </summary>
    [MenuItem(
        "/global/cms/TalneTor/LiveMap",
        Text = "Live Map",
        TextResourceKey = "/talnetor/menu/livemap",
        SortIndex = 150)]
    public IActionResult Index()
    {
        if (!LiveMapUiEnabled)
        {
            return NotFound();
        }

        ViewBag.Title = "TalneTor Analytics - Live Map";

        var model = new LiveMapViewModel
        {
            IsConfigured = _liveMapService.IsConfigured,
            UseSimulatedData = _options.UseSimulatedLiveMapData,
            BaseUrl = Paths.ToResource(GetType(), "LiveMap")
        };

        // The error message appears only when there is neither a configured service nor simulated
        // data; with simulation on, an unconfigured service still renders without an error.
        if (!model.IsConfigured && !_options.UseSimulatedLiveMapData)
        {
            model.ErrorMessage =
                "TalneTor is not configured. Configure BaseUrl, ClientId, ClientSecret, and WebSiteId in appsettings.json, or enable UseSimulatedLiveMapData for demo mode.";
        }

        // Return the standard CMS view
        return View("Index", model);
    }

    /// <summary>
    /// Returns the page hierarchy for the tree view
    /// </summary>
    [HttpGet]
    public IActionResult GetPages()
    {
        if (!LiveMapUiEnabled)
        {
            return NotFound();
        }

        try
        {
            var startPageRef = ContentReference.StartPage;
            if (!_contentLoader.TryGet<PageData>(startPageRef, out var startPage))
            {
                // A missing start page is reported as a normal 200 JSON response with an error
                // field, not as a 404.
                return Json(new { error = "Start page not found" });
            }

            // With maxDepth 0, currentDepth 0 is not below the limit, so the result is the start
            // page alone with an empty Children list; deeper levels come from GetPageChildren.
            var tree = CreatePageNode(startPage, 0, 0); // Load with maxDepth=0 (no children)
            return Json(tree);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading page hierarchy");
            return StatusCode(500, new { error = "An error occurred while loading pages" });
        }
    }

    /// <summary>
    /// Returns children pages for a specific parent (for lazy loading)
    /// </summary>
    [HttpGet]
    public IActionResult GetPageChildren(int contentId)
    {
        if (!LiveMapUiEnabled)
        {
            return NotFound();
        }

        try
        {
            var contentRef = new ContentReference(contentId);
            if (!_contentLoader.TryGet<PageData>(contentRef, out var parentPage))
            {
                return NotFound(new { error = "Page not found" });
            }

            // Each published child is built with maxDepth 0, so grandchildren are not loaded here.
            // Unlike the recursive path in CreatePageNode, there is no ten-child limit on this
            // list.
            var children = _contentLoader.GetChildren<PageData>(contentRef)
                .Where(p => p.Status == VersionStatus.Published)
                .Select(p => CreatePageNode(p, 0, 0)) // Load only direct children, no recursion
                .ToList();

            return Json(children);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading page children for contentId: {ContentId}", contentId);
            return StatusCode(500, new { error = "An error occurred while loading page children" });
        }
    }

    /// <summary>
    /// Returns current live visitor counts for all pages
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> GetActiveUsers([FromBody] List<PageUrlMapping>? pageMappings)
    {
        if (!LiveMapUiEnabled)
        {
            return NotFound();
        }

        try
        {
            var urlMappings = new Dictionary<int, string>();

            if (pageMappings != null)
            {
                foreach (var mapping in pageMappings)
                {
                    // Entries with a non-positive ID or an empty URL are dropped. A repeated
                    // ContentId keeps the last URL because the indexer overwrites. For example,
                    // (1,/a), (1,/b), (0,/c) leaves only 1 mapped to /b.
                    if (mapping.ContentId > 0 && !string.IsNullOrEmpty(mapping.Url))
                    {
                        urlMappings[mapping.ContentId] = mapping.Url;
                    }
                }
            }

            // A null or empty body still reaches the service, with an empty dictionary.
            var userCounts = await _liveMapService.GetActiveUsersAsync(urlMappings);

            // The total is the sum of whatever counts the service returns, keyed by its own
            // strings; an empty result gives 0.
            return Json(new
            {
                timestamp = DateTime.UtcNow,
                totalActiveUsers = userCounts.Values.Sum(),
                pageUsers = userCounts
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting active users");
            return StatusCode(500, new { error = "An error occurred while getting active users" });
        }
    }

    /// <summary>
    /// Returns details for a specific page
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetPageDetails(int contentId)
    {
        if (!LiveMapUiEnabled)
        {
            return NotFound();
        }

        try
        {
            var contentRef = new ContentReference(contentId);
            if (!_contentLoader.TryGet<PageData>(contentRef, out var pageData))
            {
                return NotFound(new { error = "Page not found" });
            }

            // The URL is absolute when a current site URL is known, otherwise relative or empty,
            // and the service receives it exactly as it is.
            var url = GetPublicUrl(pageData);
            var editUrl = GetEditUrl(contentRef);
            var details = await _liveMapService.GetPageDetailsAsync(url);

            // hasChildren counts children of any status, so it can be true even when
            // GetPageChildren, which keeps only published pages, returns an empty list.
            return Json(new
            {
                contentId,
                title = pageData.Name,
                url,
                editUrl,
                activeUsers = details.ActiveUsers,
                trafficLastHour = details.TrafficLastHour,
                typicalPaths = details.TypicalPaths.Select(p => new
                {
                    from = p.From,
                    to = p.To,
                    count = p.Count
                }),
                hasChildren = _contentLoader.GetChildren<PageData>(contentRef).Any(),
                latestVisitors = details.LatestVisitors.Select(v => new
                {
                    location = v.Location,
                    channel = v.Channel,
                    timeAgo = v.TimeAgo
                })
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting page details for contentId: {ContentId}", contentId);
            return StatusCode(500, new { error = "An error occurred while getting page details" });
        }
    }

    /// <summary>
    /// Returns visitor funnels flowing from parent pages to child pages
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> GetFunnels([FromBody] List<PageUrlMapping>? pageMappings)
    {
        if (!LiveMapUiEnabled)
        {
            return NotFound();
        }

        try
        {
            var urlMappings = new Dictionary<int, string>();

            if (pageMappings != null)
            {
                foreach (var mapping in pageMappings)
                {
                    // Filtering matches GetActiveUsers: positive IDs with non-empty URLs only, and
                    // the last duplicate wins.
                    if (mapping.ContentId > 0 && !string.IsNullOrEmpty(mapping.Url))
                    {
                        urlMappings[mapping.ContentId] = mapping.Url;
                    }
                }
            }

            var funnels = await _liveMapService.GetFunnelsAsync(urlMappings);
            return Json(funnels);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting funnels");
            return StatusCode(500, new { error = "An error occurred while getting funnels" });
        }
    }

    /// <summary>
    /// Creates a page node from PageData
    /// </summary>
    private LiveMapPageNode CreatePageNode(PageData pageData, int currentDepth = 0, int maxDepth = 1)
    {
        // Children are loaded while currentDepth is below maxDepth, taking at most the first ten
        // published children per level. With the defaults (0, 1), this gives a node plus up to ten
        // childless children. Visitor counts are set to 0 here and are not filled in by this
        // method.
        var url = GetPublicUrl(pageData);

        var node = new LiveMapPageNode
        {
            ContentId = pageData.ContentLink.ID,
            Url = url,
            Title = pageData.Name,
            ActiveUsers = 0,
            TrafficLastHour = 0,
            Children = []
        };

        // Load children recursively if we haven't reached max depth
        if (currentDepth < maxDepth)
        {
            var children = _contentLoader.GetChildren<PageData>(pageData.ContentLink);
            // Take runs after the status filter, so the limit counts only published children.
            foreach (var child in children
                .Where(p => p.Status == VersionStatus.Published)
                .Take(10))
            {
                node.Children.Add(CreatePageNode(child, currentDepth + 1, maxDepth));
            }
        }

        return node;
    }

    /// <summary>
    /// Gets the public URL for a page
    /// </summary>
    private string GetPublicUrl(PageData page)
    {
        try
        {
            // The URL is resolved in the page's own language branch, not the request's language.
            var urlResult = _urlResolver.GetUrl(page.ContentLink, page.LanguageBranch());

            if (!string.IsNullOrEmpty(urlResult))
            {
                // Ensure relative URLs have the site domain
                if (urlResult.StartsWith("/"))
                {
                    // Get the site URL from SiteDefinition
                    var site = SiteDefinition.Current;
                    if (site?.SiteUrl != null)
                    {
                        // Because a relative result starts with a slash, it replaces any path in
                        // SiteUrl rather than appending to it, so /about always lands at the site
                        // root. With no current site, the relative path is returned unchanged.
                        return new Uri(site.SiteUrl, urlResult).ToString();
                    }
                }

                return urlResult;
            }
        }
        catch (Exception ex)
        {
            // Resolution failures are logged as warnings and fall through to an empty string, so
            // the page still appears in the tree and details without a URL.
            _logger.LogWarning(ex, "Error getting URL for content link: {ContentLink}", page.ContentLink);
        }

        return string.Empty;
    }

    /// <summary>
    /// Gets the edit URL for a page
    /// </summary>
    private string GetEditUrl(ContentReference contentRef)
    {
        return PageEditing.GetEditUrl(contentRef);
    }
}

/// <summary>
/// Request model mapping a content ID to its public URL
/// </summary>
public class PageUrlMapping
{
    /// <summary>
    /// Url defaults to empty, so a body entry without a URL deserializes safely and is then dropped
    /// by the controller's filtering.
    /// </summary>
    public int ContentId { get; set; }
    public string Url { get; set; } = string.Empty;
}
