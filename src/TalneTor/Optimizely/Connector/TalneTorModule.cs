/*
 * Holds constant names shared across the connector: the module name and the authorization policy
 * name used by the admin endpoints, and the registration that the host calls to start the add-on.
 */
using EPiServer;
using EPiServer.Cms.Shell;
using EPiServer.Data.Dynamic;
using EPiServer.DependencyInjection;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;
using EPiServer.Shell;
using EPiServer.Shell.Modules;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using TalneTor.Core;
using TalneTor.Optimizely.Connector.Configuration;
using TalneTor.Optimizely.Connector.Services;
using TalneTor.Optimizely.Connector.Tracking;

namespace TalneTor.Optimizely.Connector;

/// <summary>
/// Module constants for TalneTor integration.
/// </summary>
public static class TalneTorModule
{
    public const string Name = "TalneTor";

    /// <summary>
    /// Registers the add-on: options from the "TalneTor" section, the analytics client, the
    /// connector's services, the admin policy, the protected module and the location of its views.
    /// </summary>
    public static IServiceCollection AddTalneTor(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<TalneTorConnectorOptions>(configuration.GetSection(Name));
        services.AddHttpContextAccessor();
        services.AddTalneTorClient(sp => sp.GetRequiredService<IOptions<TalneTorConnectorOptions>>().Value);
        services.AddScoped<ITrackingCodeService, TrackingCodeService>();
        services.AddScoped<ITalneTorTrackingService, TalneTorTrackingService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IContentAnalyticsService, ContentAnalyticsService>();
        services.AddScoped<IAnalyticsPageService, AnalyticsPageService>();
        services.AddScoped<ILiveMapService, LiveMapService>();
        services.AddScoped<ISiteMappingService, SiteMappingService>();
        services.AddScoped<IPageGoalTrackingService, PageGoalTrackingService>();
        services.AddScoped<IUserSettingsService, UserSettingsService>();
        services.AddAuthorization(o => o.AddPolicy(TalneTorPolicies.Admin, p => p.RequireRole("Administrators")));
        services.Configure<ProtectedModuleOptions>(o => o.Items.Add(new ModuleDetails { Name = Name, Assemblies = { typeof(TalneTorModule).Assembly.GetName().Name! } }));
        services.Configure<RazorViewEngineOptions>(o =>
        {
            o.ViewLocationFormats.Add("/TalneTor.Views/Views/{1}/{0}.cshtml");
            o.ViewLocationFormats.Add("/TalneTor.Views/Views/Shared/{0}.cshtml");
        });
        return services;
    }
}

/// <summary>
/// Authorization policy names for TalneTor.
/// </summary>
public static class TalneTorPolicies
{
    /// <summary>
    /// Authorize attributes look up this exact string, so it must match the name the policy is
    /// registered under.
    /// </summary>
    public const string Admin = "talnetor:admin";
}

/// <summary>
/// Date spans offered by the period selectors.
/// </summary>
public static class Constants
{
    public static readonly int[] SupportedDateSpanDays = { 7, 14, 30, 60, 90 };

    public static string GetRelativeDateFormat(int days) => $"last_{days}_days";
}
