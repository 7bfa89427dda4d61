/*
 * Stand-in for the CMS host: an in-memory content tree that the host site fills at start, with
 * URL resolution from the pages' URL segments, routing of the current request to its content, the
 * context mode of the request, and the current site definition.
 */
using System.Diagnostics.CodeAnalysis;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Http;

namespace EPiServer.Web
{
    public enum ContextMode
    {
        Default,
        Edit,
        Preview
    }

    public interface IContextModeResolver
    {
        ContextMode CurrentMode { get; }
    }

    /// <summary>Reads the mode from the query string: epieditmode=true is edit, false is preview.</summary>
    public class QueryContextModeResolver(IHttpContextAccessor accessor) : IContextModeResolver
    {
        public ContextMode CurrentMode => accessor.HttpContext?.Request.Query["epieditmode"].ToString() switch
        {
            "true" => ContextMode.Edit,
            "false" => ContextMode.Preview,
            _ => ContextMode.Default
        };
    }

    public class SiteDefinition
    {
        public static SiteDefinition Current { get; set; } = new();

        public ContentReference StartPage { get; set; } = ContentReference.EmptyReference;

        public Uri? SiteUrl { get; set; }
    }
}

namespace EPiServer.Web.Routing
{
    public interface IUrlResolver
    {
        string GetUrl(ContentReference contentLink, string language);

        IContent? Route(UrlBuilder url, ContextMode contextMode);
    }

    public interface IContentRouteHelper
    {
        IContent? Content { get; }
    }

    /// <summary>The content that the host's routing middleware found for the current request.</summary>
    public class RequestContentRouteHelper(IHttpContextAccessor accessor) : IContentRouteHelper
    {
        public const string ItemKey = "EPiServer.RoutedContent";

        public IContent? Content => accessor.HttpContext?.Items[ItemKey] as IContent;
    }
}

namespace EPiServer
{
    /// <summary>
    /// Holds all content in memory. URLs are the URL segments from below the start page down, so
    /// the start page is "/" and a child with segment "news" is "/news/".
    /// </summary>
    public class InMemoryContentStore : IContentLoader, IUrlResolver, IContentTypeRepository, IContentSoftLinkRepository
    {
        private readonly List<IContent> _contents = new();
        private readonly List<ContentType> _contentTypes = new();
        private readonly List<SoftLink> _softLinks = new();

        public T Add<T>(T content) where T : ContentData
        {
            content.ContentLink = new ContentReference(_contents.Count + 1);
            _contents.Add(content);
            return content;
        }

        public void AddContentType(ContentType contentType) => _contentTypes.Add(contentType);

        public void AddSoftLink(ContentReference owner, ContentReference referenced) =>
            _softLinks.Add(new SoftLink { OwnerContentLink = owner, ReferencedContentLink = referenced });

        public bool TryGet<T>(ContentReference contentLink, [MaybeNullWhen(false)] out T content) where T : IContent
        {
            content = _contents.OfType<T>().FirstOrDefault(c => c.ContentLink.Equals(contentLink));
            return content is not null;
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent =>
            _contents.OfType<T>().Where(c => c.ParentLink.Equals(contentLink)).ToList();

        public ContentType? Load(int id) => _contentTypes.FirstOrDefault(t => t.ID == id);

        public IList<SoftLink> Load(ContentReference referencedContentLink, bool exactMatch) =>
            _softLinks.Where(l => l.ReferencedContentLink.ID == referencedContentLink.ID).ToList();

        public string GetUrl(ContentReference contentLink, string language)
        {
            var segments = new List<string>();
            var startPage = SiteDefinition.Current.StartPage;
            while (TryGet<ContentData>(contentLink, out var content) && !content.ContentLink.Equals(startPage))
            {
                segments.Insert(0, content.URLSegment);
                contentLink = content.ParentLink;
            }

            return segments.Count == 0 ? "/" : "/" + string.Join('/', segments) + "/";
        }

        public IContent? Route(UrlBuilder url, ContextMode contextMode)
        {
            var path = url.Path.TrimEnd('/') + "/";
            return _contents.FirstOrDefault(c => string.Equals(GetUrl(c.ContentLink, string.Empty), path, StringComparison.OrdinalIgnoreCase));
        }
    }
}
