/*
 * Recommendation request that carries a full Widget per entry, each with its own context and
 * properties.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models.Recommendations;

namespace Dalnonix.Lorlatix.Client.Models.Requests
{
    public class RecommendationBulkWidgetsRequest : BaseRecommendationRequest
    {
        public List<Widget> Widgets { get; set; }
    }
}
