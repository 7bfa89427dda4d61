/*
 * Builds the JavaScript body of the TalneTor tracking snippet for a page. GetTrackingCode always
 * embeds the configured WebSiteId. GetTrackingCodeForCurrentSiteAsync first resolves the current
 * application, derives its key with SiteKeyHelper, and asks ISiteMappingService for a website id,
 * falling back to the configured one. Both paths end in BuildTrackingCode. That method returns
 * null when the connector is disabled, the base URL or site id is blank, the base URL is not http
 * or https, or a container id holds disallowed characters. Every value placed inside a JavaScript
 * string is first encoded with JavaScriptEncoder.
 */
using EPiServer.Applications;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TalneTor.Optimizely.Connector.Configuration;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;

namespace TalneTor.Optimizely.Connector.Services
{
    /// <summary>
    /// Service for generating Piwik tracking code
    /// </summary>
    public class TrackingCodeService : ITrackingCodeService
    {
        /// <summary>
        /// Anchored at both ends, so the whole id must consist of letters, digits, hyphens and
        /// underscores. For example, "abc-123_x" passes and "abc.js" fails.
        /// </summary>
        private static readonly Regex ContainerIdRegex = new Regex("^[a-zA-Z0-9_-]+$", RegexOptions.Compiled);

        private readonly TalneTorConnectorOptions _options;
        private readonly ILogger<TrackingCodeService> _logger;
        private readonly ISiteMappingService _siteMappingService;
        private readonly IApplicationResolver _applicationResolver;

        public TrackingCodeService(
            IOptions<TalneTorConnectorOptions> options,
            ILogger<TrackingCodeService> logger,
            ISiteMappingService siteMappingService,
            IApplicationResolver applicationResolver)
        {
            _options = options.Value;
            _logger = logger;
            _siteMappingService = siteMappingService;
            _applicationResolver = applicationResolver;
        }

        /// <summary>
        /// Generates the Piwik tracking code JavaScript snippet
        /// </summary>
        /// <returns>The tracking code or null if not configured</returns>
        public string? GetTrackingCode()
        {
            // Ignores stored site mappings, so every site gets the configured WebSiteId.
            return BuildTrackingCode(_options.WebSiteId);
        }

        /// <summary>
        /// Generates the Piwik tracking code for the current Optimizely site.
        /// Resolves the current Optimizely application and looks up a stored Piwik site mapping.
        /// Falls back to the configured WebSiteId when no mapping is found or the site cannot be determined.
        /// </summary>
        /// <returns>A task containing the tracking code string or null if the connector is disabled or not configured.</returns>
        public async Task<string?> GetTrackingCodeForCurrentSiteAsync()
        {
            // Returns early so the application resolver and the mapping store are not touched when
            // the connector is off. BuildTrackingCode checks the flag again.
            if (!_options.Enabled)
            {
                return null;
            }

            // Starts as the configured default and is replaced only by a non-blank mapped id.
            string resolvedSiteId = _options.WebSiteId;

            try
            {
                // Resolve the current Optimizely application from the request context
                var application = _applicationResolver.GetByContext();

                if (application != null && !string.IsNullOrEmpty(application.Name))
                {
                    // Application.Name is a string that uniquely identifies the site;
                    // Convert to GUID via SHA1 hash so it matches the stable key used by SiteMappingService
                    var siteId = SiteKeyHelper.FromName(application.Name);
                    // Exceptions from the resolver or from the mapping lookup are caught below and
                    // leave resolvedSiteId at the default.
                    var piwikWebsiteId = await _siteMappingService
                        .GetPiwikWebsiteIdForSiteAsync(siteId)
                        .ConfigureAwait(false);

                    // A mapped id that is blank or whitespace is ignored, as if there were no
                    // mapping.
                    if (!string.IsNullOrWhiteSpace(piwikWebsiteId))
                    {
                        resolvedSiteId = piwikWebsiteId;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    ex,
                    "Unable to resolve Piwik website ID for the current Optimizely site. " +
                    "Falling back to configured default WebSiteId.");
            }

            // Can still return null if the default WebSiteId is blank and no mapping was found.
            return BuildTrackingCode(resolvedSiteId);
        }

        /// <summary>
        /// Builds the Piwik tracking code JavaScript snippet for the given Piwik website ID.
        /// </summary>
        /// <param name="siteId">The TalneTor Analytics Platform website ID to embed in the tracking code.</param>
        /// <returns>The tracking code string or null if the connector is disabled or not configured.</returns>
        private string? BuildTrackingCode(string siteId)
        {
            if (!_options.Enabled)
            {
                return null;
            }

            // Rejects blank values before any URL parsing, so a missing site id yields no snippet
            // rather than a script with an empty id.
            if (string.IsNullOrWhiteSpace(_options.BaseUrl) || string.IsNullOrWhiteSpace(siteId))
            {
                return null;
            }

            // Validate BaseUrl to prevent javascript: or other dangerous protocols
            var baseUrl = ValidateUrl(_options.BaseUrl.TrimEnd('/'));
            
            // Trailing slashes were trimmed before validation, and the snippet appends exactly one
            // "/". A base URL ending in "/" therefore gives "…/ppms.php", not "…//ppms.php".
            if (baseUrl == null)
            {
                _logger.LogWarning(
                    "TalneTor BaseUrl '{BaseUrl}' is not a valid HTTP/HTTPS URL. Tracking code will not be generated.",
                    _options.BaseUrl);
                return null;
            }

            // Pushes the commands onto the _ppas array before the loader script element is created
            // and inserted.
            var code = new System.Text.StringBuilder();
            code.AppendLine("  var _ppas = _ppas || [];");
            code.AppendLine("  _ppas.push(['setUserIsAnonymous', 1]);");
            code.AppendLine("  _ppas.push(['trackPageView']);");
            code.AppendLine("  _ppas.push(['enableLinkTracking']);");
            // Track impressions of visible content blocks when enabled
            if (_options.TrackContentBlocks)
            {
                // Appended only when TrackContentBlocks is set. It comes after the page-view and
                // link-tracking commands.
                code.AppendLine("  _ppas.push(['trackVisibleContentImpressions']);");
            }
            code.AppendLine("  (function() {");
            // Encode baseUrl for safe JavaScript string injection
            code.AppendLine($"    var u=\"{JavaScriptEncoder.Default.Encode(baseUrl)}/\";");
            // The tracker endpoint is the encoded base URL plus "/ppms.php".
            code.AppendLine("    _ppas.push(['setTrackerUrl', u+'ppms.php']);");
            // Encode siteId for safe JavaScript string injection
            code.AppendLine($"    _ppas.push(['setSiteId', '{JavaScriptEncoder.Default.Encode(siteId)}']);");
            // The new script element is inserted before the first existing script element on the
            // page.
            code.AppendLine("    var d=document, g=d.createElement('script'), s=d.getElementsByTagName('script')[0];");
            // With a container id the snippet loads container_<id>.js from the base URL. Without
            // one it loads ppas.js instead.
            if (!string.IsNullOrWhiteSpace(_options.ContainerId))
            {
                // Load container_<ID>.js for the configured container
                // Validate container ID to prevent XSS while preserving valid characters
                var validatedContainerId = ValidateContainerId(_options.ContainerId);
                // An invalid container id suppresses the entire snippet rather than falling back
                // to ppas.js.
                if (validatedContainerId == null)
                {
                    _logger.LogWarning(
                        "TalneTor ContainerId '{ContainerId}' contains invalid characters. Only alphanumeric, hyphens, and underscores are allowed. Tracking code will not be generated.",
                        _options.ContainerId);
                    return null;
                }
                code.AppendLine($"    g.async=true; g.src=u+'container_{JavaScriptEncoder.Default.Encode(validatedContainerId)}.js'; s.parentNode.insertBefore(g,s);");
            }
            else
            {
                // This branch also sets the script type and defer, which the container branch does
                // not.
                code.AppendLine("    g.async=true; g.type='text/javascript'; g.defer=true; g.src=u+'ppas.js'; s.parentNode.insertBefore(g,s);");
            }
            code.AppendLine("  })();");
            
            // Returns only the script body, without any surrounding script tags.
            return code.ToString();
        }

        /// <summary>
        /// Validates and sanitizes URLs to prevent javascript: and other dangerous protocols
        /// </summary>
        /// <param name="url">URL to validate</param>
        /// <returns>Sanitized URL or null if invalid</returns>
        private static string? ValidateUrl(string url)
        {
            // Returns the URL string as given, not a normalised Uri, so the snippet keeps the
            // configured spelling.
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            // Only allow http:// and https:// URLs to prevent javascript: attacks
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return null;
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return null;
            }

            return url;
        }

        /// <summary>
        /// Validates container ID to ensure only safe characters are used.
        /// Helps prevent XSS while preserving legitimate container IDs.
        /// </summary>
        /// <param name="containerId">Container ID to validate</param>
        /// <returns>Validated container ID or null if contains invalid characters</returns>
        private static string? ValidateContainerId(string containerId)
        {
            // Unreachable from BuildTrackingCode, which only calls this for non-blank ids, but it
            // keeps the method total on its own.
            if (string.IsNullOrWhiteSpace(containerId))
            {
                return null;
            }

            // Allow only alphanumeric characters, hyphens, and underscores
            // This prevents XSS while preserving valid container IDs
            if (!ContainerIdRegex.IsMatch(containerId))
            {
                return null;
            }

            // Returned unchanged, so the caller's value and the validated value are the same
            // string.
            return containerId;
        }
    }
}
