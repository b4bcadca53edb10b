/*
 * Describes one widget in a bulk recommendation request. It pairs the widget's identifiers with
 * its own context, custom property bags and landing page URL.
 */
using System.Collections.Generic;

namespace Dalnonix.Lorlatix.Client.Models.Recommendations
{
    public class Widget
    {
        public string WidgetGuid { get; set; }

        public string UniqueId { get; set; }

        public Dictionary<string, object> ContextProperties { get; set; }

        public Dictionary<string, object> ExtendedCustomProperties { get; set; }

        public Dictionary<string, object> CustomProperties { get; set; }

        public string LandingPageUrl { get; set; }
    }
}
