/*
 * Names widgets only by WidgetUid. Context, custom properties and landing page URL are given once
 * for the whole request, unlike the per-widget values in RecommendationBulkWidgetsRequest.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models.Recommendations;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{

    public class RecommendationWidgetsRequest : BaseRecommendationRequest
    {
        public List<WidgetUid> WidgetUids { get; set; }

        public Dictionary<string, object> ContextProperties { get; set; }

        public Dictionary<string, object> ExtendedCustomProperties { get; set; }

        public Dictionary<string, object> CustomProperties { get; set; }

        public string LandingPageUrl { get; set; }

        public bool RenderHtml { get; set; }
    }
}
