/*
 * Lists merchandising banners returned with a search, one MerchandisingItem per banner. Each item
 * holds desktop fields and a parallel set of Mobile-prefixed fields. MobileWidth and MobileHeight
 * are strings, not numbers.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Search
{
    public class Merchandising
    {
        public List<MerchandisingItem> Items { get; set; }
    }

    public class MerchandisingItem
    {
        public string Zone { get; set; }
        public string Title { get; set; }
        public int CampaignId { get; set; }
        public int BannerId { get; set; }
        public string ContentType { get; set; }
        public string ImageUrl { get; set; }
        public string AltTag { get; set; }
        public string Target { get; set; }
        public string ForwardUrl { get; set; }
        public string Output { get; set; }
        public bool IsMobile { get; set; }
        /// <summary>
        /// The mobile fields are separate values, and nothing here falls back to the desktop value
        /// when a mobile one is missing.
        /// </summary>
        public string MobileContentType { get; set; }
        public string MobileImageUrl { get; set; }
        public bool IsTrackingEnabled { get; set; }
        public bool MobileIsTrackingEnabled { get; set; }
        public string MobileTarget { get; set; }
        public string MobileAltTag { get; set; }
        public string MobileForwardUrl { get; set; }
        public string MobileWidth { get; set; }
        public string MobileHeight { get; set; }
    }
}
