/*
 * Runs in the CMS initialization sequence: registers an AudienceTracker with the lazily resolved
 * visitor group statistics logger registry, so matched visitor groups reach the tracking script,
 * and takes it off again when the site stops.
 */
using EPiServer.Framework;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Shell;
using EPiServer.Logging;
using EPiServer.Framework.Initialization;
using EPiServer.Personalization.VisitorGroups;

namespace TalneTor.Optimizely.Connector.Tracking;

/// <summary>
/// The dependencies make this module start only after both the framework and the shell modules.
/// </summary>
[InitializableModule]
[ModuleDependency(typeof(InitializationModule), typeof(ShellInitialization))]
public class AudienceTrackingInitialization : IInitializableModule
{
    private readonly Injected<IVisitorGroupsStatisticsLoggerRegistry> _visitorGroupsStatisticsLoggerRegistry;

    private static readonly ILogger _logger = LogManager.GetLogger(typeof(AudienceTrackingInitialization));

    private readonly AudienceTracker _audienceTracker = new();

    public void Initialize(InitializationEngine context)
    {
        _visitorGroupsStatisticsLoggerRegistry.Service.Register(_audienceTracker);
        _logger.Information("TalneTor audience tracking registered");
    }

    public void Preload(string[] parameters)
    {
    }

    public void Uninitialize(InitializationEngine context)
    {
        _visitorGroupsStatisticsLoggerRegistry.Service.Unregister(_audienceTracker);
    }
}
