/*
 * Names one widget by GUID and unique id for RecommendationWidgetsRequest.
 */
namespace Dalnonix.Lorlatix.Client.Models.Recommendations
{
    public class WidgetUid
    {
        public string WidgetGuid { get; set; }

        public string UniqueId { get; set; }
    }
}
