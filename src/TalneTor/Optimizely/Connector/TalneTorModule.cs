/*
 * Holds constant names shared across the connector: the module name and the authorization policy
 * name used by the admin endpoints.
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
using Microsoft.Extensions.DependencyInjection;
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
