/*
 * Result of a recommendation call: one WidgetItem per returned widget, a success flag and a
 * request id.
 */
using System.Collections.Generic;
using Dalnonix.Lorlatix.Client.Models.Recommendations;

namespace Dalnonix.Lorlatix.Client.Models.Responses
{
    public class RecommendationResponse
    {
        public List<WidgetItem> WidgetItems { get; set; }

        public bool IsSuccess { get; set; }

        public string RequestId { get; set; }
    }
}
