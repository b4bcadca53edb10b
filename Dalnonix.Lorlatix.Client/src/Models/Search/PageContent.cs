/*
 * Groups page content by zone. Each PageContent<T> names a zone and lists PageContentItem<T>
 * entries, and each entry may embed FeaturedItems<T>, whose ItemResult<T> lists hold the typed
 * documents.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class PageContent<T>
    {
        public string ZoneName { get; set; }
        public List<PageContentItem<T>> Items { get; set; }
    }

    public class PageContentItem<T>
    {
        public string Title { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string ImageUrl { get; set; }
        public string AltTag { get; set; }
        public string ForwardUrl { get; set; }
        public string Output { get; set; }
        public string WidgetArgs { get; set; }
        public bool IsMobile { get; set; }
        public bool IsTrackingEnabled { get; set; }
        public FeaturedItems<T> FeaturedItems { get; set; }
    }
}
