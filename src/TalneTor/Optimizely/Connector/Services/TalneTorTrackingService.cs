/*
 * Gathers the tracking calls made during one page render and turns them into a single inline
 * script block that pushes commands onto window._ppas. The record methods store calls on this
 * instance only while the connector is enabled; calls made while it is disabled are dropped, not
 * held back. Audiences are the exception: they go into the request's HttpContext.Items, so every
 * caller in the same request shares one list. BuildClientSideScriptAsync emits the stored values
 * in a fixed order: dimensions, user, variables, events, goals, page goal, then audiences. Every
 * string is passed through Js before it goes inside a single-quoted literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using EPiServer;
using EPiServer.Core;
using EPiServer.Cms.Shell;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using EPiServer.Web.Routing;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Tracking;

namespace TalneTor.Optimizely.Connector.Services;

/// <summary>
/// Service implementation for enqueuing TalneTor tracking events.
/// </summary>
public class TalneTorTrackingService(
    IOptions<TalneTorConnectorOptions> options,
    IHttpContextAccessor httpContextAccessor,
    IContentRouteHelper routeHelper,
    IContentTypeRepository contentTypeRepository,
    IPageGoalTrackingService pageGoalTrackingService,
    IContentLoader contentLoader,
    CategoryRepository categoryRepository,
    ILogger<TalneTorTrackingService> logger) : ITalneTorTrackingService
{
    private readonly TalneTorConnectorOptions _options = options.Value;
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    private readonly IContentRouteHelper _routeHelper = routeHelper;
    private readonly IContentTypeRepository _contentTypeRepository = contentTypeRepository;
    private readonly IPageGoalTrackingService _pageGoalTrackingService = pageGoalTrackingService;
    private readonly IContentLoader _contentLoader = contentLoader;
    private readonly CategoryRepository _categoryRepository = categoryRepository;
    private readonly ILogger<TalneTorTrackingService> _logger = logger;
    /// <summary>
    /// Page whose metadata feeds the content dimensions and the page-goal lookup. It stays null
    /// until SetCurrentContent is called or BuildClientSideScriptAsync falls back to the routed
    /// content.
    /// </summary>
    private IContent? _currentContent;

    /// <summary>
    /// Events, goals and custom variables are lists, so repeated calls are all kept and emitted in
    /// call order. The three dimension stores are dictionaries keyed by dimension id, so a later
    /// call for the same id replaces the earlier one within that store.
    /// </summary>
    private readonly List<(string category, string action, string? name, int? value)> _events = [];
    private readonly List<(int goalId, int? revenue)> _goals = [];
    private readonly List<(string goalUuid, int? revenue)> _stringGoals = [];
    private readonly Dictionary<int, string> _customDimensions = [];
    private readonly Dictionary<int, Func<string>> _customDimensionFactories = [];
    private readonly Dictionary<int, Func<HttpContext?, IContent?, string>> _customDimensionContextFactories = [];
    private readonly List<(int slot, string name, string value, string scope)> _customVariables = [];
    public void TrackEvent(string category, string action, string? name = null, int? value = null)
    {
        if (!_options.Enabled) return;
        _events.Add((category, action, name, value));
    }

    public void TrackGoal(int goalId, int? revenue = null)
    {
        if (!_options.Enabled) return;
        _goals.Add((goalId, revenue));
    }

    public void TrackGoal(string goalUuid, int? revenue = null)
    {
        // A blank or whitespace UUID is ignored, so no empty goal command is ever written.
        if (!_options.Enabled || string.IsNullOrWhiteSpace(goalUuid)) return;
        _stringGoals.Add((goalUuid, revenue));
    }

    public void SetCustomDimension(int id, string value)
    {
        if (!_options.Enabled) return;
        // Setting the same id twice keeps only the last value; a factory registered for that id
        // still overrides this fixed value at build time.
        _customDimensions[id] = value;
    }

    public void SetCustomDimension(int id, Func<string> valueFactory)
    {
        if (!_options.Enabled) return;
        // The factory is not run here. It runs once inside BuildClientSideScriptAsync, so it sees
        // the state at script-building time.
        _customDimensionFactories[id] = valueFactory;
    }

    public void SetCustomDimension(int id, Func<HttpContext?, IContent?, string> valueFactory)
    {
        if (!_options.Enabled) return;
        // Registered separately from the parameterless factories. At build time these run after
        // them, so for the same id this factory's non-blank result wins.
        _customDimensionContextFactories[id] = valueFactory;
    }

    public void SetCustomVariable(int slot, string name, string value, string scope = "page")
    {
        if (!_options.Enabled) return;
        _customVariables.Add((slot, name, value, scope));
    }

    public void AddAudience(string audienceName)
    {
        if (!_options.Enabled) return;
        if (string.IsNullOrWhiteSpace(audienceName)) return;

        // The list lives on the request rather than on this service, so any code that adds
        // audiences during the same request feeds the same script. With no HttpContext the call
        // has no effect.
        var context = _httpContextAccessor.HttpContext;
        if (context != null)
        {
            if (!context.Items.ContainsKey(AudienceTracker.AudienceTrackerKey))
            {
                context.Items[AudienceTracker.AudienceTrackerKey] = new List<string>();
            }

            var audiences = (List<string>)context.Items[AudienceTracker.AudienceTrackerKey]!;
            // Duplicates are ignored (case-sensitive), so each audience appears at most once in
            // the events and in the CSV dimension.
            if (!audiences.Contains(audienceName))
            {
                audiences.Add(audienceName);
            }
        }
    }

    public void SetCurrentContent(IContent content)
    {
        // Call this before BuildClientSideScriptAsync to report on content other than the routed
        // page; it is never overwritten by the fallback.
        _currentContent = content;
    }

    public async Task<string> BuildClientSideScriptAsync()
    {
        // Returns an empty string, not an empty script tag, so callers can write the result
        // unconditionally.
        if (!_options.Enabled || !_options.InjectTrackingScript)
        {
            return string.Empty;
        }

        // Only fills the gap when SetCurrentContent was not called; the routed content may itself
        // be null, in which case all content-based output is skipped.
        _currentContent ??= _routeHelper.Content;

        var enqueued = new StringBuilder();
        enqueued.AppendLine("<script>");
        // Reuses an existing queue if one was already defined on the page, so commands pushed
        // earlier are not lost.
        enqueued.AppendLine("window._ppas = window._ppas || [];");

        // Merge any manually set dimensions with those resolved via factory functions.
        var resolvedDimensions = new Dictionary<int, string>(_customDimensions);
        foreach (var kvp in _customDimensionFactories)
        {
            try
            {
                // A null, empty or whitespace result leaves any fixed value for the same id in
                // place instead of blanking it.
                var factoryValue = kvp.Value?.Invoke();
                if (!string.IsNullOrWhiteSpace(factoryValue))
                {
                    resolvedDimensions[kvp.Key] = factoryValue;
                }
            }
            catch (Exception ex)
            {
                // A throwing factory is logged and skipped, so one bad dimension never stops the
                // script from being built.
                _logger.LogWarning(ex, "Custom dimension factory for dimension {DimensionId} threw an exception", kvp.Key);
            }
        }

        var httpContext = _httpContextAccessor.HttpContext;
        foreach (var kvp in _customDimensionContextFactories)
        {
            try
            {
                // The content may be null here when no page was resolved; the factory has to
                // handle that itself.
                var factoryValue = kvp.Value?.Invoke(httpContext, _currentContent);
                if (!string.IsNullOrWhiteSpace(factoryValue))
                {
                    resolvedDimensions[kvp.Key] = factoryValue;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Context-aware custom dimension factory for dimension {DimensionId} threw an exception", kvp.Key);
            }
        }

        foreach (var kvp in resolvedDimensions)
        {
            var escapedValue = Js(kvp.Value);
            // Example: a dimension 3 that resolves to O'Brien is written with the quote escaped by
            // the encoder, so the literal stays closed.
            enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {kvp.Key}, '{escapedValue}']);");
        }

        // These built-in content dimensions are appended after the resolved ones. If a configured
        // id matches one set manually, both pushes are written, with the content value second.
        if (_options.ContentTypeDimensionId.HasValue && _currentContent != null)
        {
            var contentType = _contentTypeRepository.Load(_currentContent.ContentTypeID);
            if (contentType != null)
            {
                enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {_options.ContentTypeDimensionId.Value}, '{Js(contentType.Name)}']);");
            }
        }

        if (_options.ContentLanguageDimensionId.HasValue && _currentContent != null)
        {
            // A missing language branch still emits the dimension, with an empty string as its
            // value.
            var languageBranch = _currentContent.LanguageBranch() ?? string.Empty;
            enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {_options.ContentLanguageDimensionId.Value}, '{Js(languageBranch)}']);");
        }

        if (_options.ContentPublishDateDimensionId.HasValue && _currentContent != null)
        {
            try
            {
                // Skipped when no usable date exists, unlike language and author, which are
                // written even when empty.
                var publishDate = ResolvePublishDate(_currentContent);
                if (!string.IsNullOrEmpty(publishDate))
                {
                    enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {_options.ContentPublishDateDimensionId.Value}, '{Js(publishDate)}']);");
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not resolve content publish date for content {ContentId}", _currentContent.ContentLink?.ID);
            }
        }

        if (_options.ContentAuthorDimensionId.HasValue && _currentContent != null)
        {
            try
            {
                // Content that does not track changes yields an empty author, which is still
                // written.
                var createdBy = (_currentContent as IChangeTrackable)?.CreatedBy ?? string.Empty;
                enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {_options.ContentAuthorDimensionId.Value}, '{Js(createdBy)}']);");
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not resolve content author for content {ContentId}", _currentContent.ContentLink?.ID);
            }
        }

        if (_options.ContentSectionDimensionId.HasValue && _currentContent != null)
        {
            try
            {
                var sectionName = ResolveSectionName(_currentContent);
                if (!string.IsNullOrEmpty(sectionName))
                {
                    enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {_options.ContentSectionDimensionId.Value}, '{Js(sectionName)}']);");
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not resolve content section for content {ContentId}", _currentContent.ContentLink?.ID);
            }
        }

        // Only categorizable content qualifies; the pattern match also skips null content.
        if (_options.ContentCategoryDimensionId.HasValue && _currentContent is ICategorizable categorizable)
        {
            try
            {
                var categoryNames = ResolveCategoryNames(categorizable);
                if (!string.IsNullOrEmpty(categoryNames))
                {
                    enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {_options.ContentCategoryDimensionId.Value}, '{Js(categoryNames)}']);");
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not resolve content categories for content {ContentId}", _currentContent.ContentLink?.ID);
            }
        }

        if (_options.TrackLoggedInUserAsUserId && httpContext is not null)
        {
            // setUserId is written only for authenticated users; an authenticated identity with no
            // name is reported as "unknown".
            if (httpContext.User?.Identity?.IsAuthenticated == true)
            {
                var trackingName = httpContext.User.Identity.Name ?? "unknown";
                enqueued.AppendLine($"_ppas.push(['setUserId', '{Js(trackingName)}']);");
            }
        }

        // Custom page variables — ordered, scope-aware
        foreach (var (slot, variableName, variableValue, variableScope) in _customVariables)
        {
            enqueued.AppendLine($"_ppas.push(['setCustomVariable', {slot}, '{Js(variableName)}', '{Js(variableValue)}', '{Js(variableScope)}']);");
        }

        foreach (var (category, action, name, value) in _events)
        {
            // Optional arguments are left out entirely rather than passed as empty values. An
            // event with neither a name nor a value becomes a three-element push, and one with
            // a value becomes a five-element push, with undefined for a missing name.
            var namePart = name != null ? $", '{Js(name)}'" : value.HasValue ? ", undefined" : string.Empty;
            var valuePart = value.HasValue ? $", {value.Value}" : string.Empty;
            enqueued.AppendLine($"_ppas.push(['trackEvent', '{Js(category)}', '{Js(action)}'{namePart}{valuePart}]);");
        }

        // Numeric goal IDs
        foreach (var (goalId, revenue) in _goals)
        {
            var revenuePart = revenue.HasValue ? $", {revenue.Value}" : string.Empty;
            enqueued.AppendLine($"_ppas.push(['trackGoal', {goalId}{revenuePart}]);");
        }

        // String goal UUIDs
        foreach (var (goalUuid, revenue) in _stringGoals)
        {
            var revenuePart = revenue.HasValue ? $", {revenue.Value}" : string.Empty;
            enqueued.AppendLine($"_ppas.push(['trackGoal', '{Js(goalUuid)}'{revenuePart}]);");
        }

        // Page Goal: fire the goal mapped to this content
        if (_currentContent is not null)
        {
            try
            {
                var mapping = await _pageGoalTrackingService
                    .GetMappingByContentIdAsync(_currentContent.ContentLink.ID)
                    .ConfigureAwait(false);

                if (mapping is not null && !string.IsNullOrEmpty(mapping.GoalId))
                {
                    // The mapped goal is pushed as a quoted id with no revenue. It is written in
                    // addition to any goals tracked explicitly, so the same goal can appear twice.
                    enqueued.AppendLine($"_ppas.push(['trackGoal', '{Js(mapping.GoalId)}']);");
                }
            }
            catch (Exception ex)
            {
                // A failing lookup is logged at debug level and the rest of the script is still
                // produced.
                _logger.LogDebug(ex, "Could not resolve page goal mapping for content {ContentId}", _currentContent.ContentLink.ID);
            }
        }

        // Audiences are read only when at least one output form is configured; otherwise the list
        // collected by AddAudience is ignored.
        if (httpContext is not null && (_options.TrackAudiencesAsEvents || _options.AudienceDimensionId != null))
        {
            if (httpContext.Items.ContainsKey(AudienceTracker.AudienceTrackerKey))
            {
                var audiences = httpContext.Items[AudienceTracker.AudienceTrackerKey] as List<string>;
                if (audiences != null && audiences.Count > 0)
                {
                    if (_options.TrackAudiencesAsEvents)
                    {
                        foreach (var audience in audiences)
                        {
                            enqueued.AppendLine($"_ppas.push(['trackEvent', 'Visitor Groups', '{Js(audience)}']);");
                        }
                    }

                    if (_options.AudienceDimensionId != null)
                    {
                        // The names are joined before encoding. Example: audiences A and B become
                        // the single value 'A,B'. Commas inside an audience name are not
                        // distinguished from the separator.
                        var csv = Js(string.Join(",", audiences));
                        enqueued.AppendLine($"_ppas.push(['setCustomDimensionValue', {_options.AudienceDimensionId.Value}, '{csv}']);");
                    }
                }
            }
        }

        enqueued.AppendLine("</script>");
        return enqueued.ToString();
    }

    /// <summary>
    /// Null or empty input becomes an empty string. Otherwise the default encoder escapes quotes,
    /// backslashes and HTML-sensitive characters such as &lt; and &gt;, so a value cannot close the
    /// literal or the script tag.
    /// </summary>
    private static string Js(string? v) =>
        string.IsNullOrEmpty(v) ? string.Empty : JavaScriptEncoder.Default.Encode(v);

    /// <summary>
    /// Prefers the last-changed date and falls back to the start-publish date only when no changed
    /// date is set. Returns yyyy-MM-dd in the invariant culture, or empty when neither date is
    /// available.
    /// </summary>
    internal static string ResolvePublishDate(IContent content)
    {
        DateTime? publishDate = null;

        if (content is IChangeTrackable changeTrackable &&
            changeTrackable.Changed != default)
        {
            publishDate = changeTrackable.Changed;
        }

        // The default check is repeated because a Changed value of DateTime.MinValue would
        // otherwise count as a real date.
        if ((publishDate == null || publishDate == default(DateTime)) &&
            content is IVersionable versionable &&
            versionable.StartPublish.HasValue)
        {
            publishDate = versionable.StartPublish.Value;
        }

        if (publishDate == null || publishDate == default(DateTime))
        {
            return string.Empty;
        }

        return publishDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the name of the top-level section, meaning the ancestor directly below the site
    /// start page. The start page itself returns its own name; anything outside the start page's
    /// tree returns empty.
    /// </summary>
    internal string ResolveSectionName(IContent content)
    {
        var startPage = SiteDefinition.Current?.StartPage;
        if (startPage == null || ContentReference.IsNullOrEmpty(startPage))
        {
            return string.Empty;
        }

        if (content.ContentLink != null && content.ContentLink.CompareToIgnoreWorkID(startPage))
        {
            return content.Name ?? string.Empty;
        }

        var current = content;
        // Caps the upward walk at 32 levels, so a broken or cyclic parent chain cannot loop
        // forever.
        const int maxTraversalDepth = 32;

        // Example: for Start > Products > Shoes > Item, the walk moves from Item to Shoes to
        // Products. It stops when Products' parent is Start and returns "Products".
        for (var depth = 0; depth < maxTraversalDepth; depth++)
        {
            if (current.ParentLink == null || ContentReference.IsNullOrEmpty(current.ParentLink))
            {
                return string.Empty;
            }

            if (current.ParentLink.CompareToIgnoreWorkID(startPage))
            {
                return current.Name ?? string.Empty;
            }

            // A parent that cannot be loaded ends the walk with an empty name instead of throwing.
            if (!_contentLoader.TryGet(current.ParentLink, out IContent? parent) || parent == null)
            {
                return string.Empty;
            }

            current = parent;
        }

        return string.Empty;
    }

    internal string ResolveCategoryNames(ICategorizable categorizable)
    {
        if (categorizable.Category == null || categorizable.Category.Count == 0)
        {
            return string.Empty;
        }

        var names = new List<string>(categorizable.Category.Count);
        // Ids with no category, or with a blank name, are skipped. For example, if only categories
        // 4 and 7 resolve to News and Sports, the result is News,Sports.
        foreach (var categoryId in categorizable.Category)
        {
            var category = _categoryRepository.Get(categoryId);
            if (category is not null && !string.IsNullOrWhiteSpace(category.Name))
            {
                names.Add(category.Name);
            }
        }

        return string.Join(",", names);
    }
}
