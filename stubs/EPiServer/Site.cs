// Stands in for the CMS host's site API (EPiServer.Web, .Web.Routing, .DataAbstraction content types, .Shell.Navigation), in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace EPiServer.Web
{
    public class SiteDefinition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Uri SiteUrl { get; set; }
        public ContentReference StartPage { get; set; }
    }

    public interface ISiteDefinitionResolver
    {
        SiteDefinition GetByContent(ContentReference contentLink, bool fallbackToStartPageDefinition);
    }

    /// <summary>One site holds all content.</summary>
    public class SiteDefinitionResolver(ContentRepository contents) : ISiteDefinitionResolver
    {
        public SiteDefinition Site { get; set; } = new()
        {
            Id = new Guid("2b7e1c4a-5d3f-4e8a-9c61-0f4d2a7b8e15"), Name = "Site", SiteUrl = new Uri("http://localhost/"), StartPage = ContentReference.RootPage,
        };

        /// <summary>
        /// A found item always maps to the single fixed site, and with fallback any link does, even
        /// an unknown one; the real resolver picks the site whose start page the content sits
        /// under.
        /// </summary>
        public SiteDefinition GetByContent(ContentReference contentLink, bool fallbackToStartPageDefinition) =>
            fallbackToStartPageDefinition || contents.Find(contentLink) != null ? Site : null;
    }
}

namespace EPiServer.Web.Routing
{
    public interface IUrlResolver
    {
        string GetUrl(ContentReference contentLink, string language);
    }

    /// <summary>"/{language}/{segments from the top down}/"; a page right under the root page (a start page) adds no segment. Null for unknown content.</summary>
    public class UrlResolver(ContentRepository contents) : IUrlResolver
    {
        public string GetUrl(ContentReference contentLink, string language)
        {
            var content = contents.Find(contentLink);
            if (content == null) return null;
            var segments = new List<string>();
            for (var c = content; c != null && segments.Count < 100; c = contents.Find(c.ParentLink))
            {
                if (c is not CatalogContentBase && c.ParentLink == ContentReference.RootPage) break;
                segments.Insert(0, (c as ContentData)?.RouteSegment ?? c.Name);
            }
            segments.Insert(0, language);
            return "/" + string.Concat(segments.Where(s => !string.IsNullOrEmpty(s)).Select(s => s + "/"));
        }
    }
}

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Type ModelType { get; set; }
    }

    public class ContentUsage
    {
        public ContentReference ContentLink { get; set; }
        public string Name { get; set; }
    }

    public interface IContentTypeRepository
    {
        IEnumerable<ContentType> List();
    }

    public interface IContentModelUsage
    {
        IEnumerable<ContentUsage> ListContentOfContentType(ContentType contentType);
    }

    /// <summary>The content types are the classes of the stored content (in order of first use); usages are the content of exactly that class.</summary>
    public class ContentTypeRepository(ContentRepository contents) : IContentTypeRepository, IContentModelUsage
    {
        /// <summary>
        /// Only classes that have stored content appear, numbered from 1 in order of first use; the
        /// real repository lists every registered content type, whether or not it has content, with
        /// ids kept in its database.
        /// </summary>
        public IEnumerable<ContentType> List() =>
            contents.All().Select(c => c.GetType()).Distinct().Select((t, i) => new ContentType { ID = i + 1, Name = t.Name, ModelType = t }).ToList();

        public IEnumerable<ContentUsage> ListContentOfContentType(ContentType contentType) =>
            contents.All().Where(c => c.GetType() == contentType.ModelType).Select(c => new ContentUsage { ContentLink = c.ContentLink, Name = c.Name }).ToList();
    }
}

namespace EPiServer.Shell.Navigation
{
    public class MenuItem(string path, string text)
    {
        public string Path { get; set; } = path;
        public string Text { get; set; } = text;
    }

    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems();
    }

    /// <summary>Gathers the items of every registered IMenuProvider.</summary>
    public class MenuAssembler
    {
        private readonly IMenuProvider[] _providers;
        public MenuAssembler(IMenuProvider[] menuProviders, IServiceLocator container) => _providers = menuProviders ?? [];

        /// <summary>Items below parentPath at most relativeDepth levels down.</summary>
        public virtual IEnumerable<MenuItem> GetMenuItems(string parentPath, int relativeDepth)
        {
            var root = (parentPath ?? "").TrimEnd('/') + "/";
            return _providers.SelectMany(p => p.GetMenuItems())
                .Where(i => i.Path != null && i.Path.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                            && i.Path.Substring(root.Length).Trim('/').Split('/').Length <= relativeDepth && i.Path.Length > root.Length)
                .ToList();
        }
    }
}
