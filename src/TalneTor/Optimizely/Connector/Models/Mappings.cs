using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>Links a CMS site to an analytics website id; kept in the dynamic data store.</summary>
    public class SitePiwikMapping : IDynamicData
    {
        public Identity Id { get; set; } = null!;
        public Guid SiteId { get; set; }
        public string? SiteName { get; set; }
        public string PiwikWebsiteId { get; set; } = string.Empty;
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    /// <summary>The analytics goal fired when a content item is viewed; kept in the dynamic data store.</summary>
    public class PageGoalMapping : IDynamicData
    {
        public Identity Id { get; set; } = null!;
        public int ContentId { get; set; }
        public string GoalId { get; set; } = string.Empty;
        public string? GoalName { get; set; }
    }

    public class SavePageGoalRequest
    {
        public int ContentId { get; set; }
        public string GoalId { get; set; } = string.Empty;
        public string? GoalName { get; set; }
    }
}
