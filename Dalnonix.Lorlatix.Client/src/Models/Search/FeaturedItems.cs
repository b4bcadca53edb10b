/*
 * Wraps featured content. FeaturedItems<T> holds a list of FeaturedItem<T>, and each of those
 * carries zone and display data plus its own ItemResult<T> list. T is the same document type as in
 * SearchResponse.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class FeaturedItems<T>
    {
        public List<FeaturedItem<T>> Items { get; set; }
    }

    public class FeaturedItem<T>
    {
        public string Zone { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string ForwardUrl { get; set; }
        public string Output { get; set; }
        public string WidgetArgs { get; set; }
        public bool IsMobile { get; set; }
        public bool IsTrackingEnabled { get; set; }
        public List<ItemResult<T>> Items { get; set; }
        public int BannerId { get; set; }
        public int CampaignId { get; set; }
    }
}
