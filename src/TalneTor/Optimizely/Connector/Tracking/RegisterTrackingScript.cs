/*
 * Adds the site's tracking script inline to the page header through the CMS client-resource
 * pipeline. When resources are registered, it requires a tracking code service and both Enabled
 * and InjectTrackingScript options. It then skips edit and preview mode, the protected UI root and
 * /util/ paths. Only then does it fetch the code and register it, if the code is not blank.
 */
using System;
using EPiServer.Web;
using EPiServer.Shell;
using Microsoft.AspNetCore.Http;
using TalneTor.Optimizely.Connector.Services;
using TalneTor.Optimizely.Connector.Configuration;
using EPiServer.Framework.Web.Resources;
using Microsoft.Extensions.Options;

namespace TalneTor.Optimizely.Connector.Tracking;

[ClientResourceRegistrator]
public class RegisterTrackingScript : IClientResourceRegistrator
{
    private readonly TalneTorConnectorOptions _options;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ITrackingCodeService _trackingCodeService;
    private readonly IContextModeResolver _contextModeResolver;

    public RegisterTrackingScript(
        IOptions<TalneTorConnectorOptions> options,
        IHttpContextAccessor httpContextAccessor,
        IContextModeResolver contextModeResolver,
        ITrackingCodeService? trackingCodeService = null)
    {
        _httpContextAccessor = httpContextAccessor;
        _options = options.Value;
        _trackingCodeService = trackingCodeService!;
        _contextModeResolver = contextModeResolver;
    }

    public void RegisterResources(IRequiredClientResourceList requiredResources)
    {
        if (_trackingCodeService == null || !_options.Enabled || !_options.InjectTrackingScript)
        {
            return;
        }

        if (IsInternalRequest())
        {
            return;
        }

        // The registration method is synchronous, so the async lookup is blocked on here.
        var trackingCode = _trackingCodeService.GetTrackingCodeForCurrentSiteAsync().GetAwaiter().GetResult();

        if (!string.IsNullOrWhiteSpace(trackingCode))
        {
            requiredResources.RequireScriptInline(trackingCode).AtHeader();
        }
    }

    private bool IsInternalRequest()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        // With no HTTP context the request counts as public, and even the mode check is skipped.
        if (httpContext == null)
        {
            return false;
        }

        var mode = _contextModeResolver.CurrentMode;
        if (mode == ContextMode.Edit || mode == ContextMode.Preview)
        {
            return true;
        }

        var path = httpContext.Request.Path.Value;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        var protectedRoot = Paths.ProtectedRootPath;
        if (!string.IsNullOrEmpty(protectedRoot) && path.StartsWith(protectedRoot, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Only the prefix with a trailing slash matches, so "/util" alone is not excluded.
        if (path.StartsWith("/util/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }
}
