namespace TalneTor.Optimizely.Connector.Models
{
    public class LiveMapViewModel
    {
        public bool IsConfigured { get; set; }
        public bool UseSimulatedData { get; set; }
        public string? ErrorMessage { get; set; }
        public string BaseUrl { get; set; } = string.Empty;
    }

    /// <summary>A page of the live map tree with its current traffic.</summary>
    public class LiveMapPageNode
    {
        public int ContentId { get; set; }
        public string Url { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public int ActiveUsers { get; set; }
        public int TrafficLastHour { get; set; }
        public List<LiveMapPageNode> Children { get; set; } = new();
    }

    /// <summary>How strongly visitors move from one page to another.</summary>
    public class LiveMapFunnel
    {
        public int FromPageId { get; set; }
        public int ToPageId { get; set; }
        public int Strength { get; set; }
        public string Description { get; set; } = string.Empty;
    }
}
