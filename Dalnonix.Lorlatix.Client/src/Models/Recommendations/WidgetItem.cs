/*
 * Holds one widget's result inside RecommendationResponse.WidgetItems. It carries the recommended
 * items, optional HTML, identity and display flags, and nested CarouselData for carousel layout.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Recommendations
{
    public class WidgetItem
    {
        public List<RecommendationItem> RecommendationItems { get; set; }

        public string Html { get; set; }

        public string WidgetGuid { get; set; }

        public string WidgetName { get; set; }

        public string WidgetTitle { get; set; }

        public string WidgetCssClass { get; set; }

        public bool IsCarousel { get; set; }

        public CarouselData CarouselData { get; set; }

        public bool IsVertical { get; set; }

        public int ItemsCount { get; set; }
    }
}
