/*
 * Runs in the CMS initialization sequence and holds a lazily resolved visitor group statistics
 * logger registry and a logger, but its initialize, preload and uninitialize methods have empty
 * bodies.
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

    public void Initialize(InitializationEngine context)
    {
    }

    public void Preload(string[] parameters)
    {
    }

    public void Uninitialize(InitializationEngine context)
    {
    }
}
