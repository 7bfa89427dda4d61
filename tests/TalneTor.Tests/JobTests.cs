/*
 * Integration tests that run the example site and the analytics server app in memory, each through
 * its own WebApplicationFactory. The Site helpers point the site's named "TalneTor" HttpClient at
 * the server's in-process handler, so the site's analytics calls reach the server without a
 * network. Hit records page views by calling /ppms.php on the server directly, as the page script
 * would, and the tests then read the site's admin pages under /EPiServer/TalneTor/ to see those
 * views reported. Admin pages need the client to be signed in first (SignedIn), and every write
 * goes through Send, which first picks up an antiforgery token. xUnit makes a new JobTests for
 * each test, so each test gets its own server factory, which Dispose releases.
 */
using Xunit;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using TalneTor.Analytics.Server;
using TalneTor.Optimizely.Connector.Services;

namespace TalneTor.Tests;

/// <summary>Runs the example site against the stand-in analytics server, both in memory.</summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// The tests expect this id in the rendered snippet and send it as idsite with each hit, so the
    /// hits are filed under the site the pages report on.
    /// </summary>
    private const string SiteId = "7f1c2a4e-0000-4000-8000-000000000001";
    /// <summary>
    /// Shared by every helper in one test. Its in-memory handler is what the site's "TalneTor"
    /// client is pointed at.
    /// </summary>
    private readonly WebApplicationFactory<HitStore> _server = new();

    /// <summary>
    /// Each pair is applied with UseSetting and overrides site configuration, such as
    /// ("TalneTor:BaseUrl", ""). The primary handler of the "TalneTor" client is then replaced with
    /// the server's test handler, so the site's analytics requests go straight to the in-memory
    /// server.
    /// </summary>
    private HttpClient Site(params (string Key, string Value)[] settings) => Site(b =>
    {
        foreach (var (key, value) in settings) b.UseSetting(key, value);
        b.ConfigureTestServices(s => s.AddHttpClient("TalneTor").ConfigurePrimaryHttpMessageHandler(() => _server.Server.CreateHandler()));
    });

    /// <summary>
    /// Builds a new site factory on every call, so settings and services given to one client never
    /// reach another. Used on its own, it leaves the "TalneTor" client untouched, and analytics
    /// calls go to whatever BaseUrl the site has.
    /// </summary>
    private static HttpClient Site(Action<IWebHostBuilder> configure) =>
        new WebApplicationFactory<PageController>().WithWebHostBuilder(configure).CreateClient();

    /// <summary>
    /// The default page is url-encoded, so "?utm_source=newsletter" travels inside the url
    /// parameter rather than as a separate parameter of /ppms.php. Each distinct visitor id counts
    /// as a separate visitor, which is why the widget test passes v2 and v3.
    /// </summary>
    private async Task Hit(string query, string page = "about/%3Futm_source%3Dnewsletter", string visitor = "v1")
    {
        // Stamps the hit ten minutes in the past as Unix seconds. For example, a current time of
        // 1,700,000,600 gives cdt=1,700,000,000.
        var cdt = DateTimeOffset.UtcNow.AddMinutes(-10).ToUnixTimeSeconds();
        var response = await _server.CreateClient().GetAsync($"/ppms.php?idsite={SiteId}&_id={visitor}&cdt={cdt}&url=http://localhost:5080/{page}&action_name=About&{query}");
        // A rejected hit fails the test here rather than at a later, less clear assertion.
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// The /login response itself is ignored. The factory's client keeps the cookies it receives,
    /// so later requests on the same client are signed in.
    /// </summary>
    private async Task<HttpClient> SignedIn(params (string Key, string Value)[] settings)
    {
        var site = Site(settings);
        await site.GetAsync("/login");
        return site;
    }

    /// <summary>
    /// GetStringAsync throws on a non-success status, so an admin page that errors or redirects to
    /// a failing page fails the test.
    /// </summary>
    private static Task<string> Admin(HttpClient site, string path) => site.GetStringAsync("/EPiServer/TalneTor/" + path);

    /// <summary>
    /// The write endpoints check an antiforgery token, so the Settings page is loaded first and the
    /// value of its hidden __RequestVerificationToken input is sent back in the
    /// RequestVerificationToken header. A null body sends no content, as the DELETE in the mapping
    /// test needs.
    /// </summary>
    private static async Task<HttpResponseMessage> Send(HttpClient site, HttpMethod method, string path, object? body = null)
    {
        var page = await Admin(site, "Dashboard/Settings");
        var request = new HttpRequestMessage(method, "/EPiServer/TalneTor/" + path) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Add("RequestVerificationToken", Regex.Match(page, @"__RequestVerificationToken"" type=""hidden"" value=""([^""]+)""").Groups[1].Value);
        return await site.SendAsync(request);
    }

    [Fact]
    public async Task PublicPageCarriesTrackingScriptContentDimensionAndAudience()
    {
        // The newsletter query string makes the page match the "Newsletter readers" group. The
        // group is then reported both as an event and as dimension 1, next to the page type in
        // dimension 2.
        var html = await Site().GetStringAsync("/about/?utm_source=newsletter");

        Assert.Contains("g.src=u+'container_example.js'", html);
        Assert.Contains("_ppas.push(['setSiteId', '" + SiteId + "']);", html);
        Assert.Contains("_ppas.push(['setCustomDimensionValue', 2, 'StandardPage']);", html);
        Assert.Contains("_ppas.push(['trackEvent', 'Visitor Groups', 'Newsletter readers']);", html);
        Assert.Contains("_ppas.push(['setCustomDimensionValue', 1, 'Newsletter readers']);", html);
    }

    [Fact]
    public async Task SnippetFollowsEditModeAndContainerId()
    {
        // Edit mode suppresses the whole snippet. A container id containing a quote is dropped, so
        // no container script is named. An empty container id falls back to the plain ppas.js
        // loader.
        Assert.DoesNotContain("_ppas", await Site().GetStringAsync("/about/?epieditmode=true"));
        Assert.DoesNotContain("container_", await Site(("TalneTor:ContainerId", "bad'id")).GetStringAsync("/about/"));
        Assert.Contains("g.src=u+'ppas.js'", await Site(("TalneTor:ContainerId", "")).GetStringAsync("/about/"));
    }

    /// <summary>Plays the site code that runs on each request before the page renders.</summary>
    private sealed class SiteCode(Action<HttpContext> code) : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                code(context);
                return nextMiddleware();
            });
            // Calling next after adding the middleware keeps the site's own pipeline intact behind
            // it.
            next(app);
        };
    }

    /// <summary>
    /// Adds no settings and does not redirect the analytics client; only the page output matters to
    /// the tests that use it.
    /// </summary>
    private static HttpClient SiteRunning(Action<HttpContext> code) =>
        Site(b => b.ConfigureServices(s => s.AddTransient<IStartupFilter>(_ => new SiteCode(code))));

    [Fact]
    public async Task TrackingCallsReachThePageScriptInOrder()
    {
        var html = await SiteRunning(context =>
        {
            var tracking = context.RequestServices.GetRequiredService<ITalneTorTrackingService>();
            tracking.TrackEvent("Video", "Play", "Intro", 3);
            tracking.TrackEvent("Video", "Pause");
            tracking.TrackEvent("Video", "Seek", value: 9);
            tracking.TrackGoal(7, 25);
            tracking.TrackGoal("signup");
            tracking.TrackGoal(" ");
            tracking.SetCustomDimension(3, "Fixed");
            tracking.SetCustomDimension(4, () => "Factory");
            tracking.SetCustomDimension(5, (_, content) => content?.Name);
            tracking.SetCustomVariable(1, "Plan", "Pro", "visit");
            tracking.AddAudience("Members");
        }).GetStringAsync("/about/");

        // The expected order shows how the snippet is built. Dimensions set in code come first, in
        // call order, then the page-type dimension 2, custom variables, events and goals in call
        // order, and finally the audience as an event and dimension 1, just before the script
        // ends. Leaving out the name or value shortens the event. A value without a name puts
        // undefined in the name's place. The whitespace goal " " emits nothing. The content
        // factory yields the page name "About".
        Assert.Contains(string.Join("\n",
            "_ppas.push(['setCustomDimensionValue', 3, 'Fixed']);",
            "_ppas.push(['setCustomDimensionValue', 4, 'Factory']);",
            "_ppas.push(['setCustomDimensionValue', 5, 'About']);",
            "_ppas.push(['setCustomDimensionValue', 2, 'StandardPage']);",
            "_ppas.push(['setCustomVariable', 1, 'Plan', 'Pro', 'visit']);",
            "_ppas.push(['trackEvent', 'Video', 'Play', 'Intro', 3]);",
            "_ppas.push(['trackEvent', 'Video', 'Pause']);",
            "_ppas.push(['trackEvent', 'Video', 'Seek', undefined, 9]);",
            "_ppas.push(['trackGoal', 7, 25]);",
            "_ppas.push(['trackGoal', 'signup']);",
            "_ppas.push(['trackEvent', 'Visitor Groups', 'Members']);",
            "_ppas.push(['setCustomDimensionValue', 1, 'Members']);",
            "</script>"), html);
    }

    [Fact]
    public async Task ContentDimensionOptionsDescribeThePageAndSignedInUser()
    {
        // Gives each content dimension its own id from 3 to 7. Each id then shows up in the
        // snippet with the page's language, publish date, author, section and category, and the
        // signed-in user is also sent as the user id.
        var site = await SignedIn(("TalneTor:ContentLanguageDimensionId", "3"), ("TalneTor:ContentPublishDateDimensionId", "4"),
            ("TalneTor:ContentAuthorDimensionId", "5"), ("TalneTor:ContentSectionDimensionId", "6"),
            ("TalneTor:ContentCategoryDimensionId", "7"), ("TalneTor:TrackLoggedInUserAsUserId", "true"));
        var html = await site.GetStringAsync("/about/");

        Assert.Contains("_ppas.push(['setCustomDimensionValue', 3, 'en']);", html);
        // Expects the example page's publish date to be today, formatted as yyyy-MM-dd.
        Assert.Contains($"_ppas.push(['setCustomDimensionValue', 4, '{DateTime.Today:yyyy-MM-dd}']);", html);
        Assert.Contains("_ppas.push(['setCustomDimensionValue', 5, 'admin']);", html);
        Assert.Contains("_ppas.push(['setCustomDimensionValue', 6, 'About']);", html);
        Assert.Contains("_ppas.push(['setCustomDimensionValue', 7, 'Company']);", html);
        Assert.Contains("_ppas.push(['setUserId', 'admin']);", html);
    }

    [Fact]
    public async Task AdminPagesNeedSignIn()
    {
        // Redirects are not followed here, so the sign-in challenge shows up as a 302 rather than
        // as the login page.
        var site = new WebApplicationFactory<PageController>().CreateClient(new() { AllowAutoRedirect = false });
        var response = await site.GetAsync("/EPiServer/TalneTor/Dashboard");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await site.GetAsync("/missing/")).StatusCode);

        // A user named "editor" is set before the host middleware runs, so the requests count as
        // signed in. The add-on still refuses this user: the client follows the redirect, and the
        // final request path is the access-denied page.
        var editor = SiteRunning(context => context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "editor")], "Test")));
        foreach (var path in new[] { "Dashboard/Sessions", "ContentAnalyticsWidget?id=2" })
        {
            var denied = await editor.GetAsync("/EPiServer/TalneTor/" + path);
            Assert.Equal("/Account/AccessDenied", denied.RequestMessage!.RequestUri!.AbsolutePath);
        }
    }

    [Fact]
    public async Task RecordedHitsShowInDashboardSessionsAndAnalyticsPages()
    {
        // Both hits come from visitor v1, so the dashboard counts one visitor. The second hit adds
        // the visitor-group event and dimension 1 to the same visit.
        await Hit("");
        await Hit("e_c=Visitor%20Groups&e_a=Newsletter%20readers&dimension1=Newsletter%20readers");
        var site = await SignedIn();

        var dashboard = await Admin(site, "Dashboard");
        Assert.Matches(@"Total visitors</h3>\s*<p class=""value"">1</p>", dashboard);
        Assert.Contains("newsletter", await Admin(site, "Dashboard/Sessions"));
        Assert.Contains("http://localhost:5080/about/", await Admin(site, "Analytics/Behavior"));
        Assert.Contains("newsletter", await Admin(site, "Analytics/Acquisition"));
    }

    [Fact]
    public async Task GoalsPageShowsRecordedGoalUnderItsName()
    {
        // The goal is recorded by its id "signup", and the goals page shows it under the name
        // "Newsletter signup" with a count of 1.
        await Hit("idgoal=signup");
        Assert.Matches(@"<td>Newsletter signup</td>\s*<td>1</td>", await Admin(await SignedIn(), "Analytics/Goals"));
    }

    [Fact]
    public async Task UnreachableServerGivesUnableToLoadMessages()
    {
        // Uses the plain Site overload, so the "TalneTor" client is not redirected and really
        // dials port 9 on localhost. Signing in is done by hand because SignedIn would install the
        // in-memory handler.
        var site = Site(b => b.UseSetting("TalneTor:BaseUrl", "http://localhost:9/"));
        await site.GetAsync("/login");
        Assert.Contains("Unable to load analytics data at this time.", await Admin(site, "Dashboard"));
        Assert.Contains("Unable to load visitors data at this time.", await Admin(site, "Analytics/Visitors"));
    }

    [Fact]
    public async Task DashboardSaysNotConfiguredWithoutBaseUrl()
    {
        // With an empty BaseUrl the dashboard reports the missing setup instead of trying a
        // request.
        var dashboard = await Admin(await SignedIn(("TalneTor:BaseUrl", "")), "Dashboard");
        Assert.Contains("TalneTor is not configured", dashboard);
    }

    [Fact]
    public async Task SettingsSaveListAndDeleteSiteMapping()
    {
        var site = await SignedIn();
        Assert.Contains("Campaign Site", await Admin(site, "Dashboard/GetPiwikApps"));
        // Takes the id of the first site in the mapping list, so the later calls act on a site the
        // add-on already knows.
        var siteId = JsonDocument.Parse(await Admin(site, "Dashboard/GetSitesWithMappings")).RootElement[0].GetProperty("siteId").GetString();

        // A mapping without piwikWebsiteId is refused with 400. The same body with "campaign"
        // added is accepted, then listed, and the DELETE with only a query string removes it
        // again.
        var missingApp = await Send(site, HttpMethod.Post, "Dashboard/SaveMapping", new { siteId, siteName = "Example Site" });
        Assert.Equal(HttpStatusCode.BadRequest, missingApp.StatusCode);
        (await Send(site, HttpMethod.Post, "Dashboard/SaveMapping", new { siteId, siteName = "Example Site", piwikWebsiteId = "campaign" })).EnsureSuccessStatusCode();
        Assert.Contains("\"piwikWebsiteId\":\"campaign\"", await Admin(site, "Dashboard/GetSitesWithMappings"));
        (await Send(site, HttpMethod.Delete, "Dashboard/DeleteMapping?siteId=" + siteId)).EnsureSuccessStatusCode();
        Assert.DoesNotContain("campaign", await Admin(site, "Dashboard/GetSitesWithMappings"));
    }

    [Fact]
    public async Task UserDateSpanIsKeptAndOnlySupportedSpansAreAccepted()
    {
        var site = await SignedIn();
        // A span of 5 days is refused with 400. A span of 7 is accepted and saved for the
        // signed-in user, so the Visitors page then shows 7 as the selected option.
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(site, HttpMethod.Post, "Dashboard/UpdateDateSpan", new { dateSpanDays = 5 })).StatusCode);
        (await Send(site, HttpMethod.Post, "Dashboard/UpdateDateSpan", new { dateSpanDays = 7 })).EnsureSuccessStatusCode();
        Assert.Matches(@"value=""7"" selected", await Admin(site, "Analytics/Visitors"));
    }

    [Fact]
    public async Task LiveMapShowsPageTreeAndActiveUsers()
    {
        await Hit("");
        var site = await SignedIn();
        // Content 1 is the Home root, and About is among its children. The about page posted with
        // contentId 2 reports the single hit from above as one active user, even though that hit
        // is ten minutes old.
        Assert.Contains("\"title\":\"Home\"", await Admin(site, "LiveMap/GetPages"));
        Assert.Contains("\"title\":\"About\"", await Admin(site, "LiveMap/GetPageChildren?contentId=1"));
        var users = await Send(site, HttpMethod.Post, "LiveMap/GetActiveUsers", new[] { new { contentId = 2, url = "/about/" } });
        Assert.Contains("\"totalActiveUsers\":1", await users.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SimulatedLiveMapCountsEachPostedPage()
    {
        var site = await SignedIn(("TalneTor:UseSimulatedLiveMapData", "true"));
        // With simulated data and no hits at all, every posted page still gets an entry keyed
        // page_ plus its content id, in posting order.
        var users = await Send(site, HttpMethod.Post, "LiveMap/GetActiveUsers", new[] { new { contentId = 2, url = "/about/" }, new { contentId = 3, url = "/news/" } });
        var pages = JsonDocument.Parse(await users.Content.ReadAsStringAsync()).RootElement.GetProperty("pageUsers");
        Assert.Equal(["page_2", "page_3"], pages.EnumerateObject().Select(p => p.Name));
    }

    [Fact]
    public async Task WidgetShowsContentAnalyticsAndItsPageGoalReachesThePage()
    {
        // One visitor on the about page with the group event, and two more on /news/ and its child
        // /news/launch/, with no campaign source.
        await Hit("e_c=Visitor%20Groups&e_a=Newsletter%20readers");
        await Hit("", "news/", "v2");
        await Hit("", "news/launch/", "v3");
        var site = await SignedIn();
        Assert.Contains("<td>1</td>", await Admin(site, "ContentAnalyticsWidget?id=2"));
        var news = await Admin(site, "ContentAnalyticsWidget?id=3");
        // The news widget counts both news hits, giving 2 and 2, and shows no newsletter source,
        // because only the about hit carried one.
        Assert.Contains("<tr> <td>2</td>  <td>2</td>", news);
        Assert.DoesNotContain("<td>newsletter</td>", news);
        // With the audience dimension cleared, audiences are read from the visitor-group events
        // instead, so Newsletter readers still shows with 1 and 1.
        var byEvents = await Admin(await SignedIn(("TalneTor:AudienceDimensionId", "")), "ContentAnalyticsWidget?id=2");
        Assert.Matches(@"<tr> <td>Newsletter readers</td>\s*<td>1</td>\s*<td>1</td>", byEvents);
        Assert.Contains("Newsletter signup", await Admin(site, "ContentAnalyticsWidget/GetGoals"));
        (await Send(site, HttpMethod.Post, "ContentAnalyticsWidget/SavePageGoal", new { contentId = 2, goalId = "signup", goalName = "Newsletter signup" })).EnsureSuccessStatusCode();
        Assert.Contains("_ppas.push(['trackGoal', 'signup']);", await site.GetStringAsync("/about/"));
    }

    /// <summary>
    /// Releases the server factory created for this test.
    /// </summary>
    public void Dispose() => _server.Dispose();
}
