using Xunit;
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using TalneTor.Analytics.Server;

namespace TalneTor.Tests;

/// <summary>Runs the example site against the stand-in analytics server, both in memory.</summary>
public class JobTests : IDisposable
{
    private const string SiteId = "7f1c2a4e-0000-4000-8000-000000000001";
    private readonly WebApplicationFactory<HitStore> _server = new();

    private HttpClient Site(params (string Key, string Value)[] settings) =>
        new WebApplicationFactory<PageController>().WithWebHostBuilder(b =>
        {
            foreach (var (key, value) in settings) b.UseSetting(key, value);
            b.ConfigureTestServices(s => s.AddHttpClient("TalneTor").ConfigurePrimaryHttpMessageHandler(() => _server.Server.CreateHandler()));
        }).CreateClient();

    private async Task Hit(string query)
    {
        var cdt = DateTimeOffset.UtcNow.AddMinutes(-10).ToUnixTimeSeconds();
        var response = await _server.CreateClient().GetAsync($"/ppms.php?idsite={SiteId}&_id=v1&cdt={cdt}&url=http://localhost:5080/about/%3Futm_source%3Dnewsletter&action_name=About&{query}");
        response.EnsureSuccessStatusCode();
    }

    private static async Task<string> Admin(HttpClient site, string path)
    {
        await site.GetAsync("/login");
        return await site.GetStringAsync("/EPiServer/TalneTor/" + path);
    }

    [Fact]
    public async Task PublicPageCarriesTrackingScriptContentDimensionAndAudience()
    {
        var html = await Site().GetStringAsync("/about/?utm_source=newsletter");

        Assert.Contains("g.src=u+'container_example.js'", html);
        Assert.Contains("_ppas.push(['setSiteId', '" + SiteId + "']);", html);
        Assert.Contains("_ppas.push(['setCustomDimensionValue', 2, 'StandardPage']);", html);
        Assert.Contains("_ppas.push(['trackEvent', 'Visitor Groups', 'Newsletter readers']);", html);
        Assert.Contains("_ppas.push(['setCustomDimensionValue', 1, 'Newsletter readers']);", html);
    }

    [Fact]
    public async Task EditModeAndInvalidContainerGetNoScript()
    {
        Assert.DoesNotContain("_ppas", await Site().GetStringAsync("/about/?epieditmode=true"));
        Assert.DoesNotContain("container_", await Site(("TalneTor:ContainerId", "bad'id")).GetStringAsync("/about/"));
    }

    [Fact]
    public async Task AdminPagesNeedSignIn()
    {
        var site = new WebApplicationFactory<PageController>().CreateClient(new() { AllowAutoRedirect = false });
        var response = await site.GetAsync("/EPiServer/TalneTor/Dashboard");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/missing/")).StatusCode);
    }

    [Fact]
    public async Task RecordedHitsShowInDashboardSessionsAndAnalyticsPages()
    {
        await Hit("");
        await Hit("e_c=Visitor%20Groups&e_a=Newsletter%20readers&dimension1=Newsletter%20readers");
        var site = Site();

        var dashboard = await Admin(site, "Dashboard");
        Assert.Matches(@"Total visitors</h3>\s*<p class=""value"">1</p>", dashboard);
        Assert.Contains("newsletter", await Admin(site, "Dashboard/Sessions"));
        Assert.Contains("http://localhost:5080/about/", await Admin(site, "Analytics/Behavior"));
        Assert.Contains("newsletter", await Admin(site, "Analytics/Acquisition"));
    }

    [Fact]
    public async Task DashboardSaysNotConfiguredWithoutBaseUrl()
    {
        var dashboard = await Admin(Site(("TalneTor:BaseUrl", "")), "Dashboard");
        Assert.Contains("TalneTor is not configured", dashboard);
    }

    public void Dispose() => _server.Dispose();
}
