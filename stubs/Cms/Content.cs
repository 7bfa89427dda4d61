/*
 * Stand-in for the CMS host: the content model (references, pages, media, categories, content
 * types and soft links) that the add-on reads. Only the members the add-on calls are here.
 */
using System.Diagnostics.CodeAnalysis;
using EPiServer.Core;

namespace EPiServer.Core
{
    public sealed class ContentReference : IEquatable<ContentReference>
    {
        public static readonly ContentReference EmptyReference = new(0);

        public ContentReference(int id) => ID = id;

        public int ID { get; }

        /// <summary>The start page of the current site.</summary>
        public static ContentReference StartPage => EPiServer.Web.SiteDefinition.Current.StartPage;

        public static bool IsNullOrEmpty(ContentReference? reference) => reference is null || reference.ID <= 0;

        /// <summary>Parses "12" or a versioned "12_345".</summary>
        public static ContentReference Parse(string value) => new(int.Parse(value.Split('_')[0]));

        public bool CompareToIgnoreWorkID(ContentReference? other) => other is not null && other.ID == ID;

        public ContentReference ToReferenceWithoutVersion() => new(ID);

        public bool Equals(ContentReference? other) => other is not null && other.ID == ID;

        public override bool Equals(object? obj) => Equals(obj as ContentReference);

        public override int GetHashCode() => ID;

        public override string ToString() => ID.ToString();
    }

    public interface IContent
    {
        ContentReference ContentLink { get; }
        ContentReference ParentLink { get; }
        string Name { get; }
        int ContentTypeID { get; }
    }

    public interface IChangeTrackable
    {
        string CreatedBy { get; }
        DateTime Changed { get; }
    }

    public interface IVersionable
    {
        DateTime? StartPublish { get; }
    }

    public interface ICategorizable
    {
        CategoryList Category { get; }
    }

    public class CategoryList : List<int>
    {
    }

    public enum VersionStatus
    {
        CheckedOut,
        Published
    }

    /// <summary>Common base of the stand-in's pages and media.</summary>
    public abstract class ContentData : IContent
    {
        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
        public string Name { get; set; } = string.Empty;
        public int ContentTypeID { get; set; }
        public string Language { get; set; } = "en";
        /// <summary>The segment of the content's URL below its parent.</summary>
        public string URLSegment { get; set; } = string.Empty;
    }

    public class PageData : ContentData, IChangeTrackable, IVersionable, ICategorizable
    {
        public VersionStatus Status { get; set; } = VersionStatus.Published;
        public string CreatedBy { get; set; } = string.Empty;
        public DateTime Changed { get; set; }
        public DateTime? StartPublish { get; set; }
        public CategoryList Category { get; set; } = new();
        /// <summary>Body text the example site renders.</summary>
        public string MainBody { get; set; } = string.Empty;
    }

    public class MediaData : ContentData
    {
    }
}

namespace EPiServer
{
    public interface IContentLoader
    {
        bool TryGet<T>(ContentReference contentLink, [MaybeNullWhen(false)] out T content) where T : IContent;

        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent;
    }

    /// <summary>A URL under construction; the stand-in keeps the parsed path.</summary>
    public class UrlBuilder
    {
        public UrlBuilder(string url)
        {
            Path = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : url.Split('?', '#')[0];
        }

        public string Path { get; }
    }
}

namespace EPiServer.Cms.Shell
{
    public static class ContentExtensions
    {
        public static string LanguageBranch(this IContent content) => (content as ContentData)?.Language ?? string.Empty;
    }
}

namespace EPiServer.Editor
{
    public static class PageEditing
    {
        /// <summary>
        /// The stand-in has no editor: the edit URL opens the page itself in edit mode, which the
        /// stand-in's context mode resolver reports as <see cref="EPiServer.Web.ContextMode.Edit"/>.
        /// </summary>
        public static string GetEditUrl(ContentReference contentLink)
        {
            var urlResolver = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<EPiServer.Web.Routing.IUrlResolver>();
            return urlResolver.GetUrl(contentLink, string.Empty) + "?epieditmode=true";
        }
    }
}

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public interface IContentTypeRepository
    {
        ContentType? Load(int id);
    }

    public class Category
    {
        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public class CategoryRepository
    {
        private readonly List<Category> _categories = new();

        public void Save(Category category) => _categories.Add(category);

        public virtual Category? Get(int id) => _categories.FirstOrDefault(c => c.ID == id);
    }

    public class SoftLink
    {
        public ContentReference OwnerContentLink { get; set; } = ContentReference.EmptyReference;
        public ContentReference ReferencedContentLink { get; set; } = ContentReference.EmptyReference;
    }

    public interface IContentSoftLinkRepository
    {
        IList<SoftLink> Load(ContentReference referencedContentLink, bool exactMatch);
    }
}
