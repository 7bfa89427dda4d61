/*
 * Replacement for the analytics server's client library: the request and response shapes that the
 * add-on reads and sets. They travel as snake_case JSON to and from the analytics server.
 */
namespace TalneTor.Analytics.Models
{
    public enum SortDirection { Ascending, Descending, Asc = Ascending, Desc = Descending }

    public class QueryResponse { public List<QueryRow> Data { get; set; } = new(); }

    public class QueryRow
    {
        public Dictionary<string, object> Dimensions { get; set; } = new();
        public Dictionary<string, object> Metrics { get; set; } = new();
    }

    public class RawDataFilter
    {
        public string Operator { get; set; } = "and";
        public List<FilterCondition> Conditions { get; set; } = new();
    }

    public class FilterCondition
    {
        public string ColumnId { get; set; } = "";
        public ConditionOperator Condition { get; set; } = new();
    }

    public class ConditionOperator
    {
        public string Operator { get; set; } = "eq";
        public string? Value { get; set; }
    }

    /// <summary>The raw-data request fields shared by sessions, events and real-time events.</summary>
    public abstract class RawDataRequest<TColumn, TOrder>
    {
        public string? WebsiteId { get; set; }
        public string? DateFrom { get; set; }
        public string? DateTo { get; set; }
        public string? RelativeDate { get; set; }
        public int Limit { get; set; } = 100;
        public int Offset { get; set; }
        public List<TColumn> Columns { get; set; } = new();
        public List<TOrder> OrderBy { get; set; } = new();
        public RawDataFilter? Filters { get; set; }
    }

    public class RawDataColumn { public string ColumnId { get; set; } = ""; }

    public class RawDataOrderBy
    {
        public string ColumnId { get; set; } = "";
        public string Direction { get; set; } = "asc";
    }

    /// <summary>One recorded session or event: its ids, time and the requested columns.</summary>
    public class RawDataItem
    {
        public string? SessionId { get; set; }
        public string? VisitorId { get; set; }
        public DateTime? Timestamp { get; set; }
        public Dictionary<string, object> Data { get; set; } = new();
    }
}

namespace TalneTor.Analytics.Models.Goals
{
    public class Goal
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
    }
}

namespace TalneTor.Analytics.Models.Apps
{
    public class App
    {
        public string Id { get; set; } = "";
        public AppAttributes Attributes { get; set; } = new();
    }

    public class AppAttributes { public string Name { get; set; } = ""; }

    public class AppsResponse { public List<App> Data { get; set; } = new(); }
}

namespace TalneTor.Analytics.Models.Sessions
{
    public class SessionColumn : RawDataColumn { }
    public class OrderBy : RawDataOrderBy { }
    public class SessionsRequest : RawDataRequest<SessionColumn, OrderBy> { }
    public class Session : RawDataItem { }
    public class SessionsResponse { public List<Session> Sessions { get; set; } = new(); }
}

namespace TalneTor.Analytics.Models.Events
{
    public class EventColumn : RawDataColumn { }
    public class EventOrderBy : RawDataOrderBy { }
    public class EventsRequest : RawDataRequest<EventColumn, EventOrderBy> { }
    public class Event : RawDataItem { public string? EventId { get; set; } }
    public class EventsResponse { public List<Event> Events { get; set; } = new(); }
}

namespace TalneTor.Analytics.Models.RealTimeEvents
{
    public class RealTimeEventColumn : RawDataColumn { }
    public class RealTimeEventsRequest : RawDataRequest<RealTimeEventColumn, RawDataOrderBy> { }
    public class RealTimeEvent : Events.Event { }
    public class RealTimeEventsResponse { public List<RealTimeEvent> Events { get; set; } = new(); }
}
