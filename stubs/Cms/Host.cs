/*
 * Stand-in for the CMS host: registers the host's services and, at start, sets the service
 * locator, hands the protected modules to the shell paths, runs the initializable modules,
 * requires a signed-in user under the protected root, routes each request to its content and logs
 * the visitor groups it matches.
 */
using EPiServer.Applications;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Localization;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Profile;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace EPiServer.DependencyInjection;

public static class CmsHostExtensions
{
    public static IServiceCollection AddCmsHost(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        // The loader, URL resolver, content type repository and soft link repository all resolve
        // to one in-memory store here, while the platform backs them with its database.
        services.TryAddSingleton<InMemoryContentStore>();
        services.TryAddSingleton<IContentLoader>(sp => sp.GetRequiredService<InMemoryContentStore>());
        services.TryAddSingleton<IUrlResolver>(sp => sp.GetRequiredService<InMemoryContentStore>());
        services.TryAddSingleton<IContentTypeRepository>(sp => sp.GetRequiredService<InMemoryContentStore>());
        services.TryAddSingleton<IContentSoftLinkRepository>(sp => sp.GetRequiredService<InMemoryContentStore>());
        services.TryAddSingleton<CategoryRepository>();
        services.TryAddSingleton<IContentRouteHelper, RequestContentRouteHelper>();
        services.TryAddSingleton<IContextModeResolver, QueryContextModeResolver>();
        services.TryAddSingleton<DynamicDataStoreFactory>();
        services.TryAddSingleton<IProfileRepository, InMemoryProfileRepository>();
        services.TryAddSingleton<LocalizationService>();
        services.TryAddSingleton<InMemoryApplicationRepository>();
        services.TryAddSingleton<IApplicationRepository>(sp => sp.GetRequiredService<InMemoryApplicationRepository>());
        services.TryAddSingleton<IApplicationResolver>(sp => sp.GetRequiredService<InMemoryApplicationRepository>());
        services.TryAddSingleton<InMemoryVisitorGroups>();
        services.TryAddSingleton<IVisitorGroupRepository>(sp => sp.GetRequiredService<InMemoryVisitorGroups>());
        services.TryAddSingleton<IVisitorGroupsStatisticsLoggerRegistry>(sp => sp.GetRequiredService<InMemoryVisitorGroups>());
        return services;
    }

    /// <summary>Call after authentication and before the endpoints.</summary>
    public static IApplicationBuilder UseCmsHost(this IApplicationBuilder app)
    {
        ServiceLocator.SetServiceProvider(app.ApplicationServices);
        Paths.Modules = app.ApplicationServices.GetRequiredService<IOptions<ProtectedModuleOptions>>().Value.Items;

        var engine = new InitializationEngine();
        engine.Initialize();
        app.ApplicationServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.Register(engine.Uninitialize);

        var contents = app.ApplicationServices.GetRequiredService<IUrlResolver>();
        var visitorGroups = app.ApplicationServices.GetRequiredService<InMemoryVisitorGroups>();
        return app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments(Paths.ProtectedRootPath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                if (context.User.Identity?.IsAuthenticated != true)
                {
                    await context.ChallengeAsync();
                    return;
                }
            }
            else
            {
                context.Items[RequestContentRouteHelper.ItemKey] = contents.Route(new UrlBuilder(context.Request.Path), ContextMode.Default);
            }

            visitorGroups.LogMatches(context);
            await next(context);
        });
    }
}
