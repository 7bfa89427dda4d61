/*
 * Serves the detailed analytics pages (Acquisition, Behavior, Visitors, Goals): each action
 * answers 404 unless both AdminUI.Enabled and AdminUI.Analytics are on, then renders its view with
 * the model that AnalyticsPageService computed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using EPiServer.Shell.Navigation;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Services;

namespace TalneTor.Optimizely.Connector.Controllers;

/// <summary>
/// The policy is checked before any action runs, so a caller who fails it gets a challenge or a
/// forbid and never reaches the 404 switch below.
/// </summary>
[Authorize(Policy = TalneTorPolicies.Admin)]
public class AnalyticsController(
    IAnalyticsPageService analyticsPageService,
    IOptions<TalneTorConnectorOptions> options)
    : Controller
{
    private readonly IAnalyticsPageService _analyticsPageService = analyticsPageService;
    /// <summary>
    /// Value is read once, when the controller is created.
    /// </summary>
    private readonly TalneTorConnectorOptions _options = options.Value;

    /// <summary>
    /// Both flags must be true. With Enabled on and Analytics off, all four pages answer 404, so
    /// they look missing rather than forbidden.
    /// </summary>
    private bool AnalyticsUiEnabled => _options.AdminUI.Enabled && _options.AdminUI.Analytics;

    /// <summary>
    /// The four menu items sit under /global/cms/TalneTor, and their SortIndex values 300, 400, 500
    /// and 600 order them as Acquisition, Behavior, Visitors, Goals.
    /// </summary>
    [MenuItem("/global/cms/TalneTor/Acquisition", TextResourceKey = "/talnetor/menu/acquisition", Text = "Acquisition", SortIndex = 300)]
    public async Task<IActionResult> Acquisition()
    {
        if (!AnalyticsUiEnabled) return NotFound();
        ViewBag.Title = "TalneTor Analytics - Acquisition";
        // The flag check comes first, so a disabled UI makes no analytics call. RequestAborted
        // cancels the service call when the client disconnects, and the view is named explicitly.
        return View("Acquisition", await _analyticsPageService.GetAcquisitionDataAsync(HttpContext.RequestAborted));
    }

    [MenuItem("/global/cms/TalneTor/Behavior", TextResourceKey = "/talnetor/menu/behavior", Text = "Behavior", SortIndex = 400)]
    public async Task<IActionResult> Behavior()
    {
        if (!AnalyticsUiEnabled) return NotFound();
        ViewBag.Title = "TalneTor Analytics - Behavior";
        return View("Behavior", await _analyticsPageService.GetBehaviorDataAsync(HttpContext.RequestAborted));
    }

    [MenuItem("/global/cms/TalneTor/Visitors", TextResourceKey = "/talnetor/menu/visitors", Text = "Visitors", SortIndex = 500)]
    public async Task<IActionResult> Visitors()
    {
        if (!AnalyticsUiEnabled) return NotFound();
        ViewBag.Title = "TalneTor Analytics - Visitors";
        return View("Visitors", await _analyticsPageService.GetVisitorsDataAsync(HttpContext.RequestAborted));
    }

    [MenuItem("/global/cms/TalneTor/Goals", TextResourceKey = "/talnetor/menu/goals", Text = "Goals", SortIndex = 600)]
    public async Task<IActionResult> Goals()
    {
        if (!AnalyticsUiEnabled) return NotFound();
        ViewBag.Title = "TalneTor Analytics - Goals";
        return View("Goals", await _analyticsPageService.GetGoalsDataAsync(HttpContext.RequestAborted));
    }
}
