/*
 * Replacement for the analytics server's client library: the query builder, the services that the
 * add-on calls and their registration. Every call goes over HTTP to the configured BaseUrl with a
 * bearer token obtained from the client id and secret (or the configured access token).
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;
using TalneTor.Analytics;
using TalneTor.Analytics.Models;
using TalneTor.Analytics.Models.Apps;
using TalneTor.Analytics.Models.Events;
using TalneTor.Analytics.Models.Goals;
using TalneTor.Analytics.Models.RealTimeEvents;
using TalneTor.Analytics.Models.Sessions;
using TalneTor.Analytics.Services;

namespace TalneTor.Core
{
    public class TalneTorConfiguration
    {
        public string BaseUrl { get; set; } = string.Empty;
        public string? ClientId { get; set; }
        public string? ClientSecret { get; set; }
        public string WebSiteId { get; set; } = string.Empty;
        public string? AccessToken { get; set; }
    }

    public static class TalneTorClientServiceCollectionExtensions
    {
        public const string HttpClientName = "TalneTor";

        /// <summary>Registers the analytics services; the configuration is read per scope.</summary>
        public static IServiceCollection AddTalneTorClient(this IServiceCollection services, Func<IServiceProvider, TalneTorConfiguration> configuration)
        {
            services.AddHttpClient(HttpClientName);
            services.AddScoped(sp => new TalneTorClient(sp.GetRequiredService<IHttpClientFactory>().CreateClient(HttpClientName), configuration(sp)));
            services.AddScoped<IAnalyticsService, AnalyticsService>();
            services.AddScoped<ISessionsService, SessionsService>();
            services.AddScoped<IEventsService, EventsService>();
            services.AddScoped<IRealTimeEventsService, RealTimeEventsService>();
            services.AddScoped<IGoalsService, GoalsService>();
            services.AddScoped<IAppsService, AppsService>();
            return services;
        }
    }
}

namespace TalneTor.Analytics
{
    public class TalneTorClient
    {
        internal static readonly JsonSerializerOptions Json = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DictionaryKeyPolicy = null,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new PlainObjectConverter() }
        };

        private readonly HttpClient _http;
        private string? _token;

        public TalneTorClient(HttpClient http, Core.TalneTorConfiguration configuration)
        {
            _http = http;
            Configuration = configuration;
            _token = configuration.AccessToken;
        }

        public Core.TalneTorConfiguration Configuration { get; }

        public async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body = null, CancellationToken ct = default)
        {
            using var request = new HttpRequestMessage(method, new Uri(new Uri(Configuration.BaseUrl), path));
            if (body != null) request.Content = JsonContent.Create(body, body.GetType(), options: Json);
            request.Headers.Authorization = new("Bearer", await GetTokenAsync(ct));
            using var response = await _http.SendAsync(request, ct);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>(Json, ct);
        }

        private async Task<string> GetTokenAsync(CancellationToken ct)
        {
            if (_token != null) return _token;
            using var response = await _http.PostAsJsonAsync(new Uri(new Uri(Configuration.BaseUrl), "api/token"),
                new { grant_type = "client_credentials", client_id = Configuration.ClientId, client_secret = Configuration.ClientSecret }, ct);
            response.EnsureSuccessStatusCode();
            var token = await response.Content.ReadFromJsonAsync<JsonElement>(ct);
            return _token = token.GetProperty("access_token").GetString() ?? string.Empty;
        }

        /// <summary>Reads untyped JSON values as strings, numbers and booleans; arrays and objects stay JSON.</summary>
        private sealed class PlainObjectConverter : JsonConverter<object>
        {
            public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var element = JsonElement.ParseValue(ref reader);
                return element.ValueKind switch
                {
                    JsonValueKind.String => element.GetString(),
                    JsonValueKind.Number => element.TryGetInt64(out var l) ? (object)l : element.GetDouble(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Null => null,
                    _ => element
                };
            }

            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options) =>
                JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}

namespace TalneTor.Analytics
{
    using TalneTor.Analytics.Builders;

    public interface IAnalyticsService { Task<QueryResponse?> QueryAsync(Action<QueryBuilder> build, CancellationToken ct = default); }

}

namespace TalneTor.Analytics.Builders
{
    /// <summary>Collects the columns, date range, filters, order and limit of one aggregated query.</summary>
    public class QueryBuilder
    {
        public List<string> Dimensions { get; } = new();
        public List<QueryMetric> Metrics { get; } = new();
        public List<QueryFilter> Filters { get; } = new();
        public List<RawDataOrderBy> Orders { get; } = new();
        public string? RelativeDate { get; private set; }
        public int? MaxRows { get; private set; }
        public string? WebsiteId { get; set; }

        public QueryBuilder AddDimension(string column) { Dimensions.Add(column); return this; }
        public QueryBuilder AddMetric(string column) { Metrics.Add(new QueryMetric { Column = column }); return this; }
        public QueryBuilder AddMetrics(params string[] columns) { foreach (var c in columns) AddMetric(c); return this; }
        public QueryBuilder Average(string column, string alias) { Metrics.Add(new QueryMetric { Column = column, Function = "average", Alias = alias }); return this; }
        public QueryBuilder SetLastDays(int days) { RelativeDate = $"last_{days}_days"; return this; }
        public QueryBuilder WhereContains(string column, string value) => Where(column, "contains", value);
        public QueryBuilder WhereEquals(string column, string value) => Where(column, "eq", value);
        public QueryBuilder OrderByDescending(string column) => OrderBy(column, SortDirection.Descending);
        public QueryBuilder Limit(int limit) { MaxRows = limit; return this; }

        public QueryBuilder OrderBy(string column, SortDirection direction)
        {
            Orders.Add(new RawDataOrderBy { ColumnId = column, Direction = direction == SortDirection.Descending ? "desc" : "asc" });
            return this;
        }

        private QueryBuilder Where(string column, string op, string value)
        {
            Filters.Add(new QueryFilter { Column = column, Operator = op, Value = value });
            return this;
        }
    }

    public class QueryMetric
    {
        public string Column { get; set; } = "";
        public string? Function { get; set; }
        public string? Alias { get; set; }
    }

    public class QueryFilter
    {
        public string Column { get; set; } = "";
        public string Operator { get; set; } = "eq";
        public string Value { get; set; } = "";
    }
}

namespace TalneTor.Analytics.Services
{
    using TalneTor.Analytics.Builders;

    public interface ISessionsService
    {
        SessionsRequest CreateRequest();
        Task<SessionsResponse?> FetchSessionsDataAsync(SessionsRequest request, CancellationToken ct = default);
    }
    public interface IEventsService
    {
        EventsRequest CreateRequest();
        Task<EventsResponse?> FetchEventsDataAsync(EventsRequest request, CancellationToken ct = default);
    }
    public interface IRealTimeEventsService
    {
        RealTimeEventsRequest CreateRequest();
        Task<RealTimeEventsResponse?> FetchRealTimeEventsDataAsync(RealTimeEventsRequest request, CancellationToken ct = default);
    }
    public interface IGoalsService { Task<IReadOnlyList<Goal>?> GetGoalsAsync(CancellationToken ct = default); }
    public interface IAppsService { Task<AppsResponse?> GetAppsAsync(int pageSize = 100, string? sort = null, CancellationToken ct = default); }

    internal class AnalyticsService(TalneTorClient client) : IAnalyticsService
    {
        public Task<QueryResponse?> QueryAsync(Action<QueryBuilder> build, CancellationToken ct = default)
        {
            var builder = new QueryBuilder { WebsiteId = client.Configuration.WebSiteId };
            build(builder);
            return client.SendAsync<QueryResponse>(HttpMethod.Post, "api/analytics/query", builder, ct);
        }
    }

    internal class SessionsService(TalneTorClient client) : ISessionsService
    {
        public SessionsRequest CreateRequest() => new() { WebsiteId = client.Configuration.WebSiteId };
        public Task<SessionsResponse?> FetchSessionsDataAsync(SessionsRequest request, CancellationToken ct = default) =>
            client.SendAsync<SessionsResponse>(HttpMethod.Post, "api/sessions", request, ct);
    }

    internal class EventsService(TalneTorClient client) : IEventsService
    {
        public EventsRequest CreateRequest() => new() { WebsiteId = client.Configuration.WebSiteId };
        public Task<EventsResponse?> FetchEventsDataAsync(EventsRequest request, CancellationToken ct = default) =>
            client.SendAsync<EventsResponse>(HttpMethod.Post, "api/events", request, ct);
    }

    internal class RealTimeEventsService(TalneTorClient client) : IRealTimeEventsService
    {
        public RealTimeEventsRequest CreateRequest() => new() { WebsiteId = client.Configuration.WebSiteId };
        public Task<RealTimeEventsResponse?> FetchRealTimeEventsDataAsync(RealTimeEventsRequest request, CancellationToken ct = default) =>
            client.SendAsync<RealTimeEventsResponse>(HttpMethod.Post, "api/realtime-events", request, ct);
    }

    internal class GoalsService(TalneTorClient client) : IGoalsService
    {
        public async Task<IReadOnlyList<Goal>?> GetGoalsAsync(CancellationToken ct = default) =>
            await client.SendAsync<List<Goal>>(HttpMethod.Get, $"api/goals?website_id={Uri.EscapeDataString(client.Configuration.WebSiteId)}", null, ct);
    }

    internal class AppsService(TalneTorClient client) : IAppsService
    {
        public Task<AppsResponse?> GetAppsAsync(int pageSize = 100, string? sort = null, CancellationToken ct = default) =>
            client.SendAsync<AppsResponse>(HttpMethod.Get, $"api/apps?page_size={pageSize}&sort={Uri.EscapeDataString(sort ?? string.Empty)}", null, ct);
    }
}
