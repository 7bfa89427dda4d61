/*
 * Turns a self-closing talnetor-tracking element in a Razor view into the script built by the
 * tracking service, or into nothing. Output is suppressed when the Enabled option is false or the
 * request is internal. Internal means edit or preview mode, the protected UI root or a /util/
 * path. Unlike the header registrator, this checks only Enabled, so the tag still renders when
 * InjectTrackingScript is false.
 */
using System.Threading.Tasks;
using EPiServer.Web;
using EPiServer.Shell;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Razor.TagHelpers;
using TalneTor.Optimizely.Connector.Services;
using TalneTor.Optimizely.Connector.Configuration;
using Microsoft.Extensions.Options;
using System;

namespace TalneTor.Optimizely.Connector.TagHelpers;

/// <summary>
/// Matches only the self-closing form of the element.
/// </summary>
[HtmlTargetElement(
    "talnetor-tracking",
    TagStructure = TagStructure.WithoutEndTag)]
public class TalneTorTrackingTagHelper : TagHelper
{
    private readonly ITalneTorTrackingService _trackingService;
    private readonly TalneTorConnectorOptions _options;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IContextModeResolver _contextModeResolver;

    public TalneTorTrackingTagHelper(
        ITalneTorTrackingService trackingService,
        IOptions<TalneTorConnectorOptions> options,
        IHttpContextAccessor httpContextAccessor,
        IContextModeResolver contextModeResolver)
    {
        _trackingService = trackingService;
        _options = options.Value;
        _httpContextAccessor = httpContextAccessor;
        _contextModeResolver = contextModeResolver;
    }

    public override async Task ProcessAsync(
        TagHelperContext context,
        TagHelperOutput output)
    {
        // Check if tracking should be disabled for this request
        if (!_options.Enabled || IsInternalRequest())
        {
            output.SuppressOutput();
            return;
        }

        // Reached only for public requests, so no script is built for suppressed ones.
        var script = await _trackingService
            .BuildClientSideScriptAsync()
            .ConfigureAwait(false);

        // A blank script suppresses the element, so no empty markup is left behind.
        if (string.IsNullOrWhiteSpace(script))
        {
            output.SuppressOutput();
            return;
        }

        // Clearing the tag name drops the element's own tags, leaving only its content in the
        // page.
        output.TagName = null; // remove <talnetor-tracking>
        // Set as HTML content, so the script is written without encoding.
        output.Content.SetHtmlContent(script);
    }

    private bool IsInternalRequest()
    {
        // Use EpiServer's CurrentMode property directly
        var contextMode = _contextModeResolver.CurrentMode;
        
        // Check for edit or preview mode
        if (contextMode == ContextMode.Edit || contextMode == ContextMode.Preview)
        {
            return true;
        }

        // Get the HTTP context
        var httpContext = _httpContextAccessor.HttpContext;
        // The mode check runs before this, so edit and preview are excluded even when there is no
        // HTTP context.
        if (httpContext == null)
        {
            return false;
        }

        // Check if the request is for the protected root (admin UI)
        var path = httpContext.Request.Path.Value;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // Block tracking for protected root paths (/EPiServer/...)
        var protectedRoot = Paths.ProtectedRootPath;
        if (!string.IsNullOrEmpty(protectedRoot) && path.StartsWith(protectedRoot, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Block tracking for infrastructure requests like /util/
        if (path.StartsWith("/util/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // In all other cases, track normally
        return false;
    }
}
