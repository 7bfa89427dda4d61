/*
 * Serves the analytics admin area: three actions render the dashboard, sessions and settings
 * pages, and JSON endpoints return session logs, real-time events and analytics apps, store a
 * user's date span, and save or delete site-to-website mappings. Every action first checks one
 * options-derived flag and answers 404 when it is off, so the area disappears rather than
 * erroring. Data work goes to injected services. The controller validates input, shapes responses
 * and turns exceptions into logged errors with fixed messages. Every action requires the
 * admin policy, and the three write endpoints also need an antiforgery token.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalneTor.Analytics.Services;
using TalneTor.Optimizely.Connector.Models;
using TalneTor.Optimizely.Connector.Services;
using EPiServer.Shell.Navigation;
using TalneTor.Optimizely.Connector.Configuration;

namespace TalneTor.Optimizely.Connector.Controllers;

[Authorize(Policy = TalneTorPolicies.Admin)]
public class DashboardController(
    IDashboardService dashboardService,
    ISiteMappingService siteMappingService,
    IAppsService appsService,
    ILogger<DashboardController> logger,
    IUserSettingsService userSettingsService,
    IOptions<TalneTorConnectorOptions> options)
    : Controller
{
    private readonly IDashboardService _dashboardService = dashboardService;
    private readonly IUserSettingsService _userSettingsService = userSettingsService;
    private readonly ISiteMappingService _siteMappingService = siteMappingService;
    private readonly IAppsService _appsService = appsService;
    private readonly ILogger<DashboardController> _logger = logger;
    /// <summary>
    /// Read once from IOptions, which does not pick up configuration reloads, so toggling the
    /// feature takes effect only when new option values are built.
    /// </summary>
    private readonly TalneTorConnectorOptions _options = options.Value;

    /// <summary>
    /// Both switches must be true; with AdminUI.Enabled true but Dashboard false, every action here
    /// returns 404.
    /// </summary>
    private bool DashboardUiEnabled => _options.AdminUI.Enabled && _options.AdminUI.Dashboard;

    /// <summary>
    /// Main dashboard page
    /// </summary>
    [MenuItem("/global/cms/TalneTor", TextResourceKey = "/talnetor/menu/analytics", Text = "TalneTor Analytics")]
    public async Task<IActionResult> Index()
    {
        if (!DashboardUiEnabled) return NotFound();

        ViewBag.Title = "TalneTor Analytics";

        // Unlike Sessions, there is no catch here, so a service failure propagates to the
        // framework's error handling instead of rendering an error message.
        var viewModel = await _dashboardService.GetDashboardDataAsync();
        return View("Index", viewModel);
    }

    /// <summary>
    /// Redirect to overview
    /// </summary>
    [MenuItem("/global/cms/TalneTor/Overview", TextResourceKey = "/talnetor/menu/overview", Text = "Overview", SortIndex = 100)]
    public IActionResult Overview()
    {
        if (!DashboardUiEnabled) return NotFound();
        // Gives the menu a separate Overview entry that lands on the same page as Index.
        return RedirectToAction(nameof(Index));
    }

    /// <summary>
    /// Sessions page
    /// </summary>
    [MenuItem("/global/cms/TalneTor/Sessions", TextResourceKey = "/talnetor/menu/sessions", Text = "Sessions", SortIndex = 200)]
    public async Task<IActionResult> Sessions()
    {
        if (!DashboardUiEnabled) return NotFound();

        ViewBag.Title = "TalneTor Analytics - Sessions";

        // The controller builds this model itself and marks it configured without asking any
        // service.
        var viewModel = new DashboardViewModel
        {
            IsConfigured = true
        };

        try
        {
            // Uses a fixed limit of 100, the same as the default of GetSessionLogs.
            viewModel.SessionLogs = await _dashboardService.GetSessionLogsAsync(100);
        }
        catch (Exception ex)
        {
            // The failure is logged as a warning and surfaced through ErrorMessage, so the page
            // still renders without logs instead of returning a 500.
            _logger.LogWarning(ex, "Failed to fetch session logs");
            viewModel.ErrorMessage = "An error occurred while loading session logs.";
        }

        return View("Sessions", viewModel);
    }

    /// <summary>
    /// Settings page
    /// </summary>
    [MenuItem("/global/cms/TalneTor/Settings", TextResourceKey = "/talnetor/menu/settings", Text = "Settings", SortIndex = 900)]
    public async Task<IActionResult> Settings()
    {
        if (!DashboardUiEnabled) return NotFound();
        ViewBag.Title = "TalneTor Analytics - Settings";

        // Renders without a model; site mappings and app lists are served by the separate JSON
        // endpoints below.
        return View("Settings");
    }

    /// <summary>
    /// Update user's date span preference
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> UpdateDateSpan([FromBody] UpdateDateSpanRequest request)
    {
        if (!DashboardUiEnabled) return NotFound();

        try
        {
            // A missing or unparsable JSON body binds to null and is answered with 400 rather than
            // reaching the service.
            if (request == null)
            {
                return BadRequest(new { error = "Request body is required" });
            }

            // Only day counts in the supported list are accepted, and the 400 message echoes that
            // list joined by commas so the caller sees the allowed values.
            if (!Constants.SupportedDateSpanDays.Contains(request.DateSpanDays))
            {
                return BadRequest(new { error = $"Date span must be one of: {string.Join(", ", Constants.SupportedDateSpanDays)} days" });
            }

            // The service resolves which user to update; the request carries only the number of
            // days.
            await _userSettingsService.UpdateCurrentUserDateSpanAsync(request.DateSpanDays);

            return Ok(new { success = true, dateSpanDays = request.DateSpanDays });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating date span preference");
            return StatusCode(500, new { error = "An error occurred while updating the date span preference" });
        }
    }

    /// <summary>
    /// Get all sites with their Piwik mappings (for settings page)
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetSitesWithMappings()
    {
        if (!DashboardUiEnabled) return NotFound();

        try
        {
            var sites = await _siteMappingService.GetSitesWithMappingsAsync();
            return Json(sites);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving sites with mappings");
            return StatusCode(500, new { error = "An error occurred while retrieving site mappings" });
        }
    }

    /// <summary>
    /// Save or update a site mapping
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveMapping([FromBody] SitePiwikMapping mapping)
    {
        if (!DashboardUiEnabled) return NotFound();

        try
        {
            // Guid.Empty is what binding leaves when the JSON omits SiteId, so it is treated as no
            // site.
            if (mapping == null || mapping.SiteId == Guid.Empty)
            {
                return BadRequest(new { error = "Invalid site ID" });
            }

            if (string.IsNullOrWhiteSpace(mapping.PiwikWebsiteId))
            {
                return BadRequest(new { error = "Piwik Website ID is required" });
            }

            // Checked only after the blank check has passed. For example, a 256-character ID gets
            // a 400, while exactly 255 characters is saved.
            if (mapping.PiwikWebsiteId.Length > 255)
            {
                return BadRequest(new { error = "Piwik Website ID is too long (max 255 characters)" });
            }

            // SiteName is optional: null or blank names pass, and only a non-blank name is held to
            // 255 characters.
            if (!string.IsNullOrWhiteSpace(mapping.SiteName) && mapping.SiteName.Length > 255)
            {
                return BadRequest(new { error = "Site name is too long (max 255 characters)" });
            }

            await _siteMappingService.SaveMappingAsync(mapping);
            return Ok(new { success = true });
        }
        catch (Exception ex)
        {
            // Logs the site ID as a structured property so failures can be traced to one site.
            _logger.LogError(ex, "Error saving mapping for site {SiteId}", mapping?.SiteId);
            return StatusCode(500, new { error = "An error occurred while saving the mapping" });
        }
    }

    /// <summary>
    /// Delete a site mapping
    /// </summary>
    [HttpDelete]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteMapping(Guid siteId)
    {
        if (!DashboardUiEnabled) return NotFound();

        try
        {
            // A missing or unparsable siteId binds to Guid.Empty and therefore also gets this 400.
            if (siteId == Guid.Empty)
            {
                return BadRequest(new { error = "Invalid site ID" });
            }

            await _siteMappingService.DeleteMappingAsync(siteId);
            return Ok(new { success = true });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting mapping for site {SiteId}", siteId);
            return StatusCode(500, new { error = "An error occurred while deleting the mapping" });
        }
    }

    /// <summary>
    /// Get session logs from API
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetSessionLogs([FromQuery] int limit = 100)
    {
        if (!DashboardUiEnabled) return NotFound();

        try
        {
            // The limit is passed on as given. Any range rule belongs to the service.
            var sessions = await _dashboardService.GetSessionLogsAsync(limit);
            return Json(sessions);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving session logs");
            return StatusCode(500, new { error = "An error occurred while retrieving session logs" });
        }
    }

    /// <summary>
    /// Get real-time events from API
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetRealTimeEvents([FromQuery] int minutesBack = 30, [FromQuery] int limit = 100)
    {
        if (!DashboardUiEnabled) return NotFound();

        try
        {
            // Without query values, this asks for events from the last 30 minutes, capped at 100.
            var events = await _dashboardService.GetRealTimeEventsAsync(minutesBack, limit);
            return Json(events);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving real-time events");
            return StatusCode(500, new { error = "An error occurred while retrieving real-time events" });
        }
    }

    /// <summary>
    /// Get list of Piwik apps (used for site mapping)
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetPiwikApps()
    {
        if (!DashboardUiEnabled) return NotFound();

        try
        {
            // Fetches a single page of up to 1000 apps sorted by name. Apps beyond that page are
            // not requested.
            var apps = await _appsService.GetAppsAsync(pageSize: 1000, sort: "name");
            // Keeps only an id and name per app. A null response or null Data makes the result
            // null.
            var result = apps?.Data?.Select(a => new { id = a.Id, name = a.Attributes.Name });
            // A null projection becomes an empty JSON array, so the caller always receives a list.
            return Json(result ?? Enumerable.Empty<object>());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving TalneTor apps");
            return StatusCode(500, new { error = "An error occurred while retrieving TalneTor apps" });
        }
    }
}
