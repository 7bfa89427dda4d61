/*
 * Stand-in for the analytics server: serves the tracker (container_{id}.js and ppas.js), records
 * its hits (ppms.php) and answers the API that the client library calls (token, apps, goals, analytics
 * queries, sessions, events, real-time events), computing every answer from the recorded hits.
 * Clients, apps and goals are read from appsettings.json.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using TalneTor.Analytics.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<HitStore>();
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin()));
var app = builder.Build();
app.UseCors();

var tokens = new ConcurrentDictionary<string, bool>();
var config = app.Configuration;
var gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");

app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value ?? "";
    var token = context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
    if (path.StartsWith("/api/") && path != "/api/token" && !tokens.ContainsKey(token))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }

    await next(context);
});

app.MapPost("/api/token", (JsonElement body) =>
{
    var client = config.GetSection("Clients").GetChildren().FirstOrDefault(c =>
        c["Id"] == body.GetProperty("client_id").GetString() && c["Secret"] == body.GetProperty("client_secret").GetString());
    if (client == null) return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    return Results.Ok(new { access_token = token, token_type = "Bearer" });
});

app.MapGet("/api/apps", (int? page_size, string? sort) =>
{
    var apps = config.GetSection("Apps").GetChildren().Select(a => new { id = a["Id"], attributes = new { name = a["Name"] } });
    if (sort?.TrimStart('-') == "name") apps = sort.StartsWith('-') ? apps.OrderByDescending(a => a.attributes.name) : apps.OrderBy(a => a.attributes.name);
    return new { data = apps.Take(page_size ?? 100) };
});

app.MapGet("/api/goals", (string website_id) =>
{
    var goals = config.GetSection("Goals").GetChildren().Where(g => g["WebsiteId"] == website_id).ToList();
    return goals.Count == 0 ? Results.NotFound() : Results.Ok(goals.Select(g => new { id = g["Id"], name = g["Name"] }));
});

app.MapPost("/api/analytics/query", (JsonElement body, HitStore store) => store.Query(body));
app.MapPost("/api/sessions", (JsonElement body, HitStore store) => new { sessions = store.Raw(body, sessions: true) });
app.MapPost("/api/events", (JsonElement body, HitStore store) => new { events = store.Raw(body, sessions: false) });
app.MapPost("/api/realtime-events", (JsonElement body, HitStore store) => new { events = store.Raw(body, sessions: false) });

app.MapGet("/{file:regex(^(container_[\\w-]+|ppas)\\.js$)}", () =>
    Results.File(Path.Combine(AppContext.BaseDirectory, "tracker.js"), "application/javascript"));

app.MapGet("/ppms.php", (HttpRequest request, HitStore store) =>
{
    var q = request.Query;
    var url = q["url"].ToString();
    var referrer = q["urlref"].ToString();
    var userAgent = request.Headers.UserAgent.ToString();
    var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(Uri.TryCreate(url, UriKind.Absolute, out var pageUri) ? pageUri.Query : "");
    var referrerHost = Uri.TryCreate(referrer, UriKind.Absolute, out var refUri) && refUri.Host != pageUri?.Host ? refUri.Host : null;
    var search = referrerHost != null && Regex.IsMatch(referrerHost, "google|bing|duckduckgo|yahoo");
    var region = request.Headers.AcceptLanguage.ToString().Split(',')[0].Split('-').ElementAtOrDefault(1);
    store.Record(new Hit
    {
        SiteId = q["idsite"].ToString(),
        VisitorId = q["_id"].ToString(),
        Time = long.TryParse(q["cdt"], out var unix) ? DateTimeOffset.FromUnixTimeSeconds(unix).LocalDateTime : DateTime.Now,
        Type = q.ContainsKey("idgoal") ? "goal" : q.ContainsKey("e_c") ? "event" : q.ContainsKey("link") ? "outlink" : q.ContainsKey("download") ? "download" : "pageview",
        Url = url,
        Title = q["action_name"],
        Link = q.ContainsKey("link") ? q["link"] : q["download"],
        EventCategory = q["e_c"],
        EventAction = q["e_a"],
        EventName = q["e_n"],
        GoalId = q["idgoal"],
        Dimensions = q.Where(p => Regex.IsMatch(p.Key, @"^dimension\d+$")).ToDictionary(p => int.Parse(p.Key[9..]), p => p.Value.ToString()),
        Visit = new()
        {
            ["source"] = query.TryGetValue("utm_source", out var s) ? s.ToString() : referrerHost ?? "direct",
            ["medium"] = query.TryGetValue("utm_medium", out var m) ? m.ToString() : search ? "organic" : referrerHost != null ? "referral" : "(none)",
            ["campaign_name"] = query.TryGetValue("utm_campaign", out var c) ? c.ToString() : null,
            ["referrer_type"] = query.ContainsKey("utm_source") ? "campaign" : search ? "search" : referrerHost != null ? "website" : "direct",
            ["browser_name"] = Regex.Match(userAgent, "Edg|Firefox|Chrome|Safari") is { Success: true } b ? b.Value.Replace("Edg", "Edge") : "Unknown",
            ["operating_system"] = Regex.Match(userAgent, "Windows|Android|iPhone|iPad|Mac OS|Linux") is { Success: true } os ? os.Value : "Unknown",
            ["device_type"] = userAgent.Contains("Mobi") ? "Smartphone" : "Desktop",
            ["location_country_name"] = region != null && region.Length == 2 ? new RegionInfo(region).EnglishName : "Unknown",
            ["user_id"] = q.ContainsKey("uid") ? q["uid"].ToString() : null
        }
    });
    return Results.File(gif, "image/gif");
});

app.Run();

public partial class Program;
