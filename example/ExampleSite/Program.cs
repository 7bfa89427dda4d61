/*
 * Example site that plays the CMS host's part for the TalneTor add-on: the CMS stand-in, the
 * add-on's registration, a few content pages, one visitor group, a signed-in admin user (GET
 * /login), the add-on's admin routes and the public pages with the tracking script.
 */
using System.Security.Claims;
using EPiServer;
using EPiServer.Applications;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DependencyInjection;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using TalneTor.Optimizely.Connector;

// Services are registered on the builder; the seeding below runs after Build and before Run, so
// the stores it fills come from the built container and hold the content, category and site
// definition before the first request arrives. Each Add result is kept because later pages take
// its ContentLink as their ParentLink, which builds the tree Home → About, News → Launch, plus
// logo.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(o => o.LoginPath = "/login");
builder.Services.AddCmsHost();
builder.Services.AddTalneTor(builder.Configuration);
var app = builder.Build();

var contents = app.Services.GetRequiredService<InMemoryContentStore>();
contents.AddContentType(new ContentType { ID = 1, Name = "StandardPage" });
app.Services.GetRequiredService<CategoryRepository>().Save(new Category { ID = 1, Name = "Company" });
var start = contents.Add(new PageData { Name = "Home", ContentTypeID = 1, CreatedBy = "admin", MainBody = "Welcome to the example site." });
// ContentTypeID 1 refers to the StandardPage type added above, and Category = { 1 } adds the id of
// the Company category saved above to the page's existing category list.
var about = contents.Add(new PageData { Name = "About", URLSegment = "about", ParentLink = start.ContentLink, ContentTypeID = 1, CreatedBy = "admin", StartPublish = DateTime.Today, Category = { 1 }, MainBody = "About us." });
var news = contents.Add(new PageData { Name = "News", URLSegment = "news", ParentLink = start.ContentLink, ContentTypeID = 1, CreatedBy = "admin", MainBody = "Latest news." });
contents.Add(new PageData { Name = "Launch", URLSegment = "launch", ParentLink = news.ContentLink, ContentTypeID = 1, CreatedBy = "admin", MainBody = "We launched." });
var logo = contents.Add(new MediaData { Name = "logo.png", URLSegment = "logo.png", ParentLink = start.ContentLink });
// Records that About references the logo media item.
contents.AddSoftLink(about.ContentLink, logo.ContentLink);
var siteUrl = new Uri(app.Configuration["SiteUrl"] ?? "http://localhost:5080/");
SiteDefinition.Current = new SiteDefinition { StartPage = start.ContentLink, SiteUrl = siteUrl };
app.Services.GetRequiredService<InMemoryApplicationRepository>().Applications.Add(
    new Website { Name = "example", DisplayName = "Example Site", Hosts = { new ApplicationHost { Url = siteUrl } } });
app.Services.GetRequiredService<InMemoryVisitorGroups>().Groups.Add(
    new VisitorGroup { Name = "Newsletter readers", Criterion = context => context.Request.Query["utm_source"] == "newsletter" });

// Authentication comes first, so HttpContext.User is already set when the CMS host middleware and
// authorization run.
app.UseAuthentication();
app.UseCmsHost();
app.UseAuthorization();

app.MapGet("/login", async (HttpContext context, string? returnUrl) =>
{
    var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "Administrators")],
        CookieAuthenticationDefaults.AuthenticationScheme);
    await context.SignInAsync(new ClaimsPrincipal(identity));
    // A missing returnUrl redirects to "/". A returnUrl that is not local makes the result throw
    // when it runs, instead of redirecting.
    return Results.LocalRedirect(returnUrl ?? "/");
});
// For example, /EPiServer/TalneTor/Analytics/Goals reaches AnalyticsController.Goals, and a URL
// without an action goes to Index.
app.MapControllerRoute("talnetor", "EPiServer/TalneTor/{controller}/{action=Index}/{id?}");
// Any other path falls to this catch-all route, where PageController.Index renders the routed
// content.
app.MapControllerRoute("pages", "{**path}", new { controller = "Page", action = "Index" });
app.Run();

public partial class Program;
